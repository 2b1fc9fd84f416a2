// Stand-in for the Unity engine: coroutines (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame) and Invoke, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Routine, Async }
        internal MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal IEnumerator _root;
        internal bool _done;
        internal Wait _wait;
        internal int _stamp;
        internal float _wake;
        internal AsyncOperation _async;
        internal readonly List<Coroutine> _waiters = new List<Coroutine>();
    }

    internal static class CoroutineRunner
    {
        static readonly List<Coroutine> _running = new List<Coroutine>();
        static int _eofPass;
        struct Invocation { public MonoBehaviour Owner; public string Method; public float Time; }
        static readonly List<Invocation> _invokes = new List<Invocation>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { _owner = owner, _root = routine };
            c._stack.Push(routine);
            _running.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            c._wait = Coroutine.Wait.None;
            while (!c._done)
            {
                if (c._owner._destroyed) { Finish(c); return; }
                IEnumerator top = c._stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c._done) return;
                if (!moved)
                {
                    c._stack.Pop();
                    if (c._stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is WaitForSeconds ws) { c._wait = Coroutine.Wait.Seconds; c._stamp = Time.frameCount; c._wake = Time.time + ws._seconds; return; }
                if (y is WaitForEndOfFrame) { c._wait = Coroutine.Wait.EndOfFrame; c._stamp = _eofPass; return; }
                if (y is Coroutine other)
                {
                    if (other._done) continue;
                    c._wait = Coroutine.Wait.Routine;
                    other._waiters.Add(c);
                    return;
                }
                if (y is IEnumerator nested) { c._stack.Push(nested); continue; }
                if (y is AsyncOperation op)
                {
                    if (op.isDone) continue;
                    c._wait = Coroutine.Wait.Async; c._async = op; return;
                }
                c._wait = Coroutine.Wait.NextFrame; c._stamp = Time.frameCount;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            if (c._done) return;
            c._done = true;
            c._stack.Clear();
            Coroutine[] waiters = c._waiters.ToArray();
            c._waiters.Clear();
            foreach (Coroutine w in waiters)
                if (!w._done && w._wait == Coroutine.Wait.Routine) Advance(w);
        }

        // After Update: yield null, WaitForSeconds and finished async operations.
        internal static void ResumeFrame()
        {
            foreach (Coroutine c in _running.ToArray())
            {
                if (c._done) continue;
                bool ready = false;
                switch (c._wait)
                {
                    case Coroutine.Wait.NextFrame: ready = c._stamp < Time.frameCount; break;
                    case Coroutine.Wait.Seconds: ready = c._stamp < Time.frameCount && Time.time >= c._wake; break;
                    case Coroutine.Wait.Async: ready = c._async.isDone; break;
                }
                if (ready) Advance(c);
            }
        }

        internal static void ResumeEndOfFrame()
        {
            int pass = _eofPass++;
            foreach (Coroutine c in _running.ToArray())
                if (!c._done && c._wait == Coroutine.Wait.EndOfFrame && c._stamp <= pass) Advance(c);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
        {
            foreach (Coroutine c in _running.ToArray())
            {
                if (c._done || c._owner != (object)owner) continue;
                if (routine != null && c != routine) continue;
                if (enumerator != null && c._root != enumerator) continue;
                Finish(c);
            }
        }

        internal static void Compact() { _running.RemoveAll(c => c._done); }
        internal static void Clear()
        {
            foreach (Coroutine c in _running) c._done = true;
            _running.Clear();
            _invokes.Clear();
            _eofPass = 0;
        }

        // ---- Invoke ----
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            _invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }
        internal static void RunInvokes()
        {
            if (_invokes.Count == 0) return;
            float now = Time.time;
            List<Invocation> due = _invokes.FindAll(i => i.Time <= now);
            _invokes.RemoveAll(i => i.Time <= now);
            foreach (Invocation i in due)
            {
                if (i.Owner._destroyed) continue;
                var mi = Messages.FindInvokable(i.Owner.GetType(), i.Method);
                if (mi == null) { Debug.LogError("Trying to Invoke method: " + i.Owner.GetType().Name + "." + i.Method + " couldn't be called."); continue; }
                try { mi.Invoke(i.Owner, null); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }
}
