using System;
using System.Collections.Generic;

/// <summary>
/// Static event hub. Handlers are registered per exact event type and called at once when an
/// event of that type is thrown; handlers of base or derived event types are not called.
/// Handlers may register or remove handlers while an event is being thrown: a handler removed
/// during a throw is not called afterwards, one added during a throw is called from the next one.
/// </summary>
public static class CX_EventSystem
{
    #region Fields ------------------------------------------------------------
    private static readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();
    #endregion

    #region Methods -----------------------------------------------------------
    public static void Register<T>(Action<T> handler) where T : CX_Event
    {
        if (handler == null)
        {
            return;
        }

        List<Delegate> handlers;
        if (!_handlers.TryGetValue(typeof(T), out handlers))
        {
            handlers = new List<Delegate>();
            _handlers.Add(typeof(T), handlers);
        }
        handlers.Add(handler);
    }

    public static void Remove<T>(Action<T> handler) where T : CX_Event
    {
        List<Delegate> handlers;
        if (handler != null && _handlers.TryGetValue(typeof(T), out handlers))
        {
            handlers.Remove(handler);
        }
    }

    public static void ThrowEvent<T>(T evt) where T : CX_Event
    {
        List<Delegate> handlers;
        if (!_handlers.TryGetValue(typeof(T), out handlers) || handlers.Count == 0)
        {
            return;
        }

        // A snapshot keeps the loop valid when handlers change the list.
        Delegate[] snapshot = handlers.ToArray();
        for (int i = 0; i < snapshot.Length; i++)
        {
            if (!handlers.Contains(snapshot[i]))
            {
                continue;
            }
            ((Action<T>)snapshot[i])(evt);
        }
    }
    #endregion
}
