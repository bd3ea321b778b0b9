using AspectRatio;
using Enviroment;
using Esri.ArcGISMapsSDK.Components;
using Extentions;
using MVC;
using MVC.Controllers.EntityFactory;
using MVC.EntityProperty;
using ObjectsBrowser.Scripts;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// DevelopScene's start. Toolbar buttons "PlacemarkBtn", "Object3DBtn" and "TrackBtn" (children of
/// this object) pick the tool the next left click on the map's ground runs; Q/E held orbit the
/// camera around the object whose panel is open.
/// </summary>
public class DevelopBootstrap : MonoBehaviour
{
    [SerializeField] private ArcGISMapComponent _map;
    [SerializeField] private SceneEntitiesController _sceneEntities;
    [SerializeField] private PropPanelController _propPanel;
    [SerializeField] private ObjectsBrowserView _objectsBrowser;
    [SerializeField] private AspectRatioView _aspectRatioView;
    [SerializeField] private SystemBoxView _systemBoxView;
    [SerializeField] private RecorderBoxView _recorderBoxView;
    [SerializeField] private float _orbitDegreesPerFrame = 1f;

    private readonly CameraOperator _cameraOperator = new();
    private AspectRatioController _aspectRatioController;
    private EntityCreator _creator;
    private IEntityClipContext _orbitTarget;

    private void Start()
    {
        MessageBoxService.Instance.RegisterView<SystemMsgRequest>(_systemBoxView);
        MessageBoxService.Instance.RegisterView<RecorderMsgRequest>(_recorderBoxView);
        _aspectRatioController = new AspectRatioController(_aspectRatioView);
        _aspectRatioController.OnResolutionChanged += r => Screen.SetResolution(r.width, r.height, false);

        var provider = new EntityUploadProvider(_sceneEntities);
        Pick("PlacemarkBtn", new PlacemarkCreator(provider, _propPanel));
        Pick("Object3DBtn", new Object3DCreator(provider));
        Pick("TrackBtn", new TrackCreator(provider));
        _objectsBrowser.Init(provider, _propPanel);
    }

    private void Pick(string buttonName, EntityCreator creator) =>
        this.GetInChildren<Button>(buttonName, true).onClick.AddListener(() => _creator = creator);

    private void Update()
    {
        if (_creator != null && Input.GetMouseButtonDown(0) &&
            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hit) &&
            hit.collider.gameObject == _map.gameObject)
        {
            var creator = _creator;
            _creator = null;
            creator.Execute(new MapEnviroment(Input.mousePosition, _map.EngineToGeographic(hit.point)));
        }

        // E turns the camera counter-clockwise seen from above, Q clockwise. An orbit takes the
        // object and the camera afresh as it starts, so it circles where the object stands now.
        var context = _propPanel.Context;
        var direction = (Input.GetKey(KeyCode.E) ? 1 : 0) - (Input.GetKey(KeyCode.Q) ? 1 : 0);
        if (direction != 0 && context != null)
        {
            if (context != _orbitTarget)
            {
                _cameraOperator.SetInitData(_sceneEntities.GetObjectById(context.Table.EventTableId, context.Table.Id, context.GetType()));
            }
            _cameraOperator.Rotate(direction * _orbitDegreesPerFrame);
        }
        _orbitTarget = direction != 0 ? context : null;
    }
}
