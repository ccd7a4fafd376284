using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Tap receiver on a world sprite: a press on its collider raises the down callbacks, the release
/// that follows raises the up callbacks. Besides the delegates, it calls the no-argument public
/// methods named in m_downMethod / m_upMethod on every component of m_target (this object when unset).
/// </summary>
public class SpriteTouch : MonoBehaviour
{
    public Action<GameObject> onDownCallback;
    public Action<GameObject> onUpCallback;

    public GameObject m_target;
    public string m_downMethod = "";
    public string m_upMethod = "";

    private bool m_pressed;

    void Update()
    {
        if (Pressed(gameObject))
        {
            m_pressed = true;
            Call(onDownCallback, m_downMethod);
        }
        if (m_pressed && Input.GetMouseButtonUp(0))
        {
            Release();
        }
    }

    // Every down gets its up, also when the touch is switched off while held.
    void OnDisable()
    {
        if (m_pressed)
        {
            Release();
        }
    }

    void Release()
    {
        m_pressed = false;
        Call(onUpCallback, m_upMethod);
    }

    void Call(Action<GameObject> callback, string method)
    {
        if (callback != null)
        {
            callback(gameObject);
        }
        if (string.IsNullOrEmpty(method))
        {
            return;
        }
        foreach (MonoBehaviour mb in (m_target != null ? m_target : gameObject).GetComponents<MonoBehaviour>())
        {
            MethodInfo m = mb.GetType().GetMethod(method, Type.EmptyTypes);
            if (m != null)
            {
                m.Invoke(mb, null);
            }
        }
    }

    /// <summary>Was the pointer pressed this frame on one of the object's own colliders?</summary>
    public static bool Pressed(GameObject go)
    {
        if (!Input.GetMouseButtonDown(0))
        {
            return false;
        }
        Vector2 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        foreach (Collider2D col in go.GetComponents<Collider2D>())
        {
            if (col.OverlapPoint(point))
            {
                return true;
            }
        }
        return false;
    }
}
