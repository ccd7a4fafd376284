using UnityEngine;

/// <summary>
/// Puts every renderer of the object and its children on one sorting layer.
/// </summary>
public class SortLayerManager : MonoBehaviour
{
    /// <summary>Applied in Start when set (callers set it right after AddComponent).</summary>
    public string m_sortingLayerName = "";

    void Start()
    {
        if (!string.IsNullOrEmpty(m_sortingLayerName))
        {
            SetSortLayer(m_sortingLayerName);
        }
    }

    public void SetSortLayer(string layer)
    {
        m_sortingLayerName = layer;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.sortingLayerName = layer;
        }
    }
}
