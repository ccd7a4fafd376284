using UnityEngine;

/// <summary>
/// A soda cup: its own sprite shows cup art m_cupPath + (index+1) + ".png"; m_lid is the lid drawn on it.
/// </summary>
public class UICup : MonoBehaviour
{
    public string m_cupPath = "soda/cup/";
    public GameObject m_lid;

    public void UpdateCup(int index)
    {
        GetComponent<DynamicAsset>().url = m_cupPath + (index + 1) + ".png";
    }

    public void CoverLid(bool cover)
    {
        m_lid.SetActive(cover);
    }
}
