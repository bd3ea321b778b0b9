// The stand-in's own host API (not Unity's): runs scenes, frames and input as the Unity player would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class UnityHost
    {
        public static string PersistentDataPath { get; set; }
        public static string Version { get; set; } = "1.0.0";
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static Vector3 MousePosition { get; set; }
        public static readonly HashSet<KeyCode> HeldKeys = new();
        public static readonly List<string> OpenedUrls = new();
        public static int QuitCount { get; internal set; }
        public static readonly List<string> LogLines = new();
        public static Action<string> LogSink { get; set; } = Console.WriteLine;
        public static string ActiveScene { get; private set; }
        public static IReadOnlyList<GameObject> Objects => _objects;

        internal static readonly List<GameObject> _objects = new();
        internal static readonly List<Coroutine> _coroutines = new();
        internal static readonly HashSet<int> _pressed = new();
        internal static bool _building;
        static readonly Dictionary<string, Action> _scenes = new();
        static readonly Dictionary<Type, MethodInfo[]> _messages = new();
        static readonly FrameContext _context = new();
        static string _pendingScene;
        static AsyncOperation _pendingOp;
        static int _posts;

        public static void PressMouseButton(int button) => _pressed.Add(button);
        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        public static void LoadScene(string name)
        {
            Install();
            if (!_scenes.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' is not registered");
                return;
            }
            Unload();
            ActiveScene = name;
            _building = true;
            try { build(); }
            finally { _building = false; }
            foreach (var go in _objects.ToArray())
                foreach (var mb in go.Behaviours()) if (go.activeInHierarchy) Awake(mb);
        }

        public static void Frame(float deltaTime = 1f / 60)
        {
            Install();
            Time.deltaTime = deltaTime;
            var running = _coroutines.ToArray();
            if (_pendingScene is { } scene)
            {
                var op = _pendingOp;
                _pendingScene = null;
                LoadScene(scene);
                op.isDone = true;
            }
            _context.Drain();
            foreach (var go in _objects.ToArray())
                foreach (var mb in go.Behaviours())
                    if (mb._awoken && !mb._started && go.activeInHierarchy) { mb._started = true; Call(mb, 1); }
            foreach (var go in _objects.ToArray())
                foreach (var mb in go.Behaviours()) if (mb._started && go.activeInHierarchy) Call(mb, 2);
            foreach (var c in running)
                if (!c.Done) { if (c.Owner.gameObject.activeInHierarchy) c.Step(); else c.Done = true; }
            _coroutines.RemoveAll(c => c.Done);
            _pressed.Clear();
        }

        public static void Settle(int quietMs = 150, int maxMs = 10000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            long quietSince = -1;
            var seen = _posts;
            while (clock.ElapsedMilliseconds < maxMs)
            {
                Frame();
                // Quiet is counted from the end of the first frame, so a slow frame is not taken for quiet time.
                if (quietSince < 0 || _posts != seen || _pendingScene != null) { seen = _posts; quietSince = clock.ElapsedMilliseconds; }
                else if (clock.ElapsedMilliseconds - quietSince >= quietMs) break;
                Thread.Sleep(1);
            }
        }

        public static void Reset()
        {
            Unload();
            _scenes.Clear();
            ActiveScene = _pendingScene = null;
            _context.Drain(false);
            MousePosition = default;
            HeldKeys.Clear(); _pressed.Clear(); OpenedUrls.Clear();
            lock (LogLines) LogLines.Clear();
            QuitCount = 0;
            Screen.SetResolution(1920, 1080, true);
        }

        internal static AsyncOperation ScheduleLoad(string name) { _pendingScene = name; return _pendingOp = new AsyncOperation(); }

        internal static void Write(string line) { lock (LogLines) LogLines.Add(line); LogSink?.Invoke(line); }

        internal static void Awake(MonoBehaviour mb) { if (!mb._awoken) { mb._awoken = true; Call(mb, 0); } }

        internal static void StopInactiveCoroutines()
        {
            foreach (var c in _coroutines) if (!c.Owner.gameObject.activeInHierarchy) c.Done = true;
        }

        static void Unload() { foreach (var go in _objects) { foreach (var mb in go.Behaviours()) if (mb._awoken) Call(mb, 3); go.Destroy(); } _objects.Clear(); _coroutines.Clear(); }

        static void Install() => SynchronizationContext.SetSynchronizationContext(_context);

        // 0 Awake, 1 Start, 2 Update, 3 OnDestroy (at unload, for awoken ones); private ones in base classes count too.
        static void Call(MonoBehaviour mb, int message)
        {
            var type = mb.GetType();
            if (!_messages.TryGetValue(type, out var methods))
                _messages[type] = methods = new[] { "Awake", "Start", "Update", "OnDestroy" }.Select(n => Find(type, n)).ToArray();
            if (methods[message] != null)
                Safe(() =>
                {
                    // Any of the four messages that returns an IEnumerator starts a coroutine
                    // here, while Unity runs only Start that way.
                    if (methods[message].Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator e) mb.StartCoroutine(e);
                });
        }

        static MethodInfo Find(Type t, string name) => t == typeof(MonoBehaviour) ? null
            : t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes) ?? Find(t.BaseType, name);

        internal static void Safe(Action action) { try { action(); } catch (Exception e) { Debug.LogException(e); } }

        // Like Unity's: Post queues work for the frame loop's thread, Send runs it inline.
        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> _queue = new();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue) _queue.Enqueue((d, state));
                Interlocked.Increment(ref _posts);
            }

            /// <summary>
            /// Send runs the callback at once on whatever thread calls it, while Unity's context,
            /// when called off the main thread, queues the callback and waits for the main thread
            /// to run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;

            internal void Drain(bool run = true)
            {
                (SendOrPostCallback d, object s)[] work;
                lock (_queue) { work = _queue.ToArray(); _queue.Clear(); }
                if (run) foreach (var w in work) Safe(() => w.d(w.s));
            }
        }
    }
}
