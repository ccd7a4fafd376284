/*
 * Fills a mold's container with four or five ice sprites for the chosen shape, shows the mold
 * sprite, loads the loose ice sprite ahead of time and listens for the mold being dragged onto its
 * target. When the pour starts, the mold is emptied and the same number of ice pieces appear in
 * the drink. When the pour finishes, the layer advances to the next step.
 */
using UnityEngine;
using DG.Tweening;

public class PourIceCupLayer : BaseLayer {
    public GameObject m_model;
	public Drink m_drink;

	/// <summary>
	/// Count of ice sprites in the mold and of pieces spawned in the drink; shape index 5 raises it
	/// to 5.
	/// </summary>
	int waterTotal = 4;

	int m_modelIndex;

    // Use this for initialization
    protected override void Start () {
        base.Start ();

		m_modelIndex = GameDatas.Instance.m_shapeIndex;

		if (m_modelIndex == 5)
			waterTotal = 5;

		for(int i=0; i<waterTotal;i++)
		{
			m_model.GetComponent<Container>().AddFood("tool/module/"+(m_modelIndex+1)+"/ice"+(i+1)+".png");
		}

		m_model.GetComponent<DynamicAsset>().url = "tool/module/mold/"+(m_modelIndex+1)+".png" ;
		ResManager.Instance.LoadAsset(new ResManager.Asset("tool/module/ice/ice"+(m_modelIndex+1)+".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), (ResManager.Asset asset) => {
			MonoBehaviour.print(asset.url + " Loaded");
		});

		m_drink.UpdateCup (GameDatas.Instance.m_cupIndex);

		m_model.GetComponent<CollisionSpriteTool> ().DragActionTriggerEvent += OnDragActionTrigger;

    }
	

    void Update () {
	
    }

		private void OnDragActionTrigger(SpriteDrag dragSprite, CollisionSpriteTool tool)
		{
			PourIngredient pour = dragSprite.GetComponent<PourIngredient>();

			// The dragged tool and its contents move to the "Make" sorting layer while pouring,
			// and onPourFinish returns them to "Tool".
			dragSprite.GetComponent<SpriteRenderer>().sortingLayerName = "Make";

			Container container =  dragSprite.GetComponent<Container>();
			if(container != null){
				container.SetSortLayer("Make");
			}

			pour.onPouring = delegate {

				AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_ice_fall);

				Container c = m_model.GetComponent<Container>();
				c.PourFood(true,0.1f);
				c.SetSortLayer("Default");

				for(int i=0; i<waterTotal;i++)
				{
					GameObject water = Instantiate (Resources.Load ("Prefab/ice") as GameObject);
					water.GetComponent<DynamicAsset>().url = "tool/module/ice/ice"+(m_modelIndex+1)+".png";
					Vector2 size = water.GetComponent<SpriteRenderer>().sprite.bounds.size;
					CircleCollider2D cc = water.AddComponent<CircleCollider2D>();  
					cc.radius = Mathf.Min(size.x, size.y)/2f;  

					// PrependInterval delays the material swap by one second, so each piece takes
					// the drink's mask material only after that delay.
					Sequence seq = DOTween.Sequence ();
					seq.AppendCallback (delegate {
						water.GetComponent<SpriteRenderer>().material = m_drink.GetComponent<SpriteMask> ().maskMaterials [0];
					});
					seq.PrependInterval (1f);

					// The parent is set first, and the world position set after it places the
					// piece relative to the mold.
					water.transform.SetParent (m_drink.transform,false);
					// Pieces form two columns 1 unit apart and rows 0.4 apart, using integer i/2.
					// For example, i=0 gives (-0.35, 0.4), i=3 gives (0.65, 0), and a fifth piece
					// at i=4 gives (-0.35, -0.4).
					water.transform.position = m_model.transform.position + new Vector3(-0.35f+i%2, 0.4f-i/2*0.4f,0);
					water.transform.localScale = Vector3.one*0.6f;
					water.GetComponent<SpriteRenderer>().sortingOrder = 2;
					water.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
				}
			};

			pour.onPourFinish=delegate{
				AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_nice);

				dragSprite.GetComponent<SpriteRenderer>().sortingLayerName = "Tool";
				if(container)
				{
					container.SetSortLayer("Tool");
				}
				this.OnNextStep(1, -1);
			};

			pour.DoPourIngredient ();
		}
}
