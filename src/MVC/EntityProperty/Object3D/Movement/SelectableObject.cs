using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MVC.EntityProperty.Object3D.Movement
{
    public class SelectableObject : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDraggable
    {
        public event Action OnPointerDownEvent;
        public event Action OnPointerUpEvent;

        public void OnPointerDown(PointerEventData eventData) => OnPointerDownEvent?.Invoke();

        public void OnPointerUp(PointerEventData eventData) => OnPointerUpEvent?.Invoke();
    }
}
