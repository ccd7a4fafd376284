using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The cup list: Start builds m_cupCount cup icons in a row under m_content, and hands them to a
/// RewardManager on this object to lock; a tap on one raises onCupClick(cell, index). Each cell's
/// BaseObject tag is its index.
/// </summary>
public class CupScrollView : MonoBehaviour
{
    public GameObject m_content;
    public int m_cupCount = 6;
    public string m_iconPath = "soda/cup/icon/";
    public float m_cellWidth = 220;

    public System.Action<GameObject, int> onCupClick;

    void Start()
    {
        List<GameObject> cups = new List<GameObject>();
        for (int i = 0; i < m_cupCount; i++)
        {
            int index = i;
            GameObject cell = new GameObject("cup" + i, typeof(Image), typeof(DynamicAsset));
            cell.transform.SetParent(m_content.transform, false);
            cell.transform.localPosition = new Vector3(m_cellWidth * (i + 0.5f), 0, 0);
            cell.GetComponent<DynamicAsset>().url = m_iconPath + (i + 1) + ".png";
            cell.AddComponent<BaseObject>().tag = i;
            PointerClickListener.Get(cell).onClick = (GameObject go) =>
            {
                if (onCupClick != null)
                {
                    onCupClick(go, index);
                }
            };
            cups.Add(cell);
        }
        ((RectTransform)m_content.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_cellWidth * m_cupCount);
        RewardManager rm = gameObject.GetComponent<RewardManager>();
        if (rm != null)
        {
            rm.m_utils = cups;
            rm.AddLock();
        }
    }
}
