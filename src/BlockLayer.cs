using UnityEngine;
using UnityEngine.UI;

public class BlockLayer : MonoBehaviour {
    static BlockLayer m_instance;
	// Use this for initialization
	void Start () {
        // m_instance is set in Start, not at Instantiate, so Remove called in the same frame as
        // Show finds no instance.
        m_instance = this;
	}

    static public void Show()
    {
        GameObject.Instantiate(Resources.Load<BlockLayer>("BlockLayer"));
    }

    static public void Remove(float delay = 0)
    {
        if (m_instance)
        {
            // Invoke calls Dispose by name after the delay.
            if (delay > 0)
                m_instance.Invoke("Dispose", delay);
            else
                m_instance.Dispose();
        }
    }

    public void Dispose()
    {
        Destroy(m_instance.gameObject);
        m_instance = null;
    }
}
