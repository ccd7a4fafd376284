/*
 * Runs the bread-cutting step. It loads the flavor's bun art, shows a cut-line guide once the
 * bread appears, and lets the player drag a knife. Each hover-collision callback pins the knife to
 * a horizontal band across the bread and adds one to a count. The 50th callback ends the cut with
 * an animation that lifts the top bun and advances. A rubbing sound plays while cutting and stops
 * at drag end or on completion.
 */
using UnityEngine;
using DG.Tweening;

public class CutBreadLayer : BaseLayer {

    public GameObject m_board;
    public GameObject m_bread;
    public GameObject m_breadDown;
    public GameObject m_breadUp;
    public GameObject m_knife;

    private int m_flavorIndex;
    private int m_cutCount = 0;

	// Use this for initialization
	protected override void Start () {
        base.Start();
        m_flavorIndex = GameDatas.Instance.m_flavorIndex;
        CollisionSpriteTool tool = m_knife.GetComponent<CollisionSpriteTool>();
        tool.m_onHoverCollisions += OnToolHoverCollision;
       
        m_knife.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
        m_knife.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

        // The same one-based paths as Burger.UpdateBurger uses for ordinary flavors, so the cut
        // bread matches the finished burger.
        m_breadDown.GetComponent<DynamicAsset>().url = "burger/bread/down" + (m_flavorIndex + 1) + ".png";
        m_breadUp.GetComponent<DynamicAsset>().url = "burger/bread/up" + (m_flavorIndex + 1) + ".png";

        // The texture is loaded up front so the guide can show it as soon as OnShowEnd fires.
        GuideManager.Instance.LoadTexute("burger/bread/line");
        m_bread.GetComponent<UIEffect>().OnShowEnd += delegate
        {
            GuideManager.Instance.ShowGuideDisplay("burger/bread/line",m_bread.transform.position);
        };
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OnDragBegin(SpriteDrag go)
    {
        go.GetComponent<SortLayerManager>().SetSortLayer("Tool");
        go.transform.DOLocalRotate(Vector3.zero,0.3f);
    }

    public void OnDragEnd(SpriteDrag go)
    {
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rubbing);
    }

    public void OnToolHoverCollision(Collider2D col,SpriteDrag drag)
    {
        GameObject go = drag.gameObject;
        
        if (go == m_knife)
        {
            Vector3 pos;
            Vector3 pos1;
            // pos is the trigger point's offset from the bread center. A y outside 0–0.4 snaps to
            // 0.2, so a trigger 0.9 above the center is pulled down to 0.2.
            pos = m_knife.GetComponent<SpriteDrag>().triggerPos.transform.position - m_bread.transform.position;
            pos1 = m_knife.GetComponent<SpriteDrag>().triggerPos.transform.localPosition;
            AudioManager.Instance.PlayMusic(SoundConifgs.Sound_rubbing);
            if (pos.y > 0.4f || pos.y < 0f)
            {
                pos.y = 0.2f;
            }

            go.GetComponent<SortLayerManager>().SetSortLayer("Make");
            // Subtracting the trigger's local offset moves the knife's pivot so the trigger point
            // lands on the clamped offset.
            Vector3 position = m_bread.transform.position + pos - pos1;
            position.z = 0f;
            m_knife.transform.position = position;
            // The count rises once per collision callback, not once per stroke.
            m_cutCount++;


            if (m_cutCount == 50)
            {
                // Turning off the drag stops the player from moving the knife during the finishing
                // animation.
                drag.enabled = false;
                GuideManager.Instance.RemoveAllGuides();
                AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rubbing);
                Sequence seq = DOTween.Sequence();
                // The knife slides down-right, then off to the left, and is hidden. The top bun
                // then rises 1 while rotating 20° (joined tweens), and after a one-second pause
                // the step advances.
                seq.Append(go.transform.DOMove(m_bread.transform.position + new Vector3(1f, -1.5f), 0.3f));
                seq.Append(go.transform.DOMove(m_bread.transform.position + new Vector3(-3f, -1.5f), 1f));
                seq.AppendCallback(delegate {
                    go.GetComponent<SortLayerManager>().SetSortLayer("Tool");
                    drag.gameObject.GetComponent<UIEffect>().disAppear(true);
                });
                seq.Append(m_breadUp.transform.DOLocalMoveY(1f, 0.5f));
                seq.Join(m_breadUp.transform.DOLocalRotate(new Vector3(0, 0, 20), .5f));
                seq.AppendInterval(1f);
                seq.AppendCallback(delegate {
                    OnNextStep();
                });
            }
        }

    }
}
