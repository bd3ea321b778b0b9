/*
 * Edits an object's animation settings through a toggle and a speed field with a reset button.
 * BeforeInit loads the prefab's default data as InitialData and builds CurrentData from
 * PropertyTable. AfterInit fills the controls and wires the handlers. Each edit writes
 * PropertyTable, refreshes CurrentData from it, and raises Changed.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using MVC.EntityProperty.Object3D.Shared;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MVC.EntityProperty.Object3D.Properties.Animation
{
  public sealed class AnimationSectionView : SectionViewBase
  {
    private Toggle _toggle;
    private InputWithResetView _speedInput;

    /// <summary>
    /// Valid only once BeforeInit has set CurrentData to an AnimationData; any other type makes the
    /// cast throw.
    /// </summary>
    private AnimationData Data => (AnimationData)CurrentData;

    public override event Action Changed;

    protected override void AwakeInternal()
    {
      // Passing true includes inactive children, so the controls are found even while the section
      // is hidden.
      _toggle = GetComponentInChildren<Toggle>(true);
      _speedInput = GetComponentInChildren<InputWithResetView>(true);
    }

    protected override async Task BeforeInit()
    {
      InitialData = await PropertiesDataStorage.GetDefaultData<AnimationData>(ObjectTable.PrefabId);
      CurrentData = new AnimationData().UpdateFrom(PropertyTable);
    }

    protected override void AfterInit()
    {
      // Remove event listeners first to prevent duplication
      _speedInput.Input.onValueChanged.RemoveAllListeners();
      // RemoveAllListeners drops only listeners added from code; ones set in the Inspector stay.
      _toggle.onValueChanged.RemoveAllListeners();
      _speedInput.ResetClicked -= ResetProperty;

      // The WithoutNotify setters keep this fill-in from calling OnToggleChanged or
      // OnSpeedChanged, which would write back to PropertyTable.
      _toggle.SetIsOnWithoutNotify(Data.Enabled);
      // Invariant culture writes '.' as the decimal point to match the invariant parse in
      // OnSpeedChanged, so 0.125 shows as "12.5".
      _speedInput.Input.SetTextWithoutNotify((Data.Speed * 100).ToString(CultureInfo.InvariantCulture));
      
      _speedInput.Input.onValueChanged.AddListener(OnSpeedChanged);
      _toggle.onValueChanged.AddListener(OnToggleChanged);
      _speedInput.ResetClicked += ResetProperty;
    }

    private void OnToggleChanged(bool isOn)
    {
      if (!Inited)
        return;

      PropertyTable.AnimationEnabled = isOn;
      // Random start is tied to the toggle: both flags always get the same value, and there is no
      // separate control for it.
      PropertyTable.AnimationRandomStart = isOn;
      CurrentData.UpdateFrom(PropertyTable);
      Changed?.Invoke();
    }

    private void OnSpeedChanged(string text)
    {
      if (!Inited)
        return;

      // Reverses the ×100 from AfterInit, so "75" becomes 0.75. Text that is not a number (empty,
      // "-", "abc") leaves the stored speed as it is.
      if (!float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var speed))
        return;
      PropertyTable.AnimationSpeed = speed / 100f;
      
      // Refreshes CurrentData before Changed fires so listeners read the new speed.
      CurrentData.UpdateFrom(PropertyTable);
      Changed?.Invoke();
    }
  }
}
