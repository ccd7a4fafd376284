/*
 * Runs the baking step. The player drags the batter-filled pan into the oven, and the oven's
 * callbacks report when the door closes and when the frame is confirmed. A progress bar runs while
 * the oven bakes. The steps are chained by callbacks in this order: the pan's show effect ends and
 * enables dragging; the drag trigger parks the pan and enables oven touch; closing the door shows
 * the frame; confirming the frame starts baking; and when baking completes, the cake is animated
 * out and OnNextStep is called.
 */
using UnityEngine;
using DG.Tweening;
using CookBurgerClass;

public class BakeLayer : BaseLayer
{
    public GameObject m_oven;
    public GameObject m_pan;
    public GameObject m_bg;
    public GameObject m_progress;

    protected override void Start ()
	{
		base.Start ();
		
		// The pan stays undraggable until its show effect finishes, so the guide and dragging
		// start at the same moment.
		m_pan.GetComponent<CollisionSpriteTool> ().DragActionTriggerEvent = OnDragActionTriggerEvent;
        m_pan.GetComponent<SpriteDrag>().enabled = false;
        m_pan.GetComponent<Container> ().AddFood ("cake/mod/mod_batter.png", null, false, 3);

        m_pan.GetComponent<UIEffect>().OnShowEnd += () => {

            GuideManager.Instance.ShowGuideMove(m_pan.transform.position, m_oven.transform.position, true);
            m_pan.GetComponent<SpriteDrag>().enabled = true;

        };


        m_oven.GetComponent<Oven> ().onDoorState = OnDoorState;

        m_oven.GetComponent<Oven> ().onFrameOK = OnStartBack;

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_bake_food_30minutes,.5f);
    }

    void Update()
    {
        
    }

    public void OnDragActionTriggerEvent(SpriteDrag go,CollisionSpriteTool tool)
    {
        Debug.Log("=========RemoveAllGuides=1");
		GuideManager.Instance.RemoveAllGuides();

        Debug.Log("=========ShowGuideTouch=1");
        GuideManager.Instance.ShowGuideTouch(m_oven.transform.position, true);

        m_pan.GetComponent<SpriteDrag>().enabled = false;
		Sequence sequence = DOTween.Sequence ();
        // Parks the pan 0.3 units below the oven's centre at 70% scale over 0.5 s. Oven touch is
        // enabled only after the pan arrives.
        sequence.Append (go.transform.DOMove (m_oven.transform.position + new Vector3 (0, -0.3f, 0), 0.5f));
		sequence.Join (go.transform.DOScale (Vector3.one*0.7f, 0.5f));
        sequence.AppendCallback(()=>{
            
			m_pan.GetComponent<Container> ().SetSortLayer("Default");
            m_oven.GetComponent<Oven>().SetOvenTouchEnable(true);

        });
    }
    void OnDoorState(bool open)
    {
        Debug.Log("============oppen=="+open);
        // Only closing the door advances the step; opening it does nothing here.
        if (!open)
        {
            GuideManager.Instance.RemoveAllGuides();
            m_oven.GetComponent<Oven>().ShowFrame(true);
        }
    }
    void OnStartBack()
    {
        m_progress.SetActive(true);
        m_progress.GetComponent<Progress>().Reset();
        m_progress.GetComponent<Progress>().m_type = Progress.ProgressType.Normal;
        m_progress.GetComponent<UIEffect>().show();
        m_progress.GetComponent<Progress>().UpdatePercent(100,10);
        m_oven.GetComponent<Oven>().DoBake(12f);
        m_oven.GetComponent<Oven>().onBakeOK = () => {

            m_oven.GetComponent<Oven>().OpenDoor(true);
            m_progress.GetComponent<UIEffect>().disAppear(true);
			Sequence sequenceEffect = DOTween.Sequence ();
			sequenceEffect.AppendInterval (0.8f);
			sequenceEffect.AppendCallback (() => {
				
				m_pan.GetComponent<Container> ().SetSortLayer ("Tool");
			});
			sequenceEffect.Append (m_pan.transform.DOLocalJump (new Vector3 (0, 3, 0), 4, 1, 2));
			sequenceEffect.Join (m_bg.transform.DOLocalMoveY (-2, 2));
			sequenceEffect.Join (m_oven.transform.DOLocalMoveY (-2, 2));
			sequenceEffect.Join (m_pan.transform.DOScale (new Vector3 (1, 1, 1), 2));
			
			// PrependInterval runs before everything already appended. The timeline is therefore a
			// 2 s wait, a 0.8 s wait, the layer change, then a 2 s jump while the background and
			// oven slide to local y -2, which is about 4.8 s before OnNextStep.
			sequenceEffect.PrependInterval (2);
			sequenceEffect.AppendCallback (() => {
				OnNextStep (1, -1);
			});
		};
		// The sorting layer name is set before the baked cake sprite is added.
		m_pan.GetComponent<Container> ().m_sortingLayerName = "Default";
		m_pan.GetComponent<Container> ().AddFood("cake/mod/cake1.png",null,true,7);
    }
}
