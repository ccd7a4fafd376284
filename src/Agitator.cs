/*
 * Swaps an agitator tool between an idle image and a working image while a dragged sprite hovers
 * over its collider. Start hooks the hover-in and hover-out events of the CollisionSpriteTool on
 * the same object. The BaseObject flag on that object holds the state, 0 idle and 1 working, so
 * repeated hover events start or stop work only once. The electric type animates the separate
 * stick object and resets its image on stop. The normal type swaps only its own image between the
 * in-container path and the original path.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Agitator : MonoBehaviour
{
    public enum AgitatorType
    {
        eNormal,
        eElectric
    }

    public AgitatorType m_type;
    public string m_originalPath;
    public GameObject m_stick;
    public string m_inContainerPath;

    /// <summary>
    /// Frame prefix for the electric stick: with begin 3 and end 5, StartWork builds
    /// tool/agitator/agitator2_3.png through agitator2_5.png.
    /// </summary>
    public string m_stickPath = "tool/agitator/agitator2_";
    public int m_stickBegin = 3;
    public int m_stickEnd = 5;
    public string m_sortingLayerName = "Default";

	// Use this for initialization
	void Start () {
        CollisionSpriteTool ct = this.gameObject.GetComponent<CollisionSpriteTool>();
        ct.m_onHoverCollisions += OnHoverCollision;
        ct.m_onHoverOutCollisions += OnHoverOutCollision;

        // An empty original path gets a default for the type, and StopWork later shows that path
        // as the idle image.
        if( m_originalPath == "")
        {
            if( m_type == AgitatorType.eElectric)
            {
                m_originalPath = "tool/agitator/agitator2_2.png";
            }
            else
                m_originalPath = "tool/agitator/agitator1_1.png";
        }
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    /// <summary>
    /// Stops work whatever the flag holds and then clears the flag, so the next hover starts work
    /// again.
    /// </summary>
    public void StopStickAnimation()
    {
        StopWork();
        BaseObject bo = this.gameObject.GetComponent<BaseObject>();
        bo.flag = 0;
    }

    public void OnHoverCollision( Collider2D col, SpriteDrag drag)
    {
        BaseObject bo = this.gameObject.GetComponent<BaseObject>();
        if (bo.flag == 0)
        {
            this.StartWork();
            bo.flag = 1;
        }
        
    }

    public void OnHoverOutCollision(Collider2D col, SpriteDrag drag)
    {
        BaseObject bo = this.gameObject.GetComponent<BaseObject>();
        if (bo.flag == 1)
        {
            bo.flag = 0;
            this.StopWork();
        }
    }

    private void StartWork()
    {
        if(m_type == AgitatorType.eElectric)
        {
            AnimationHelp ha = m_stick.GetComponent<AnimationHelp>();
            ha.SetAnimationList(m_stickPath, m_stickBegin, m_stickEnd, true);
            ha.PlayAnimation();
        }
        else
        {
            // The normal agitator has no animation and only shows its in-container image.
            this.gameObject.GetComponent<DynamicAsset>().url = m_inContainerPath;
        }
        
    }

    private void StopWork()
    {
        if(m_type == AgitatorType.eElectric)
        {
            AnimationHelp ha = m_stick.GetComponent<AnimationHelp>();
            ha.StopAnimation();
            // The stick's image is reset after the animation stops; otherwise it would stay on the
            // last frame shown.
            m_stick.GetComponent<DynamicAsset>().url = m_originalPath;
        }
        else
        {
            this.gameObject.GetComponent<DynamicAsset>().url = m_originalPath;
        }
        
    }
}
