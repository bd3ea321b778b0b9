/*
 * Displays RecorderMsgRequest messages with up to two buttons, open-file and close, and grows its
 * container when the text runs past a set line count. Show fills in the text, resets both buttons
 * and rebinds them from the request's ButtonResults, and starts a resize delayed by one frame. A
 * click hides the box, restores the default height and then executes the matching result on the
 * request.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RecorderBoxView : MonoBehaviour, IMessageBoxView
{
    [SerializeField] private GameObject root;
    [SerializeField] private RectTransform containerRect;
    [SerializeField] private TextMeshProUGUI text;
    
    [SerializeField] private Button openInFinderButton;
    [SerializeField] private Button closeButton;
    
    [Header("Auto Resize Settings")]
    [SerializeField] private int maxLinesBeforeExpand = 6;
    [SerializeField] private float defaultContainerHeight = 200f;
    [SerializeField] private float additionalLineHeight = 18f; // Высота одной строки
    
    private RecorderMsgRequest _currentRequest;
    private float _currentContainerHeight;
    
    private void Awake()
    {
        if (containerRect != null)
        {
            _currentContainerHeight = containerRect.sizeDelta.y;
            // The container's actual height at Awake replaces the serialized default, so the
            // inspector value only matters when containerRect is unassigned.
            defaultContainerHeight = _currentContainerHeight;
        }
    }

    public void Show(BaseMessageRequest request)
    {
        _currentRequest = request as RecorderMsgRequest;
        // Other request types are ignored and the box stays hidden.
        if (_currentRequest == null) return;
        
        // Set content
        if (text != null)
            text.text = _currentRequest.Text;
        
        // The resize waits one frame so the text assigned above is laid out before its lines are
        // counted.
        StartCoroutine(AdjustContainerHeightCoroutine());
        
        // Setup buttons
        openInFinderButton.gameObject.SetActive(false);
        closeButton.gameObject.SetActive(false);
        
        // Listeners are cleared before rebinding so that repeated Show calls do not stack
        // callbacks.
        openInFinderButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        
        // Only OpenFile and Close map to buttons here; a request with neither, such as one given
        // the Ok fallback, shows no button.
        if (_currentRequest.ButtonResults.Contains(MessageResult.OpenFile))
        {
            openInFinderButton.gameObject.SetActive(true);
            openInFinderButton.onClick.AddListener(() => OnButtonClick(MessageResult.OpenFile));
        }
    
        if (_currentRequest.ButtonResults.Contains(MessageResult.Close))
        {
            closeButton.gameObject.SetActive(true);
            closeButton.onClick.AddListener(() => OnButtonClick(MessageResult.Close));
        }
        
        root.SetActive(true);
    }
    
    private void OnButtonClick(MessageResult result)
    {
        // Hiding comes first, so if executing the result opens this view again, it is not hidden
        // afterwards.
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
        
        openInFinderButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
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
        // Example with the defaults: 9 lines against maxLinesBeforeExpand 6 give 3 extra lines, so
        // 200 + 3 × 18 = 254.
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
        if (text == null || string.IsNullOrEmpty(text.text))
            return 1;
        
        // Takes the largest of three estimates: newline-separated lines, preferredHeight divided
        // by fontSize + 4, and TextMeshPro's laid-out line count. For fontSize 14 and
        // preferredHeight 90, 90 / 18 = 5 lines, which beats a text with 3 newlines (4 lines).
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
        
            // Безопасная проверка textInfo только если он доступен
            if (text.textInfo != null)
            {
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
        
            // Capped at 50 lines, so the container grows by at most (50 − maxLinesBeforeExpand)
            // extra lines.
            return Mathf.Clamp(lineCount, 1, 50);
        }
        catch (System.Exception ex)
        {
            // Any failure yields 1, which keeps the default height.
            Debug.LogError($"Error calculating line count: {ex.Message}");
            return 1; // Fallback
        }
    }
}
