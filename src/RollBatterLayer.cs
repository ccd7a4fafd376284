/*
 * Runs the rolling step. Choosing a shape starts a chain of reveal-and-pour animations: flour
 * spoon, then bowl, then rolling pin. Dragging the pin over its collider drives MixMananger, whose
 * step callbacks grow the dough and whose finish callback ends the step. The chosen shape index is
 * shared through GameDatas. BaseObject.flag on the tool marks whether the rolling tween and sound
 * are running: hover sets it to 1, and hover-out and drag end reset it to 0 and kill the tween by
 * its "roll" id.
 */
using UnityEngine;
using DG.Tweening;

public class RollBatterLayer : BaseLayer
{
	public ScrollViewController m_shapeScrollView;

	public GameObject m_bowl;
	public GameObject m_dough;
	public GameObject m_tool;

	public GameObject m_flour;
	public GameObject m_flourSpoon;
	int m_shapeIndex;

	protected override void Start()
	{
		base.Start ();
		m_shapeScrollView.gameObject.SetActive (true);
		m_shapeScrollView.onItemSelected = OnShapeItemSelected;

		var tool = m_tool.GetComponent<CollisionSpriteTool>();
		tool.m_onHoverCollisions += OnToolHoverCollision;
		tool.m_onHoverOutCollisions += OnToolHoverOutCollision;

		m_tool.GetComponent<SpriteDrag> ().OnBeginDragAction += OnDragBegin;
		m_tool.GetComponent<SpriteDrag> ().OnEndDragAction += OnDragEnd;


		// Each pour is wired only when its object finishes showing. Activating the spoon in
		// OnShapeItemSelected starts the flour pour, its finish activates the bowl, and the bowl's
		// own OnShowEnd below continues the chain.
		m_flourSpoon.GetComponent<UIEffect>().OnShowEnd += () => {
			m_flourSpoon.GetComponent<PourIngredient>().onPouring = ()=>{
				m_flourSpoon.GetComponent<Container>().PourFood(true, 2.5f);
				m_flour.GetComponent<SpriteRenderer>().DOFade(1,1f).SetDelay(0.5f);
			};
			m_flourSpoon.GetComponent<PourIngredient>().onPourFinish= ()=>{
				m_bowl.SetActive(true);
			};
			m_flourSpoon.GetComponent<PourIngredient>().DoPourIngredient();
		};

		m_bowl.GetComponent<UIEffect> ().OnShowEnd += () => {
			m_bowl.GetComponent<PourIngredient>().onPouring = ()=>{
				m_bowl.GetComponent<Container>().PourFood(false,0.3f);
				m_dough.GetComponent<SpriteRenderer>().DOFade(1,0.3f);
			};
			m_bowl.GetComponent<PourIngredient>().onPourFinish= ()=>{
				// rolling start
				AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_rolling_pin_fall, 0, 1.0f);
				// The rolling pin is activated here, once the dough has been poured.
				m_tool.SetActive(true);
			};
			m_bowl.GetComponent<PourIngredient>().DoPourIngredient();
		};

		AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_choose_shape_pizza,0.3f, 1.0f);
	}

	// Update is called once per frame
	void Update ()
	{

	}

	protected override void OnEnd ()
	{
		base.OnEnd ();
		m_shapeScrollView.gameObject.SetActive (false);
	}

	void OnShapeItemSelected (int index,DecorationUtil util)
	{
		m_shapeIndex = index;
		GameDatas.Instance.m_shapeIndex = index;
		m_shapeScrollView.gameObject.GetComponent<UIEffect> ().disAppear (true);
		m_flourSpoon.SetActive (true);
		AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice(),0, 1.0f);

		// MixMananger is reset, then set up with this shape's index as the start index and the
		// tortilla path; the step and finish callbacks below drive the dough visuals.
		MixMananger.Instance.Reset ();
		MixMananger.Instance.m_mixStartIndex = m_shapeIndex;
		MixMananger.Instance.m_mixNumbs = 4;
		MixMananger.Instance.m_mixSpeed = 200;
		MixMananger.Instance.m_mixRotateSpeed = 0;
		MixMananger.Instance.m_mixPath = "pizza/roll/tortilla";
		MixMananger.Instance.onMixFinishEvent = () => {
			
			Debug.Log("========mix finished =======");
			// On finish the pin can no longer be dragged and the looping squash tween is killed,
			// so the dough can ease back to scale 1 before the step advances after 2 s.
			m_tool.GetComponent<SpriteDrag> ().enabled = false;
			DOTween.Kill ("roll",false);
			AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_talented,0, 1.0f);
			m_dough.transform.DOScale (Vector3.one * 1.0f, 0.1f);
			m_tool.GetComponent<UIEffect> ().disAppear (true);
			AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rolling_pin);
			OnNextStep (2f);
		};

		MixMananger.Instance.onMixCallbackEvent = (step) => {
			// Steps below 3 scale the dough's parent by 1 + 0.05 × step, so step 2 gives 1.1. Step
			// 3 resets the dough's own scale and swaps in the shape's tortilla image, so shape
			// index 0 loads tortilla1.png.
			if (step < 3) {
				m_dough.transform.parent.DOScale (Vector3.one * (step * 0.05f + 1), 0.3f);
			}
			if (step == 2){
				m_flour.GetComponent<SpriteRenderer>().DOFade(0.5f,0.5f);
			}else if(step == 3){
				m_dough.transform.localScale = Vector3.one;
				m_dough.GetComponent<DynamicAsset>().url = "pizza/roll/tortilla" + (m_shapeIndex + 1) + ".png";	
				m_flour.GetComponent<SpriteRenderer>().DOFade(0.2f,0.5f);
			}
		};
	}







	public void OnDragBegin(SpriteDrag go)
	{
		go.GetComponent<SortLayerManager>().SetSortLayer("Tool");
	}

	public void OnDragEnd(SpriteDrag go)
	{
		if (go.GetComponent<BaseObject> ().flag == 1) {
			go.GetComponent<BaseObject> ().flag = 0;
			DOTween.Kill ("roll",false);
			AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rolling_pin);
		}
	}


	public void OnToolHoverCollision(Collider2D col, SpriteDrag drag)
	{
		GameObject go = drag.gameObject;

		// The flag keeps repeated hover calls from restarting the music and tween, but DoMix is
		// still called on every hover.
		if (go.GetComponent<BaseObject>().flag == 0)
		{
			AudioManager.Instance.PlayMusic(SoundConifgs.Sound_rolling_pin,1,true);
			go.GetComponent<BaseObject> ().flag = 1;
			// Alternating squash (wide, short) and stretch (narrow, tall) loops forever until
			// killed by its "roll" id in hover-out, drag end or mix finish.
			Sequence seq = DOTween.Sequence ();
			seq.Append (m_dough.transform.DOScaleX(1.2f,0.3f));
			seq.Join (m_dough.transform.DOScaleY (0.8f, 0.3f));
			seq.Join (m_dough.transform.DOScale (Vector3.one * 1.1f,0.1f));

			seq.Append (m_dough.transform.DOScaleX (0.8f, 0.3f));
			seq.Join (m_dough.transform.DOScaleY (1.2f, 0.3f));
			seq.Join (m_dough.transform.DOScale (Vector3.one * 0.8f,0.1f));
			seq.SetId ("roll");
			seq.SetLoops (-1);
		}
			
		MixMananger.Instance.DoMix (false);


	}

	public void OnToolHoverOutCollision(Collider2D col, SpriteDrag drag)
	{
		GameObject go = drag.gameObject;

		if (go.GetComponent<BaseObject>().flag == 1)
		{
			go.GetComponent<BaseObject> ().flag = 0;
			DOTween.Kill ("roll", false);
			AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rolling_pin);
		}
	}
}
