/*
 * Runs a two-stage frying step. First the player drags the oil bottle over the pan, which paints
 * an oil texture until the paint checker reports at least 90% coverage. Then the player drags each
 * child of m_plate into the pan one at a time, waits while a browned copy fades in over it, and
 * moves the fried piece onto m_plate2. m_fryCount picks which piece is enabled next and sets its
 * sorting order and stacking height; it ends the stage through OnNextStep(2,2) once every piece is
 * plated. Each piece's BaseObject.flag records whether it is raw (0) or fried and waiting to be
 * plated (1).
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class FryRiceLayer :BaseLayer {

	public GameObject m_stove;
	public GameObject m_fire;
	public RenderTexturePainter m_oilRender;
	public GameObject m_plate;
	public GameObject m_plate2;
	public GameObject m_pan;
	public GameObject m_oilBottle;
	/// <summary>
	/// Number of pieces already plated, and also the index in m_riceList of the next piece to
	/// enable.
	/// </summary>
	int m_fryCount=0;

	/// <summary>
	/// Children of m_plate in transform order, filled in Start; its Count is the total number of
	/// pieces to fry.
	/// </summary>
	List<GameObject> m_riceList=new List<GameObject>();
	// Use this for initialization
	protected override void Start () {
		base.Start ();
		// The oil texture loads asynchronously, so the painter is only initialised inside the
		// callback, once the sprite's texture is available.
		ResManager.Instance.LoadAsset(new ResManager.Asset("burger/make/fry/oil0.png",ResManager.AssetType.Sprite,ResManager.AssetPath.StreamingAssets,false),(ResManager.Asset asset)=>{
			m_oilRender.sourceTexture=asset.sprite.texture;
			m_oilRender.Init();
		});
		// The bottle shares the drag begin/end handlers with the rice pieces, while its hover
		// callbacks drive the oil painting whenever it overlaps a collider.
		m_oilBottle.GetComponent<SpriteDrag>().enabled=true;
		m_oilBottle.GetComponent<SpriteDrag>().OnBeginDragAction+=OnDragBegin;
		m_oilBottle.GetComponent<SpriteDrag>().OnEndDragAction+=OnDragEnd;

		m_oilBottle.GetComponent<CollisionSpriteTool>().m_onHoverCollisions += OnHoverCollisions;
		m_oilBottle.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions += OnHoverOutCollisions;

		// Every piece starts undraggable but shares the same handlers; pieces are enabled one at a
		// time when the plate finishes showing.
		foreach(Transform t in m_plate.transform)
		{
			SpriteDrag drag=t.GetComponent<SpriteDrag>();
			drag.enabled=false;
			drag.OnBeginDragAction+=OnDragBegin;
			drag.OnEndDragAction+=OnDragEnd;

			t.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent+=OnDragActionTrigger;
			m_riceList.Add(t.gameObject);
		}

		// Runs each time the plate's show effect ends, including when it is shown again after a
		// piece is plated, so the piece at index m_fryCount becomes draggable. For example, after
		// two pieces are plated m_fryCount is 2, so the third child is enabled.
		m_plate.GetComponent<UIEffect>().OnShowEnd += () => {
			GuideManager.Instance.ShowGuideMove (m_plate.transform.position,m_stove.transform.position,true,0);
			m_riceList[m_fryCount].GetComponent<SpriteDrag> ().enabled = true;
		};

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	protected override void OnStart ()
	{
		base.OnStart ();
		// The fire sprite pulses between half and full opacity in an endless loop; the "fire" id
		// lets OnEnd kill it.
		Sequence q = DOTween.Sequence ();
		q.Append (m_fire.GetComponent<SpriteRenderer> ().DOFade (0.5f, 1));
		q.Append (m_fire.GetComponent<SpriteRenderer> ().DOFade (1, 1));
		q.SetLoops(-1);
		q.SetId("fire");
		AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_tool_slide);
	}

	protected override void OnEnd ()
	{
		base.OnEnd ();
		DOTween.Kill ("fire");
	}

	public void OnDragBegin(SpriteDrag go)
	{

		go.GetComponent<SortLayerManager> ().SetSortLayer ("Tool");
		go.transform.DOLocalRotate (Vector3.zero, 0.3f);
		// On the bottle, flag 0 means it is upright, so the first grab swaps in the open sprite,
		// turns it upside down and plays the opening sound; OnDragEnd sets the flag back to 0.
		if (m_oilBottle == go.gameObject) {
			if (m_oilBottle.GetComponent<BaseObject> ().flag == 0) {
				m_oilBottle.GetComponent<BaseObject> ().flag = 1;
				m_oilBottle.GetComponent<DynamicAsset> ().url = "burger/make/fry/oil2.png";
				m_oilBottle.transform.DOLocalRotate (new Vector3 (0, 0, 180), 0.4f);
				AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_bottle_open);
			}
		}

	}

	public void OnDragEnd(SpriteDrag drag)
	{
		// The pouring sound is stopped on every drag end, whatever object was dragged.
		AudioManager.Instance.StopMusicByPath (SoundConifgs.Sound_pouring_sauce);
		GameObject go=drag.gameObject;
		if (m_oilBottle == go) {
			// Closes the current stroke on both the visible painter and the coverage checker,
			// which are kept in step throughout.
			m_oilRender.EndDraw ();
			m_oilRender.gameObject.GetComponent<PaintCompleteChecker> ().EndDraw ();

			m_oilBottle.transform.DOLocalRotate (Vector3.zero, 0.3f);
			// Reset so the next grab tips the bottle again.
			m_oilBottle.GetComponent<BaseObject> ().flag = 0;
		}
	}

	public void OnHoverCollisions(Collider2D col,SpriteDrag drag)
	{
		GameObject go=drag.gameObject;
		GuideManager.Instance.RemoveAllGuides ();
		if (m_oilBottle == go ) {
			AudioManager.Instance.PlayMusic (SoundConifgs.Sound_pouring_sauce);
			// Paints at the bottle's trigger point, converted from world to screen space before
			// being passed to both the painter and the checker.
			Vector3 pos1 = Camera.main.WorldToScreenPoint (m_oilBottle.GetComponent<SpriteDrag>().triggerPos.transform.position);

			m_oilRender.Drawing (pos1,null, false);
			m_oilRender.gameObject.GetComponent<PaintCompleteChecker> ().Drawing (pos1,null);
			// Progress is scaled to a percentage. At 90 or more the bottle is disabled, rights
			// itself and fades out, and the rice plate is activated.
			float percent=m_oilRender.GetComponent<PaintCompleteChecker>().Progress*100;
			if(percent>=90)
			{
				drag.enabled=false;
				AudioManager.Instance.StopMusicByPath (SoundConifgs.Sound_pouring_sauce);
				m_oilRender.ShowScribbleComplete ();

				go.transform.DOLocalRotate (Vector3.zero, 0.5f);

				go.GetComponent<UIEffect>().disAppear(true);
				m_plate.SetActive(true);
			}
		}
	}

	public void OnHoverOutCollisions(Collider2D col,SpriteDrag drag)
	{
		// Leaving the collider ends the current stroke, so pouring resumes only on the next hover.
		GameObject go=drag.gameObject;
		if (m_oilBottle == go) {
			AudioManager.Instance.StopMusicByPath (SoundConifgs.Sound_pouring_sauce);

			m_oilRender.EndDraw ();

			m_oilRender.gameObject.GetComponent<PaintCompleteChecker> ().EndDraw ();
		}
	}

	public void OnDragActionTrigger(SpriteDrag drag, CollisionSpriteTool tool)
	{
		GuideManager.Instance.RemoveAllGuides ();
		GameObject go = drag.gameObject;
		// flag 0 is the first drop, into the pan; flag 1 is the later drop onto m_plate2 after
		// frying.
		if (go.GetComponent<BaseObject> ().flag == 0) {
			go.GetComponent<BaseObject> ().flag = 1;
			m_plate.GetComponent<UIEffect> ().disAppear (true);
			go.transform.SetParent (m_pan.transform);
			go.transform.position = m_oilRender.transform.position;
			// Later pieces draw above earlier ones, e.g. the third piece gets order 2.
			go.GetComponent<SpriteRenderer>().sortingOrder = m_fryCount;
			AudioManager.Instance.PlayMusic (SoundConifgs.Sound_fry_food);

			// The clone carries the cooked sprite above every piece (order Count+1). It starts
			// fully transparent and fades in over 3 s after a 1 s delay, so the piece appears to
			// brown.
			GameObject temp = GameObject.Instantiate (go);
			temp.transform.SetParent (m_pan.transform);
			temp.transform.position = m_oilRender.transform.position;
			temp.GetComponent<SpriteRenderer> ().sortingOrder = m_riceList.Count+1;
			Color c = temp.GetComponent<SpriteRenderer> ().color;
			c.a = 0;
			temp.GetComponent<SpriteRenderer> ().color = c;
			temp.GetComponent<DynamicAsset> ().url = "burger/make/fry/rice_cake2.png";
			Sequence q = DOTween.Sequence ();
			q.AppendInterval (1);
			q.Append (temp.GetComponent<SpriteRenderer> ().DOFade (1, 3));

			q.AppendCallback (delegate {
				m_plate2.SetActive(true);
				m_plate2.GetComponent<UIEffect> ().show ();
			});
			q.AppendInterval (1);
			// After one more second the real piece takes the cooked sprite and the clone is
			// destroyed. The piece's collision targets switch to m_plate2, so its next drop takes
			// the flag 1 branch, and dragging is re-enabled.
			q.AppendCallback (delegate {
				go.GetComponent<DynamicAsset> ().url = "burger/make/fry/rice_cake2.png";
				Destroy (temp);
				GuideManager.Instance.ShowGuideMove (go.transform.position,m_plate2.transform.position,true,0);
				go.GetComponent<CollisionSpriteTool>().collidersContainer=m_plate2.transform;
				go.GetComponent<CollisionSpriteTool>().updateContainer();
				AudioManager.Instance.StopMusicByPath (SoundConifgs.Sound_fry_food);
				AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_ding);
				drag.enabled=true;
				drag.canDrag = true;
			});
		} else if(go.GetComponent<BaseObject>().flag==1){
			go.transform.SetParent(m_plate2.transform);
			// Plated pieces stack upward: local y is 0.27 plus 0.2 per already plated piece, so
			// the second piece sits at 0.47.
			go.transform.localPosition=new Vector3(0,0.27f+0.2f*m_fryCount,0);
			AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_drag_corn);
			AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_well_done,0.5f);
			m_fryCount++;
			// Once every piece is plated the stage advances. Otherwise the raw plate is shown
			// again, and its OnShowEnd enables the next piece, while m_plate2 hides.
			if(m_fryCount>=m_riceList.Count)
			{
				OnNextStep(2,2);
			}else{
				m_plate.SetActive(true);
				m_plate.GetComponent<UIEffect> ().show ();
				m_plate2.GetComponent<UIEffect> ().disAppear (true);
			}
		}
	}
}
