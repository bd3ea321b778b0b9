// Stand-in for UnityEngine's object model (Unity engine), written for this project's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal string _name;
        internal bool _destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject?._name : _name;
            set { if (this is Component c) c.gameObject._name = value; else _name = value; }
        }

        public static T FindObjectOfType<T>() where T : Object =>
            UnityHost._objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<T>().FirstOrDefault();

        static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || IsNull(a) && IsNull(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object x ? this == x : o is null && _destroyed;
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new();
        bool _active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            _name = name;
            // Every GameObject gets a RectTransform in this stub, unlike Unity, where new
            // GameObject() carries a plain Transform. The tests rely on this when they cast a
            // transform to RectTransform.
            transform = new RectTransform { gameObject = this };
            _components.Add(transform);
            UnityHost._objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => !_destroyed && _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) { var was = activeInHierarchy; _active = value; HierarchyChanged(was); }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            _components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy && !UnityHost._building) UnityHost.Awake(mb);
            return c;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var list = new List<T>(); Collect(list, includeInactive); return list.ToArray(); }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(_components.OfType<T>());
            foreach (var child in transform._children) child.gameObject.Collect(list, includeInactive);
        }

        internal MonoBehaviour[] Behaviours() => _components.OfType<MonoBehaviour>().ToArray();

        internal void HierarchyChanged(bool wasActive)
        {
            if (activeInHierarchy && !wasActive) Activated();
            else if (wasActive) UnityHost.StopInactiveCoroutines();
        }

        void Activated()
        {
            if (UnityHost._building) return;
            foreach (var mb in Behaviours()) if (activeInHierarchy) UnityHost.Awake(mb);
            foreach (var child in transform._children.ToArray()) if (child.gameObject.activeInHierarchy) child.gameObject.Activated();
        }

        internal void Destroy() { _destroyed = true; foreach (var c in _components) c._destroyed = true; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    // World position and rotation only: moving a parent does not move its children.
    public class Transform : Component
    {
        internal readonly List<Transform> _children = new();
        Transform _parent;

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);
        /// <summary>
        /// worldPositionStays is ignored, so reparenting never changes world position or rotation.
        /// That matches Unity only for true; with false, Unity keeps the local values and so moves
        /// the object.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var was = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            gameObject.HierarchyChanged(was);
        }

        public void Rotate(Vector3 axis, float angle) => rotation *= Quaternion.AngleAxis(angle, axis);
        public void Rotate(float xAngle, float yAngle, float zAngle) => rotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public class RectTransform : Transform { public Vector2 sizeDelta { get; set; } }

    public class MonoBehaviour : Component
    {
        internal bool _awoken, _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            c.Step();
            if (!c.Done) UnityHost._coroutines.Add(c);
            return c;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        readonly IEnumerator _routine;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { Owner = owner; _routine = routine; }

        internal void Step()
        {
            try { Done = !_routine.MoveNext(); }
            catch (Exception e) { Done = true; Debug.LogException(e); }
        }
    }

    public sealed class SerializeField : Attribute { }

    /// <summary>
    /// The header text is dropped here; Unity's HeaderAttribute keeps it in a public header field.
    /// </summary>
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}
