using System;
using TMPro;
using UnityEngine;

namespace AspectRatio
{
  public enum AspectRatio
  {
    Ratio16x9,
    Ratio9x16,
    Ratio1x1,
    Ratio4x3,
    Ratio21x9
  }

  /// <summary>
  /// A dropdown of the ratios, in the enum's order: choosing option i raises OnAspectRatioChanged with ratio i.
  /// </summary>
  public class AspectRatioView : MonoBehaviour
  {
    private TMP_Dropdown _dropdown;

    public event Action<AspectRatio> OnAspectRatioChanged;

    private void Awake()
    {
      _dropdown = GetComponentInChildren<TMP_Dropdown>(true);
      _dropdown.onValueChanged.AddListener(index => OnAspectRatioChanged?.Invoke((AspectRatio)index));
    }
  }
}
