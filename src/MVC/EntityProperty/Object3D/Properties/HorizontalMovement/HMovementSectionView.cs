/*
 * Edits an object's horizontal movement speed through one input field that has a reset button.
 * BeforeInit loads the prefab defaults and a snapshot of the property table. AfterInit writes the
 * stored speed into the field and attaches the handlers. After initialization, each edit that
 * parses updates the table, refreshes the snapshot and raises Changed.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using MVC.EntityProperty.Object3D.Shared;
using TMPro;
using UnityEngine.UI;

namespace MVC.EntityProperty.Object3D.Properties.HorizontalMovement
{
    public class HMovementSectionView : SectionViewBase
    {
        private InputWithResetView _speedInput;
        private Toggle _keepHeightToggle;
        private Toggle _onlyInsideSeaToggle;
        private Toggle _avoidLargeTerrainElevationToggle;

        public override event Action Changed;

        protected override void AwakeInternal()
        {
            _speedInput = GetComponentInChildren<InputWithResetView>(true);
        }

        protected override async Task BeforeInit()
        {
            InitialData = await PropertiesDataStorage.GetDefaultData<HMovementData>(
                ObjectTable.PrefabId
            );
            CurrentData = new HMovementData().UpdateFrom(PropertyTable);
        }

        protected override void AfterInit()
        {
            // Clearing the listeners and the reset subscription first keeps repeated AfterInit
            // calls from stacking handlers.
            _speedInput.Input.onValueChanged.RemoveAllListeners();
            _speedInput.ResetClicked -= ResetProperty;

            // Setting the text without notify means showing the stored speed triggers no write
            // back. The invariant culture makes the decimal separator match the parse in
            // OnSpeedValueChanged.
            _speedInput.Input.SetTextWithoutNotify(
                PropertyTable.HMovementSpeed.ToString(CultureInfo.InvariantCulture)
            );

            _speedInput.Input.onValueChanged.AddListener(OnSpeedValueChanged);
            _speedInput.ResetClicked += ResetProperty;
        }


        private void OnSpeedValueChanged(string text)
        {
            if (!Inited)
            {
                return;
            }
            
            // This runs on every keystroke, so partial text such as "" or "-" fails to parse and
            // the table keeps its last valid speed.
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatValue))
            {
                PropertyTable.HMovementSpeed = floatValue;
                UpdateDataAndNotify();
            }
        }

        private void UpdateDataAndNotify()
        {
            if (!Inited)
            {
                return;
            }
            CurrentData.UpdateFrom(PropertyTable);
            Changed?.Invoke();
        }
    }
}
