/*
 * Pipeline stage that compares the running build's version with the latest version published for
 * its platform. On a match it runs the next stage at once. Otherwise it shows the new-version
 * prompt and waits for a ContinueAnywayMsg before running the next stage. The versions and
 * download paths for all three platforms are fetched from the server only when the cached MacSil
 * download path is empty, and are then cached on UserHolder.UserInfo.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MVC.Login.Messages;
using Nenuacho.SimpleMessenger.Scripts;
using Shared;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MVC.Login.Pipelines
{
    public class CheckAppVersionStage : IPipelineStage
    {
        private LaunchBootstrap _view;
        private ConnectView _connectView;
        private IPipelineStage _next;
        private LoginSvc _loginSvc;

        public CheckAppVersionStage(LoginSvc loginSvc, LaunchBootstrap view, IPipelineStage next)
        {
            _view = view;
            _next = next;
            _loginSvc = loginSvc;
        }

        public async Task Run()
        {
            Debug.Log($"стадия {GetType()}");
            var sw = Stopwatch.StartNew();

            var serverVersion = string.Empty;
            var downloadPath = string.Empty;
            var arch = BuildInfo.GetBuildArchitecture;

            // The MacSil path alone serves as the marker that all six values were fetched. If it
            // is filled but the others are not, the other platforms compare against whatever is
            // cached.
            if (string.IsNullOrWhiteSpace(UserHolder.UserInfo.AppDownloadPathMacSil))
            {
                var links = await _loginSvc.GetAppLinks();
                UserHolder.UserInfo.LastAppVersionWin = links.LastAppVersionWin;
                UserHolder.UserInfo.LastAppVersionMac = links.LastAppVersionMac;
                UserHolder.UserInfo.LastAppVersionMacSil = links.LastAppVersionMacSil;
                UserHolder.UserInfo.AppDownloadPathMacSil = links.AppDownloadPathMacSil;
                UserHolder.UserInfo.AppDownloadPathMac = links.AppDownloadPathMac;
                UserHolder.UserInfo.AppDownloadPathWin = links.AppDownloadPathWin;
            }

            // Any architecture other than Windows, macOS ARM64 and macOS Intel throws
            // ArgumentOutOfRangeException, which propagates out of Run.
            switch (arch)
            { 
                case BuildInfo.Architecture.Windows:
                    serverVersion = UserHolder.UserInfo.LastAppVersionWin;
                    downloadPath = UserHolder.UserInfo.AppDownloadPathWin;
                    break;
                case BuildInfo.Architecture.macOS_ARM64:
                    serverVersion = UserHolder.UserInfo.LastAppVersionMacSil;
                    downloadPath = UserHolder.UserInfo.AppDownloadPathMacSil;
                    break;
                case BuildInfo.Architecture.macOS_Intel:
                    serverVersion = UserHolder.UserInfo.LastAppVersionMac;
                    downloadPath = UserHolder.UserInfo.AppDownloadPathMac;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // This is plain string inequality, so any difference counts as a new version. For
            // example, "1.2.0" against "1.2" shows the prompt, and so does an older server value.
            if (BuildInfo.GetVersion != serverVersion)
            {
                _view.ShowNewVersion(downloadPath);
                
                // GetLocalHashStage also subscribes to ContinueAnywayMsg, so if both subscriptions
                // are live, a single message reaches both handlers.
                Dispatcher.Default.Sub<ContinueAnywayMsg>(OnContinue);

                return;
            }
            await _next.Run();
        }
        
        /// <summary>
        /// Unsubscribing first means one message resumes the pipeline once. Because the method is
        /// async void, exceptions from later stages reach no awaiting caller.
        /// </summary>
        private async void OnContinue(ContinueAnywayMsg obj)
        {
            Dispatcher.Default.Unsub<ContinueAnywayMsg>(OnContinue);
            await _next.Run();
        }
    }
}
