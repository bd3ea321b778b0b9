/*
 * Lets the user drag a scene object across the map with the mouse while it keeps its original
 * height. Init caches scene services, and Enable hooks pointer down/up on the context's object
 * when it is IDraggable. Pointer-down records the start position and the cursor offset and locks
 * the camera. Update then moves the object to the cursor ground point plus that offset each frame.
 * Pointer-up unlocks the camera and reports the context only if the object moved; Disable unhooks
 * and ends any drag.
 */
using System;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using UnityEngine;

namespace MVC.EntityProperty.Object3D.Movement
{
  public class SceneObjectDragController : MonoBehaviour
  {
    private IEntityClipContext _currentContext;
    private SelectableObject _currentSelectableObject;
    private SceneEntitiesController _sceneEntitiesController;
    private ArcGISCameraMovementComponent _arcGISCameraMovement;

    private Camera _camera;
    private ArcGISMapComponent _map;
    private bool _isDragging = false;
    /// <summary>
    /// Object position minus the cursor's ground hit in map X/Y, taken at pointer-down so the
    /// grabbed point stays under the cursor instead of the object jumping to it.
    /// </summary>
    private Vector2 _geoOffset; 
    /// <summary>
    /// Position at pointer-down. Its Z is reused as the height for every move, and it is the
    /// baseline for the moved-or-not test on pointer-up.
    /// </summary>
    private ArcGISPoint _originalPosition;
    private HPTransform _hpTransform;
    private ArcGisObjectMovement2 _levitation;
    private ArcGISPoint _lastGroundPoint;

    /// <summary>
    /// Invokes when the drag operation starts or ends.
    /// </summary>
    public Action<IEntityContext> OnEntityContextChanged { get; set; }

    /// <summary>
    /// Must run before Enable and before any drag, since Enable uses _sceneEntitiesController and
    /// the drag handlers use _camera, _map and _arcGISCameraMovement.
    /// </summary>
    public void Init()
    {
      _sceneEntitiesController = FindObjectOfType<SceneEntitiesController>();
      _camera = Camera.main;
      _map = FindObjectOfType<ArcGISMapComponent>();
      _arcGISCameraMovement = FindObjectOfType<ArcGISCameraMovementComponent>();
    }

    public void Enable(IEntityClipContext context)
    {
      _currentContext = context;

      // Looks the object up by the context table's EventTableId, Id and the context's concrete
      // type. On a miss the context stays stored but nothing is subscribed.
      var targetObj = _sceneEntitiesController.GetObjectById(_currentContext.Table.EventTableId, _currentContext.Table.Id, context.GetType());
      if (targetObj == null)
      {
        return;
      }

      _currentSelectableObject = targetObj.GetComponent<SelectableObject>();
      // A null component also fails this pattern. Non-draggable objects stay stored but get no
      // handlers, so pointer events never start a drag for them.
      if (_currentSelectableObject is not IDraggable)
      {
        return;
      }

      _currentSelectableObject.OnPointerDownEvent += OnDragDown;
      _currentSelectableObject.OnPointerUpEvent += OnDragUp;
    }
    
    /// <summary>
    /// A drag still in progress ends here as a pointer-up would end it.
    /// </summary>
    public void Disable()
    {
      // OnDragUp must run before the fields are cleared below, because it reads
      // _currentSelectableObject and _currentContext to unlock the camera and report a move.
      if (_isDragging) OnDragUp();
      if (_currentSelectableObject != null)
      {
        _currentSelectableObject.OnPointerDownEvent -= OnDragDown;
        _currentSelectableObject.OnPointerUpEvent -= OnDragUp;
      }

      _currentSelectableObject = null;
      _currentContext = null;
      _isDragging = false;
    }

    /// <summary>
    /// Handles the start of the drag operation, initializing geographic calculations.
    /// </summary>
    private void OnDragDown()
    {
      // Any missing component returns before _isDragging is set, so Update never moves the object
      // in that case.
      if (_currentSelectableObject == null) return;

      var locationComponent = _currentSelectableObject.GetComponent<ArcGISLocationComponent>();
      if (locationComponent == null) return;

      _hpTransform = _currentSelectableObject.GetComponent<HPTransform>();
      if (_hpTransform == null) return;
      
      _levitation = _currentSelectableObject.GetComponent<ArcGisObjectMovement2>();
      _levitation?.SetDragging(true);
      
      _originalPosition = locationComponent.Position;
      
      Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
      // Example: object at X=100, Y=50 and cursor hit at X=98, Y=51 give an offset of (2, -1).
      // Update adds (2, -1) to each new cursor hit.
      if (TryGetGroundPosition(ray, out var hitPoint, out var hitGeoPosition))
      {
        _geoOffset = new Vector2(
          (float)(_originalPosition.X - hitGeoPosition.X),
          (float)(_originalPosition.Y - hitGeoPosition.Y)
        );
        _lastGroundPoint = hitGeoPosition;
      }
      else
      {
        // With no ground hit the offset is zero, so on the first moving frame the object's point
        // snaps onto the cursor hit.
        _geoOffset = Vector2.zero;
      }

      _isDragging = true;
      // Keeps the same mouse drag from also moving the camera; OnDragUp releases the lock.
      _arcGISCameraMovement.SetCameraMovementLocked(true);
    }

    /// <summary>
    /// The drag action logic
    /// </summary>
    private void OnDragUp()
    {
      _isDragging = false;
      _arcGISCameraMovement.SetCameraMovementLocked(false);

      var locationComponent = _currentSelectableObject?.GetComponent<ArcGISLocationComponent>();
      if (locationComponent != null && _originalPosition != null)
      {
        var currentPos = locationComponent.Position;
        // Threshold is 0.0001 in the point's own X/Y units on either axis. Moving X from 10.00000
        // to 10.00005 counts as no change and raises nothing.
        if (Math.Abs(currentPos.X - _originalPosition.X) > 0.0001 ||
            Math.Abs(currentPos.Y - _originalPosition.Y) > 0.0001)
        {
          // Passes the same context whose ObjectTable Update has already edited during the drag.
          OnEntityContextChanged?.Invoke(_currentContext);
        }
      }
      
      _levitation?.SetDragging(false);
    }

    /// <summary>
    /// Handles the drag motion while maintaining object height.
    /// </summary>
    private void Update()
    {
      // Runs every frame but does work only between pointer-down and pointer-up.
      if (!_isDragging || _currentSelectableObject == null) return;
      if (_camera == null || _map == null) return;
      
      Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
      
      if (TryGetGroundPosition(ray, out var worldPosition, out var geoPosition))
      {
        double mouseX = geoPosition.X + _geoOffset.x;
        double mouseY = geoPosition.Y + _geoOffset.y;
        
        var locationComponent = _currentSelectableObject.GetComponent<ArcGISLocationComponent>();
        if (locationComponent != null)
        {
          // Height comes from pointer-down, not from the hit, and the spatial reference comes from
          // the hit point.
          var newGeoPosition = new ArcGISPoint(
            mouseX, 
            mouseY,
            _originalPosition.Z,
            geoPosition.SpatialReference
          );
          
          locationComponent.Position = newGeoPosition;

          // Copies X to Longitude and Y to Latitude every frame so the table follows the object.
          // Other table types are not updated here.
          if (_currentContext?.Table is ObjectTable objTable)
          {
            objTable.Longitude = newGeoPosition.X;
            objTable.Latitude = newGeoPosition.Y;
          }
        }
        
        _lastGroundPoint = geoPosition;
      }
    }

    /// <summary>
    /// Calculates the intersection point between a ray and the ground or a virtual plane.
    /// </summary>
    /// <param name="ray">The screen-space ray to cast.</param>
    /// <param name="worldPosition">The resulting world-space intersection position.</param>
    /// <param name="geoPosition">The resulting geographic position.</param>
    /// <returns>True if a valid intersection point was found.</returns>
    private bool TryGetGroundPosition(Ray ray, out Vector3 worldPosition, out ArcGISPoint geoPosition)
    {
      worldPosition = Vector3.zero;
      geoPosition = null;
      
      var hits = Physics.RaycastAll(ray);
      var closestDistance = Mathf.Infinity;
      bool hitFound = false;

      foreach (var hit in hits)
      {
        // Keeps the nearest hit whose collider is not on the dragged object's own GameObject, so
        // the object is never used as its own ground.
        if (hit.collider.gameObject != _currentSelectableObject.gameObject && hit.distance < closestDistance)
        {
          closestDistance = hit.distance;
          worldPosition = hit.point;
          hitFound = true;
        }
      }
      
      if (hitFound)
      {
        // Converts the Unity world hit into map coordinates through the map component.
        geoPosition = _map.EngineToGeographic(worldPosition);
        return true;
      }
      
      // Fallback when nothing else is hit: intersect the ray with a horizontal plane through the
      // object's current Unity position.
      if (_currentSelectableObject != null)
      {
        var locationComponent = _currentSelectableObject.GetComponent<ArcGISLocationComponent>();
        if (locationComponent != null)
        {
          // If the plane is also missed (the ray is parallel or points away), this value stays in
          // geoPosition but false is returned, and both callers ignore it then.
          geoPosition = locationComponent.Position;
          
          var plane = new Plane(Vector3.up, _currentSelectableObject.transform.position);
          if (plane.Raycast(ray, out float distance))
          {
            worldPosition = ray.GetPoint(distance);
            geoPosition = _map.EngineToGeographic(worldPosition);
            return true;
          }
        }
      }
      
      return false;
    }
  }
}
