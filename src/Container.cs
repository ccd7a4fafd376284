using DG.Tweening;
using UnityEngine;

/// <summary>
/// Holds food as stacked sprite layers under foodRoot (bowl, sieve, spoon, pan, mould), each layer
/// drawn above the one before.
/// </summary>
public class Container : MonoBehaviour
{
    public GameObject foodRoot;
    /// <summary>Tilted by the rice press; wired in the scene where it is used.</summary>
    public GameObject foodMask;
    /// <summary>Sorting layer for layers added later; empty means the container's own sprite layer.</summary>
    public string m_sortingLayerName = "";

    /// <summary>Adds a layer named "food" on top, fading in over time when fadeIn is set.</summary>
    public void AddFood(string path, Material mat = null, bool fadeIn = false, float time = 0, Vector3 offset = default(Vector3))
    {
        // Orders 1 and 2 above the container's own sprite are left for AddOther back layers.
        SpriteRenderer sr = AddSprite(path, "food", foodRoot.transform, OwnOrder() + 3 + foodRoot.transform.childCount, offset);
        if (mat != null)
        {
            sr.material = mat;
        }
        if (fadeIn)
        {
            Color c = sr.color;
            c.a = 0;
            sr.color = c;
            sr.DOFade(1, time);
        }
    }

    /// <summary>Adds a named sprite outside the food stack (e.g. plastic wrap), kept by ResetFood.</summary>
    public void AddOther(string path, string name, int sortingOrder, Vector3 offset = default(Vector3))
    {
        AddSprite(path, name, transform, sortingOrder, offset);
    }

    /// <summary>Removes every layer after time, fading it out when fade is set.</summary>
    public void PourFood(bool fade, float time)
    {
        foreach (Transform food in foodRoot.transform)
        {
            Remove(food.gameObject, fade, time);
        }
    }

    /// <summary>Fades out and removes the top layer.</summary>
    public void PourFoodLastLayer(float time)
    {
        int count = foodRoot.transform.childCount;
        if (count > 0)
        {
            Remove(foodRoot.transform.GetChild(count - 1).gameObject, true, time);
        }
    }

    public void ResetFood()
    {
        foreach (Transform food in foodRoot.transform)
        {
            Destroy(food.gameObject);
        }
    }

    /// <summary>Sets the layer of the container's renderers, food included, and of later layers.</summary>
    public void SetSortLayer(string layer)
    {
        m_sortingLayerName = layer;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.sortingLayerName = layer;
        }
    }

    SpriteRenderer AddSprite(string path, string name, Transform parent, int order, Vector3 offset)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = offset;
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        SpriteRenderer own = GetComponent<SpriteRenderer>();
        sr.sortingLayerName = m_sortingLayerName != "" || own == null ? m_sortingLayerName : own.sortingLayerName;
        sr.sortingOrder = order;
        go.AddComponent<DynamicAsset>().url = path;
        return sr;
    }

    int OwnOrder()
    {
        SpriteRenderer own = GetComponent<SpriteRenderer>();
        return own != null ? own.sortingOrder : 0;
    }

    void Remove(GameObject food, bool fade, float time)
    {
        if (fade)
        {
            foreach (SpriteRenderer sr in food.GetComponentsInChildren<SpriteRenderer>())
            {
                sr.DOFade(0, time);
            }
        }
        Destroy(food, time);
    }
}
