// Stand-in for TextMeshPro's TMPro components (Unity package), written for this project's scripts.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_TextInfo { public int lineCount; }

    // One line per '\n'-separated line, each fontSize + 4 high.
    public class TMP_Text : MonoBehaviour
    {
        string _text = "";

        public string text { get => _text; set { _text = value; ForceMeshUpdate(); } }
        public float fontSize { get; set; } = 36;
        public TMP_TextInfo textInfo { get; } = new();
        public float preferredHeight => Lines * (fontSize + 4);
        int Lines => string.IsNullOrEmpty(_text) ? 0 : _text.Split('\n').Length;
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => textInfo.lineCount = Lines;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        string _text = "";

        public OnChangeEvent onValueChanged { get; set; } = new();
        public SubmitEvent onEndEdit { get; set; } = new();

        public string text
        {
            get => _text;
            set { value ??= ""; if (_text == value) return; _text = value; onValueChanged.Invoke(value); }
        }

        public void SetTextWithoutNotify(string input) => _text = input ?? "";
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData { public OptionData() { } public OptionData(string text) => this.text = text; public string text { get; set; } }

        public class DropdownEvent : UnityEvent<int> { }
        int _value;

        public List<OptionData> options { get; set; } = new();
        public DropdownEvent onValueChanged { get; set; } = new();

        public int value
        {
            get => _value;
            // There is no clamp to the option range, so any int is stored and sent, unlike
            // TextMeshPro's dropdown, which clamps the value to its options.
            set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); }
        }

        public void SetValueWithoutNotify(int input) => _value = input;
    }
}
