using UnityEngine;

/// <summary>
/// Global first-touch input read from the mouse API each frame. Touches are ignored while
/// InputUtil.isOnUI is set (the loading overlay is up).
/// </summary>
public class TouchManager : MonoBehaviour
{
    public delegate void TouchDelegate(TouchEventArgs args);

    public TouchDelegate onFirstTouchBegan;
    public TouchDelegate onFirstTouchMoved;
    public TouchDelegate onFirstTouchEnded;
    public TouchDelegate onTwoTouchMoved;

    static TouchManager m_instance;
    float m_lastBeganTime;
    Vector3 m_lastMousePos;

    /// <summary>
    /// Seconds between the start of the previous touch and the start of the current one, so a
    /// touch-began handler sees how long the player paused.
    /// </summary>
    public float TouchTimeDelt { get; private set; }

    public static TouchManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                return new GameObject("[TouchManager]").AddComponent<TouchManager>();
            }
            return m_instance;
        }
    }

    void Awake()
    {
        if (m_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        m_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (InputUtil.isOnUI)
        {
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {
            TouchTimeDelt = Time.time - m_lastBeganTime;
            m_lastBeganTime = Time.time;
            Raise(onFirstTouchBegan);
        }
        else if (Input.GetMouseButton(0) && Input.mousePosition != m_lastMousePos)
        {
            Raise(onFirstTouchMoved);
        }
        if (Input.GetMouseButtonUp(0))
        {
            Raise(onFirstTouchEnded);
        }
        m_lastMousePos = Input.mousePosition;
    }

    void Raise(TouchDelegate callback)
    {
        if (callback != null)
        {
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            callback(new TouchEventArgs { touchedPos = pos });
        }
    }
}
