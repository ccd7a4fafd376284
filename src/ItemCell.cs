using UnityEngine;

/// <summary>
/// One cell of a scroll list: background, icon button and highlight frame.
/// </summary>
public class ItemCell : MonoBehaviour
{
    public GameObject m_Bg;

    public GameObject m_Btn;

    public GameObject m_Bg_h;

    public void SetItemHighlight(bool highlight)
    {
        m_Bg_h.SetActive(highlight);
    }
}
