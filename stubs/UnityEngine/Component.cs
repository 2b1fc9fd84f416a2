// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (messages, coroutines, Invoke), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject?.transform; } }
        public override string name { get { return _gameObject != null ? _gameObject.name : base.name; } set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }

        // Hooks for the stand-in's own components (registries etc.).
        protected internal virtual void OnComponentAdded() { }
        protected internal virtual void OnComponentDestroyed() { }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(false); }

    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && _gameObject != null && _gameObject.IsLive && _gameObject.activeInHierarchy && !_destroyed)
                {
                    if (value) mb.EngineActivate(); else mb.EngineDisable();
                }
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && !_destroyed && _gameObject != null && !_gameObject._isPrefab && _gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _onEnabled, _started, _startQueued;
        internal Messages _messages;
        internal Messages Msgs { get { return _messages ?? (_messages = Messages.For(GetType())); } }

        internal void EngineActivate()
        {
            if (!_awoken)
            {
                _awoken = true;
                Messages.Call(this, Msgs.Awake);
                if (_destroyed || !_gameObject.activeInHierarchy) return;
            }
            if (_enabled && !_onEnabled)
            {
                _onEnabled = true;
                Messages.Call(this, Msgs.OnEnable);
                if (!_started && !_startQueued) { _startQueued = true; EngineHost.QueueStart(this); }
            }
        }

        internal void EngineDisable()
        {
            if (!_onEnabled) return;
            _onEnabled = false;
            Messages.Call(this, Msgs.OnDisable);
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (_gameObject == null || !_gameObject.IsLive || !_gameObject.activeInHierarchy || _destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }
        /// <summary>
        /// Of the stopping and invoking calls, only StopAllCoroutines and CancelInvoke exist here;
        /// Unity's MonoBehaviour also has StopCoroutine, Invoke and InvokeRepeating.
        /// </summary>
        public void StopAllCoroutines() { CoroutineRunner.Stop(this, null, null); }

        // ---- Invoke ----
        public void CancelInvoke() { CoroutineRunner.CancelInvoke(this, null); }
    }
}
