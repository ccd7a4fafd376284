using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a StreamingAssets sprite, given by its relative url, in the SpriteRenderer or UI Image on
/// this object. A sprite ResManager already holds is shown before the setter returns.
/// </summary>
public class DynamicAsset : MonoBehaviour
{
    private string m_url;

    public string url
    {
        get { return m_url; }
        set
        {
            m_url = value;
            ResManager.Instance.LoadAsset(new ResManager.Asset(value), Apply);
        }
    }

    void Apply(ResManager.Asset asset)
    {
        // A later url wins over an earlier load that arrives after it.
        if (this == null || asset.url != m_url)
        {
            return;
        }
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.sprite = asset.sprite;
        }
        else
        {
            GetComponent<Image>().sprite = asset.sprite;
        }
    }
}
