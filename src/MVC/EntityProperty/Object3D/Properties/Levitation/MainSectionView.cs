/*
 * Binds the main object settings panel to the object's property table: icon, facing, autoscale,
 * direction, Beldashka, flag list, opacity, Y rotation, height, object size and rotation speed.
 * Awake looks up each child control by name, BeforeInit loads the defaults and a MainData
 * snapshot, and AfterInit pushes the snapshot into the controls before it attaches the handlers.
 * Every handler writes into PropertyTable and ends in UpdateDataAndNotify. The icon flow goes
 * through the messenger: the target button asks for the 3D browser to open, and the close message
 * loads a default icon.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Controls;
using MVC.EntityProperty.Object3D.Shared;
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty.Object3D.Properties.Levitation
{
    public class MainSectionView : SectionViewBase
    {
        /// <summary>
        /// These serialized references may be left unassigned. Every use either checks them for
        /// null or runs from a handler that is attached only after such a check.
        /// </summary>
        [SerializeField] private Button _iconToggleButton;
        [SerializeField] private Button _targetButton;
        [SerializeField] private Image _targetIconImage;

        private Toggle _facingToggle;
        private Toggle _autoscaleToggle;
        private Toggle _clockwiseToggle;
        /// <summary>
        /// This custom toggle is set without notify and is observed through its own ValueChanged
        /// event.
        /// </summary>
        private CustomToggleButton _beldashkaToggle;
        private TMP_Dropdown _flagListDropdown;
        private InputWithResetView _opacityInput;
        private TMP_InputField _heightInput;
        private TMP_InputField _objectSizeInput;
        private InputWithResetView _rotationSpeedInput;
        private AltitudeArrowControl _heightArrowControl;
        private AltitudeArrowControl _objectSizeArrowControl;
        private RotateAroundPointUI _yDegControl;

        /// <summary>
        /// The icon shows _rightSprite when clockwise and _leftSprite otherwise. Both sprites are
        /// loaded once in AwakeInternal.
        /// </summary>
        private Image _directionIcon;
        private Sprite _leftSprite;
        private Sprite _rightSprite;

        /// <summary>
        /// Object size is stored as a float and shown as a whole number of thousandths: an
        /// ObjectSize of 0.25 appears as 250, and typing 250 stores 0.25.
        /// </summary>
        public const float SizeMultiply = 1000f;

        public override event Action Changed;

        /// <summary>
        /// Typed view of CurrentData, valid once BeforeInit has assigned a MainData.
        /// </summary>
        private MainData Data => (MainData) CurrentData;

        protected override void AwakeInternal()
        {
            // FirstOrDefault leaves a field null when no child has that name, and passing true
            // includes inactive children. AfterInit and Unsubscribe skip any control that is null.
            var toggles = GetComponentsInChildren<Toggle>(true);
            _facingToggle =
                toggles.FirstOrDefault(x => x.name == "FacingToViewerFlagToggle");
            _autoscaleToggle = toggles.FirstOrDefault(x => x.name == "AutoscaleToggle");
            _clockwiseToggle =
                toggles.FirstOrDefault(x => x.name == "ClockwiseToggle");
            _beldashkaToggle =
                GetComponentsInChildren<CustomToggleButton>(true).FirstOrDefault(x => x.name == "BeldashkaToggle");
            _flagListDropdown =
                GetComponentsInChildren<TMP_Dropdown>(true).FirstOrDefault(x => x.name == "FlagList");
            _opacityInput =
                GetComponentsInChildren<InputWithResetView>(true).FirstOrDefault(x => x.name == "OpacityInput");
            _heightInput =
                GetComponentsInChildren<TMP_InputField>(true).FirstOrDefault(x => x.name == "HeightInput");
            _objectSizeInput =
                GetComponentsInChildren<TMP_InputField>(true).FirstOrDefault(x => x.name == "ObjectSizeInput");
            _rotationSpeedInput =
                GetComponentsInChildren<InputWithResetView>(true).FirstOrDefault(x => x.name == "RotationSpeedInput");
            _heightArrowControl =
                GetComponentsInChildren<AltitudeArrowControl>(true).FirstOrDefault(x => x.name == "HeightArrowControl");
            _objectSizeArrowControl =
                GetComponentsInChildren<AltitudeArrowControl>(true).FirstOrDefault(x =>
                    x.name == "ObjectSizeArrowControl");
            _yDegControl = GetComponentsInChildren<RotateAroundPointUI>(true).FirstOrDefault(x => x.name == "YDegControl");

            _directionIcon = GetComponentsInChildren<Image>(true).FirstOrDefault(x => x.name == "DirectionIcon");
            _leftSprite = Resources.Load<Sprite>("PNG_Sprites/Explorer/Icons/Arrow-Anti-Clockwise");
            _rightSprite = Resources.Load<Sprite>("PNG_Sprites/Explorer/Icons/Arrow-Clockwise");
        }

        protected override async Task BeforeInit()
        {
            // A blank or whitespace prefab id falls back to the default lookup that takes no
            // prefab id.
            if (!string.IsNullOrWhiteSpace(ObjectTable.PrefabId))
            {
                InitialData = await PropertiesDataStorage.GetDefaultData<MainData>(ObjectTable.PrefabId);
            }
            else
            {
                InitialData = await PropertiesDataStorage.GetDefaultData<MainData>();
            }

            // InitialData holds the defaults, while CurrentData is a fresh snapshot of the live
            // table.
            CurrentData = new MainData().UpdateFrom(PropertyTable);
        }

        protected override void AfterInit()
        {
            // Removing every earlier handler first means re-initializing never stacks listeners,
            // and the initial values set below reach none of this view's handlers.
            Unsubscribe();
            
            if (_targetButton != null)
            {
                _targetButton.onClick.AddListener(OnTargetButtonClicked);
            }
            if (_iconToggleButton != null)
            {
                // The icon button is clickable only while the icon is on. Clicking it turns the
                // icon off and disables the button until SetDefaultIcon runs or a later AfterInit
                // sees IsIconOn true.
                _iconToggleButton.interactable = Data.IsIconOn;
                _iconToggleButton.onClick.AddListener(OnIconToggleClicked);
            }

            if (_targetIconImage != null)
            {
                // Если isIconOn = true, показываем текущее изображение объекта (если оно есть)
                if (Data.IsIconOn && ObjectTable?.ImageData is { Length: > 0 })
                {
                    // The 2x2 size is only a starting size, since LoadImage resizes the texture to
                    // the decoded image. The sprite covers the whole texture with its pivot at the
                    // center.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(ObjectTable.ImageData);
                    _targetIconImage.sprite = Sprite.Create(
                        texture,
                        new Rect(0, 0, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f)
                    );
                    _targetIconImage.gameObject.SetActive(true);
                }
                else
                {
                    // With no icon bytes to show, the image element stays visible in an object
                    // context and is hidden in any other context.
                    if (Context is not ObjectContext)
                    {
                        _targetIconImage.gameObject.SetActive(false);   
                    }
                    else
                    {
                        _targetIconImage.gameObject.SetActive(true);   
                    }
                }
            }

            // Every close of the 3D browser runs SetDefaultIcon. Unsubscribe removes this
            // subscription before it is added again.
            Dispatcher.Default.Sub<Close3DBrowserMsg>(SetDefaultIcon);

            if (_facingToggle != null)
            {
                // Assigning isOn raises onValueChanged, but the handler is attached only
                // afterwards, so the initial value is not written back.
                _facingToggle.isOn = Data.FacingToViewerFlag;
                _facingToggle.onValueChanged.AddListener(OnFacingChanged);
            }
            if (_autoscaleToggle != null)
            {
                _autoscaleToggle.isOn = Data.Autoscale;
                _autoscaleToggle.onValueChanged.AddListener(OnAutoscaleChanged);
            }
            if (_clockwiseToggle != null)
            {
                _clockwiseToggle.isOn = Data.Clockwise;
                _clockwiseToggle.onValueChanged.AddListener(OnClockwiseChanged);
                // The isOn assignment above happens before OnClockwiseChanged is attached, so the
                // arrow icon is synced here directly.
                UpdateClockwiseIcon(Data.Clockwise);
            }
            if (_beldashkaToggle != null)
            {
                _beldashkaToggle.SetValueWithoutNotify(Data.Beldashka);
                _beldashkaToggle.ValueChanged += OnBeldashkaChanged;
            }
            if (_flagListDropdown != null)
            {
                // SetValueWithoutNotify keeps the initial index from reaching OnFlagListChanged,
                // which stores the dropdown index directly as FlagList.
                _flagListDropdown.SetValueWithoutNotify(Data.FlagList);
                _flagListDropdown.onValueChanged.AddListener(OnFlagListChanged);
            }
            if (_opacityInput != null)
            {
                // Opacity and rotation speed are written with the invariant culture to match the
                // invariant parse in their end-edit handlers.
                _opacityInput.Input.SetTextWithoutNotify(Data.Opacity.ToString(CultureInfo.InvariantCulture));
                // This binds to this class's ResetProperty, which also refreshes the snapshot and
                // raises Changed.
                _opacityInput.ResetClicked += ResetProperty;
                _opacityInput.Input.onEndEdit.AddListener(OnOpacityChanged);
            }
            if (_yDegControl != null)
            {
                // The Y rotation is negated on the way in and again on the way back: YDeg 30 sets
                // the control to -30, and dragging it to -45 stores YDeg 45.
                _yDegControl.SetAngle(-Data.YDeg, true);
                _yDegControl.OnAngleChanged += OnYDegChanged;
            }
            // Height and size are each edited through an arrow control and a text field that are
            // kept in step. Both must exist before either is wired, so their handlers use both
            // without null checks.
            if (_heightArrowControl != null && _heightInput != null)
            {
                // The cast truncates, so a stored height of 12.7 starts the arrow control at 12
                // while the text shows 12.7.
                _heightArrowControl.SetValue((int) Data.Height);
                _heightInput.SetTextWithoutNotify(Data.Height.ToString(CultureInfo.InvariantCulture));
                _heightArrowControl.OnValueChanged += OnHeightChanged;
                _heightInput.onEndEdit.AddListener(OnHeightInputChanged);
            }
            if (_objectSizeArrowControl != null && _objectSizeInput != null)
            {
                _objectSizeArrowControl.SetValue(Data.ObjectSize);
                // Rounding turns the size into thousandths for display: 0.2504 becomes 250.
                _objectSizeInput.SetTextWithoutNotify(Mathf.RoundToInt(Data.ObjectSize * SizeMultiply).ToString());
                _objectSizeArrowControl.OnFloatValueChanged += OnObjectSizeChanged;
                _objectSizeInput.onEndEdit.AddListener(OnObjectSizeInputChanged);
            }
            if (_rotationSpeedInput != null)
            {
                _rotationSpeedInput.Input.SetTextWithoutNotify(Data.RotationSpeed.ToString(CultureInfo.InvariantCulture));
                _rotationSpeedInput.ResetClicked += ResetProperty;
                _rotationSpeedInput.Input.onEndEdit.AddListener(OnRotationSpeedChanged);
            }
        }

        /// <summary>
        /// Reverses AfterInit's subscriptions one by one. The height and size controls are detached
        /// separately, so a lone arrow control or field is still handled. Unity listeners and C#
        /// events ignore removal of a handler that was never added, so this also works before the
        /// first AfterInit.
        /// </summary>
        private void Unsubscribe()
        {
            if (_targetButton != null)
            {
                _targetButton.onClick.RemoveListener(OnTargetButtonClicked);
            }
            if (_iconToggleButton != null)
            {
                _iconToggleButton.onClick.RemoveListener(OnIconToggleClicked);
            }

            Dispatcher.Default.Unsub<Close3DBrowserMsg>(SetDefaultIcon);
            
            if (_facingToggle != null)
            {
                _facingToggle.onValueChanged.RemoveListener(OnFacingChanged);
            }
            if (_autoscaleToggle != null)
            {
                _autoscaleToggle.onValueChanged.RemoveListener(OnAutoscaleChanged);
            }
            if (_clockwiseToggle != null)
            {
                _clockwiseToggle.onValueChanged.RemoveListener(OnClockwiseChanged);
            }
            if (_beldashkaToggle != null)
            {
                _beldashkaToggle.ValueChanged -= OnBeldashkaChanged;
            }
            if (_flagListDropdown != null)
            {
                _flagListDropdown.onValueChanged.RemoveListener(OnFlagListChanged);
            }
            if (_opacityInput != null)
            {
                _opacityInput.ResetClicked -= ResetProperty;
                _opacityInput.Input.onEndEdit.RemoveListener(OnOpacityChanged);
            }
            if (_yDegControl != null)
            {
                _yDegControl.OnAngleChanged -= OnYDegChanged;
            }
            if (_heightArrowControl != null)
            {
                _heightArrowControl.OnValueChanged -= OnHeightChanged;
            }
            if (_heightInput != null)
            {
                _heightInput.onEndEdit.RemoveListener(OnHeightInputChanged);
            }
            if (_objectSizeArrowControl != null)
            {
                _objectSizeArrowControl.OnFloatValueChanged -= OnObjectSizeChanged;
            }
            if (_objectSizeInput != null)
            {
                _objectSizeInput.onEndEdit.RemoveListener(OnObjectSizeInputChanged);
            }
            if (_rotationSpeedInput != null)
            {
                _rotationSpeedInput.ResetClicked -= ResetProperty;
                _rotationSpeedInput.Input.onEndEdit.RemoveListener(OnRotationSpeedChanged);
            }
        }

        /// <summary>
        /// Turns the icon off in the table, disables the button and hides the image. The icon comes
        /// back on only when SetDefaultIcon loads the default icon.
        /// </summary>
        private void OnIconToggleClicked()
        {
            PropertyTable.IsIconOn = false;
            _iconToggleButton.interactable = false;
            if (_targetIconImage != null)
            {
                _targetIconImage.gameObject.SetActive(false);
            }
            UpdateDataAndNotify();
        }

        /// <summary>
        /// Sends this view's Context with the open request. When the browser closes, SetDefaultIcon
        /// runs through the subscription made in AfterInit.
        /// </summary>
        private void OnTargetButtonClicked()
        {
            Dispatcher.Default.Pub(new Open3DBrowserMsg
            {
                Context = Context
            });
        }

        /// <summary>
        /// Downloads the default icon, shows it, stores its URL and bytes on the object table, and
        /// sets IsIconOn back to true. Because it is async void, callers cannot await it. If the
        /// download throws, the catch leaves the image and both tables unchanged.
        /// </summary>
        public async void SetDefaultIcon(Close3DBrowserMsg obj)
        {
            string defaultUrl =  "http://maps.google.com/mapfiles/kml/paddle/blu-circle.png";
            using (var webClient = new System.Net.WebClient())
            {
                try
                {
                    byte[] imageBytes = await webClient.DownloadDataTaskAsync(defaultUrl);

                    // Nothing changes unless bytes arrived and the image element exists. The
                    // object table is updated only when it is present, but the property table is
                    // updated in every case.
                    if (imageBytes != null && imageBytes.Length > 0 && _targetIconImage != null)
                    {
                        Texture2D texture = new Texture2D(2, 2);
                        texture.LoadImage(imageBytes);

                        _targetIconImage.sprite = Sprite.Create(
                            texture,
                            new Rect(0, 0, texture.width, texture.height),
                            new Vector2(0.5f, 0.5f)
                        );
                        _targetIconImage.gameObject.SetActive(true);

                        if (ObjectTable != null)
                        {
                            ObjectTable.ImageUrl = defaultUrl;
                            ObjectTable.ImageData = imageBytes;
                        }
                        PropertyTable.IsIconOn = true;
                        if (_iconToggleButton != null)
                        {
                            _iconToggleButton.interactable = true;
                        }
                        // UpdateDataAndNotify copies the restored IsIconOn into the snapshot and
                        // raises Changed.
                        UpdateDataAndNotify();
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Only this handler and OnFacingChanged return early before initialization. The other
        /// handlers still write to the table and refresh the snapshot, and only Changed waits for
        /// Inited.
        /// </summary>
        private void OnClockwiseChanged(bool value)
        {
            if (!Inited)
            {
                return;
            }
            PropertyTable.Clockwise = value;
            UpdateClockwiseIcon(value);
            UpdateDataAndNotify();
        }

        /// <summary>
        /// Called from AfterInit and OnClockwiseChanged so the arrow matches the toggle. A missing
        /// icon image leaves nothing to update.
        /// </summary>
        private void UpdateClockwiseIcon(bool clockwise)
        {
            if (_directionIcon == null)
            {
                return;
            }

            _directionIcon.sprite = clockwise ? _rightSprite : _leftSprite;
        }

        private void OnFacingChanged(bool value)
        {
            if (!Inited)
            {
                return;
            }
            PropertyTable.FacingToViewerFlag = value;
            UpdateDataAndNotify();
        }

        private void OnAutoscaleChanged(bool value)
        {
            // There is no Inited guard here, so the table and snapshot update even during
            // initialization while UpdateDataAndNotify holds back Changed.
            PropertyTable.Autoscale = value;
            UpdateDataAndNotify();
        }

        private void OnBeldashkaChanged(bool value)
        {
            PropertyTable.Beldashka = value;
            UpdateDataAndNotify();
        }

        private void OnFlagListChanged(int value)
        {
            PropertyTable.FlagList = value;
            UpdateDataAndNotify();
        }

        /// <summary>
        /// This runs when editing ends, not on each keystroke. Text that fails the invariant float
        /// parse, such as "0,5", is ignored, and the field keeps what was typed.
        /// </summary>
        private void OnOpacityChanged(string value)
        {
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatValue))
            {
                PropertyTable.Opacity = floatValue;
                UpdateDataAndNotify();
            }
        }

        private void OnYDegChanged(float angle)
        {
            PropertyTable.YDeg = -angle;
            UpdateDataAndNotify();
        }

        /// <summary>
        /// An arrow control change updates the table and mirrors the value into the text field
        /// without raising the field's events.
        /// </summary>
        private void OnHeightChanged(int value)
        {
            PropertyTable.Height = value;
            _heightInput.SetTextWithoutNotify(value.ToString());
            UpdateDataAndNotify();
        }

        private void OnHeightInputChanged(string value)
        {
            // int.TryParse accepts only whole numbers in the current culture, so "12.5" is
            // ignored.
            if (int.TryParse(value, out int intValue))
            {
                // The value that SetValue returns, not the typed one, is stored and shown, so the
                // table and the text agree with the arrow control.
                int clampedValue = _heightArrowControl.SetValue(intValue);
                PropertyTable.Height = clampedValue;
                _heightInput.SetTextWithoutNotify(clampedValue.ToString());
                UpdateDataAndNotify();
            }
        }

        /// <summary>
        /// Arrow changes arrive in display units: 250 stores a size of 0.25, and the field shows
        /// 250.
        /// </summary>
        private void OnObjectSizeChanged(int displayValue)
        {
            PropertyTable.ObjectSize = displayValue / SizeMultiply;
            _objectSizeInput.SetTextWithoutNotify(displayValue.ToString());
            UpdateDataAndNotify();
        }

        private void OnObjectSizeInputChanged(string value)
        {
            if (int.TryParse(value, out int intValue))
            {
                // The typed thousandths are turned into a size for the control, and its int return
                // is taken as the display value: typing 1500 passes 1.5, and if 1500 comes back
                // the stored size is 1.5.
                int clampedValue = _objectSizeArrowControl.SetValue(intValue / SizeMultiply);
                PropertyTable.ObjectSize = clampedValue / SizeMultiply;
                _objectSizeInput.SetTextWithoutNotify(clampedValue.ToString());
                UpdateDataAndNotify();
            }
        }

        /// <summary>
        /// This uses the same end-edit, invariant-culture parse as opacity. Invalid text leaves
        /// RotationSpeed unchanged.
        /// </summary>
        private void OnRotationSpeedChanged(string value)
        {
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatValue))
            {
                PropertyTable.RotationSpeed = floatValue;
                UpdateDataAndNotify();
            }
        }

        /// <summary>
        /// The snapshot is refreshed even before initialization so it tracks the table, but
        /// listeners hear Changed only after Inited.
        /// </summary>
        private void UpdateDataAndNotify()
        {
            CurrentData.UpdateFrom(PropertyTable);

            if (!Inited)
            {
                return;
            }
            Changed?.Invoke();
        }

        /// <summary>
        /// Hides the base method of the same signature, so the reset buttons wired in AfterInit
        /// also refresh the snapshot and raise Changed after the base reset has run.
        /// </summary>
        protected void ResetProperty(string propName, TMP_InputField input)
        {
            base.ResetProperty(propName, input);
            UpdateDataAndNotify();
        }
    }
}
