/*
 * Pipeline stage that puts the connection view into its waiting state and then awaits the next
 * stage without a check of its own. In that state the panel is visible, the spinner runs, both
 * buttons are hidden and the error text is cleared.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Shared;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MVC.Login.Pipelines
{
    public class CheckInternetConnectionStage : IPipelineStage
    {
        private ConnectView _connectView;
        private LoginSvc _loginSvc;
        private IPipelineStage _next;
        private const string NoInternet = "No Internet";

        public CheckInternetConnectionStage(ConnectView connectView, LoginSvc loginSvc, IPipelineStage next)
        {
            _connectView = connectView;
            _loginSvc = loginSvc;
            _next = next;
        }
        

        public async Task Run()
        {
            Debug.Log($"стадия {GetType()}");
            var sw = Stopwatch.StartNew();
            
            _connectView.Show();
            _connectView.ShowOrHiddeSpinner(true);
            // Both buttons become non-interactable and inactive while the later stages run, so
            // neither retry nor quit is available.
            _connectView.SetButtonsEnables(false);
            _connectView.HideError();
            Debug.LogError($"{GetType()} {sw.ElapsedMilliseconds} ms");
            await _next.Run();
        }
    }
}
