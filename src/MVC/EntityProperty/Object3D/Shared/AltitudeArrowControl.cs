/*
 * Keeps a whole value clamped to a serialized range: the Up and Down buttons step it by _step and
 * raise both events, while SetValue sets it silently, first scaling a stored size into display
 * units when given a float.
 */
using System;
using Extentions;
using MVC.EntityProperty.Object3D.Properties.Levitation;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty.Object3D.Shared
{
    /// <summary>
    /// "UpBtn"/"DownBtn" step a whole value kept within [_min, _max].
    /// </summary>
    public class AltitudeArrowControl : MonoBehaviour
    {
        [SerializeField] private int _min;
        [SerializeField] private int _max = 10000;
        [SerializeField] private int _step = 10;

        private int _value;

        public event Action<int> OnValueChanged;
        public event Action<int> OnFloatValueChanged;

        private void Awake()
        {
            this.GetInChildren<Button>("UpBtn", true).onClick.AddListener(() => Step(_step));
            this.GetInChildren<Button>("DownBtn", true).onClick.AddListener(() => Step(-_step));
        }

        /// <summary>
        /// Raises no event, so showing loaded data is not reported as a change; with the defaults,
        /// SetValue(12000) stores and returns 10000.
        /// </summary>
        public int SetValue(int value) => _value = Mathf.Clamp(value, _min, _max);

        /// <summary>
        /// Takes a stored object size; works and returns in display units (× SizeMultiply).
        /// </summary>
        public int SetValue(float storedValue) => SetValue(Mathf.RoundToInt(storedValue * MainSectionView.SizeMultiply));

        private void Step(int delta)
        {
            // A step past a bound is clamped, e.g. 9995 + 10 gives 10000; at the bound the events
            // still fire with the unchanged value.
            SetValue(_value + delta);
            OnValueChanged?.Invoke(_value);
            OnFloatValueChanged?.Invoke(_value);
        }
    }
}
