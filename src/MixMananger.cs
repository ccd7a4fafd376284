using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Counts stir / grate / roll steps (one DoMix per hover frame) in m_mixNumbs stages of m_mixSpeed
/// steps. Each stage raises onMixCallbackEvent(stage) as it starts, stage 0 first, and shows image
/// m_mixPath + (stage + 1) + ".png" in m_mixture when both are set; the last step raises
/// onMixFinishEvent once.
/// </summary>
public class MixMananger
{
    private static MixMananger m_instance;

    public static MixMananger Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new MixMananger();
            }
            return m_instance;
        }
    }

    /// <summary>Set by callers (-1 or the shape index); the stage images do not use it.</summary>
    public int m_mixStartIndex = -1;
    public int m_mixNumbs;
    public int m_mixSpeed;
    /// <summary>Set by callers (0 or -1); nothing turns with it.</summary>
    public int m_mixRotateSpeed;
    public string m_mixPath;
    /// <summary>Layer holder (Container.foodRoot) that gets the stage images as child "mixture".</summary>
    public GameObject m_mixture;
    public Material m_material;

    public Action onMixFinishEvent;
    public Action<int> onMixCallbackEvent;

    public int mixCurrentCount;

    public void Reset()
    {
        mixCurrentCount = 0;
        m_mixPath = null;
        m_mixture = null;
        m_material = null;
        onMixFinishEvent = null;
        onMixCallbackEvent = null;
    }

    /// <summary>With first set, the first stage image replaces the layers already in the mixture.</summary>
    public void DoMix(bool first = false)
    {
        int total = m_mixNumbs * m_mixSpeed;
        if (mixCurrentCount >= total)
        {
            return;
        }
        mixCurrentCount++;
        if ((mixCurrentCount - 1) % m_mixSpeed == 0)
        {
            int stage = (mixCurrentCount - 1) / m_mixSpeed;
            ShowStage(stage, first);
            if (onMixCallbackEvent != null)
            {
                onMixCallbackEvent(stage);
            }
        }
        if (mixCurrentCount == total && onMixFinishEvent != null)
        {
            onMixFinishEvent();
        }
    }

    void ShowStage(int stage, bool first)
    {
        if (m_mixture == null || string.IsNullOrEmpty(m_mixPath))
        {
            return;
        }
        Transform mix = m_mixture.transform.Find("mixture");
        if (mix == null)
        {
            // The mixture is drawn above the layers it was stirred from.
            SpriteRenderer sr = new GameObject("mixture").AddComponent<SpriteRenderer>();
            foreach (Transform child in m_mixture.transform)
            {
                SpriteRenderer layer = child.GetComponent<SpriteRenderer>();
                if (layer == null)
                {
                    continue;
                }
                sr.sortingLayerName = layer.sortingLayerName;
                sr.sortingOrder = Mathf.Max(sr.sortingOrder, layer.sortingOrder + 1);
                if (first)
                {
                    layer.DOFade(0, 0.5f);
                    UnityEngine.Object.Destroy(child.gameObject, 0.5f);
                }
            }
            sr.transform.SetParent(m_mixture.transform, false);
            if (m_material != null)
            {
                sr.material = m_material;
            }
            mix = sr.gameObject.AddComponent<DynamicAsset>().transform;
        }
        mix.GetComponent<DynamicAsset>().url = m_mixPath + (stage + 1) + ".png";
    }
}
