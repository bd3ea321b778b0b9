/*
 * Orbits the ArcGIS camera around a target on a horizontal circle at the camera's starting
 * altitude. SetInitData must run first: it resolves the target's geographic point, stores the
 * camera altitude, and measures the horizontal radius and starting azimuth from the world offset
 * between camera and target. Rotate then advances that azimuth, converts the circle offset in
 * meters to longitude and latitude degrees, moves the camera's HPTransform there and aims it at
 * the target.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using UnityEngine;
using Unity.Mathematics;
using quaternion = Unity.Mathematics.quaternion;

public class CameraOperator
{
    private ArcGISPoint _targetGeo;
    private double _initialCamAltitude;
    private double _horizontalDistance;
    private double _currentAzimuth;
    private bool _initialized;
    private ArcGISMapComponent _map;
    public void SetInitData(GameObject target)
    {
        _map = Object.FindObjectOfType<ArcGISMapComponent>();
        var camera = Object.FindObjectOfType<ArcGISCameraComponent>();
        
        if (_map == null || camera == null)
        {
            Debug.LogError("ArcGIS components not found");
            return;
        }

        // Получаем HPTransform камеры (ищем на самой камере)
        var camTransform = camera.GetComponent<HPTransform>();
        // Returns without logging and leaves _initialized unchanged.
        if (camTransform == null)
        {
            return;
        }

        var targetLocation = target.GetComponent<ArcGISLocationComponent>();
            
        if (targetLocation != null)
        {
            _targetGeo = targetLocation.Position;
        }
        else
        {
            // Without an ArcGISLocationComponent, the Unity transform position is passed straight
            // to WorldToGeographic as a world coordinate.
            _targetGeo = _map.View.WorldToGeographic(
                new double3(target.transform.position.x, target.transform.position.y, target.transform.position.z));
        }

        // Сохраняем начальные параметры
        var camPositionUniverse = camTransform.UniversePosition;
        var camGeo = _map.View.WorldToGeographic(camPositionUniverse);
        
        _initialCamAltitude = camGeo.Z;
        
        var targetUniversePos = _map.View.GeographicToWorld(_targetGeo);
        var delta = camPositionUniverse - targetUniversePos;
        
        // The height difference is dropped, so radius and azimuth are measured in the world X–Z
        // plane, with azimuth counted from +X toward +Z.
        _horizontalDistance = math.length(new double3(delta.x, 0, delta.z));
        _currentAzimuth = math.atan2(delta.z, delta.x);
        
        _initialized = true;
    }

    public void Rotate(float angleDegrees)
    {
        if (!_initialized)
        {
            Debug.LogError("Call SetInitData first!");
            return;
        }

        // Добавляем угол (в радианах)
        _currentAzimuth += angleDegrees * Mathf.Deg2Rad;

        // Вычисляем смещение в метрах
        var offsetX = _horizontalDistance * math.cos(_currentAzimuth);
        // Example: a radius of 1000 m at azimuth 0, rotated by 90, gives azimuth π/2, so offsetX ≈
        // 0 and offsetZ = 1000.
        var offsetZ = _horizontalDistance * math.sin(_currentAzimuth);

        // Конвертируем метры в градусы
        var basePoint = _targetGeo;
    
        // Конвертация метров в градусы (упрощенная формула)
        const double metersPerDegree = 111320.0; // 1 градус ≈ 111.32 км на экваторе
        var latRad = basePoint.Y * Mathf.Deg2Rad;
        var metersPerDegLat = metersPerDegree;
        // Longitude degrees shrink by cos(latitude); near ±90° this approaches zero and the
        // longitude offset grows without bound.
        var metersPerDegLon = metersPerDegree * math.cos(latRad); // Долгота сжимается с широтой
    
        // Рассчитываем новые координаты в градусах
        var latOffset = offsetZ / metersPerDegLat;
        // At latitude 60°, metersPerDegLon = 111320 × 0.5 = 55660, while offsetZ = 1000 m gives
        // latOffset ≈ 0.00898°.
        var lonOffset = offsetX / metersPerDegLon;
    
        var newLat = basePoint.Y + latOffset;

        // Создаем новую позицию камеры
        var newCamGeo = new ArcGISPoint(
            basePoint.X + lonOffset,
            newLat,
            _initialCamAltitude
        );

        // Конвертируем в мировые координаты
        var newCamPositionUniverse = _map.View.GeographicToWorld(newCamGeo);
        // The camera is looked up again on every call; if it or its HPTransform is missing, the
        // call returns after the azimuth has already advanced.
        var camera = Object.FindObjectOfType<ArcGISCameraComponent>();
        if (camera == null)
        {
            return;
        }
        
        var camTransform = camera.GetComponent<HPTransform>();
        if (camTransform == null)
        {
            return;
        }
        
        camTransform.UniversePosition = newCamPositionUniverse;

        // Поворачиваем камеру к цели
        var lookDir = math.normalize(
            _map.View.GeographicToWorld(_targetGeo) - newCamPositionUniverse
        );
        // Up is the direction from the world origin to the new camera position.
        var upDir = math.normalize(newCamPositionUniverse);
        var newRotation = quaternion.LookRotation((float3)lookDir, (float3)upDir);
        
        camTransform.UniverseRotation = newRotation;
    }
}
