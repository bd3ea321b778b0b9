// Stand-in for the Unity player's input and display: one command line becomes clicks, typing, keys or frames; `screen` prints what is shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Controls;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using MVC.EntityProperty.Object3D.Shared;
using MVC.Login.Spinner;
using Nenuacho.SimpleMessenger.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayerSession
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private int _logs, _urls, _quits;

    static PlayerSession() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

    public PlayerSession(string dataDir, string serverUrl)
    {
        UnityHost.Reset();
        // A fresh player process has no subscriptions left from an earlier session (tests run several in one process).
        ((IDictionary)typeof(Dispatcher).GetField("_handlers", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Dispatcher.Default))!.Clear();
        UnityHost.LogSink = _ => { };
        UnityHost.PersistentDataPath = System.IO.Directory.CreateDirectory(dataDir).FullName;
        Scenes.Register(serverUrl);
        UnityHost.LoadScene("LaunchScene");
        // The first frame runs Start (slow while the runtime warms up) and the first request starts late: wait longer once.
        UnityHost.Frame();
        Settle(1000);
    }

    /// <summary>Runs frames until posted work is quiet and no HTTP request is in flight (bounded): the frame loop alone can't see a pending request.</summary>
    private static void Settle(int quietMs = 150)
    {
        var clock = Stopwatch.StartNew();
        for (var busy = true; busy && clock.ElapsedMilliseconds < 20000; quietMs = 150)
        {
            busy = HttpWatch.InFlight > 0;
            UnityHost.Settle(quietMs);
            busy |= HttpWatch.InFlight > 0;
        }
    }

    /// <summary>Counts HttpClient requests in flight from the runtime's diagnostic events.</summary>
    private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static int InFlight;

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref InFlight);
            else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref InFlight);
        }

        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    public string Run(string command)
    {
        var sb = new StringBuilder();
        Report(sb);
        try
        {
            Execute(command.Trim(), sb);
        }
        catch (Exception e)
        {
            sb.AppendLine($"[Exception] {e.GetType().Name}: {e.Message}");
        }
        Settle();
        Report(sb);
        return sb.ToString().TrimEnd();
    }

    /// <summary>Debug lines, opened URLs and quits since the last report.</summary>
    private void Report(StringBuilder sb)
    {
        lock (UnityHost.LogLines)
            foreach (var l in UnityHost.LogLines.Skip(_logs)) sb.AppendLine(l);
        foreach (var u in UnityHost.OpenedUrls.Skip(_urls)) sb.AppendLine("[OpenURL] " + u);
        if (UnityHost.QuitCount > _quits) sb.AppendLine("[Quit]");
        (_logs, _urls, _quits) = (UnityHost.LogLines.Count, UnityHost.OpenedUrls.Count, UnityHost.QuitCount);
    }

    private void Execute(string line, StringBuilder sb)
    {
        var sp = line.IndexOf(' ');
        var verb = sp < 0 ? line : line[..sp];
        var rest = sp < 0 ? "" : line[(sp + 1)..].Trim();
        var tail = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // the name of down/up/click is the whole rest; drag and select end with numbers after the name
        string Head(int n) => string.Join(" ", tail.SkipLast(n));
        float F(int fromEnd) => float.Parse(tail[^fromEnd], Inv);
        switch (verb)
        {
            case "":
            case "quit":
                break;
            case "screen":
                Screen(sb);
                break;
            case "click":
            {
                var go = Find(rest, sb);
                if (go == null) return;
                if (go.GetComponent<Button>() is { } b)
                {
                    if (b.interactable) b.onClick.Invoke();
                    else sb.AppendLine($"{rest} is not interactable");
                }
                else if (go.GetComponent<Toggle>() is { } t) t.isOn = !t.isOn;
                else if (go.GetComponent<IPointerClickHandler>() is { } h) h.OnPointerClick(Pointer());
                else sb.AppendLine($"error: {rest} is not clickable");
                break;
            }
            case "type":
            {
                var i = rest.IndexOf(' ');
                if (Get<TMP_InputField>(i < 0 ? rest : rest[..i], sb) is not { } input) return;
                input.text = i < 0 ? "" : rest[(i + 1)..];
                input.onEndEdit.Invoke(input.text);
                break;
            }
            case "select":
                if (Get<TMP_Dropdown>(Head(1), sb) is { } d) d.value = (int)F(1);
                break;
            case "mouse":
                UnityHost.MousePosition = new Vector3(F(2), F(1), 0);
                break;
            case "leftclick":
                UnityHost.PressMouseButton(0);
                break;
            case "down":
                Get<IPointerDownHandler>(rest, sb)?.OnPointerDown(Pointer());
                break;
            case "up":
                Get<IPointerUpHandler>(rest, sb)?.OnPointerUp(Pointer());
                break;
            case "drag":
                UnityHost.MousePosition = new Vector3(F(2), F(1), 0);
                Get<IDragHandler>(Head(2), sb)?.OnDrag(Pointer());
                break;
            case "key":
            {
                var key = Enum.Parse<KeyCode>(tail[0], true);
                UnityHost.HeldKeys.Add(key);
                for (var n = int.Parse(tail[1]); n > 0; n--) UnityHost.Frame();
                UnityHost.HeldKeys.Remove(key);
                break;
            }
            case "frames":
                for (var n = int.Parse(rest); n > 0; n--) UnityHost.Frame();
                break;
            default:
                sb.AppendLine($"error: unknown command {verb}");
                break;
        }
    }

    /// <summary>The named object's T, on itself or else a child (an InputWithResetView's field).</summary>
    private static T Get<T>(string name, StringBuilder sb) where T : class
    {
        var go = Find(name, sb);
        var found = go?.GetComponentInChildren<T>();
        if (go != null && found == null) sb.AppendLine($"error: {name} has no {typeof(T).Name}");
        return found;
    }

    private static PointerEventData Pointer() => new PointerEventData { position = UnityHost.MousePosition };

    private static IEnumerable<GameObject> Active => UnityHost.Objects.Where(o => o.activeInHierarchy);

    /// <summary>NAME, or "A/B/NAME" where A, B are ancestors of NAME in that order (not necessarily direct).</summary>
    private static GameObject Find(string path, StringBuilder sb)
    {
        var parts = path.Split('/');
        var found = Active.Where(o => Matches(o, parts)).ToList();
        if (found.Count == 1) return found[0];
        sb.AppendLine(found.Count == 0 ? $"error: no active object {path}" : $"error: {found.Count} active objects named {path}, write Parent/{parts[^1]}");
        return null;
    }

    private static bool Matches(GameObject o, string[] parts)
    {
        if (o.name != parts[^1]) return false;
        var t = o.transform.parent;
        for (var i = parts.Length - 2; i >= 0; i--)
        {
            while (t != null && t.gameObject.name != parts[i]) t = t.parent;
            if (t == null) return false;
            t = t.parent;
        }
        return true;
    }

    /// <summary>The name, or Parent/Name where other active objects share it.</summary>
    private static string Label(GameObject o) =>
        Active.Count(x => x.name == o.name) > 1 && o.transform.parent != null ? o.transform.parent.gameObject.name + "/" + o.name : o.name;

    private static void Screen(StringBuilder sb)
    {
        sb.AppendLine("scene " + UnityHost.ActiveScene);
        foreach (var o in Active)
        {
            var n = Label(o);
            if (o.GetComponent<SpinnerView>() != null) sb.AppendLine("spinner " + n);
            if (o.GetComponent<TextMeshProUGUI>() is { } t) sb.AppendLine($"text {n}: {t.text}");
            if (o.GetComponent<TMP_InputField>() is { } i) sb.AppendLine($"input {n}: {i.text}");
            if (o.GetComponent<Toggle>() is { } g) sb.AppendLine($"toggle {n}: {(g.isOn ? "on" : "off")}");
            if (o.GetComponent<CustomToggleButton>() is { } c) sb.AppendLine($"switch {n}: {(c.Value ? "on" : "off")}");
            if (o.GetComponent<TMP_Dropdown>() is { } d)
                sb.AppendLine($"dropdown {n}: {d.value}/{(d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "")}");
            if (o.GetComponent<Image>() is { sprite: { } im }) sb.AppendLine($"image {n}: {im.name}");
            if (o.GetComponent<RotateAroundPointUI>() is { } r) sb.AppendLine(string.Format(Inv, "dial {0}: {1:F1}", n, r.Angle));
            if (o.GetComponent<Button>() is { } b) sb.AppendLine($"button {n}{(b.interactable ? "" : " (not interactable)")}");
            if (o.GetComponent<ArcGISLocationComponent>() is { Position: { } p })
                sb.AppendLine(string.Format(Inv, "object {0}: lon {1:F6} lat {2:F6} alt {3:F1} yaw {4:F1}", n, p.X, p.Y, p.Z, o.transform.eulerAngles.y));
        }
        var map = UnityEngine.Object.FindObjectOfType<ArcGISMapComponent>();
        if (Camera.main is { } cam)
        {
            var pos = cam.transform.position;
            var geo = map?.EngineToGeographic(pos);
            sb.AppendLine(string.Format(Inv, "camera: x {0:F1} y {1:F1} z {2:F1}", pos.x, pos.y, pos.z) +
                (geo == null ? "" : string.Format(Inv, "; lon {0:F6} lat {1:F6} alt {2:F1}", geo.X, geo.Y, geo.Z)));
        }
        if (UnityEngine.Object.FindObjectOfType<ArcGISCameraMovementComponent>() is { } m)
            sb.AppendLine("camera movement " + (m.IsCameraMovementLocked ? "locked" : "unlocked"));
        sb.AppendLine($"resolution {UnityEngine.Screen.width}x{UnityEngine.Screen.height}");
    }
}
