/*
 * Drives the connection screen shown while the login pipeline runs. It finds its child controls by
 * object name once in Awake, raises OnRetryClicked when the retry button is pressed and quits the
 * application on the quit button. Pipeline stages call its public methods to toggle the whole
 * panel, the spinner, the error text and the two buttons. Because the lookups happen in Awake, the
 * other methods rely on Awake having already run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MVC.Login.Spinner;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MVC.Login
{
    public class ConnectView : MonoBehaviour
    {
        private TMP_InputField _address;
        private Button _retryBtn;
        private Button _quitBtn;
        private TextMeshProUGUI _error;
        private SpinnerView _spinnerView;

        public event Func<Task> OnRetryClicked;

        private void Awake()
        {
            // Single throws unless exactly one child button is named "RetryBtn". The true argument
            // includes inactive children, so the lookup still finds a button that
            // SetButtonsEnables has deactivated.
            _retryBtn = GetComponentsInChildren<Button>(true).Single(x => x.name == "RetryBtn");
            _retryBtn.onClick.AddListener(OnRetryBtnClicked);
            // Unlike the button lookups, this one skips inactive children and uses First. The
            // "Error" text must therefore be active when Awake runs, and only the first match is
            // kept.
            _error = GetComponentsInChildren<TextMeshProUGUI>().First(x => x.name == "Error");
            _spinnerView = GetComponentInChildren<SpinnerView>(true);
            _quitBtn = GetComponentsInChildren<Button>(true).Single(x => x.name == "QuitBtn");
            _quitBtn.onClick.AddListener(OnQuitBtnClicked);
        }

        private void OnQuitBtnClicked()
        {
            Application.Quit();
        }

        private void OnRetryBtnClicked()
        {
            // Subscribers return a Task, but it is not awaited here, and with several subscribers
            // Invoke returns only the last one's Task.
            OnRetryClicked?.Invoke();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void ShowOrHiddeSpinner(bool show)
        {
            if (show)
            {
                _spinnerView.Show();
            }
            else
            {
                _spinnerView.Hide();
            }
        }

        public void ShowError(string msg)
        {
            _error.gameObject.SetActive(true);
            _error.text = msg;
        }

        public void HideError()
        {
            _error.gameObject.SetActive(false);
        }

        private void SetRetryBtnEnabled(bool isEnabled)
        {
            _retryBtn.interactable = isEnabled;
            _retryBtn.gameObject.SetActive(isEnabled);
        }

        private void SetQuitBtnEnabled(bool isEnabled)
        {
            _quitBtn.interactable = isEnabled;
            _quitBtn.gameObject.SetActive(isEnabled);
        }

        /// <summary>
        /// Disabling makes both buttons non-interactable and also deactivates their GameObjects, so
        /// they disappear rather than grey out.
        /// </summary>
        public void SetButtonsEnables(bool isEnabled)
        {
            SetRetryBtnEnabled(isEnabled);
            SetQuitBtnEnabled(isEnabled);
        }
    }
}
