/*
 * Runs the step in which plastic is peeled off each rice ball and sesame is then shaken over each
 * ball. Start puts a top image on every ball: three masked layers for local flavor 2 and one plain
 * image otherwise. It wires the balls' plastic pieces and the sesame to the same drag and hover
 * handlers. Moving a plastic piece off its ball sends it away and counts it, and once every ball
 * is counted the sesame appears. Each hover of the sesame then pours onto the ball at m_addCount,
 * and when that count reaches the ball count, OnNextStep(2, 2) ends the step.
 */
using UnityEngine;
using DG.Tweening;

public class AddRiceTopLayer : BaseLayer 
{
	public GameObject m_balls;

	public GameObject[] m_riceBalls;

	public GameObject m_sesame;

	private int m_flavorIndex;

	private int m_removeCount;
	private int m_addCount;

	// Use this for initialization
	protected override void Start () 
	{
		base.Start();
		// With the shift of 5, local flavor 2 is global index 7.
		m_flavorIndex = GameDatas.Instance.m_flavorIndex - 5;
		for(int i = 0; i < m_riceBalls.Length; i++)
		{
			var pan = m_riceBalls[i];

			if(m_flavorIndex == 2)
			{
				// Each ball takes three entries of m_flavorsIndex, one per mask layer. For
				// example, ball 1, layer 2 reads entry 3 * 1 + 2 = 5, and a stored value of 0
				// there selects rice_up1.png.
				for(int j = 0; j < 3; j ++)
				{
					// Each layer gets its own instance of the mask material loaded by its layer
					// number, and for balls after the first that instance is instantiated once
					// more before use.
					Material mat = (Material)Material.Instantiate(Resources.Load("Material/RiceUpMask" + j));
					if(i > 0)
					{
						mat = (Material)Material.Instantiate(mat);
					}
					pan.GetComponent<RiceBall>().m_ball.GetComponent<Container>()
						.AddFood("burger/make/finish/rice_up" + 
						(GameDatas.Instance.m_flavorsIndex[3 * i + j] + 1) + ".png", mat, false, 0, new Vector3(0, 0.33f, 0));
				}
			}
			else
			{
				pan.GetComponent<RiceBall>().m_ball.GetComponent<Container>()
					.AddFood("burger/make/finish/rice_up.png", null, false, 0, new Vector3(0, 0.33f, 0));
			}
				
			pan.GetComponent<RiceBall>().m_plastic.GetComponent<SpriteDrag>().enabled = true;
			pan.GetComponent<RiceBall>().m_plastic.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
			pan.GetComponent<RiceBall>().m_plastic.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;
			// The hover-in handler does nothing for plastic pieces; for them, hovering out is what
			// peels them.
			pan.GetComponent<RiceBall>().m_plastic.GetComponent<CollisionSpriteTool>().m_onHoverCollisions += OnHoverCollisions;
			pan.GetComponent<RiceBall>().m_plastic.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions += OnHoverOutCollisions;
		}
		m_sesame.GetComponent<SpriteDrag>().enabled = true;
		m_sesame.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
		m_sesame.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;
		m_sesame.GetComponent<CollisionSpriteTool>().m_onHoverCollisions += OnHoverCollisions;
		m_sesame.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions += OnHoverOutCollisions;
		// Each guide is shown once its effect finishes appearing. The sesame's guide runs from the
		// sesame to the first ball, and the balls' guide is an upward pull of 2 units from the
		// first ball.
		m_sesame.GetComponent<UIEffect>().OnShowEnd += delegate() {
			GuideManager.Instance.ShowGuideMove(m_sesame.transform.position, m_riceBalls[0].transform.position);
		};
		m_balls.GetComponent<UIEffect>().OnShowEnd += delegate() {
			GuideManager.Instance.ShowGuideMove(m_riceBalls[0].transform.position, m_riceBalls[0].transform.position + new Vector3(0, 2, 0));
		};
	}

	// Update is called once per frame
	void Update () 
	{
		
	}
		
	public void OnDragBegin(SpriteDrag go)
	{
		go.GetComponent<SortLayerManager> ().SetSortLayer ("Tool");
	}

	public void OnDragEnd(SpriteDrag drag)
	{
	}

	/// <summary>
	/// Only the sesame reacts to hovering in. Its drag is switched off while pouring, and the
	/// target is fixed to the ball at m_addCount when the pour starts, while the callbacks read
	/// m_addCount each time they run.
	/// </summary>
	public void OnHoverCollisions(Collider2D col, SpriteDrag drag)
	{
		GameObject go = drag.gameObject;
		if(m_sesame == go)
		{
			drag.enabled = false;
			GuideManager.Instance.RemoveAllGuides();
			GameObject particle = GameObject.Instantiate(Resources.Load("Prefab/Sesame") as GameObject);
			particle.transform.SetParent(go.transform, false);
			particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";
			particle.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -go.GetComponent<PourIngredient>().rotateAngle));
			var pourTool = m_sesame.GetComponent<PourIngredient>();
			pourTool.target = m_riceBalls[m_addCount];
			pourTool.onPouring = delegate() {
				AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_salt_shaker, 0, 1f);
				// Each pouring callback adds another sesame image to the current ball, then moves
				// the particle to the tool's triggle point before playing it.
				m_riceBalls[m_addCount].GetComponent<RiceBall>().m_ball.GetComponent<Container>().AddFood("burger/make/ingredient/sesame0.png", null, true, 2, new Vector3(0, 0.5f, 0));
				particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
				particle.GetComponent<Particle2DSystem>().Play();
			};
			pourTool.onPourFinish = delegate() {
				particle.GetComponent<Particle2DSystem>().Stop(false);
				AudioManager.Instance.PlaySoundEffect (SoundConifgs.Vo_great,0,1f);
				m_addCount++;
				// With three balls, the third finished pour makes m_addCount 3, hides the sesame
				// and ends the step. Earlier pours send the sesame back to its start and allow
				// dragging again.
				if(m_addCount >= m_riceBalls.Length)
				{
					go.GetComponent<UIEffect>().disAppear();
					OnNextStep(2, 2);
				}
				else
				{
					drag.BackPosition();
					drag.canDrag = true;
					drag.enabled = true;
				}
			};
			pourTool.DoPourIngredient();
		}
	}

	/// <summary>
	/// Hovering out only peels plastic, so the sesame returns at once. A peeled piece loses its
	/// drag and slides to (10, 0, 0) over 1 second, and when the peel count reaches the ball count
	/// the sesame is activated.
	/// </summary>
	public void OnHoverOutCollisions(Collider2D col, SpriteDrag drag)
	{
		GameObject go = drag.gameObject;
		if(m_sesame == go)
		{
			return;
		}
		GuideManager.Instance.RemoveAllGuides();
		drag.enabled = false;
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_plastic_bag,0,1f);
		go.transform.DOMove(new Vector3(10, 0, 0), 1.0f);
		m_removeCount++;
		if(m_removeCount >= m_riceBalls.Length)
		{
			m_sesame.SetActive(true);
		}
	}

	public void OnDragActionTrigger(SpriteDrag drag, CollisionSpriteTool tool)
	{
		
	}
}
