using System;
using Extentions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty.Object3D.Shared
{
    /// <summary>
    /// An input with a "ResetBtn" that asks for the field _propertyName to be reset.
    /// </summary>
    public class InputWithResetView : MonoBehaviour
    {
        [SerializeField] private string _propertyName;

        public TMP_InputField Input { get; private set; }

        public event Action<string, TMP_InputField> ResetClicked;

        private void Awake()
        {
            Input = GetComponentInChildren<TMP_InputField>(true);
            this.GetInChildren<Button>("ResetBtn", true).onClick.AddListener(() => ResetClicked?.Invoke(_propertyName, Input));
        }
    }
}
