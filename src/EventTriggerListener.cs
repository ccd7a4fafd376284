using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// UI pointer events for the object it sits on. A disabled listener gets no events, which is how
/// buttons are switched off.
/// </summary>
public class EventTriggerListener : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{
    public event System.Action<GameObject, PointerEventData> OnClick;
    public event System.Action<GameObject, PointerEventData> OnDown;

    // A short scale punch on press.
    public bool showEffect = true;

    public static EventTriggerListener Get(GameObject go)
    {
        EventTriggerListener listener = go.GetComponent<EventTriggerListener>();
        if (listener == null)
        {
            listener = go.AddComponent<EventTriggerListener>();
        }
        return listener;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (showEffect)
        {
            // A punch still running is finished first, so its scale is the one restored.
            DOTween.Kill(this, true);
            Vector3 scale = transform.localScale;
            DOTween.Sequence().Append(transform.DOScale(scale * 1.1f, 0.1f)).Append(transform.DOScale(scale, 0.1f)).SetId(this);
        }
        if (OnDown != null)
        {
            OnDown(gameObject, eventData);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (OnClick != null)
        {
            OnClick(gameObject, eventData);
        }
    }
}
