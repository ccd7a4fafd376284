using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tests the trigger point of the SpriteDrag on this object against the colliders under
/// collidersContainer (the container's own included): hover callbacks every frame of a drag while
/// over one, hover-out on leaving, and DragActionTriggerEvent when the drag is dropped on one.
/// </summary>
public class CollisionSpriteTool : MonoBehaviour
{
    public delegate void DragActionTrigger(SpriteDrag drag, CollisionSpriteTool tool);
    public delegate void HoverCollision(Collider2D col, SpriteDrag drag);

    public Transform collidersContainer;
    /// <summary>Read from collidersContainer in Start and by updateContainer; null means no targets.</summary>
    public List<Collider2D> colliders;

    public DragActionTrigger DragActionTriggerEvent;
    public HoverCollision m_onHoverCollisions;
    public HoverCollision m_onHoverOutCollisions;

    private SpriteDrag m_drag;
    private Collider2D m_hover;

    void Start()
    {
        m_drag = GetComponent<SpriteDrag>();
        m_drag.OnEndDragAction += OnDragEnd;
        if (collidersContainer != null)
        {
            updateContainer();
        }
    }

    /// <summary>Inactive colliders are kept: they count once their objects are shown.</summary>
    public void updateContainer()
    {
        colliders = new List<Collider2D>(collidersContainer.GetComponentsInChildren<Collider2D>(true));
    }

    // After every Update, so the drag has moved the object this frame.
    void LateUpdate()
    {
        if (!m_drag.isDragging)
        {
            // Hover state ends with the drag without a hover-out.
            m_hover = null;
            return;
        }
        Collider2D col = Target();
        if (m_hover != null && m_hover != col && m_onHoverOutCollisions != null)
        {
            m_onHoverOutCollisions(m_hover, m_drag);
        }
        m_hover = col;
        if (col != null && m_onHoverCollisions != null)
        {
            m_onHoverCollisions(col, m_drag);
        }
    }

    // A cancelled drag (disabled, deactivated or sent back) is not a drop.
    void OnDragEnd(SpriteDrag drag)
    {
        if (DragActionTriggerEvent == null || !drag.isActiveAndEnabled || !drag.canDrag || Target() == null)
        {
            return;
        }
        // The handler takes over the object; dragging stays off until re-enabled or sent back.
        drag.canDrag = false;
        DragActionTriggerEvent(drag, this);
    }

    Collider2D Target()
    {
        if (colliders == null)
        {
            return null;
        }
        Vector3 point = m_drag.triggerPos != null ? m_drag.triggerPos.position : transform.position;
        foreach (Collider2D col in colliders)
        {
            if (col != null && Touches(col, point))
            {
                return col;
            }
        }
        return null;
    }

    bool Touches(Collider2D col, Vector2 point)
    {
        if (col.OverlapPoint(point))
        {
            return true;
        }
        if (m_drag.triggerType != SpriteDrag.TriggerType.Circle)
        {
            return false;
        }
        // The circle is sampled at eight points on its edge.
        for (int i = 0; i < 8; i++)
        {
            float a = i * Mathf.PI / 4;
            if (col.OverlapPoint(point + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * m_drag.triggerRadius))
            {
                return true;
            }
        }
        return false;
    }
}
