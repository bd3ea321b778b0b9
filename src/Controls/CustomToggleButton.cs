/*
 * Drives a Slider on the same GameObject as an animated on/off switch. Each click flips a 0/1
 * target and raises ValueChanged, and Update eases the slider toward that target every frame.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Controls
{
  public class CustomToggleButton : MonoBehaviour, IPointerClickHandler
  {
    private Slider _slider;

    private float _currentValue;
    private float _targetValue;

    public bool Value => _targetValue > 0;

    public event Action<bool> ValueChanged;

    private void Start()
    {
      _slider = gameObject.GetComponent<Slider>();
    }

    private void Update()
    {
      // At 100 fps (deltaTime 0.01 × 10) this covers a tenth of the remaining gap each frame, so
      // the slider eases in rather than jumping.
      _currentValue = Mathf.Lerp(_currentValue, _targetValue, Time.deltaTime * 10f);
      _slider.value = _currentValue;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      if (Value)
      {
        _targetValue = 0;
      }
      else
      {
        _targetValue = 1;
      }

      ValueChanged?.Invoke(Value);
    }

    /// <summary>
    /// Changes the target without raising ValueChanged, but the slider still animates to it.
    /// </summary>
    public void SetValueWithoutNotify(bool val)
    {
      _targetValue = val ? 1 : 0;
    }
  }
}
