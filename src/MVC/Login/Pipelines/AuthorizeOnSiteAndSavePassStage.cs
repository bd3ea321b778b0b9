/*
 * Pipeline stage that signs in with the credentials held in CredentialsStash. On success it saves
 * the returned user id and password hash through UserHolder and awaits the next stage. On failure
 * it records a statistics event, shows the user-not-found screen and subscribes to RetryMsg on the
 * dispatcher. The retry handler unsubscribes itself and returns the bootstrap view to the login
 * form instead of rerunning this stage.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using MVC.Login.Messages;
using Nenuacho.SimpleMessenger.Scripts;
using Shared;
using Statistics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MVC.Login.Pipelines
{
    public class AuthorizeOnSiteAndSavePassStage : IPipelineStage
    {
        private ConnectView _connectView;
        private LaunchBootstrap _view;
        private LoginSvc _loginSvc;
        private LoginFailedView _loginFailedView;

        private IPipelineStage _next;
        private const string ServerUnavailableMsg = "Can not access server";

        private const string UserNotFoundMsg =
            "E-mail not found or password not valid. \nTo manage user data please visit https://vendor.example/my-account";
        
        public AuthorizeOnSiteAndSavePassStage(LaunchBootstrap view, ConnectView connectView, LoginSvc loginSvc, LoginFailedView loginFailedView, IPipelineStage getUserInfoStage)
        {
            _view = view;
            _loginFailedView = loginFailedView;
            _connectView = connectView;
            _loginSvc = loginSvc;
            _next = getUserInfoStage;
        }


        public async Task Run()
        {
            Debug.Log($"стадия {GetType()}");
            var sw = Stopwatch.StartNew();

            // CredentialsStash.Credentials must be set before Run. GetLocalHashStage.OnSubmitLogin
            // sets it just before calling this stage.
            if (!await AuthorizeOnSiteAndSavePass(CredentialsStash.Credentials.Email,
                    CredentialsStash.Credentials.Password))
            {
                await StatisticsCollector.Instance.CollectServerSiteConnectionAbsence();
                _view.ShowUserNotFound();
                // One subscription is made per failed attempt, and OnRetry removes it when the
                // retry message arrives.
                Dispatcher.Default.Sub<RetryMsg>(OnRetry);
                Debug.LogError("User not found or password not valid");
                return;
            }

            Debug.LogError($"{GetType()} {sw.ElapsedMilliseconds} ms");
            await _next.Run();
        }

        private void Unsub()
        {
            Dispatcher.Default.Unsub<RetryMsg>(OnRetry);
        }

        private async void OnRetry(RetryMsg obj)
        {
            Debug.Log("Retry");
            Unsub();
            _view.ShowLoginOnly();
        }

        private async Task<bool> AuthorizeOnSiteAndSavePass(string email, string password)
        {
            (var id, var passHash, var isconnected) = await _loginSvc.AuthorizeOnSite(email, password);
            // Only the isconnected flag decides success; id and passHash are stored exactly as
            // returned.
            if (isconnected)
            {
                UserHolder.UserSettings.Id = id;
                UserHolder.UserSettings.PassHash = passHash;
                // Once saved, a non-empty PassHash lets GetLocalHashStage take its direct path to
                // the next stage on later runs.
                UserHolder.Save();
                return true;
            }

            return false;
        }

        private void ShowLoginFailed()
        {
            _loginFailedView.Show();
        }
    }
}
