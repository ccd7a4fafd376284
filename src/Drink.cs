using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// The soda in its cup. The juice level runs from 0 (empty) to 1 (full) and places m_juice between
/// m_emptyY and m_fullY, where the cup's mask hides what lies below. Filling and sipping change it
/// by their rate each frame.
/// </summary>
public class Drink : MonoBehaviour
{
    public UICup m_cup;
    public GameObject m_juice;
    public GameObject m_top;
    public GameObject m_straw;
    public Material m_cupMat;
    public string m_juicePath = "soda/juice/";
    public string m_strawPath = "soda/straw/";
    public float m_emptyY = -2.2f;
    public float m_fullY = 0;
    public float m_drinkRate = 0.005f;

    public Action onAddJuiceFinish;
    public Action onDrinkJuiceFinish;
    public bool drinkEnable;

    float m_level;
    float m_rate;
    bool m_adding;
    bool m_drinking;
    Vector3? m_strawPos;

    void Update()
    {
        if (m_adding)
        {
            SetLevel(Mathf.Min(1f, m_level + m_rate));
            if (m_level >= 1f)
            {
                m_adding = false;
                if (onAddJuiceFinish != null)
                {
                    onAddJuiceFinish();
                }
            }
        }
        else if (m_drinking)
        {
            SetLevel(Mathf.Max(0f, m_level - m_drinkRate));
            if (m_level <= 0f)
            {
                m_drinking = false;
                if (onDrinkJuiceFinish != null)
                {
                    onDrinkJuiceFinish();
                }
            }
        }
    }

    public void UpdateCup(int cupIndex)
    {
        m_cup.UpdateCup(cupIndex);
    }

    /// <summary>Shows the cup full of this flavour.</summary>
    public void ShowJuice(int flavorIndex)
    {
        SetFlavor(flavorIndex);
        SetLevel(1f);
    }

    /// <summary>Fills by rate each frame with this flavour until full or stopped; a full cup takes no more.</summary>
    public void AddJuice(int flavor, float rate)
    {
        SetFlavor(flavor);
        m_rate = rate;
        m_adding = m_level < 1f;
    }

    public void StopAddJuice()
    {
        m_adding = false;
    }

    /// <summary>Sips until empty or stopped, only while drinkEnable.</summary>
    public void DoDrink()
    {
        m_drinking = drinkEnable && m_level > 0f;
    }

    public void StopDrink()
    {
        m_drinking = false;
    }

    public void DrinkAgain()
    {
        m_drinking = false;
        SetLevel(1f);
    }

    /// <summary>Shows straw index (none when negative); animate slides it down into the cup.</summary>
    public void UpdateStraw(int index, bool animate)
    {
        m_straw.SetActive(index >= 0);
        if (index < 0)
        {
            return;
        }
        m_straw.GetComponent<DynamicAsset>().url = m_strawPath + (index + 1) + ".png";
        if (m_strawPos == null)
        {
            m_strawPos = m_straw.transform.localPosition;
        }
        if (animate)
        {
            m_straw.transform.localPosition = m_strawPos.Value + new Vector3(0, 2, 0);
            m_straw.transform.DOLocalMove(m_strawPos.Value, 0.5f);
        }
    }

    void SetFlavor(int flavor)
    {
        m_juice.GetComponent<DynamicAsset>().url = m_juicePath + (flavor + 1) + ".png";
    }

    void SetLevel(float level)
    {
        m_level = level;
        m_juice.SetActive(level > 0f);
        Vector3 p = m_juice.transform.localPosition;
        m_juice.transform.localPosition = new Vector3(p.x, Mathf.Lerp(m_emptyY, m_fullY, level), p.z);
    }
}
