/*
 * End-to-end tests that drive a PlayerSession with text commands such as click, mouse, leftclick,
 * down, up, drag, type, select, key and frames, then read the scene through UnityHost. Each test
 * builds its own session over a new temporary folder and first clicks through to DevelopScene;
 * Dispose removes the folder. Helpers look objects up by component type or by name, turn a screen
 * point into a map point by raycasting from the main camera, and place a 3D object through the
 * toolbar, a map click and the model browser. The assertions cover placement coordinates, the
 * property table written by the panel's inputs, dragging with the camera lock, the camera orbit
 * and the screen resolution.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.GameEngine.Geometry;
using MVC;
using MVC.EntityProperty;
using MVC.EntityProperty.Object3D.Movement;
using MVC.EntityProperty.Object3D.Properties.Levitation;
using MVC.EntityProperty.Object3D.Shared;
using Nenuacho.SimpleMessenger.Scripts;
using Newtonsoft.Json;
using ObjectsBrowser.Scripts;
using ObjectsBrowser.Scripts.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The editor's jobs through the player: LaunchScene finds no server, LoginFailedView's Continue opens DevelopScene.</summary>
public class EditorTests : System.IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder, which Dispose
    /// deletes with its contents.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("editor").FullName;
    private readonly PlayerSession _session;

    public EditorTests()
    {
        _session = new PlayerSession(_dir, "http://127.0.0.1:1/");
        // The server-down screen can come a few frames after the session's first settle: Continue once it shows.
        for (var i = 0; i < 40 && UnityHost.ActiveScene != "DevelopScene"; i++) Run("click ContinueBtn");
        // Fails the test if 40 tries still leave another scene active.
        Assert.Equal("DevelopScene", UnityHost.ActiveScene);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>A command, which must not throw (the player reports an escaped exception as "[Exception] ...").</summary>
    private void Run(string command) => Assert.DoesNotContain("[Exception]", _session.Run(command));

    /// <summary>
    /// Returns the first object in UnityHost.Objects that carries a T; First throws when none does.
    /// </summary>
    private static T Find<T>() where T : Component => UnityHost.Objects.Select(o => o.GetComponent<T>()).First(c => c != null);

    /// <summary>
    /// Single throws unless exactly one object has the name, so each name read here must be unique.
    /// </summary>
    private static GameObject Named(string name) => UnityHost.Objects.Single(o => o.name == name);

    private static PropPanelController Panel => Find<PropPanelController>();

    /// <summary>
    /// Finds the scene object for a context by the table's EventTableId and Id together with the
    /// context's runtime type.
    /// </summary>
    private static GameObject Shown(IEntityClipContext ctx) =>
        Find<SceneEntitiesController>().GetObjectById(ctx.Table.EventTableId, ctx.Table.Id, ctx.GetType());

    /// <summary>The map point under a screen point.</summary>
    private static ArcGISPoint Ground(float x, float y)
    {
        // The ray from the main camera through the screen point must hit something, and its hit
        // point is converted from engine to geographic coordinates.
        Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(x, y, 0)), out var hit));
        return Find<ArcGISMapComponent>().EngineToGeographic(hit.point);
    }

    /// <summary>The 3D object tool, a left click at (x, y), then the model's button in the browser.</summary>
    private ObjectContext PlaceObject(string prefabId, int x = 960, int y = 540)
    {
        // The order matters: first the tool, then the cursor position, then the click that opens
        // the browser, then the model. The panel must end on an ObjectContext.
        Run("click Object3DBtn");
        Run($"mouse {x} {y}");
        Run("leftclick");
        Run("click " + prefabId);
        return Assert.IsType<ObjectContext>(Panel.Context);
    }

    [Fact]
    public void PlacemarkToolPutsAPlacemarkAtTheClickedPointAndOpensItsPanel()
    {
        Run("mouse 960 540");
        Run("leftclick");
        // With no tool chosen, a map click opens no panel.
        Assert.Null(Panel.Context);

        Run("click PlacemarkBtn");
        // The placemark lands under the cursor, which is still at the screen centre: longitude
        // 37.6, latitude 55.75, altitude 0. The placemark object is shown at the same point.
        Run("leftclick");
        var ctx = Assert.IsType<PlacemarkContext>(Panel.Context);
        Assert.Equal(37.6, ctx.Table.Longitude, 1e-6);
        Assert.Equal(55.75, ctx.Table.Latitude, 1e-6);
        Assert.Equal(0, ctx.Table.Altitude);
        var at = Shown(ctx).GetComponent<ArcGISLocationComponent>().Position;
        Assert.Equal((ctx.Table.Longitude, ctx.Table.Latitude, 0.0), (at.X, at.Y, at.Z));
        Assert.True(Panel.gameObject.activeSelf);
        Assert.True(Named("ConfirmBtn").activeSelf);
        // Placemarks open the panel without the main section, unlike 3D objects below.
        Assert.False(Find<MainSectionView>().gameObject.activeSelf);
        Assert.Single(UnityHost.LogLines, l => l.StartsWith("[Log] Statistics: placemarks created"));

        Run("click ConfirmBtn");
        Assert.False(Panel.gameObject.activeSelf);
        Assert.Null(Panel.Context);
    }

    [Fact]
    public void ObjectToolMakesTheBrowsersModelAnObjectWithItsDefaultsAtTheClickedPoint()
    {
        // The properties as they are when the browser closes (the main section's icon download may change them later).
        var closed = new List<string>();
        // Serialises the table at each close message; a missing ObjectContext serialises as null.
        Dispatcher.Default.Sub<Close3DBrowserMsg>(_ => closed.Add(JsonConvert.SerializeObject((Panel.Context as ObjectContext)?.PropertyTable)));
        var browser = Find<ObjectsBrowserView>();
        Run("click Object3DBtn");
        Run("mouse 1100 700");
        Run("leftclick");
        // The click opens the browser but creates nothing until a model is chosen.
        Assert.True(browser.gameObject.activeSelf);
        Assert.Null(Panel.Context);

        Run("click Cloud");
        var ctx = Assert.IsType<ObjectContext>(Panel.Context);
        var clicked = Ground(1100, 700);
        Assert.Equal(clicked.X, ctx.Table.Longitude, 1e-5);
        Assert.Equal(clicked.Y, ctx.Table.Latitude, 1e-5);
        Assert.Equal("Cloud", ctx.Table.PrefabId);
        // Exactly one close has happened so far, and at that moment the table equals Cloud's
        // default table.
        Assert.Equal(JsonConvert.SerializeObject(PropertiesDataStorage.GetDefaultTable("Cloud")), Assert.Single(closed));
        var at = Shown(ctx).GetComponent<ArcGISLocationComponent>().Position;
        // The object stands at the clicked point but 2000 m up.
        Assert.Equal((ctx.Table.Longitude, ctx.Table.Latitude, 2000.0), (at.X, at.Y, at.Z));
        Assert.True(Panel.gameObject.activeSelf);
        Assert.True(Named("ConfirmBtn").activeSelf);
        Assert.True(Find<MainSectionView>().gameObject.activeSelf);
        Assert.False(browser.gameObject.activeSelf);

        // Opening the browser again and leaving it with CloseBtn sends a second close message and
        // keeps the same context open.
        Run("click Object3DBtn");
        Run("leftclick");
        Run("click CloseBtn");
        Assert.False(browser.gameObject.activeSelf);
        Assert.Equal(2, closed.Count);
        Assert.Same(ctx, Panel.Context);
    }

    [Fact]
    public void DraggingMovesTheObjectOverTheGroundWithTheCameraLockedAndTheTurnPaused()
    {
        var ctx = PlaceObject("Balloon");
        var obj = Shown(ctx);
        var location = obj.GetComponent<ArcGISLocationComponent>();
        var camera = Find<ArcGISCameraMovementComponent>();
        var changed = new List<IEntityContext>();
        Find<SceneObjectDragController>().OnEntityContextChanged += changed.Add;
        var name = obj.name;

        // A press and release without moving is no change.
        Run("down " + name);
        // Pressing on the object locks the camera, and releasing unlocks it.
        Assert.True(camera.IsCameraMovementLocked);
        Run("up " + name);
        Assert.False(camera.IsCameraMovementLocked);
        Assert.Empty(changed);

        Run("down " + name);
        var turn = obj.transform.rotation;
        Run("mouse 1000 600");
        Run("frames 30");
        // Thirty frames after the cursor moves, the object stands over the ground under it at
        // height 300. The table's longitude and latitude follow while it is still held, and its
        // turn is paused.
        var ground = Ground(1000, 600);
        Assert.Equal(ground.X, location.Position.X, 1e-5);
        Assert.Equal(ground.Y, location.Position.Y, 1e-5);
        Assert.Equal(300, location.Position.Z);
        Assert.Equal((location.Position.X, location.Position.Y), (ctx.Table.Longitude, ctx.Table.Latitude));
        Assert.Equal(turn, obj.transform.rotation);
        Assert.True(camera.IsCameraMovementLocked);
        Assert.Empty(changed);

        Run("up " + name);
        // Only the release reports the context, once, and unlocks the camera; after that the turn
        // resumes.
        Assert.Same(ctx, Assert.Single(changed));
        Assert.False(camera.IsCameraMovementLocked);
        Run("frames 30");
        Assert.NotEqual(turn, obj.transform.rotation);

        // An orbit after the drag circles the object where it stands now.
        var cam = Camera.main.transform;
        // Horizontal distance only, over x and z.
        float Distance() => new Vector2(cam.position.x - obj.transform.position.x, cam.position.z - obj.transform.position.z).magnitude;
        var distance = Distance();
        Run("key E 30");
        Assert.Equal(distance, Distance(), distance / 1000);

        // Closing the panel mid-drag ends the drag.
        Run("down " + name);
        Run("click ConfirmBtn");
        Assert.False(camera.IsCameraMovementLocked);
    }

    [Fact]
    public void MainSectionControlsWriteThePropertyTable()
    {
        var ctx = PlaceObject("Balloon");
        var table = ctx.PropertyTable;
        // Each toggle is clicked once and FlagList is set to index 2; the tuple checks each stored
        // value.
        foreach (var command in new[] { "click FacingToViewerFlagToggle", "click AutoscaleToggle", "click ClockwiseToggle", "click BeldashkaToggle", "select FlagList 2" })
            Run(command);
        Assert.Equal((true, false, false, true, 2), (table.FacingToViewerFlag, table.Autoscale, table.Clockwise, table.Beldashka, table.FlagList));
        // With Clockwise off, the direction icon shows the anticlockwise arrow sprite.
        Assert.Equal("Arrow-Anti-Clockwise", Named("DirectionIcon").GetComponent<Image>().sprite.name);
        Run("drag YDegControl 1700 900");
        Assert.Equal(-90, table.YDeg, 0.01f);

        // A comma decimal is rejected and leaves Opacity at 1, while a dot decimal is read.
        Run("type OpacityInput 0,5");
        Assert.Equal(1, table.Opacity);
        Run("type OpacityInput 0.5");
        Assert.Equal(0.5f, table.Opacity);

        Run("type HeightInput 20000");
        // Height is clamped to 10000. The up arrow stays there, the down arrow steps by 10, and
        // both the input text and the object's Z follow.
        Assert.Equal(10000, table.Height);
        Run("click HeightArrowControl/UpBtn");
        Assert.Equal(10000, table.Height);
        Run("click HeightArrowControl/DownBtn");
        Assert.Equal(9990, table.Height);
        Assert.Equal("9990", Named("HeightInput").GetComponent<TMP_InputField>().text);
        Assert.Equal(9990, Shown(ctx).GetComponent<ArcGISLocationComponent>().Position.Z);

        Run("type ObjectSizeInput 0");
        // A size of 0 is raised to the minimum, 0.001. The down arrow cannot go below it, and the
        // up arrow adds 0.01, giving 0.011.
        Assert.Equal(0.001f, table.ObjectSize, 1e-6f);
        Run("click ObjectSizeArrowControl/DownBtn");
        Assert.Equal(0.001f, table.ObjectSize, 1e-6f);
        Run("click ObjectSizeArrowControl/UpBtn");
        Assert.Equal(0.011f, table.ObjectSize, 1e-6f);

        // Reset gives the balloon's own default (5), not the generic one (10).
        Run("type RotationSpeedInput 7.5");
        Assert.Equal(7.5f, table.RotationSpeed);
        Run("click RotationSpeedInput/ResetBtn");
        Assert.Equal(5, table.RotationSpeed);
        Assert.Equal("5", Named("RotationSpeedInput").GetComponent<TMP_InputField>().text);
        Assert.Equal(90, Named("YDegControl").GetComponent<RotateAroundPointUI>().Angle, 0.01f);

        var opened = new List<Open3DBrowserMsg>();
        Dispatcher.Default.Sub<Open3DBrowserMsg>(opened.Add);
        Run("click TargetBtn");
        // TargetBtn sends one Open3DBrowserMsg carrying the open context.
        Assert.Same(ctx, Assert.Single(opened).Context);
    }

    [Fact]
    public void AnimationAxisAndMovementSectionsStoreTheirUnits()
    {
        var table = PlaceObject("Balloon").PropertyTable;
        Run("type AnimationSpeedInput 75");
        // The input is in percent, so 75 stores 0.75, and text that is not a number leaves the
        // value as it was.
        Assert.Equal(0.75f, table.AnimationSpeed);
        Run("type AnimationSpeedInput abc");
        Assert.Equal(0.75f, table.AnimationSpeed);
        // Reset shows the default as the section does, in percent.
        Run("click AnimationSpeedInput/ResetBtn");
        Assert.Equal(0.5f, table.AnimationSpeed);
        Assert.Equal("50", Named("AnimationSpeedInput").GetComponent<TMP_InputField>().text);

        // 120° around the X dial at (1650, 500).
        Run("drag XDeg 1550 673.205");
        Assert.Equal(30, table.RotationXDeg, 0.01f);
        Assert.Equal(0, table.RotationZDeg);

        Run("type HMovementSpeedInput -");
        // A lone minus sign leaves the default of 2, while −3 is kept, so negative speeds are
        // allowed.
        Assert.Equal(2, table.HMovementSpeed);
        Run("type HMovementSpeedInput -3");
        Assert.Equal(-3, table.HMovementSpeed);
    }

    [Fact]
    public void QAndEOrbitTheCameraAroundTheOpenObjectAnd21By9SetsTheResolution()
    {
        // The Airship is placed at screen point (1200, 700), and the orbit is measured around its
        // position at that time.
        var target = Shown(PlaceObject("Airship", 1200, 700)).transform.position;
        var cam = Camera.main.transform;
        var altitude = cam.position.y;
        float Distance() => new Vector2(cam.position.x - target.x, cam.position.z - target.z).magnitude;
        // Bearing of the camera from the target in the x–z plane, in degrees.
        float Bearing() => Mathf.Atan2(cam.position.z - target.z, cam.position.x - target.x) * Mathf.Rad2Deg;
        var (distance, bearing) = (Distance(), Bearing());

        // Within 0.1%: the orbit converts metres to degrees at the object's latitude, the map at its origin's.
        Run("key E 30");
        // E over 30 adds 30° of bearing while keeping the distance, the height within 0.5 and the
        // camera aimed at the target within 0.5°.
        Assert.Equal(bearing + 30, Bearing(), 0.1f);
        Assert.Equal(distance, Distance(), distance / 1000);
        Assert.Equal(altitude, cam.position.y, 0.5f);
        Assert.True(Vector3.Angle(cam.rotation * Vector3.forward, target - cam.position) < 0.5f);
        // Q over 60 turns back 60°, ending 30° below the starting bearing.
        Run("key Q 60");
        Assert.Equal(bearing - 30, Bearing(), 0.1f);
        Assert.Equal(distance, Distance(), distance / 1000);

        Run("select AspectRatioDropdown 4");
        // Option 4 gives 3840×1600, as in the aspect-ratio build test.
        Assert.Equal((3840, 1600), (Screen.width, Screen.height));
    }
}
