using UnityEngine;
using UnityEngine.UI;

public class BlockLayer : MonoBehaviour {
    static BlockLayer m_instance;
	// Use this for initialization
	// Set in Awake, which runs inside Instantiate, so Remove in the same frame as Show finds it.
	void Awake () {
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
        // Destroys this layer, not a newer one shown while this one's delayed Dispose waited.
        Destroy(gameObject);
        if (m_instance == this)
            m_instance = null;
    }
}
