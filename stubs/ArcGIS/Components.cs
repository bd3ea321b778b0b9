// Stand-in for the ArcGIS Maps SDK's Unity components (map, view, location, camera, HPFramework), written for this project's scripts.
using System;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.Map;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    /// <summary>World = engine space: metres east (x), up (y), north (z) from OriginPosition. Its ground (y = 0) answers raycasts.</summary>
    public class ArcGISMapComponent : MonoBehaviour
    {
        public ArcGISMapComponent()
        {
            Map.FallbackKey = () => APIKey;
            View = new Esri.GameEngine.View.ArcGISView(this);
        }

        public ArcGISPoint OriginPosition { get; set; } = new ArcGISPoint(0, 0, 0, new ArcGISSpatialReference(4326));
        public string APIKey { get; set; }
        public ArcGISMap Map { get; } = new ArcGISMap();
        public Esri.GameEngine.View.ArcGISView View { get; }

        public ArcGISPoint EngineToGeographic(Vector3 position) => View.WorldToGeographic(new double3(position.x, position.y, position.z));

        private void Awake() => gameObject.AddComponent<ArcGISGroundCollider>();
    }

    /// <summary>The stand-in's own: the map's ground plane y = 0, hit only in front of the ray.</summary>
    public class ArcGISGroundCollider : Collider
    {
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var t = -ray.origin.y / ray.direction.y;
            if (ray.direction.y == 0 || t < 0 || t > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t }; // Physics sets collider
            return true;
        }
    }

    public class ArcGISLocationComponent : MonoBehaviour
    {
        private ArcGISPoint _position;

        public ArcGISPoint Position
        {
            get => _position;
            set
            {
                _position = value;
                var map = FindObjectOfType<ArcGISMapComponent>();
                if (map == null || value == null) return;
                var world = map.View.GeographicToWorld(value);
                var hp = GetComponent<HPTransform>();
                if (hp != null) hp.UniversePosition = world;
                else transform.position = new Vector3((float)world.x, (float)world.y, (float)world.z);
            }
        }
    }

    /// <summary>
    /// This stub's body is empty and does nothing. The SDK's camera component keeps the Unity
    /// camera in step with the map's view.
    /// </summary>
    public class ArcGISCameraComponent : MonoBehaviour { }
}

namespace Esri.GameEngine.View
{
    public class ArcGISView
    {
        /// <summary>
        /// This stub uses a flat approximation, with 111320 m per degree and longitude scaled by
        /// the cosine of the origin's latitude. The SDK instead projects through the scene's
        /// spatial reference.
        /// </summary>
        private const double MetresPerDegree = 111320;
        private readonly ArcGISMapComponent _map;

        internal ArcGISView(ArcGISMapComponent map) => _map = map;

        private ArcGISPoint Origin => _map.OriginPosition;
        private double MetresPerDegreeLon => MetresPerDegree * Math.Cos(Origin.Y * Math.PI / 180);

        public ArcGISPoint WorldToGeographic(double3 world) => new ArcGISPoint(
            Origin.X + world.x / MetresPerDegreeLon, Origin.Y + world.z / MetresPerDegree, Origin.Z + world.y, new ArcGISSpatialReference(4326));

        public double3 GeographicToWorld(ArcGISPoint point) => new double3(
            (point.X - Origin.X) * MetresPerDegreeLon, point.Z - Origin.Z, (point.Y - Origin.Y) * MetresPerDegree);
    }
}

namespace Esri.HPFramework
{
    /// <summary>Universe space is world space here; the GameObject's transform follows.</summary>
    public class HPTransform : MonoBehaviour
    {
        public double3 UniversePosition
        {
            get => new double3(transform.position.x, transform.position.y, transform.position.z);
            set => transform.position = new Vector3((float)value.x, (float)value.y, (float)value.z);
        }

        public quaternion UniverseRotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }
    }
}

namespace Esri.ArcGISMapsSDK.Samples.Components
{
    public class ArcGISCameraMovementComponent : MonoBehaviour
    {
        public bool IsCameraMovementLocked { get; private set; }

        public void SetCameraMovementLocked(bool locked) => IsCameraMovementLocked = locked;
    }
}
