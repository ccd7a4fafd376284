/*
 * Drives grilling one patty with a clamp tool, where the clamp's BaseObject.flag is a state
 * counter from 0 to 4 that decides what each drop of the clamp does. The player lifts the meat off
 * the plate, drops it on the stove to cook, flips it, lifts it once the second side has cooked,
 * and returns it to the plate, after which OnNextStep(2,8) advances. Each drop clears guides and
 * plays a DOTween sequence that moves and tilts the clamp and swaps visibility between the loose
 * meat and the clamp's held food. Where the player must act again, the sequence retargets the
 * clamp's collision container and re-enables dragging. StartRoast animates cooking by cross-fading
 * through numbered sprites of the chosen meat.
 */
using UnityEngine;
using DG.Tweening;

public class RoastMeatLayer :BaseLayer {

	public GameObject m_stove;
	public Particle2DSystem m_fire0;
	public Particle2DSystem m_fire1;
	public GameObject m_clamp;

	public GameObject m_plate;
	public GameObject m_meat;
	/// <summary>
	/// The meat choice comes from shared game data; sprite folders are numbered from 1, so index 0
	/// reads from "burger/roast/1/".
	/// </summary>
	int m_meatIndex;
	// Use this for initialization
	protected override void Start () {
		base.Start ();
		m_meatIndex = GameDatas.Instance.m_meatIndex;
		CollisionSpriteTool tool = m_clamp.GetComponent<CollisionSpriteTool> ();
		// Plain assignment replaces any handlers already on the delegate instead of adding one.
		tool.DragActionTriggerEvent = DragActionTriggerEvent;


		m_clamp.GetComponent<SpriteDrag> ().OnBeginDragAction += OnDragBegin;
		m_clamp.GetComponent<SpriteDrag> ().OnEndDragAction += OnDragEnd;

		// The clamp's held food and the loose meat both start on the raw sprite 1.png.
		m_clamp.GetComponent<Clamp> ().m_food.GetComponent<DynamicAsset> ().url = "burger/roast/" + (m_meatIndex + 1) + "/1.png";
		m_meat.GetComponent<DynamicAsset> ().url="burger/roast/" + (m_meatIndex + 1) + "/1.png";
		// The clamp stays locked for one second, then it is enabled and a guide points from the
		// clamp to the plate.
		m_clamp.GetComponent<SpriteDrag> ().enabled = false;
		Sequence q = DOTween.Sequence ();
		q.AppendInterval (1f);
		q.AppendCallback (delegate {
			m_clamp.GetComponent<SpriteDrag> ().enabled = true;
			GuideManager.Instance.ShowGuideMove (m_clamp.transform.position, m_plate.transform.position, true, 0);
		});
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnDragBegin(SpriteDrag go)
	{
		
		go.GetComponent<SortLayerManager> ().SetSortLayer ("Tool");
	}
	
	public void OnDragEnd(SpriteDrag go)
	{
	}

	public void DragActionTriggerEvent(SpriteDrag drag, CollisionSpriteTool tool)
	{
		GameObject go = drag.gameObject;
		GuideManager.Instance.RemoveAllGuides ();
		// Flag steps: 0 lifts from the plate, 1 places on the stove, 2 flips, 3 lifts the cooked
		// meat, 4 puts it on the plate and wraps back to 0.
		if (go == m_clamp) {
			int flag=go.GetComponent<BaseObject>().flag;
			if(flag==0)
			{
				go.GetComponent<BaseObject> ().flag = 1;
				Sequence q=DOTween.Sequence();
				q.Append(m_clamp.transform.DOLocalMove(m_plate.transform.position+new Vector3(1.5f,1.5f),0.3f));
				q.Append(m_clamp.transform.DOLocalRotate(new Vector3(0,0,30),0.3f));
				// At the end of the tilt the clamp closes on the meat: its held food appears, the
				// loose meat hides, and the clamp's targets switch to the stove, so the next drop
				// takes the flag 1 branch.
				q.AppendCallback(delegate {
					AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_drag_corn);
					m_clamp.GetComponent<Clamp> ().OpenClamp (false,true);
					m_clamp.GetComponent<Clamp> ().m_food.SetActive (true);
					m_meat.SetActive (false);
					m_clamp.GetComponent<CollisionSpriteTool>().collidersContainer=m_stove.transform;
					m_clamp.GetComponent<CollisionSpriteTool>().updateContainer();
				});
				q.Append(m_clamp.transform.DOLocalRotate(Vector3.zero,0.3f));
				q.Append(m_clamp.transform.DOLocalMove(m_plate.transform.position+new Vector3(1.5f,0f),0.3f));
				// A one-second pause passes before dragging returns and the guide points at the
				// stove.
				q.AppendInterval (1f);
				q.AppendCallback (delegate {
					GuideManager.Instance.ShowGuideMove (m_clamp.transform.position,m_stove.transform.position,true,0);
					drag.enabled=true;
					drag.canDrag = true;
				});
			}else if(flag==1)
			{
				go.GetComponent<BaseObject> ().flag = 2;
				Sequence q=DOTween.Sequence();
				q.Append(m_clamp.transform.DOLocalMove(m_stove.transform.position+new Vector3(2,2.5f),0.3f));
				q.Append(m_clamp.transform.DOLocalRotate(new Vector3(0,0,30),0.3f));
				q.AppendCallback(delegate {

					AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_bread_fall);
					m_clamp.GetComponent<Clamp> ().OpenClamp (true,true);
					m_clamp.GetComponent<Clamp> ().m_food.SetActive (false);

					// The meat is reparented to the layer and placed on the stove at unit scale;
					// then clamp and plate fade out and roasting begins.
					m_meat.transform.SetParent(transform);
					m_meat.transform.position=m_stove.transform.position;
					m_meat.transform.localScale = Vector3.one;
					m_meat.SetActive(true);

					m_clamp.transform.DOLocalRotate(Vector3.zero,0.3f);

					m_clamp.GetComponent<UIEffect>().disAppear(true);
					m_plate.GetComponent<UIEffect> ().disAppear (true);
					StartRoast();
				});
			}else if(flag==2)
			{
				// The held food already shows the last sprite, 4.png, so what the clamp lifts
				// matches the roasted side.
				m_clamp.GetComponent<Clamp> ().m_food.GetComponent<DynamicAsset> ().url =  "burger/roast/" + (m_meatIndex + 1)+ "/4.png";
				go.GetComponent<BaseObject> ().flag = 3;
				Sequence q=DOTween.Sequence();
				q.Append(m_clamp.transform.DOLocalMove(m_stove.transform.position+new Vector3(2f,1.5f),0.3f));
				q.Append(m_clamp.transform.DOLocalRotate(new Vector3(0,0,30),0.3f));
				q.AppendCallback(delegate {
					AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_fire);
					AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_drag_corn);
					m_clamp.GetComponent<Clamp> ().OpenClamp (false,true);
					m_clamp.GetComponent<Clamp> ().m_food.SetActive (true);
					m_meat.SetActive(false);
					// The loose meat goes back to raw 1.png because the uncooked side is shown
					// next, and StartRoast then runs it through frames 2 to 4 again.
					m_meat.GetComponent<DynamicAsset> ().url = "burger/roast/" + (m_meatIndex + 1)+ "/1.png";
				});
				q.Append(m_clamp.transform.DOLocalMove(m_stove.transform.position+new Vector3(2,2.5f),0.3f));
				q.Append(m_clamp.transform.DOJump(m_stove.transform.position+new Vector3(2,3.5f),0.1f,1,0.5f));
				q.AppendCallback(delegate {
					m_clamp.GetComponent<Clamp> ().OpenClamp (true,true);
					m_clamp.GetComponent<Clamp> ().m_food.SetActive (false);
					m_meat.SetActive(true);
					m_clamp.transform.DOLocalRotate(Vector3.zero,0.3f);
				});

				// The meat's half-second flip around X and its jump back onto the stove run in
				// parallel.
				q.Join(m_meat.transform.DOLocalRotate(new Vector3(180,0,0),0.5f));
				q.Join(m_meat.transform.DOJump(m_stove.transform.position,0.5f,1,0.5f));
				q.AppendCallback(delegate {
					// Rotation is cleared after the flip so the sprite faces forward again before
					// the second roast.
					m_meat.transform.localEulerAngles=Vector3.zero;
					m_clamp.GetComponent<UIEffect>().disAppear(true);
					StartRoast();
				});

			}
			else if(flag==3)
			{
				// The lifted meat is held while the clamp's targets switch to the plate, which
				// slides to local x 0.
				go.GetComponent<BaseObject> ().flag = 4;
				Sequence q=DOTween.Sequence();
				q.Append(m_clamp.transform.DOLocalMove(m_stove.transform.position+new Vector3(2,1.5f),0.3f));
				q.Append(m_clamp.transform.DOLocalRotate(new Vector3(0,0,30),0.3f));
				q.AppendCallback(delegate {
					AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_fire);
					AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_drag_corn);
					m_clamp.GetComponent<Clamp> ().OpenClamp (false,true);
					m_clamp.GetComponent<Clamp> ().m_food.SetActive (true);
					m_meat.SetActive(false );
					
					m_clamp.GetComponent<CollisionSpriteTool>().collidersContainer=m_plate.transform;
					m_clamp.GetComponent<CollisionSpriteTool>().updateContainer();
					m_plate.transform.DOLocalMoveX(0,0.5f);
				});
				q.Append(m_clamp.transform.DOLocalRotate(Vector3.zero,0.3f));
				q.AppendInterval (1f);
				q.AppendCallback (delegate {
					GuideManager.Instance.ShowGuideMove (m_clamp.transform.position,m_plate.transform.position,true,0);
					drag.enabled=true;
					drag.canDrag = true;
				});
			}
			else if(flag==4)
			{
				// Flag wraps to 0. This final drop lays the meat on the plate at half scale and
				// advances the game.
				go.GetComponent<BaseObject> ().flag = 0;
				Sequence q=DOTween.Sequence();
				q.Append(m_clamp.transform.DOLocalMove(m_plate.transform.position+new Vector3(2,1.5f),0.3f));
				q.Append(m_clamp.transform.DOLocalRotate(new Vector3(0,0,30),0.3f));
				q.AppendCallback(delegate {
					AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_drag_corn);
					m_clamp.GetComponent<Clamp> ().OpenClamp (true,true);
					m_clamp.GetComponent<Clamp> ().m_food.SetActive (false);
					
					m_meat.transform.SetParent(m_plate.transform);
					m_meat.transform.localPosition=Vector3.zero;
					m_meat.transform.localScale = Vector3.one*0.5f;
					m_meat.SetActive(true);
					m_clamp.GetComponent<UIEffect>().disAppear(true);
					OnNextStep(2,8);
				});
			}
		}
	}


	/// <summary>
	/// Cross-fades three cooking stages. An invisible clone at scale 1.05 and sorting order 5
	/// covers the meat. For i = 1..3 the clone takes sprite i+1 and fades in over 3 s; then the
	/// meat takes that sprite, the clone turns transparent again, and the meat eases from 1.05 back
	/// to 1 over 3 s. The last stage is 4.png, about 18 s in all, after which the clone is
	/// destroyed and the clamp reappears.
	/// </summary>
	void StartRoast()
	{
		GameObject temp = GameObject.Instantiate (m_meat);
		temp.transform.SetParent (transform);
		temp.GetComponent<SpriteRenderer> ().sortingOrder = 5;
		Color c = temp.GetComponent<SpriteRenderer> ().color;
		c.a = 0;
		temp.GetComponent<SpriteRenderer> ().color = c;
		temp.transform.localScale =Vector3.one*1.05f;
		float time = 3;
		AudioManager.Instance.PlayMusic (SoundConifgs.Sound_fire);
		Sequence q = DOTween.Sequence ();
		for(int i=1;i<4;i++)
		{
			// Copies the loop variable so each callback keeps its own stage; capturing i directly
			// would show 4 in every callback, since they run after the loop ends.
			int tempi=i;
			q.AppendCallback (delegate {
				temp.GetComponent<DynamicAsset> ().url = "burger/roast/" + (m_meatIndex + 1)+ "/" + (tempi + 1) + ".png";
			});
			q.Append(temp.GetComponent<SpriteRenderer>().DOFade(1,time));
			q.AppendCallback (delegate {
				m_meat.GetComponent<DynamicAsset> ().url = "burger/roast/" + (m_meatIndex + 1)+ "/" + (tempi + 1) + ".png";
				m_meat.transform.localScale =Vector3.one*1.05f;
				// c is the clone's color with alpha 0, so this hides the clone again for the next
				// stage.
				temp.GetComponent<SpriteRenderer>().color = c;
			});
			q.Append(m_meat.transform.DOScale(Vector3.one,3).SetEase(Ease.OutSine));
		}
		q.AppendCallback (delegate {
			Destroy (temp);
			m_clamp.GetComponent<UIEffect> ().show ();
		});
		q.AppendInterval (1f);
		// After a second the guide points from clamp to stove; the ding plays only when flag is 3,
		// i.e. after the second side has roasted.
		q.AppendCallback (delegate {
			GuideManager.Instance.ShowGuideMove (m_clamp.transform.position,m_stove.transform.position,true,0);
			if(m_clamp.GetComponent<BaseObject>().flag==3)
				AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_ding);
			});
	}
}
