using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using UnityEngine;

namespace MVC.EntityProperty.Object3D.Movement
{
    /// <summary>
    /// Turns the object about its vertical axis at RotationSpeed degrees a second, clockwise seen
    /// from above when Clockwise is set, and keeps it at Height above its point; paused while the
    /// object is dragged.
    /// </summary>
    public class ArcGisObjectMovement2 : MonoBehaviour
    {
        private PropertyObjectTable _properties;
        private bool _dragging;

        public void Init(PropertyObjectTable properties) => _properties = properties;

        public void SetDragging(bool dragging) => _dragging = dragging;

        private void Update()
        {
            if (_properties == null || _dragging)
            {
                return;
            }
            transform.Rotate(0, (_properties.Clockwise ? 1 : -1) * _properties.RotationSpeed * Time.deltaTime, 0);
            var location = GetComponent<ArcGISLocationComponent>();
            var at = location.Position;
            if (at.Z != _properties.Height)
            {
                location.Position = new ArcGISPoint(at.X, at.Y, _properties.Height, at.SpatialReference);
            }
        }
    }
}
