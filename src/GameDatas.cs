using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player's choices, handed from one step and scene to the next. It lives across scene loads.
/// An index of -1 means nothing chosen.
/// </summary>
public class GameDatas : MonoBehaviour
{
    static GameDatas m_instance;

    public int m_packageIndex;
    public int m_flavorIndex = -1;
    public int[] m_flavorsIndex = new int[6];
    public int m_meatIndex;
    public int m_shapeIndex;
    public int m_cupIndex;
    public int m_creamIndex = -1;
    public int m_strawIndex = -1;
    public int m_sauceIndex = -1;
    public int m_dishIndex = -1;
    public int m_count;
    public int m_juiceMachineGroup;
    public List<int> m_juiceUnlock = new List<int>();
    public List<int> m_icecreamUnlock = new List<int>();
    public bool m_backMapWithCompleted;
    public bool m_moduleBack;
    public GameObject m_preSceneObj;
    public BasePageManager m_sumSceneManager;

    public static GameDatas Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new GameObject("[GameDatas]").AddComponent<GameDatas>();
                DontDestroyOnLoad(m_instance.gameObject);
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Forgets the food pictures taken so far.
    /// </summary>
    public void ClearCaptureDic()
    {
        ScreenCaptureRect.ClearCaptures();
    }
}
