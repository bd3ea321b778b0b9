/*
 * Pipeline stage that pings the server through LoginSvc and runs the next stage when the ping
 * succeeds. Otherwise it hides the connection view, records a server-unreachable statistics event
 * and shows the login-failed view, which ends the pipeline there.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Shared;
using Statistics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MVC.Login.Pipelines
{
    public class CheckServerConnectionStage : IPipelineStage
    {
        private ConnectView _connectView;
        private LaunchBootstrap _view;
        private LoginSvc _loginSvc;
        private LoginFailedView _loginFailedView;

        private IPipelineStage _next;
        private const string ServerUnavailableMsg = "Can not access server";
        
        public CheckServerConnectionStage(LaunchBootstrap view, ConnectView connectView, LoginSvc loginSvc, LoginFailedView loginFailedView, IPipelineStage next)
        {
            _view = view;
            _loginFailedView = loginFailedView;
            _connectView = connectView;
            _loginSvc = loginSvc;
            _next = next;
        }
        

        public async Task Run()
        {
            Debug.Log($"стадия {GetType()}");
            var sw = Stopwatch.StartNew();
            // A false result from PingSrv is the only failure handled here; an exception from it
            // propagates out of Run.
            if (!await _loginSvc.PingSrv())
            {
                _connectView.Hide();
                Debug.Log("Сервер недоступен");
                // The statistics call is awaited before the failed view is shown, so a slow call
                // delays the screen.
                await StatisticsCollector.Instance.CollectServerConnectionAbsence();
                Debug.LogError($"{GetType()} {sw.ElapsedMilliseconds} ms");
                // The failed view's continue button loads another scene, so the pipeline is not
                // resumed from this stage.
                ShowLoginFailed();
                return;
            }

            Debug.LogError($"{GetType()} {sw.ElapsedMilliseconds} ms");
            await _next.Run();
        }

        private void ShowLoginFailed()
        {
            _loginFailedView.Show();
        }
    }
}
