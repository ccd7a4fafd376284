using UnityEngine;

/// <summary>
/// Destroys its object as soon as its world position leaves the check rect, tested every frame.
/// </summary>
public class CheckDestory : MonoBehaviour {
    public GameObject m_checkTransform;
    Bounds m_checkRect;
	// Use this for initialization
	void Start () {
        if (m_checkTransform.GetComponent<BoxCollider2D>())
        {
            m_checkRect = m_checkTransform.GetComponent<BoxCollider2D>().bounds;
        }
        else
        {
            // The screen in world units (100 pixels each), by integer pixel division: a width of
            // 1920 gives x from -9 to 9.
            m_checkRect.min = new Vector2(-Camera.main.pixelWidth / 200, -Camera.main.pixelHeight / 200);
            m_checkRect.max = new Vector2(Camera.main.pixelWidth / 200, Camera.main.pixelHeight / 200);
        }
	}
	
	// Update is called once per frame
	void Update () {
	    if (!m_checkRect.Contains(UnityHelp.GetWorldPos( transform.position)))
        {
            Debug.Log("=======Destroy====");
            Destroy(this.gameObject);
        }
	}
}
