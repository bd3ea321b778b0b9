/*
 * Unit tests that build small scenes in UnityHost and check the project's message boxes,
 * aspect-ratio controller, toggle, spinner, camera operator, geometry helpers and extension
 * methods against fixed expected values. UnityHost keeps static state shared by all tests, so each
 * test begins with a reset and xUnit parallelisation is turned off for the assembly. A test hands
 * Load a delegate that creates objects with Add, Root and Container and wires the view's members
 * through Scenes.Set, keeping the created objects in locals for later assertions. It then drives
 * the code through button events, dropdown values and pointer data, calling UnityHost.Frame where
 * an effect only comes on later frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AspectRatio;
using Controls;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using Extentions;
using Manager;
using MVC.Login.Spinner;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BuildTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts right after UnityHost.Reset.
    /// </summary>
    public BuildTests() => UnityHost.Reset();

    /// <summary>Builds a scene from the body, as the player does: Awake runs once it returns.</summary>
    private static void Load(Action build)
    {
        UnityHost.RegisterScene("Test", build);
        UnityHost.LoadScene("Test");
    }

    /// <summary>
    /// Parenting comes before AddComponent, so the new component already sits under its parent when
    /// it is added; under an inactive root it is not active in the hierarchy at that moment.
    /// </summary>
    private static T Add<T>(string name, GameObject parent = null) where T : Component, new()
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Makes the panel root under the view and hands it to the view as its root member. It is
    /// parented before SetActive(false), so the view itself stays active while everything later
    /// added under root starts hidden; the tests read root.activeSelf to see the box open and
    /// close.
    /// </summary>
    private static GameObject Root(Component box)
    {
        var root = new GameObject("Root");
        root.transform.SetParent(box.transform);
        root.SetActive(false);
        Scenes.Set(box, "root", root);
        return root;
    }

    private static RectTransform Container(Component box, GameObject root)
    {
        // The cast holds because the stub gives each GameObject a RectTransform. The 400 × 200
        // size is the base the recorder test expects back, a height of 200, once the box closes.
        var rect = (RectTransform)new GameObject("Container").transform;
        rect.SetParent(root.transform);
        rect.sizeDelta = new Vector2(400, 200);
        Scenes.Set(box, "containerRect", rect);
        return rect;
    }

    /// <summary>
    /// A SystemMsgRequest subtype with no view of its own. The first test expects showing it to log
    /// an error and leave the system box hidden, so the view registered for SystemMsgRequest does
    /// not take its subtypes.
    /// </summary>
    private class OtherRequest : SystemMsgRequest
    {
        public OtherRequest() : base("other", MessageType.Info) { }
    }

    [Fact]
    public void SystemBoxShowsTheRegisteredButtonsAndRunsTheClickedAction()
    {
        SystemBoxView box = null;
        GameObject root = null;
        var buttons = new Dictionary<string, Button>();
        Load(() =>
        {
            box = Add<SystemBoxView>("SystemBoxView");
            root = Root(box);
            Scenes.Set(box, "text", Add<TextMeshProUGUI>("Text", root));
            // Each button is both stored in the dictionary and handed to the view under its name
            // plus Btn, e.g. retryBtn.
            foreach (var n in new[] { "yes", "no", "ok", "cancel", "close", "continue", "continueAnyway", "exit", "retry", "download" })
                Scenes.Set(box, n + "Btn", buttons[n] = Add<Button>(n, root));
        });
        MessageBoxService.Instance.RegisterView<SystemMsgRequest>(box);
        // Names of the buttons whose objects are active, sorted, so the expected arrays are
        // written alphabetically.
        string[] Shown() => buttons.Where(b => b.Value.gameObject.activeSelf).Select(b => b.Key).OrderBy(k => k).ToArray();

        var retried = 0;
        // Retry and Exit each add their button, even with a null action, and no other button
        // shows.
        MessageBoxService.Instance.Show(new SystemMsgRequest("Lost", MessageType.Error).Retry(() => retried++).Exit(null));
        Assert.True(root.activeSelf);
        Assert.Equal(new[] { "exit", "retry" }, Shown());
        // Clicking runs the retry action once and closes the box.
        buttons["retry"].onClick.Invoke();
        Assert.Equal(1, retried);
        Assert.False(root.activeSelf);

        // A request with no buttons set falls back to ok alone.
        MessageBoxService.Instance.Show(new SystemMsgRequest("Hello", MessageType.Info));
        Assert.Equal(new[] { "ok" }, Shown());
        // Clicking ok closes this box before the next request is shown.
        buttons["ok"].onClick.Invoke();

        MessageBoxService.Instance.Show(new OtherRequest());
        Assert.False(root.activeSelf);
        Assert.Contains("[Error] No view registered for OtherRequest", UnityHost.LogLines);
    }

    [Fact]
    public void RecorderBoxShowsOpenAndCloseAndGrowsPastSixLines()
    {
        RecorderBoxView box = null;
        GameObject root = null;
        RectTransform rect = null;
        Button open = null, close = null;
        Load(() =>
        {
            box = Add<RecorderBoxView>("RecorderBoxView");
            root = Root(box);
            rect = Container(box, root);
            Scenes.Set(box, "text", Add<TextMeshProUGUI>("Text", root));
            Scenes.Set(box, "openInFinderButton", open = Add<Button>("Open", root));
            Scenes.Set(box, "closeButton", close = Add<Button>("Close", root));
        });
        MessageBoxService.Instance.RegisterView<RecorderMsgRequest>(box);

        var opened = 0;
        // Nine lines, 1 to 9, joined by newlines. The box adds 18 for each line past six, so after
        // a frame its height is 200 + 3 × 18 = 254.
        MessageBoxService.Instance.Show(new RecorderMsgRequest(string.Join("\n", Enumerable.Range(1, 9))).OpenInFinder(() => opened++));
        Assert.True(open.gameObject.activeSelf);
        Assert.False(close.gameObject.activeSelf);
        UnityHost.Frame();
        Assert.Equal(200 + 3 * 18, rect.sizeDelta.y);

        // Clicking open runs the action once, hides the box and puts the height back to 200.
        open.onClick.Invoke();
        Assert.Equal(1, opened);
        Assert.False(root.activeSelf);
        Assert.Equal(200, rect.sizeDelta.y);

        // With Close set and no OpenInFinder, only the close button shows.
        MessageBoxService.Instance.Show(new RecorderMsgRequest("Saved").Close(null));
        Assert.False(open.gameObject.activeSelf);
        Assert.True(close.gameObject.activeSelf);
    }

    [Fact]
    public void EachAspectRatioOptionGivesItsResolution()
    {
        TMP_Dropdown dropdown = null;
        AspectRatioView view = null;
        Load(() =>
        {
            view = Add<AspectRatioView>("AspectRatioView");
            dropdown = Add<TMP_Dropdown>("Dropdown", view.gameObject);
        });
        var sizes = new List<(int, int)>();
        // The controller is built on the view that owns the dropdown and reports each chosen size
        // through OnResolutionChanged.
        new AspectRatioController(view).OnResolutionChanged += sizes.Add;

        // The loop counts down because the dropdown starts at 0 and raises onValueChanged only on
        // a change. Stepping 4, 3, 2, 1, 0 fires five events, whereas setting 0 first would fire
        // none.
        for (var i = 4; i >= 0; i--)
            dropdown.value = i;

        // Option index to size: 4 gives 3840×1600, 3 gives 2880×2160, 2 gives 2160×2160, 1 gives
        // 2160×3840 and 0 gives 3840×2160.
        Assert.Equal(new[] { (3840, 1600), (2880, 2160), (2160, 2160), (2160, 3840), (3840, 2160) }, sizes);
    }

    [Fact]
    public void CustomToggleFlipsOnClickAndEasesItsSlider()
    {
        CustomToggleButton toggle = null;
        Load(() =>
        {
            toggle = Add<CustomToggleButton>("Toggle");
            toggle.gameObject.AddComponent<Slider>();
        });
        var slider = toggle.GetComponent<Slider>();
        var raised = new List<bool>();
        toggle.ValueChanged += raised.Add;

        // A click flips Value to true and raises ValueChanged at once, while the slider only moves
        // over later frames.
        toggle.OnPointerClick(new PointerEventData());
        Assert.True(toggle.Value);
        UnityHost.Frame();
        var first = slider.value;
        UnityHost.Frame();
        // After one frame the slider is between 0.1 and 0.2, and the next frame moves it further
        // towards 1 without passing it.
        Assert.InRange(first, 0.1f, 0.2f);
        Assert.InRange(slider.value, first, 1f);

        // The silent setter changes Value but adds nothing to raised, which still holds only the
        // click's true.
        toggle.SetValueWithoutNotify(false);
        Assert.False(toggle.Value);
        Assert.Equal(new[] { true }, raised);
    }

    [Fact]
    public void SpinnerTurnsOnlyWhileShown()
    {
        SpinnerView spinner = null;
        Load(() => spinner = Add<SpinnerView>("Spinner"));
        // The spinner's object is inactive once the scene has loaded, before any Show.
        Assert.False(spinner.gameObject.activeSelf);

        spinner.Show();
        UnityHost.Frame();
        UnityHost.Frame();
        var turned = spinner.transform.rotation;
        // Two frames after Show, the rotation has left identity. After Hide, a further frame
        // leaves it exactly where it was.
        Assert.NotEqual(Quaternion.identity, turned);

        spinner.Hide();
        UnityHost.Frame();
        Assert.Equal(turned, spinner.transform.rotation);
    }

    [Fact]
    public void CameraOperatorOrbitsAtTheSameAltitudeAndDistance()
    {
        GameObject target = null;
        HPTransform cam = null;
        ArcGISMapComponent map = null;
        Load(() =>
        {
            map = Add<ArcGISMapComponent>("Map");
            map.OriginPosition = new ArcGISPoint(10, 0, 0);
            cam = Add<ArcGISCameraComponent>("Camera").gameObject.AddComponent<HPTransform>();
            target = Add<ArcGISLocationComponent>("Target").gameObject;
        });
        target.GetComponent<ArcGISLocationComponent>().Position = new ArcGISPoint(10, 0, 0);
        cam.UniversePosition = new double3(0, 500, -1000);
        var op = new CameraOperator();

        // Before SetInitData there is no target, and Rotate leaves the camera where it was.
        op.Rotate(90);
        Assert.Equal(new double3(0, 500, -1000), cam.UniversePosition);

        op.SetInitData(target);
        // The target sits on the map origin. Rotating 90° turns the camera's horizontal offset
        // from it, (0, −1000), into (1000, 0), keeping both the distance of 1000 and the height of
        // 500.
        op.Rotate(90);
        var moved = cam.UniversePosition;
        Assert.Equal(500, moved.y, 3);
        Assert.Equal(1000, moved.x, 0);
        Assert.Equal(0, moved.z, 0);
    }

    [Fact]
    public void GeoMathResamplesAndInsertsPoints()
    {
        var line = new List<double3> { new(0, 0, 0), new(10, 0, 0) };
        // With step 4 over 0 to 10 the points are 0, 4, 8 and then the end, 10. With step 5 the
        // end falls on a step and is not repeated.
        Assert.Equal(new double[] { 0, 4, 8, 10 }, GeoMath.ResampleByStep(line, 4).Select(p => Math.Round(p.x, 4)));
        Assert.Equal(new double[] { 0, 5, 10 }, GeoMath.ResampleByStep(line, 5).Select(p => p.x));
        // Fewer than two points, a zero step and null each give an empty list.
        Assert.Empty(GeoMath.ResampleByStep(line.Take(1).ToList(), 4));
        Assert.Empty(GeoMath.ResampleByStep(line, 0));
        Assert.Empty(GeoMath.ResampleByStep(null, 4));

        // 120 m of latitude with a 50 m step: 50 m, 100 m, then the end, all at height 0.
        var degrees = 120 / 111194.93;
        // 111194.93 m is one degree on a sphere of radius 6371 km (2π × 6371000 / 360), which is
        // how the 120 m becomes degrees.
        var points = GeoMath.AddIntermediateArcgisPoints(new List<ArcGISPoint> { new(0, 0, 7), new(0, degrees, 9) }, 50);
        Assert.Equal(new[] { 0, 50, 100, 120 }, points.Select(p => (int)Math.Round(p.Y * 111194.93)));
        Assert.All(points, p => Assert.Equal(0, p.Z));
        // A step longer than the 120 m span adds nothing, leaving just the two ends.
        Assert.Equal(2, GeoMath.AddIntermediateArcgisPoints(new List<ArcGISPoint> { new(0, 0, 7), new(0, degrees, 9) }, 500).Count);
        // A single point comes back alone, and null gives an empty list.
        Assert.Single(GeoMath.AddIntermediateArcgisPoints(new List<ArcGISPoint> { new(1, 2, 3) }, 50));
        Assert.Empty(GeoMath.AddIntermediateArcgisPoints(null, 50));
    }

    [Fact]
    public void MathAndUnityExtensions()
    {
        Assert.Equal(Math.PI, 180.0.ToRads(), 9);
        Assert.Equal(Math.PI, 180f.ToRads(), 5);
        Assert.Equal(90, (Math.PI / 2).ToDegs(), 9);

        var v = new Vector3(1, 2, 3);
        Assert.Equal(new Vector2(1, 3), v.ToXZ());
        Assert.Equal(new Vector3(1, 5, 3), v.WithY(5));
        Assert.Equal(new Vector3(5, 2, 3), v.WithX(5));
        Assert.Equal(new Vector3(1, 2, 5), v.WithZ(5));
        Assert.Equal(25, Vector3.zero.DistSqr(new Vector3(3, 4, 0)));
        Assert.Equal(25, Vector2.zero.DistSqr(new Vector2(3, 4)));
        // t = 3 gives the end point (2, 0, 0), not (6, 0, 0), so Lerp clamps t to 1.
        Assert.Equal(new Vector3(2, 0, 0), Vector3.zero.Lerp(new Vector3(2, 0, 0), 3));

        SpinnerView spinner = null;
        Load(() =>
        {
            spinner = Add<SpinnerView>("Parent");
            Add<Image>("Hidden", spinner.gameObject).gameObject.SetActive(false);
        });
        // SpinnerView starts its object inactive, so it is switched on here so that the
        // active-only search reaches its children.
        spinner.gameObject.SetActive(true);
        // The only Image sits on an inactive child. The default search throws
        // InvalidOperationException, while includeInactive finds it by name.
        Assert.Throws<InvalidOperationException>(() => spinner.GetInChildren<Image>("Hidden"));
        Assert.Equal("Hidden", spinner.GetInChildren<Image>("Hidden", true).name);
    }
}
