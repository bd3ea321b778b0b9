/*
 * Screen shown when the server cannot be reached. It starts hidden, and its continue button loads
 * the scene named "DevelopScene" asynchronously.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MVC.Login
{
    public class LoginFailedView : MonoBehaviour
    {
        private Button _continueButton;
        private void Awake()
        {
            // Single requires exactly one active child button named "ContinueBtn". This lookup
            // runs before the panel deactivates itself on the next lines.
            _continueButton = gameObject.GetComponentsInChildren<Button>().Single(x => x.name=="ContinueBtn");
            _continueButton.onClick.AddListener(OnContinueClicked);
            gameObject.SetActive(false);
        }

        private void OnContinueClicked()
        {
            // Listeners are removed first, so further clicks while the scene loads do not start
            // another load.
            _continueButton.onClick.RemoveAllListeners();
            SceneManager.LoadSceneAsync("DevelopScene");
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
