/*
 * Shows general system messages with a type label, body text and up to ten result buttons, and
 * resizes the container to fit the text. Awake pairs each MessageResult with its serialized button
 * and binds the click handlers once. Show hides every button, reveals those listed in a
 * SystemMsgRequest's ButtonResults and starts a resize delayed by one frame. A click hides the
 * box, restores the default height, clears the static IsMessageBoxEnabled flag and then executes
 * the result on the current request.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SystemBoxView : MonoBehaviour,IMessageBoxView
    {
        [SerializeField] private GameObject root;
        [SerializeField] private RectTransform containerRect;
        
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private TextMeshProUGUI text;

        [SerializeField] private Button yesBtn;
        [SerializeField] private Button noBtn;

        [SerializeField] private Button okBtn;
        [SerializeField] private Button cancelBtn;
        [SerializeField] private Button closeBtn;

        [SerializeField] private Button continueBtn;
        [SerializeField] private Button continueAnywayBtn;
        [SerializeField] private Button exitBtn;
        [SerializeField] private Button retryBtn;
        [SerializeField] private Button downloadBtn;
        
        [Header("Auto Resize Settings")]
        [SerializeField] private int maxLinesBeforeExpand = 6;
        [SerializeField] private float defaultContainerHeight = 200f;
        [SerializeField] private float lineHeight = 20f;
        [SerializeField] private float additionalLineHeight = 18f; // Высота одной строки
        
        /// <summary>
        /// Static and shared by every instance: Show sets it and Close clears it, so with several
        /// views the last call wins.
        /// </summary>
        public static bool IsMessageBoxEnabled;
        
        /// <summary>
        /// Filled in Awake; every button field must be assigned, because Awake adds a listener to
        /// each one without a null check.
        /// </summary>
        private readonly Dictionary<MessageResult, Button> _buttonMap = new();
        private BaseMessageRequest _currentRequest;
        private float _currentContainerHeight;
        
        private void Awake()
        {
            _buttonMap[MessageResult.Yes] = yesBtn;
            _buttonMap[MessageResult.No] = noBtn;
            _buttonMap[MessageResult.Ok] = okBtn;
            _buttonMap[MessageResult.Cancel] = cancelBtn;
            _buttonMap[MessageResult.Close] = closeBtn;
            _buttonMap[MessageResult.Continue] = continueBtn;
            _buttonMap[MessageResult.ContinueAnyway] = continueAnywayBtn;
            _buttonMap[MessageResult.Exit] = exitBtn;
            _buttonMap[MessageResult.Retry] = retryBtn;
            _buttonMap[MessageResult.Download] = downloadBtn;

            // Назначаем события
            yesBtn.onClick.AddListener(() => OnButtonClick(MessageResult.Yes));
            noBtn.onClick.AddListener(() => OnButtonClick(MessageResult.No));
            okBtn.onClick.AddListener(() => OnButtonClick(MessageResult.Ok));
            cancelBtn.onClick.AddListener(() => OnButtonClick(MessageResult.Cancel));
            closeBtn.onClick.AddListener(() => OnButtonClick(MessageResult.Close));
            continueBtn.onClick.AddListener(() => OnButtonClick(MessageResult.Continue));
            continueAnywayBtn.onClick.AddListener(() => OnButtonClick(MessageResult.ContinueAnyway));
            exitBtn.onClick.AddListener(() => OnButtonClick(MessageResult.Exit));
            retryBtn.onClick.AddListener(() => OnButtonClick(MessageResult.Retry));
            downloadBtn.onClick.AddListener(() => OnButtonClick(MessageResult.Download));
        
            // Запоминаем начальную высоту
            if (containerRect != null)
            {
                _currentContainerHeight = containerRect.sizeDelta.y;
                // The container's actual height replaces the serialized default.
                defaultContainerHeight = _currentContainerHeight;
            }
        }
        
        private void Start()
        {
            // Принудительно обновляем меш текста
            if (text != null) text.ForceMeshUpdate();
        }

        public void Show(BaseMessageRequest request)
        {
            _currentRequest = request;

            // The label is optional, but text must be assigned because its content is set without
            // a check.
            if(label != null)
                label.text = GetMessageTypeLabel(request.Type);
            text.text = request.Text;
            
            // Waits one frame so the new text is laid out before its lines are counted.
            StartCoroutine(AdjustContainerHeightCoroutine());

            // Показать только нужные кнопки
            foreach (var btn in _buttonMap.Values)
                btn.gameObject.SetActive(false);

            // Only a SystemMsgRequest can reveal buttons; other request types open with every
            // button hidden, and results without a mapped button are skipped.
            if (request is SystemMsgRequest systemRequest)
            {
                foreach (var result in systemRequest.ButtonResults)
                {
                    if (_buttonMap.TryGetValue(result, out var btn))
                    {
                        btn.gameObject.SetActive(true);
                    }
                }
            }
            
            root.SetActive(true);
            IsMessageBoxEnabled = true;
        }

        private void OnButtonClick(MessageResult result)
        {
            // Because the box closes first, it is already hidden and IsMessageBoxEnabled is
            // already false when the result's handling runs.
            Close();
            _currentRequest?.ExecuteResult(result);
        }
        
        private void Close()
        {
            root.SetActive(false);
            if (containerRect != null)
            {
                var size = containerRect.sizeDelta;
                size.y = defaultContainerHeight;
                containerRect.sizeDelta = size;
            }
            IsMessageBoxEnabled = false;
        }
        
        /// <summary>
        /// Maps the message type to header text; any unlisted type shows "Message".
        /// </summary>
        private string GetMessageTypeLabel(MessageType type)
        {
            return type switch
            {
                MessageType.Info => "Information",
                MessageType.Warning => "Warning",
                MessageType.Error => "Error",
                MessageType.FatalError => "Fatal Error",
                _ => "Message"
            };
        }
        
        private System.Collections.IEnumerator AdjustContainerHeightCoroutine()
        {
            yield return null;
            AdjustContainerHeight();
        }

        private void AdjustContainerHeight()
        {
            if (containerRect == null || text == null)
                return;
            
            var lineCount = GetLineCountSafe();
            
            float containerHeight;
            // Example: 10 lines with a threshold of 6 and 18 per extra line give the default
            // height + 72.
            if (lineCount <= maxLinesBeforeExpand)
            {
                containerHeight = defaultContainerHeight;
            }
            else
            {
                var additionalLines = lineCount - maxLinesBeforeExpand;
                containerHeight = defaultContainerHeight + (additionalLines * additionalLineHeight);
            }
            
            var size = containerRect.sizeDelta;
            size.y = containerHeight;
            containerRect.sizeDelta = size;
        }
        
        // version with check to prevent exception
        private int GetLineCountSafe()
        {
            // Empty or missing text counts as one line.
            if (text == null || string.IsNullOrEmpty(text.text))
                return 1;
            
            // Takes the maximum of the newline count, preferredHeight over fontSize + 4, and the
            // laid-out line count. For example, two lines of text with fontSize 16 and
            // preferredHeight 40 give max(2, ceil(40 / 20) = 2) = 2.
            try
            {
                // Метод 1: Подсчет по переносам текста в коде
                var codeLines = text.text.Split('\n').Length;
            
                // Принудительное обновление canvas (без rebuild)
                Canvas.ForceUpdateCanvases();
            
                // Метод 2: Расчет по preferredHeight (альтернативный метод)
                var preferredLines = text.preferredHeight / (text.fontSize + 4f); // line spacing
            
                // Берем максимальное значение из всех методов
                var lineCount = Mathf.Max(codeLines, Mathf.CeilToInt(preferredLines));
            
                // Безопасная проверка textInfo
                if (text.textInfo != null)
                {
                    // An error while reading the laid-out line count only logs a warning, and the
                    // other two estimates are kept.
                    try
                    {
                        text.ForceMeshUpdate(false, false); // false = не принудительная перестройка
                        if (text.textInfo.lineCount > 0)
                        {
                            lineCount = Mathf.Max(lineCount, text.textInfo.lineCount);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogWarning($"Error accessing textInfo: {ex.Message}");
                    }
                }
            
                // The result is clamped to the range 1–50.
                return Mathf.Clamp(lineCount, 1, 50);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Error calculating line count: {ex.Message}");
                // Any other failure falls back to one line, which means the default height.
                return 1; // Fallback
            }
        }
    }
