/*
 * Prompt offered when a newer app version exists. Show stores a download URL and wires both
 * buttons, the download button opens that URL, and the continue button calls Hide. Hide clears
 * both buttons' listeners and raises OnHide.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.Login
{
    public class NewAppVersionView : MonoBehaviour
    {
        private Button _downloadButton;
        private Button _continueButton;
        public event Action OnHide;
        private string _url;
        
        private void Awake()
        {
            _downloadButton = GetComponentsInChildren<Button>().Single(x => x.name == "DownloadBtn");
            _continueButton = GetComponentsInChildren<Button>().Single(x => x.name == "ContinueBtn");
            // Hide runs during Awake, so OnHide also fires once at startup, before any Show.
            Hide();
        }

        public void Show(string url)
        {
            _url = url;
            gameObject.SetActive(true);
            // Listeners are added on every Show and removed in Hide, so a Show/Hide pair leaves no
            // handlers behind. Calling Show twice without Hide in between adds each listener
            // twice.
            _downloadButton.onClick.AddListener(OnDownloadClick);
            _continueButton.onClick.AddListener(Hide);
        }

        private void OnDownloadClick()
        {
            Debug.Log("OPEN " + _url);
            Application.OpenURL(_url);
        }
        
        public void Hide()
        {
            gameObject.SetActive(false);
            _downloadButton.onClick.RemoveAllListeners();
            _continueButton.onClick.RemoveAllListeners();
            OnHide?.Invoke();
        }
    }
}
