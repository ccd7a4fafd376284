/*
 * Runs the step in which the player drags plastic wrap onto each pan in turn. Start picks a
 * container image for every pan from the flavor index, hooks the wrap's drag and collision events,
 * and makes the first pan current. After a tween that hides the other pans, Start reveals the wrap
 * box. Dragging only slides the wrap down along a fixed x. When the collision tool fires, the wrap
 * animates onto the current pan and leaves a wrap image on it, then the next pan is brought in,
 * until m_addCount reaches the pan count and OnNextStep(2) is called. m_pan and m_addCount carry
 * this progress between the callbacks.
 */
using UnityEngine;
using DG.Tweening;

public class AddPlasticwrapLayer : BaseLayer 
{
	public GameObject[] m_pans;
	public GameObject m_plasticwrapBox;
	public GameObject m_plasticwrap;

	private GameObject m_pan;
	private int m_moveCount;
	private int m_addCount;
	private int m_alpha;
	private int m_flavorIndex;

	// Use this for initialization
	protected override void Start () 
	{
		base.Start();
		m_moveCount = 0;
		// The global flavor index is shifted down by 5 and the image folders count from 1, so a
		// global index of 6 gives 1 here and the path burger/make/rice2/container.png.
		m_flavorIndex = GameDatas.Instance.m_flavorIndex - 5;
		for(int i = 0; i < m_pans.Length; i++)
		{
			var pan = m_pans[i];
			pan.GetComponent<DynamicAsset>().url = 
				"burger/make/rice" + (m_flavorIndex + 1) + "/container.png";
		}
		m_plasticwrap.GetComponent<SpriteDrag>().enabled = true;
		m_plasticwrap.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
		m_plasticwrap.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;
		m_plasticwrap.GetComponent<SpriteDrag>().OnDragAction += OnDragAction;
		m_plasticwrap.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent += OnDragActionTrigger;
		// The guide runs when the box finishes showing, after m_pan has been set below, and it
		// reads m_pan at that moment, so it points at the current pan.
		m_plasticwrapBox.GetComponent<UIEffect>().OnShowEnd += delegate() {
			GuideManager.Instance.ShowGuideMove(m_plasticwrapBox.transform.position, m_pan.transform.position);
		};

		// Only the first pan is used at first, and the collision tool's container is set to its
		// transform, as it is again for each later pan.
		m_pan = m_pans[0];
		m_plasticwrap.GetComponent<CollisionSpriteTool>().collidersContainer = m_pan.transform;
		m_plasticwrap.GetComponent<CollisionSpriteTool>().updateContainer();

		// After 2 seconds the other pans leave, and the first pan moves to x = 0 and grows to 1.2
		// times its scale in 0.5 seconds. Only then is the wrap box activated.
		var sequence1 = DOTween.Sequence ();
		sequence1.AppendInterval (2.0f);
	    sequence1.AppendCallback (delegate() {
			for (int i = 1; i < m_pans.Length; i++) {
				var pan = m_pans [i];
				pan.GetComponent<UIEffect> ().disAppear ();
			}	
		});
		sequence1.Append (m_pan.transform.DOMoveX (0, 0.5f));
		sequence1.Join (m_pan.transform.DOScale (Vector3.one * 1.2f, 0.5f));

		sequence1.AppendCallback (()=>{
			m_plasticwrapBox.SetActive (true);
		});
	}

	// Update is called once per frame
	void Update () 
	{
		
	}
		
	public void OnDragBegin(SpriteDrag go)
	{
		go.GetComponent<SortLayerManager> ().SetSortLayer ("Tool");
	}

	public void OnDragEnd(SpriteDrag go)
	{
		AudioManager.Instance.StopMusicByPath (SoundConifgs.Sound_liquid_mix);
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_pull_plasticwrap);
    }

	/// <summary>
	/// The wrap's local x is held at 0.05 and it moves only downward: a dragOffset.y of 0.3 takes
	/// local y from 1.0 to 0.7, while a zero or negative offset leaves y as it was.
	/// </summary>
	public void OnDragAction(SpriteDrag drag)
	{
		if (drag.gameObject == m_plasticwrap)
		{
            AudioManager.Instance.PlayMusic(SoundConifgs.Sound_pull_plasticwrap, 1.0f, true);

            m_moveCount++;
			Vector3 pos = m_plasticwrap.transform.localPosition;
			pos.x = 0.05f;
			if(drag.dragOffset.y > 0)
			{
				pos.y -= drag.dragOffset.y;
			}
			m_plasticwrap.transform.localPosition = pos;
		}
	}

	/// <summary>
	/// Dragging is switched off here for the whole animation and pan change, and is switched back
	/// on only once the next pan has slid into place.
	/// </summary>
	public void OnDragActionTrigger(SpriteDrag drag, CollisionSpriteTool tool)
	{
		GameObject go = drag.gameObject;
		GuideManager.Instance.RemoveAllGuides();
		if(go == m_plasticwrap)
		{
			drag.enabled = false;
			drag.canDrag = false;
			GuideManager.Instance.RemoveAllGuides();
			AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_pull_plasticwrap);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_paper_tear, 0, 1f);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_plastic_bag,0.8f,1f);
			var seq = DOTween.Sequence ();
			// The wrap flies to the pan in 0.3 seconds, then alternates between 0.8 x 0.7 and 0.7
			// x 0.8 scale. After that it is hidden, the wrap image is added to the pan and the
			// wrapped count rises.
			seq
				.Append(drag.gameObject.transform.DOMove (m_pan.transform.position, 0.3f))
				.Append(drag.gameObject.transform.DOScale (new Vector3(0.8f,0.7f,1), 0.2f))
				.Append(drag.gameObject.transform.DOScale (new Vector3(0.7f,0.8f,1), 0.1f))
				.Append(drag.gameObject.transform.DOScale (new Vector3(0.8f,0.7f,1), 0.2f))
				.Append(drag.gameObject.transform.DOScale (new Vector3(0.7f,0.8f,1), 0.1f))
				.AppendCallback(()=>{
					drag.gameObject.SetActive(false);
					m_pan.GetComponent<Container>().AddOther(
						"burger/make/rice" + (m_flavorIndex + 1) + "/plasticwrap.png", 
						"Plastic", 2);
					m_addCount++;
				});	
				
			seq.AppendInterval (1.0f);
			seq.AppendCallback (()=>{
				// With three pans, the first two passes find m_addCount at 1 and 2 and bring in
				// m_pans[1] and m_pans[2]. The third pass finds 3, hides the box and ends the
				// step.
				if(m_addCount >= m_pans.Length)
				{
					m_plasticwrapBox.GetComponent<UIEffect>().disAppear();
					OnNextStep(2);
				}
				else
				{
					// m_addCount is below the pan count in this branch, so it is a valid index for
					// the next pan.
					drag.BackPosition();
					seq.AppendInterval (1.0f);
					m_pan.GetComponent<UIEffect>().disAppear();
					m_pan = m_pans[m_addCount];
					m_pan.SetActive(true);
					// The collision tool is pointed at the new pan before the pan slides in, and
					// the wrap becomes draggable again only when that slide ends.
					m_plasticwrap.GetComponent<CollisionSpriteTool>().collidersContainer = m_pan.transform;
					m_plasticwrap.GetComponent<CollisionSpriteTool>().updateContainer();
					var sequence = DOTween.Sequence ();
					sequence.Append (m_pan.transform.DOMoveX (0, 0.5f));
					sequence.Join (m_pan.transform.DOScale (Vector3.one * 1.2f, 0.5f));
					sequence.AppendCallback (()=>{
						drag.enabled = true;
						drag.canDrag = true;
						drag.gameObject.SetActive(true);
					});
				}
			});
		}
	}
}
