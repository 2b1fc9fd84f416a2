// Stand-in for the Unity engine: GameObject (components, activation, layer, tag, messages), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isPrefab;
        internal bool _dontDestroyOnLoad;
        Transform _transform;

        /// <summary>
        /// Any int is accepted here, while Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string can be assigned here, and CompareTag only compares strings. Unity throws when
        /// a tag is set that is not defined in the project, and reports an undefined tag passed to
        /// CompareTag as an error.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            Type tt = typeof(Transform);
            foreach (Type t in components) if (typeof(Transform).IsAssignableFrom(t)) tt = t;
            Init((Transform)Activator.CreateInstance(tt, true), name);
            _transform.OnComponentAdded();
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        // Used by Instantiate: the tree is built first, messages come later.
        internal GameObject(Transform t, string name) { Init(t, name); }

        void Init(Transform t, string name)
        {
            this.name = name;
            _transform = t;
            t._gameObject = this;
            _components.Add(t);
            _isPrefab = EngineHost.BuildingPrefabs;
            EngineHost.RegisterObject(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent) if (!t._gameObject._activeSelf) return false;
                return !_destroyed;
            }
        }
        internal bool IsLive { get { return !_isPrefab && !_destroyed; } }
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) Activate();
            else if (was && !now) Deactivate();
        }

        // activeInHierarchy turned true for this subtree: Awake (once) and OnEnable, in tree order.
        internal void Activate()
        {
            if (!IsLive || !activeInHierarchy) return;
            foreach (Component c in _components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb._destroyed && activeInHierarchy) mb.EngineActivate();
            }
            foreach (Transform child in _transform._children.ToArray())
                if (child._gameObject._activeSelf && activeInHierarchy) child._gameObject.Activate();
        }

        // activeInHierarchy turned false: OnDisable on enabled behaviours, coroutines stop.
        internal void Deactivate()
        {
            if (_isPrefab) return;
            foreach (Component c in _components.ToArray())
            {
                if (c is MonoBehaviour mb) { mb.EngineDisable(); mb.StopAllCoroutines(); }
            }
            foreach (Transform child in _transform._children.ToArray())
                if (child._gameObject._activeSelf) child._gameObject.Deactivate();
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !typeof(Transform).IsAssignableFrom(req)) AddComponent(req);
            Component c = (Component)Activator.CreateInstance(type, true);
            if (type.Assembly != Cloner.StandIn) Cloner.FillDefaults(c, 0);
            c._gameObject = this;
            _components.Add(c);
            c.OnComponentAdded();
            if (c is MonoBehaviour mb && IsLive)
            {
                EngineHost.Register(mb);
                if (activeInHierarchy) mb.EngineActivate();
            }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in _components) if (!c._destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            foreach (Component c in go._components) if (!c._destroyed && c is T t) list.Add(t);
            foreach (Transform child in go._transform._children) Collect(child._gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                GameObject go = t._gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go._components) if (!c._destroyed && c is T r) return r;
            }
            return default(T);
        }

        // ---- messages ----
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
            {
                if (!(c is MonoBehaviour) || c._destroyed) continue;
                MethodInfo m = Messages.FindReceiver(c.GetType(), methodName, value);
                if (m == null) continue;
                received = true;
                try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
