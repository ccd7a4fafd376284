/*
 * Opens or closes a hinged top by rotating m_up about z: to m_rotate degrees (default 9) when
 * opening, back to zero when closing. It either tweens over 0.3 s or sets the angle at once.
 */
using UnityEngine;
using DG.Tweening;

public class Clamp : MonoBehaviour {

    public GameObject m_up;

    public GameObject m_food;

    public GameObject Triggle;

    public float m_rotate = 9f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OpenClamp(bool open = true,bool animate = true)
    {
        if (open)
        {
            if (animate)
            {
                // The tween aims at an absolute angle, so opening twice does not add up.
                m_up.transform.DOLocalRotate(new Vector3(0, 0, m_rotate), 0.3f);
            }
            else
            {
                m_up.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, m_rotate));
            }
        }
        else
        {
            if (animate)
            {
                m_up.transform.DOLocalRotate(Vector3.zero, 0.3f);
            }
            else
            {
                m_up.transform.localRotation = Quaternion.Euler(Vector3.zero);
            }
        }
    }
}
