using System;
using System.Collections.Generic;

/// <summary>
/// Event bus keyed by name. Dispatching an event nobody listens to does nothing.
/// </summary>
public static class Messenger
{
    static readonly Dictionary<string, Delegate> m_events = new Dictionary<string, Delegate>();

    public static void AddListener(string eventName, Action handler)
    {
        Add(eventName, handler);
    }

    public static void AddListener<T>(string eventName, Action<T> handler)
    {
        Add(eventName, handler);
    }

    public static void RemoveListener(string eventName, Action handler)
    {
        Remove(eventName, handler);
    }

    public static void RemoveListener<T>(string eventName, Action<T> handler)
    {
        Remove(eventName, handler);
    }

    public static void DispatchEvent(string eventName)
    {
        Delegate d;
        if (m_events.TryGetValue(eventName, out d) && d is Action)
        {
            ((Action)d)();
        }
    }

    public static void DispatchEvent<T>(string eventName, T arg)
    {
        Delegate d;
        if (m_events.TryGetValue(eventName, out d) && d is Action<T>)
        {
            ((Action<T>)d)(arg);
        }
    }

    public static void Cleanup()
    {
        m_events.Clear();
    }

    static void Add(string eventName, Delegate handler)
    {
        Delegate d;
        m_events.TryGetValue(eventName, out d);
        m_events[eventName] = Delegate.Combine(d, handler);
    }

    static void Remove(string eventName, Delegate handler)
    {
        Delegate d;
        if (!m_events.TryGetValue(eventName, out d))
        {
            return;
        }
        d = Delegate.Remove(d, handler);
        if (d == null)
        {
            m_events.Remove(eventName);
        }
        else
        {
            m_events[eventName] = d;
        }
    }
}
