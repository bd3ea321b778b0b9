/*
 * Binds two rotation controls, found by child name, to an object's X and Z rotation. BeforeInit
 * loads the prefab defaults and a snapshot of the property table. AfterInit shows that snapshot in
 * the controls. After that, each angle change writes both angles back, refreshes the snapshot and
 * raises Changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using MVC.EntityProperty.Object3D.Shared;
using UnityEngine;

namespace MVC.EntityProperty.Object3D.Properties.Axis
{
    public class AxisSectionView : SectionViewBase
    {
        private RotateAroundPointUI _xRotationCtrl;
        private RotateAroundPointUI _zRotationCtrl;

        public override event Action Changed;

        private AxisData Data => (AxisData) CurrentData;

        protected override void AwakeInternal()
        {
            // Single throws unless exactly one child control has each name.
            _xRotationCtrl = GetComponentsInChildren<RotateAroundPointUI>().Single(x => x.name == "XDeg");
            _zRotationCtrl = GetComponentsInChildren<RotateAroundPointUI>().Single(x => x.name == "ZDeg");
        }

        protected override async Task BeforeInit()
        {
            InitialData = await PropertiesDataStorage.GetDefaultData<AxisData>(ObjectTable.PrefabId);
            CurrentData = new AxisData().UpdateFrom(PropertyTable);
        }

        protected override void AfterInit()
        {
            // With the handlers detached, any angle event raised by SetAngle reaches no handler,
            // and repeated AfterInit calls never attach a handler twice.
            _xRotationCtrl.OnAngleChanged -= OnAngleChanged;
            _zRotationCtrl.OnAngleChanged -= OnAngleChanged;

            // The X control is offset by 90 and OnAngleChanged subtracts it back: XDeg 0 shows as
            // 90, and a control angle of 120 stores XDeg 30.
            _xRotationCtrl.SetAngle(Data.XDeg + 90, true);
            _zRotationCtrl.SetAngle(Data.ZDeg, true);

            _xRotationCtrl.OnAngleChanged += OnAngleChanged;
            _zRotationCtrl.OnAngleChanged += OnAngleChanged;
        }

        private void OnAngleChanged(float obj)
        {
            if (!Inited)
            {
                return;
            }
            // The handler ignores its argument and rereads both controls, so moving either one
            // rewrites both angles in the table.
            PropertyTable.RotationXDeg = _xRotationCtrl.Angle - 90;
            PropertyTable.RotationZDeg = _zRotationCtrl.Angle;

            CurrentData.UpdateFrom(PropertyTable);

            Changed?.Invoke();
        }
    }
}
