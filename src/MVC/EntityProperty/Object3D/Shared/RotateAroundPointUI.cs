using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MVC.EntityProperty.Object3D.Shared
{
    /// <summary>
    /// An angle dial: dragging sets Angle to the pointer's angle around the control, in degrees
    /// counter-clockwise from the right.
    /// </summary>
    public class RotateAroundPointUI : MonoBehaviour, IDragHandler
    {
        public float Angle { get; private set; }

        public event Action<float> OnAngleChanged;

        public void SetAngle(float angle, bool withoutNotify)
        {
            Angle = angle;
            if (!withoutNotify)
            {
                OnAngleChanged?.Invoke(angle);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            var center = transform.position;
            SetAngle(Mathf.Atan2(eventData.position.y - center.y, eventData.position.x - center.x) * Mathf.Rad2Deg, false);
        }
    }
}
