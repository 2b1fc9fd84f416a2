// Stand-in for the Unity engine: the frame loop (EngineHost) and message dispatch, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<GameObject> _live = new List<GameObject>();
        static readonly List<GameObject> _prefabs = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> _startQueue = new List<MonoBehaviour>();
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly HashSet<Object> _pendingSet = new HashSet<Object>();
        static readonly List<KeyValuePair<Object, float>> _timedDestroy = new List<KeyValuePair<Object, float>>();
        static AsyncOperation _pendingSceneLoad;

        // While true, new GameObjects are prefab assets: no messages, not in the loop, not found by Find*.
        public static bool BuildingPrefabs;
        // Builds the scene; called by SceneManager.LoadScene(Async) at the end of the frame after the old scene is gone.
        public static Action SceneBuilder;
        // Set by Application.Quit.
        public static bool QuitRequested;

        public static IEnumerable<GameObject> AllLiveObjects
        {
            get { foreach (GameObject go in _live.ToArray()) if (!go._destroyed) yield return go; }
        }
        internal static List<GameObject> AllObjectsOfKind(bool prefab) { return prefab ? _prefabs : _live; }

        internal static void RegisterObject(GameObject go) { (go._isPrefab ? _prefabs : _live).Add(go); }
        internal static void Register(MonoBehaviour mb) { _behaviours.Add(mb); }
        internal static void QueueStart(MonoBehaviour mb) { _startQueue.Add(mb); }

        // One frame.
        public static void Step()
        {
            RunStarts();
            Phase(m => m.Update);
            // Unlike Unity, this stub calls FixedUpdate exactly once per frame, after Update, and
            // steps physics after LateUpdate. Unity calls FixedUpdate and its physics step on a
            // fixed timestep, zero or more times per frame, before Update.
            Phase(m => m.FixedUpdate);
            CoroutineRunner.RunInvokes();
            CoroutineRunner.ResumeFrame();
            Phase(m => m.LateUpdate);
            if (Physics.autoSimulation)
            {
                try { Physics.Simulate(Time.deltaTime); } catch (Exception e) { Debug.LogException(e); }
            }
            CoroutineRunner.ResumeEndOfFrame();
            EndOfFrame();
            Input.EndFrame();
            Time.Advance();
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100 && _startQueue.Count > 0; guard++)
            {
                MonoBehaviour[] batch = _startQueue.ToArray();
                _startQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb._startQueued = false;
                    if (mb._destroyed || mb._started || !mb.isActiveAndEnabled) continue;
                    mb._started = true;
                    Messages.Call(mb, mb.Msgs.Start);
                }
            }
        }

        static void Phase(Func<Messages, Func<MonoBehaviour, object>> pick)
        {
            int n = _behaviours.Count;
            for (int i = 0; i < n && i < _behaviours.Count; i++)
            {
                MonoBehaviour mb = _behaviours[i];
                var f = pick(mb.Msgs);
                if (f == null || mb._destroyed || !mb._started || !mb._onEnabled) continue;
                Messages.Call(mb, f);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) _timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else if (_pendingSet.Add(obj)) _pendingDestroy.Add(obj);
        }

        static void EndOfFrame()
        {
            for (int i = _timedDestroy.Count - 1; i >= 0; i--)
                if (_timedDestroy[i].Value <= Time.time) { ScheduleDestroy(_timedDestroy[i].Key, 0f); _timedDestroy.RemoveAt(i); }
            for (int i = 0; i < _pendingDestroy.Count; i++) DestroyNow(_pendingDestroy[i]);
            _pendingDestroy.Clear();
            _pendingSet.Clear();
            // Every requested load, LoadScene or LoadSceneAsync, finishes at the end of the frame
            // that requested it. Unity finishes LoadScene only in the next frame, and an async
            // load no earlier.
            if (_pendingSceneLoad != null)
            {
                AsyncOperation op = _pendingSceneLoad;
                _pendingSceneLoad = null;
                foreach (GameObject go in _live.ToArray())
                    if (!go._destroyed && go.transform._parent == null && !go._dontDestroyOnLoad) DestroyNow(go);
                Time.timeSinceLevelLoad = 0f;
                try { SceneBuilder?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
                op.Complete();
            }
            Compact();
        }

        static void Compact()
        {
            _live.RemoveAll(g => g._destroyed);
            _prefabs.RemoveAll(g => g._destroyed);
            _behaviours.RemoveAll(b => b._destroyed);
            CoroutineRunner.Compact();
        }

        internal static void RequestSceneLoad(AsyncOperation op)
        {
            if (_pendingSceneLoad == null) _pendingSceneLoad = op;
            else _pendingSceneLoad.Chain(op);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj._destroyed) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Component c) DestroyComponent(c, true);
            else obj._destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go._destroyed) return;
            if (go.activeInHierarchy) go.Deactivate();
            DestroyTree(go);
            Transform t = go.transform;
            t._parent?._children.Remove(t);
            t._parent = null;
        }

        static void DestroyTree(GameObject go)
        {
            if (go._destroyed) return;
            foreach (Component c in go._components.ToArray()) if (!(c is Transform)) DestroyComponent(c, false);
            foreach (Transform child in go.transform._children.ToArray()) DestroyTree(child._gameObject);
            DestroyComponent(go.transform, false);
            go._destroyed = true;
        }

        static void DestroyComponent(Component c, bool detach)
        {
            if (c._destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (c._gameObject.IsLive) mb.EngineDisable();
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb._awoken && c._gameObject.IsLive) Messages.Call(mb, mb.Msgs.OnDestroy);
            }
            try { c.OnComponentDestroyed(); } catch (Exception e) { Debug.LogException(e); }
            c._destroyed = true;
            if (detach) c._gameObject._components.Remove(c);
        }

        // Destroys everything (prefabs too) and resets the engine's global state, for tests.
        public static void Reset()
        {
            _pendingSceneLoad = null;
            _pendingDestroy.Clear();
            _pendingSet.Clear();
            _timedDestroy.Clear();
            foreach (GameObject go in _live.ToArray()) if (go.transform._parent == null) DestroyNow(go);
            foreach (GameObject go in _live.ToArray()) DestroyNow(go);
            foreach (GameObject go in _prefabs.ToArray()) DestroyNow(go);
            _live.Clear(); _prefabs.Clear(); _behaviours.Clear(); _startQueue.Clear();
            CoroutineRunner.Clear();
            BuildingPrefabs = false;
            QuitRequested = false;
            SceneBuilder = null;
            Time.Reset();
            Random.InitState(0);
            Input.Reset();
            Physics.autoSimulation = true;
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Application.targetFrameRate = -1;
            UnityEngine.EventSystems.EventSystem.current = null;
        }
    }

    // Per-type cache of the message methods (private or public, inherited), called through compiled delegates.
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> _cache = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> _receivers = new Dictionary<(Type, string, Type), MethodInfo>();
        public Func<MonoBehaviour, object> Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;

        internal static Messages For(Type t)
        {
            if (_cache.TryGetValue(t, out Messages m)) return m;
            m = new Messages
            {
                Awake = Build(t, "Awake"), OnEnable = Build(t, "OnEnable"), Start = Build(t, "Start"), Update = Build(t, "Update"),
                FixedUpdate = Build(t, "FixedUpdate"), LateUpdate = Build(t, "LateUpdate"), OnDisable = Build(t, "OnDisable"),
                OnDestroy = Build(t, "OnDestroy")
            };
            _cache[t] = m;
            return m;
        }

        static MethodInfo Find(Type type, string name, Type[] args)
        {
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo mi = t.GetMethod(name, f, null, args, null);
                if (mi != null && !mi.IsGenericMethodDefinition) return mi;
            }
            return null;
        }

        static Func<MonoBehaviour, object> Build(Type type, string name)
        {
            MethodInfo mi = Find(type, name, Type.EmptyTypes);
            if (mi == null) return null;
            ParameterExpression p = Expression.Parameter(typeof(MonoBehaviour), "mb");
            Expression call = Expression.Call(Expression.Convert(p, mi.DeclaringType), mi);
            Expression body = mi.ReturnType == typeof(void)
                ? Expression.Block(call, Expression.Constant(null, typeof(object)))
                : (Expression)Expression.Convert(call, typeof(object));
            return Expression.Lambda<Func<MonoBehaviour, object>>(body, p).Compile();
        }

        internal static void Call(MonoBehaviour mb, Func<MonoBehaviour, object> f)
        {
            if (f == null) return;
            try
            {
                // Start (or another message) written as a coroutine runs as one.
                if (f(mb) is IEnumerator routine && mb.isActiveAndEnabled) CoroutineRunner.Start(mb, routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static MethodInfo FindReceiver(Type type, string name, object arg)
        {
            Type at = arg?.GetType();
            var key = (type, name, at);
            if (_receivers.TryGetValue(key, out MethodInfo mi)) return mi;
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && mi == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(f))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) { mi = m; break; }
                    if (ps.Length == 0 && mi == null) mi = m;
                }
            }
            _receivers[key] = mi;
            return mi;
        }

        internal static MethodInfo FindInvokable(Type type, string name) { return Find(type, name, Type.EmptyTypes); }
    }
}
