using System.Threading.Tasks;
using Shared;
using UnityEngine;

namespace MVC.Login.Pipelines
{
    /// <summary>
    /// Looks up the stored user on the server. An unknown user gets the login form and the pipeline stops.
    /// </summary>
    public class GetUserInfoStage : IPipelineStage
    {
        private readonly LoginSvc _loginSvc;
        private readonly LaunchBootstrap _view;
        private readonly IPipelineStage _next;

        public GetUserInfoStage(LoginSvc loginSvc, LaunchBootstrap view, IPipelineStage next)
        {
            _loginSvc = loginSvc;
            _view = view;
            _next = next;
        }

        public async Task Run()
        {
            Debug.Log($"стадия {GetType()}");
            var email = await _loginSvc.GetUserInfo(UserHolder.UserSettings.Id, UserHolder.UserSettings.PassHash);
            if (email == null)
            {
                _view.ShowLoginOnly();
                return;
            }

            UserHolder.UserInfo.Email = email;
            UserHolder.UserInfo.ArcGisKey = (await _loginSvc.GetArcGisKey()).Replace("\"", "");
            await _next.Run();
        }
    }
}
