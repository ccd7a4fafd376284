using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Click callback for a UI object; onClick is a plain field, so setting it replaces the handler.
/// </summary>
public class PointerClickListener : MonoBehaviour, IPointerClickHandler
{
    public System.Action<GameObject> onClick;

    public static PointerClickListener Get(GameObject go)
    {
        PointerClickListener listener = go.GetComponent<PointerClickListener>();
        if (listener == null)
        {
            listener = go.AddComponent<PointerClickListener>();
        }
        return listener;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }
}
