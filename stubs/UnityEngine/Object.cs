// Stand-in for the Unity engine: Object (identity, null semantics, Instantiate, Destroy, Find), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId = 1;
        internal static int NextId() { return _nextId++; }
        internal int _instanceId = NextId();
        internal bool _destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value ?? ""; } }
        public int GetInstanceID() { return _instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        /// <summary>
        /// Equals here is plain reference equality, so a destroyed object does not Equals(null).
        /// Unity's Equals goes through the same comparison as ==, where a destroyed object counts
        /// as null.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return _instanceId; }

        static bool IsNull(Object o) { return (object)o == null || o._destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, false, default(Vector3), default(Quaternion));
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, true, position, rotation);
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            EngineHost.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            EngineHost.DestroyNow(obj);
        }

        // ---- Find (live, active scene objects only) ----
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T o in EnumerateLive<T>()) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return new List<T>(EnumerateLive<T>()).ToArray();
        }
        static IEnumerable<T> EnumerateLive<T>() where T : Object
        {
            foreach (GameObject go in EngineHost.AllLiveObjects)
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) { yield return g; continue; }
                foreach (Component c in go._components.ToArray())
                    if (c is T t && !c._destroyed) yield return t;
            }
        }
    }

    // Deep copy of objects the way the serializer does it for Instantiate.
    internal static class Cloner
    {
        internal static readonly Assembly StandIn = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        const BindingFlags Decl = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsBookkeeping(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(object);
        }

        internal static Object Clone(Object original, Transform parent, bool keepLocal, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneLoose(original);

            var map = new Dictionary<Object, Object>();
            GameObject root = CreateTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
            {
                if (kv.Key is Component sc)
                {
                    Component dc = (Component)kv.Value;
                    CopyFields(sc, dc, sc.GetType(), map, 0);
                    if (sc is Behaviour sb) ((Behaviour)dc)._enabled = sb._enabled;
                }
            }
            Transform rt = root.transform, st = srcGo.transform;
            if (setPose) { rt._localPosition = pos; rt._localRotation = rot; }
            else if (!keepLocal || parent == null) { rt._localPosition = st.position; rt._localRotation = st.rotation; }
            if (parent != null)
            {
                rt.SetParentInternal(parent, !(keepLocal && !setPose), false);
            }
            foreach (var kv in map) if (kv.Value is Component c) c.OnComponentAdded();
            if (!root._isPrefab)
            {
                foreach (var kv in map) if (kv.Value is MonoBehaviour mb) EngineHost.Register(mb);
                if (root.activeInHierarchy) root.Activate();
            }
            return map[original];
        }

        static GameObject CreateTree(GameObject src, Dictionary<Object, Object> map)
        {
            Transform st = src.transform;
            Transform dt = (Transform)Create(st.GetType());
            GameObject go = new GameObject(dt, src.name);
            go._activeSelf = src._activeSelf; go.layer = src.layer; go.tag = src.tag;
            dt._localPosition = st._localPosition; dt._localRotation = st._localRotation; dt._localScale = st._localScale;
            map[src] = go; map[st] = dt;
            foreach (Component c in src._components)
            {
                if (c == st || c._destroyed) continue;
                Component dc = (Component)Create(c.GetType());
                dc._gameObject = go;
                go._components.Add(dc);
                map[c] = dc;
            }
            foreach (Transform child in st._children)
            {
                if (child._destroyed) continue;
                GameObject cgo = CreateTree(child.gameObject, map);
                cgo.transform._parent = dt;
                dt._children.Add(cgo.transform);
            }
            return go;
        }

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static Object CloneLoose(Object original)
        {
            Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            var map = new Dictionary<Object, Object> { { original, copy } };
            CopyFields(original, copy, original.GetType(), map, 0);
            copy._instanceId = Object.NextId();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Fields the copy carries: for the game's types the serialized ones, for stand-in types all of them.
        static FieldInfo[] FieldsOf(Type type)
        {
            lock (_fields)
            {
                if (_fields.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsBookkeeping(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Decl))
                    {
                        if (f.IsLiteral) continue;
                        if (t.Assembly == StandIn) { list.Add(f); continue; }
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        if (!IsSerializableType(f.FieldType, true)) continue;
                        list.Add(f);
                    }
                }
                fs = list.ToArray();
                _fields[type] = fs;
                return fs;
            }
        }

        static bool IsUserAssembly(Type t)
        {
            string n = t.Assembly.GetName().Name;
            return t.Assembly != typeof(object).Assembly && !n.StartsWith("System") && !n.StartsWith("Microsoft");
        }

        static bool IsListType(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (IsListType(t)) return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.Assembly == StandIn) return true;
            return IsUserAssembly(t) && (t.Attributes & TypeAttributes.Serializable) != 0 && !t.ContainsGenericParameters;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in FieldsOf(type))
            {
                object v = f.GetValue(src);
                bool serialized = f.DeclaringType.Assembly != StandIn;
                f.SetValue(dst, CopyValue(v, f.FieldType, map, depth, serialized));
            }
        }

        // Serialized fields are never null: as for a new component, missing [Serializable] values, lists and arrays are created.
        internal static void FillDefaults(object obj, int depth)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in FieldsOf(obj.GetType()))
            {
                if (f.DeclaringType.Assembly == StandIn) continue;
                object v = f.GetValue(obj);
                if (v == null) { v = CopyValue(null, f.FieldType, null, depth, true); if (v == null) continue; f.SetValue(obj, v); }
                Type t = v.GetType();
                if (t.IsClass && !(v is Object) && !(v is string) && !t.IsArray && !IsListType(t) && IsUserAssembly(t)) FillDefaults(v, depth + 1);
            }
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth, bool serialized)
        {
            if (v == null)
            {
                if (!serialized || depth > 7) return null;
                if (declared.IsArray) return Array.CreateInstance(declared.GetElementType(), 0);
                if (IsListType(declared)) return Activator.CreateInstance(declared);
                if (declared.IsClass && declared != typeof(string) && !typeof(Object).IsAssignableFrom(declared) && IsUserAssembly(declared)
                    && (declared.Attributes & TypeAttributes.Serializable) != 0)
                {
                    object n = Create(declared);
                    FillDefaults(n, depth + 1);
                    return n;
                }
                return null;
            }
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type) return v;
            if (depth > 10) return serialized ? null : v;
            if (v is Array arr)
            {
                Type et = t.GetElementType();
                Array copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), et, map, depth + 1, serialized), i);
                return copy;
            }
            if (IsListType(t))
            {
                Type et = t.GetGenericArguments()[0];
                IList src = (IList)v, copy = (IList)Activator.CreateInstance(t);
                foreach (object e in src) copy.Add(CopyValue(e, et, map, depth + 1, serialized));
                return copy;
            }
            if (t.IsValueType && (t.Assembly == StandIn || !IsUserAssembly(t))) return v;
            if (!serialized)
            {
                if (v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                    foreach (DictionaryEntry e in d) copy[CopyValue(e.Key, typeof(object), map, depth + 1, false)] = CopyValue(e.Value, typeof(object), map, depth + 1, false);
                    return copy;
                }
                if (t.Assembly != StandIn && !IsUserAssembly(t)) return v;
            }
            else if (!IsSerializableType(t, false)) return null;
            object dst = t.IsValueType ? Activator.CreateInstance(t) : Create(t);
            CopyFields(v, dst, t, map, depth + 1);
            return dst;
        }
    }
}
