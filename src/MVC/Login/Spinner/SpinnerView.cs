/*
 * Spinner graphic that starts inactive. While shown, it rotates its RectTransform clockwise about
 * its own position at 200 degrees per second, scaled by frame time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MVC.Login.Spinner
{
    public class SpinnerView : MonoBehaviour
    {
        private Image[] _images;
        private RectTransform _rectTransform;
        /// <summary>
        /// Update runs only while the GameObject is active. Show and Hide set this flag together
        /// with the active state.
        /// </summary>
        private bool _isShown;
        
        void Awake() {
            _images = GetComponentsInChildren<Image>();
            _rectTransform = GetComponent<RectTransform>();
            gameObject.SetActive(false);
        }

        void Update() {
            if (_isShown)
            {
                // The angle is in degrees per frame, so a 0.02 s frame turns the spinner by 4
                // degrees.
                _rectTransform.RotateAround(_rectTransform.position, -Vector3.forward, Time.deltaTime * 200f);
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            _isShown = true;
        }
        
        public void Hide()
        {
            gameObject.SetActive(false);
            _isShown = false;
        }
    }
}
