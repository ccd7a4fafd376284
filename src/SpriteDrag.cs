using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Drags a world sprite with the pointer: press on its collider, move, release. A press takes only
/// the front-most draggable under the pointer, so one object moves at a time.
/// </summary>
public class SpriteDrag : MonoBehaviour
{
    public enum TriggerType
    {
        Point,
        Circle
    }

    /// <summary>The tool tip that CollisionSpriteTool tests; the object itself when unset.</summary>
    public Transform triggerPos;
    public TriggerType triggerType;
    /// <summary>Radius of the Circle trigger around the tip, in world units.</summary>
    public float triggerRadius = 0.3f;
    public float backDuring = 0.5f;
    /// <summary>A trigger turns this off; OnEnable and the end of BackPosition turn it back on.</summary>
    public bool canDrag = true;

    public Action<SpriteDrag> OnBeginDragAction;
    public Action<SpriteDrag> OnDragAction;
    public Action<SpriteDrag> OnEndDragAction;
    public Action<SpriteDrag> OnTweenBackAction;

    /// <summary>World-space pointer movement of the last move.</summary>
    [NonSerialized] public Vector3 dragOffset;
    public bool isDragging { get; private set; }

    private Vector3 m_lastPointer;
    private Vector3 m_startPos;

    void Awake()
    {
        m_startPos = transform.localPosition;
    }

    void OnEnable()
    {
        canDrag = true;
    }

    void OnDisable()
    {
        EndDrag();
    }

    void Update()
    {
        if (!isDragging && !(canDrag && Input.GetMouseButtonDown(0)))
        {
            return;
        }
        Vector3 pointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (isDragging)
        {
            Move(pointer);
            if (!Input.GetMouseButton(0))
            {
                EndDrag();
            }
        }
        else if (Front(pointer) == this)
        {
            isDragging = true;
            m_startPos = transform.localPosition;
            m_lastPointer = pointer;
            dragOffset = Vector3.zero;
            if (OnBeginDragAction != null)
            {
                OnBeginDragAction(this);
            }
        }
    }

    void Move(Vector3 pointer)
    {
        dragOffset = pointer - m_lastPointer;
        dragOffset.z = 0;
        if (dragOffset == Vector3.zero)
        {
            return;
        }
        m_lastPointer = pointer;
        transform.position += dragOffset;
        if (OnDragAction != null)
        {
            OnDragAction(this);
        }
    }

    /// <summary>
    /// Ends a drag by release or by cancel (disable, BackPosition); OnEndDragAction fires for both.
    /// </summary>
    void EndDrag()
    {
        if (!isDragging)
        {
            return;
        }
        isDragging = false;
        if (OnEndDragAction != null)
        {
            OnEndDragAction(this);
        }
    }

    /// <summary>
    /// Tweens back to where the last drag began (inactive objects too) and cancels a drag in progress.
    /// </summary>
    public void BackPosition()
    {
        canDrag = false;
        EndDrag();
        transform.DOLocalMove(m_startPos, backDuring).OnComplete(() =>
        {
            canDrag = true;
            if (OnTweenBackAction != null)
            {
                OnTweenBackAction(this);
            }
        });
    }

    /// <summary>The draggable drawn on top at the point: highest sorting order, then nearest z.</summary>
    static SpriteDrag Front(Vector3 point)
    {
        SpriteDrag front = null;
        foreach (Collider2D col in Physics2D.OverlapPointAll(point))
        {
            SpriteDrag drag = col.GetComponent<SpriteDrag>();
            if (drag == null || !drag.isActiveAndEnabled || !drag.canDrag)
            {
                continue;
            }
            if (front == null || drag.Order() > front.Order() || (drag.Order() == front.Order() && drag.transform.position.z < front.transform.position.z))
            {
                front = drag;
            }
        }
        return front;
    }

    int Order()
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        return sr != null ? sr.sortingOrder : 0;
    }
}
