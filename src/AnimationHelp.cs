/*
 * Plays a frame-by-frame animation by setting this object's DynamicAsset url to one image path
 * after another, every m_duration seconds. The path list comes from m_animationPath in Start, from
 * either SetAnimationList overload, or from SetDatas, which also sets the timing and the end
 * behaviour. PlayAnimation runs a coroutine from frame 0, and StopAnimation stops it on the frame
 * last shown. Without looping, a run ends after the last frame, can restore the sprite captured in
 * Start, and then calls finishCallback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimationHelp : MonoBehaviour {
    public enum ResourceType
    {
        Resources,
        StreamingAssets
    }

    public string[] m_animationPath;
    public ResourceType m_resourceType = ResourceType.StreamingAssets;
    public float m_duration = 0.3f;
    public bool m_returnFirst = false;
    public bool m_loop = false;

    public delegate void VoidDelegate();
    public VoidDelegate finishCallback;
    public VoidDelegate loopFinishCallback;

    /// <summary>
    /// Texture of the sprite present at Start; it is used to rebuild that sprite when m_returnFirst
    /// ends a run.
    /// </summary>
    private Texture2D      m_texuteOrig;
    private int         m_count;
    /// <summary>
    /// Set at the end of Start. Until then the coroutine keeps waiting without advancing, so no
    /// frame is shown before the original texture is captured.
    /// </summary>
    private bool        m_isStart;
    private List<string> m_animationList = new List<string>();
	// Use this for initialization
	void Start () {
        if (m_animationPath != null && m_animationPath.Length > 0)
        {
            this.SetAnimationList(m_animationPath);
        }

        if ((bool)(this.gameObject.GetComponent<SpriteRenderer>().sprite))
        {
            m_texuteOrig = this.gameObject.GetComponent<SpriteRenderer>().sprite.texture;
        }
        m_isStart = true;
	}
	
	// Update is called once per frame
	void Update () {

	}

    void Awake()
    {
    }

    public void SetAnimationList(string path, int beginIndex, int endIndex, bool isPng = true)
    {
        m_animationList.Clear();
        // Ascending when begin is at most end: 3 to 5 gives frames 3, 4 and 5.
        for( int i = beginIndex; i<=endIndex; ++i)
        {
            m_animationList.Add(path + i.ToString() + (isPng ? ".png" : ".jpg"));
        }
        // Descending when begin is at least end: 5 to 3 gives frames 5, 4 and 3. When begin equals
        // end, both loops run, so that single frame is added twice.
        for (int i = beginIndex; i >= endIndex; --i)
        {
            m_animationList.Add(path + i.ToString() + (isPng ? ".png" : ".jpg"));
        }
    }

    public void SetAnimationList( string[] list)
    {
        m_animationList.Clear();
        for (int i = 0; i < list.Length; i++ )
        {
            m_animationList.Add(list[i]);
        }
    }

    public void SetDatas( string[] list, ResourceType type = ResourceType.StreamingAssets, float dt = .3f, bool returnOrig = false, bool loop = false)
    {
        m_animationList.Clear();
        for (int i = 0; i < list.Length; i++)
        {
            m_animationList.Add(list[i]);
        }

        this.m_resourceType = type;
        this.m_duration = dt;
        this.m_returnFirst = returnOrig;
        this.m_loop = loop;
    }

    public void PlayAnimation()
    {
        m_count = 0;
        StartCoroutine("updateImage");
    }

    public void StopAnimation()
    {
        StopCoroutine("updateImage");
    }

    IEnumerator updateImage()
    {
        while (true)
        {
            // The wait comes before each frame, so the first frame appears m_duration seconds
            // after PlayAnimation.
            yield return new WaitForSeconds(m_duration);
            if (m_isStart)
            {
                // m_count equal to the list length marks one full pass. With 3 frames, this
                // happens on the fourth tick, after frames 0, 1 and 2.
                if (m_count == m_animationList.Count)
                {
                    if (!m_loop)
                    {
                        if ( m_returnFirst)
                        {
                            // The rebuilt sprite is centred at 100 pixels per unit, from the
                            // texture captured in Start.
                            this.gameObject.GetComponent<SpriteRenderer>().sprite = Sprite.Create(m_texuteOrig, new Rect(0, 0, m_texuteOrig.width, m_texuteOrig.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
                        }
                        this.StopCoroutine("updateImage");
                        // 停止动画
                        if ( finishCallback != null)
                        {
                            finishCallback();
                        }
                        yield break;
                    }
                    else 
                    {
                        // m_count is never reset while looping, so the equality holds only once,
                        // and this callback fires after the first pass only.
                        if (loopFinishCallback != null)
                        {
                            this.loopFinishCallback();
                        }
                    }
                }

                // 播放序列帧
                Debug.Log("=======updateImage===="+m_animationList[m_count % m_animationList.Count]);
                // The modulo wraps the index while looping: with 3 frames, a count of 4 shows
                // frame 1.
                this.gameObject.GetComponent<DynamicAsset>().url = m_animationList[m_count % m_animationList.Count];

                m_count++;
            }
        }

    }
}
