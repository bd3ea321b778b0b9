/*
 * Runs once in Start: it loads the stored user settings, wires the login buttons and links the
 * launch stages into a chain that starts with the internet check. Stages get this object and call
 * its public Show methods to ask for screens. The screens reply only by publishing messages on
 * Dispatcher.Default, so the view never calls a stage directly.
 */
using MVC.Login.Messages;
using MVC.Login.Pipelines;
using Nenuacho.SimpleMessenger.Scripts;
using Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.Login
{
    /// <summary>
    /// The launch scene's start: builds the launch stages and shows the screens they ask for.
    /// Scene fields (set by the scene): serverUrl, connectView, loginFailedView, newAppVersionView, systemBoxView,
    /// loginPanel, emailInput, passwordInput, trialText, loginBtn ("LoginBtn"), continueBtn ("ContinueBtn").
    /// </summary>
    public class LaunchBootstrap : MonoBehaviour
    {
        [SerializeField] private string serverUrl = "http://127.0.0.1:5080/";
        [SerializeField] private ConnectView connectView;
        [SerializeField] private LoginFailedView loginFailedView;
        [SerializeField] private NewAppVersionView newAppVersionView;
        [SerializeField] private SystemBoxView systemBoxView;

        [Header("Login panel")]
        [SerializeField] private GameObject loginPanel;
        [SerializeField] private TMP_InputField emailInput;
        [SerializeField] private TMP_InputField passwordInput;
        [SerializeField] private TextMeshProUGUI trialText;
        [SerializeField] private Button loginBtn;
        [SerializeField] private Button continueBtn;

        private IPipelineStage _firstStage;

        private async void Start()
        {
            // Runs first, because stages such as GetUserInfoStage read UserHolder.UserSettings.
            UserHolder.Load();
            // The system box must be registered before any stage runs, because the Show methods
            // below go through MessageBoxService.
            MessageBoxService.Instance.RegisterView<SystemMsgRequest>(systemBoxView);
            loginPanel.SetActive(false);
            loginBtn.onClick.AddListener(OnLoginClicked);
            continueBtn.onClick.AddListener(OnContinueClicked);

            // A single LoginSvc, with its one HttpClient, is shared by every stage.
            var loginSvc = new LoginSvc(serverUrl);
            // The chain is built from its last stage back to its first, because each constructor
            // takes its successor. It runs as internet check, server check, app version, local
            // hash, then the user stages, ArcGIS check and finally scene load.
            var checkArcgis = new CheckArcgisStage(this, connectView, new LoadDevelopSceneStage());
            var getUserInfo = new GetUserInfoStage(loginSvc, this, checkArcgis);
            var authorize = new AuthorizeOnSiteAndSavePassStage(this, connectView, loginSvc, loginFailedView, getUserInfo);
            var getLocalHash = new GetLocalHashStage(loginSvc, this, connectView, getUserInfo, checkArcgis, authorize);
            // getLocalHash needs checkArcgis in its constructor, so this link back to it can be
            // set only once both exist.
            checkArcgis.SetFirstStage(getLocalHash);
            var checkAppVersion = new CheckAppVersionStage(loginSvc, this, getLocalHash);
            var checkServer = new CheckServerConnectionStage(this, connectView, loginSvc, loginFailedView, checkAppVersion);
            _firstStage = new CheckInternetConnectionStage(connectView, loginSvc, checkServer);

            // Retry always restarts at the internet check, not at the stage that failed.
            connectView.OnRetryClicked += _firstStage.Run;
            // Closing the new-version dialog has the same effect as the Continue button.
            newAppVersionView.OnHide += () => Dispatcher.Default.Pub(new ContinueAnywayMsg());
            await _firstStage.Run();
        }

        private void OnLoginClicked()
        {
            // The panel hides before publishing, and only a Show method can bring it back.
            loginPanel.SetActive(false);
            Dispatcher.Default.Pub(new SubmitLoginMsg { Email = emailInput.text, Password = passwordInput.text });
        }

        private void OnContinueClicked()
        {
            loginPanel.SetActive(false);
            Dispatcher.Default.Pub(new ContinueAnywayMsg());
        }

        public void ShowTrialActivated() => ShowLoginPanel("Trial activated: 14 days left", true);

        public void ShowTrialLeft(int days) => ShowLoginPanel($"Trial: {days} days left", true);

        // Expired screens have no ContinueBtn: nothing may publish ContinueAnywayMsg after expiry.
        public void ShowTrialExpired() => ShowLoginPanel("Trial expired. Please sign in", false);

        public void ShowTrialExpiredLogined(string email)
        {
            ShowLoginPanel($"Trial expired for {email}. Please sign in", false);
            // The e-mail is filled in after the panel shows; the password field is left as it was.
            emailInput.text = email;
        }

        public void ShowLoginOnly() => ShowLoginPanel(null, false);

        private void ShowLoginPanel(string trial, bool canContinue)
        {
            loginPanel.SetActive(true);
            // A null trial text hides the label and empties it, so ShowLoginOnly leaves only the
            // inputs and the login button.
            trialText.gameObject.SetActive(trial != null);
            trialText.text = trial ?? string.Empty;
            continueBtn.gameObject.SetActive(canContinue);
        }

        /// <summary>
        /// Retry publishes RetryMsg; the box offers no other button.
        /// </summary>
        public void ShowUserNotFound() => MessageBoxService.Instance.Show(
            new SystemMsgRequest("E-mail not found or password not valid.", MessageType.Error)
                .Retry(() => Dispatcher.Default.Pub(new RetryMsg())));

        /// <summary>
        /// Continue publishes StartOverMsg and Exit quits. Application.Quit does nothing in the
        /// Unity Editor.
        /// </summary>
        public void ShowMapSvcUnavailable() => MessageBoxService.Instance.Show(
            new SystemMsgRequest("Map service unavailable.", MessageType.Error)
                .Continue(() => Dispatcher.Default.Pub(new StartOverMsg()))
                .Exit(Application.Quit));

        /// <summary>
        /// FatalError offers only Exit, so no message is published.
        /// </summary>
        public void Show404() => MessageBoxService.Instance.Show(
            new SystemMsgRequest("Error 404: the launch data is damaged.", MessageType.FatalError)
                .Exit(Application.Quit));

        public void ShowNewVersion(string url) => newAppVersionView.Show(url);
    }
}
