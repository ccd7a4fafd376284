/*
 * Moves a UI element by the pointer delta on each drag event the EventSystem sends. It also
 * forwards begin, drag and end to subscribers, passing the element and the event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a UI element: its RectTransform follows the pointer delta.
/// </summary>
public class UGUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public event System.Action<UGUIDrag, PointerEventData> OnBeginDragAction;
    public event System.Action<UGUIDrag, PointerEventData> OnDragAction;
    public event System.Action<UGUIDrag, PointerEventData> OnEndDragAction;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (OnBeginDragAction != null)
        {
            OnBeginDragAction(this, eventData);
        }
    }

    /// <summary>
    /// The move is applied before OnDragAction fires, so subscribers already see the new
    /// anchoredPosition.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        ((RectTransform)transform).anchoredPosition += eventData.delta;
        if (OnDragAction != null)
        {
            OnDragAction(this, eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (OnEndDragAction != null)
        {
            OnEndDragAction(this, eventData);
        }
    }
}
