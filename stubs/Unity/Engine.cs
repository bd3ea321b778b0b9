// Stand-in for UnityEngine's engine services and SceneManagement (Unity engine), written for this project's scripts.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public class Collider : Component
    {
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var oc = ray.origin - (transform.position + center);
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - radius * radius, disc = b * b - c;
            if (c < 0 || disc < 0) return false;
            var t = -b - MathF.Sqrt(disc);
            if (t < 0 || t > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t, collider = this };
            return true;
        }
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in UnityHost._objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<Collider>()).ToArray())
                if (c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit with { collider = c });
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            var hits = RaycastAll(ray, maxDistance);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }
    }

    public class Camera : Component
    {
        /// <summary>
        /// This takes whatever FindObjectOfType&lt;Camera&gt; finds and does no tag check, unlike
        /// Unity, whose Camera.main is the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        public float fieldOfView { get; set; } = 60;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float w = Screen.width, h = Screen.height, t = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var dir = new Vector3((2 * pos.x / w - 1) * t * w / h, (2 * pos.y / h - 1) * t, 1);
            return new Ray(transform.position, transform.rotation * dir.normalized);
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        /// <summary>
        /// The fullscreen argument is ignored here, while Unity also applies the requested
        /// fullscreen mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static class Input
    {
        public static Vector3 mousePosition => UnityHost.MousePosition;
        public static bool GetMouseButtonDown(int button) => UnityHost._pressed.Contains(button);
        public static bool GetKey(KeyCode key) => UnityHost.HeldKeys.Contains(key);
    }

    public static class Time { public static float deltaTime { get; internal set; } = 1f / 60; }

    public static class Debug
    {
        public static void Log(object message) => UnityHost.Write("[Log] " + message);
        public static void LogWarning(object message) => UnityHost.Write("[Warning] " + message);
        public static void LogError(object message) => UnityHost.Write("[Error] " + message);
        public static void LogException(Exception exception) => LogError(exception);
    }

    public static class Application
    {
        public static string persistentDataPath => UnityHost.PersistentDataPath;
        public static string version => UnityHost.Version;
        public static RuntimePlatform platform => UnityHost.Platform;
        /// <summary>
        /// This only counts the call and logs it, and the program keeps running, unlike Unity's
        /// player, which shuts down.
        /// </summary>
        public static void Quit() { UnityHost.QuitCount++; UnityHost.LogSink?.Invoke("Application.Quit()"); }
        /// <summary>
        /// This records and logs the URL without opening anything, unlike Unity, which hands it to
        /// the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { UnityHost.OpenedUrls.Add(url); UnityHost.LogSink?.Invoke("Application.OpenURL " + url); }
    }

    // Reads the output folder's Resources/: Sprite from .png, TextAsset from .json or .txt.
    public static class Resources
    {
        /// <summary>
        /// Any type other than Sprite or TextAsset loads as null here, whatever files exist.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            var p = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var tex = new Texture2D(2, 2);
            Object found = typeof(T) == typeof(Sprite) && File.Exists(p + ".png") && tex.LoadImage(File.ReadAllBytes(p + ".png"))
                ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f))
                : typeof(T) == typeof(TextAsset) && new[] { ".json", ".txt" }.FirstOrDefault(e => File.Exists(p + e)) is { } ext
                    ? new TextAsset(File.ReadAllText(p + ext)) : null;
            if (found != null) found.name = Path.GetFileName(path);
            return (T)found;
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public int width { get; private set; }
        public int height { get; private set; }

        // Reads only the size, from the PNG's IHDR.
        public bool LoadImage(byte[] data)
        {
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // Only PNG data is accepted here, so JPG data returns false, where Unity would decode
            // it.
            if (data is not { Length: >= 24 } || !data.AsSpan(0, 8).SequenceEqual(sig)) return false;
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot argument is dropped here, unlike Unity's Sprite.Create, which keeps it on the
        /// sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect };
    }

    public class TextAsset : Object { public TextAsset(string text) => this.text = text; public string text { get; } }

    /// <summary>
    /// This does nothing here, while in Unity it brings the layout and content of every canvas up
    /// to date at once.
    /// </summary>
    public class Canvas : Component { public static void ForceUpdateCanvases() { } }

    public class AsyncOperation { public bool isDone { get; internal set; } }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 304, LeftControl = 306, Mouse0 = 323, Mouse1 = 324
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Here the scene is built inside the next UnityHost.Frame, which then sets isDone; unlike
        /// Unity's AsyncOperation, this one has no progress, completed event or
        /// allowSceneActivation.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => UnityHost.ScheduleLoad(sceneName);
    }
}
