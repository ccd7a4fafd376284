/*
 * Runs the slicing step. Start assembles the pizza from six slice sprites for the shape chosen
 * earlier, each with a masked copy of the decoration, and places the three cut lines for that
 * shape. Dragging the knife paints the current line while its position is held near that line; at
 * 70 % painted the cut completes, the slices slide apart and the knife changes to the next blade.
 * m_cutCount selects the line, the constraint and the completion animation, while m_curCutLine
 * holds the line being cut and is null between cuts. After the third cut the recipe updates and
 * the layer advances.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class SlicePizzaLayer : BaseLayer
{
	public GameObject m_decoration;

	public GameObject m_pizza;
	public Transform  m_pizzaCenter;
	public GameObject m_knife;
	public GameObject m_curCutLine;

	public ScribbleCheckData[] checkData;

	public GameObject m_recipy;

	int m_cutCount = 0;
	int m_shapeIndex;
	List<GameObject> m_slices;

	protected override void Start()
	{
		base.Start ();

		m_shapeIndex = GameDatas.Instance.m_shapeIndex;
		Debug.Log ("=========7=========");
		m_slices = new List<GameObject> ();
		var knife = m_knife.GetComponent<CollisionSpriteTool>();
		knife.m_onHoverCollisions += OnToolHoverCollision;
		knife.m_onHoverOutCollisions += OnToolHoverOutCollision;

		m_knife.GetComponent<SpriteDrag> ().OnBeginDragAction += OnDragBegin;
		m_knife.GetComponent<SpriteDrag> ().OnEndDragAction += OnDragEnd;
		GameObject sliceTemp = Resources.Load ("Prefab/SpriteDynamic") as GameObject;
		Transform slicesHolder = m_pizza.transform.Find ("Pieces");
		// Each slice gets its own image and a sorting order of 1–6, and its decoration copy gets
		// 10–15, so every decoration draws above every slice.
		for (int i = 0; i < 6; i++) 
		{
			GameObject slice = GameObject.Instantiate(sliceTemp);
			slice.name = "slice" + (i + 1);
			slice.transform.SetParent (slicesHolder,false);
			slice.transform.localPosition = Vector3.zero;
			slice.GetComponent<SpriteRenderer> ().sortingOrder = i + 1;
			slice.GetComponent<DynamicAsset> ().url = "pizza/cut/pizza" + (m_shapeIndex + 1) + "/" + (i + 1) + ".png";	

			slice.AddComponent<SpriteMask2> ();

			GameObject decoration = GameObject.Instantiate (m_decoration) as GameObject;
			decoration.name = "dec";
			decoration.transform.SetParent (slice.transform);
			decoration.transform.localPosition = Vector3.zero;
			decoration.SetActive (true);
			decoration.GetComponent<SpriteRenderer> ().material = Resources.Load ("Material/PizzaMask" + (m_shapeIndex + 1) + "_" + (i + 1)) as Material;
			decoration.GetComponent<SpriteRenderer> ().sortingOrder = i + 10;
			SpriteMask2 mask = slice.GetComponent<SpriteMask2> ();
			mask.maskRenderer = new List<Renderer>();
			mask.maskRenderer.Add (decoration.GetComponent<SpriteRenderer> ());
			// The mask size is the decoration texture's pixel size × 0.01 × its x scale, so a
			// 600×600 texture at scale 0.5 gives a 3×3 mask centred on the slice.
			Vector2 maskSize = new Vector2 (m_decoration.GetComponent<SpriteRenderer> ().sprite.texture.width * 0.01f, m_decoration.GetComponent<SpriteRenderer> ().sprite.texture.height*0.01f) * m_decoration.transform.localScale.x;

			mask.maskSize.size = maskSize;
			mask.maskSize.center = Vector2.zero;

			m_slices.Add (slice);
		}
		// Both offset tables have four entries, one per shape, so m_shapeIndex must lie in 0–3.
		Vector3[] ceterOffset = new Vector3[] {new Vector3 (0f, 0.27f, 0f),new Vector3 (0,0f,0f),new Vector3 (0.1f, 0.13f, 0f),new Vector3 (0,0f,0f)};
		m_pizzaCenter.transform.localPosition = ceterOffset [m_shapeIndex];
		Vector3[] lineOffset = new Vector3[] {new Vector3 (0f, 0.16f, 0f),new Vector3 (-0.1f,-0.1f,0f),new Vector3 (0f, 0.26f, 0f),new Vector3 (-0.05f,-0.05f,0f)};

		for (int i = 0; i < 3; i++) {
			Transform tt = m_pizza.transform.Find ("Line" + i);
			tt.localPosition += lineOffset [m_shapeIndex];
			tt.GetComponent<PaintCompleteChecker> ().checkData = checkData [m_shapeIndex * 3 + i];
			tt.GetComponent<PaintCompleteChecker> ().Reset ();
		}

		GuideManager.Instance.LoadTexute ("line",SpriteLoader.ResourceType.Resources);
		m_pizza.GetComponent<UIEffect> ().OnShowEnd += () => {
			GuideManager.Instance.ShowGuideDisplay("line",m_pizza.transform.position,true,0,Vector2.zero,new Vector3(0,0,-40));
		};

		m_recipy.SetActive (true);

		AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_cut_pizza_8slices, 0, 1.0f);
	}

	// Update is called once per frame
	void Update ()
	{

	}
	public void OnDragBegin(SpriteDrag go)
	{
		go.GetComponent<SortLayerManager>().SetSortLayer("Tool");
	}

	public void OnDragEnd(SpriteDrag go)
	{

	}

	public void OnToolHoverCollision(Collider2D col, SpriteDrag drag)
	{
		GameObject go = drag.gameObject;
		// Only the knife is handled. Flag 0 means no line has been fetched since the knife last
		// entered, so the first hover, or the first after a hover-out, loads the current line's
		// texture.
		if (go == m_knife) 
		{
			if (go.GetComponent<BaseObject> ().flag == 0) {
				go.GetComponent<BaseObject> ().flag = 1;
				// The line and its texture are chosen by m_cutCount. Painting below waits for the
				// painter's Init in the asynchronous load callback.
				m_curCutLine = m_pizza.transform.Find ("Line" + m_cutCount).gameObject;
				ResManager.Instance.LoadAsset (new ResManager.Asset ("pizza/cut/pizza" + (m_shapeIndex + 1) + "/line" + (m_cutCount + 1) + ".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), (ResManager.Asset asset) => {
					m_curCutLine.GetComponent<RenderTexturePainter> ().sourceTexture = asset.sprite.texture;
					m_curCutLine.GetComponent<RenderTexturePainter> ().Init ();
				});
			}
			if (m_curCutLine) 
			{
				Vector3 deltaV = m_knife.GetComponent<SpriteDrag> ().triggerPos.transform.position - m_pizzaCenter.position;
				Vector3 offsetLocal = m_knife.GetComponent<SpriteDrag> ().triggerPos.transform.localPosition;
				//传参
				//0: a = -0.8, b = -0.2, d = 0.2
				//1: a = 0.8, b = -0.1, d = 0.2
				//2: 1
				if (m_cutCount == 0) {
					float d = 0.2f;
					float b = -0.2f;
					float a = -0.8f;
					if (deltaV.y > deltaV.x * a + b + d || deltaV.y < deltaV.x * a + b - d) {
						deltaV.y = deltaV.x * a + b;
					}
					m_knife.transform.position = m_pizzaCenter.position + deltaV - offsetLocal;
				} else if (m_cutCount == 1) {
					float d = 0.2f;
					float b = -0.1f;
					float a = 0.8f;
					if (deltaV.y > deltaV.x * a + b + d || deltaV.y < deltaV.x * a + b - d) {
						deltaV.y = deltaV.x * a + b;
					}
					m_knife.transform.position = m_pizzaCenter.position + deltaV - offsetLocal;
				} else if (m_cutCount == 2) {
					// The third cut is horizontal: y is kept within -0.3 to 0.1 and snapped to
					// -0.1 otherwise, and z is zeroed.
					float d = 0.2f;
					float b = -0.1f;
					if (deltaV.y > b  + d || deltaV.y < b - d) {
						deltaV.y = b;
					}
					Vector3 result = m_pizzaCenter.position + deltaV - offsetLocal;
					result.z = 0;
					m_knife.transform.position = result;
				}

				// Painting uses the trigger's screen position. Until the asynchronous load has run
				// Init, nothing is drawn and progress stays 0.
				Vector3 pos =Camera.main.WorldToScreenPoint( m_knife.GetComponent<SpriteDrag>().triggerPos.transform.position);
				float progress = 0;
				if (m_curCutLine.GetComponent<RenderTexturePainter> ().isInited) {
					m_curCutLine.GetComponent<RenderTexturePainter> ().Drawing (pos);
					m_curCutLine.GetComponent<PaintCompleteChecker> ().Drawing (pos);
					progress = m_curCutLine.GetComponent<PaintCompleteChecker> ().Progress * 100;
				}
				// At 70 % the cut completes: dragging stops while the animation plays, and the
				// flag is cleared so the next hover after re-enabling fetches the next line.
				if (progress >= 70f) {
					drag.enabled = false;
					m_cutCount++;
					Debug.LogError (m_cutCount);
					go.GetComponent<BaseObject> ().flag = 0;
					m_curCutLine.GetComponent<RenderTexturePainter> ().ShowScribbleComplete ();
					GuideManager.Instance.RemoveAllGuides();
					// Slices move apart by dis on each axis; after cut 1, slices 0–2 move up-right
					// and slices 3–5 move down-left.
					float dis = 0.08f;
					if (m_cutCount == 1) {
						Sequence seq = DOTween.Sequence ();
						seq.AppendInterval (0.5f);
				        seq.AppendCallback(()=>{
							GuideManager.Instance.ShowGuideDisplay("line",m_pizza.transform.position,true,0,Vector2.zero,new Vector3(0,0,40));
						});
						seq.Append (go.transform.DOMove (m_pizza.transform.position + new Vector3 (0, 2, 0), 0.5f));
						for (int i = 0; i < 6; i++) {
							var sliceT = m_slices [i];
							if (i < 3) {
								seq.Join (sliceT.transform.DOLocalMove (
									sliceT.transform.localPosition + new Vector3 (dis, dis),
									0.2f));
							} else {
								seq.Join (sliceT.transform.DOLocalMove (
									sliceT.transform.localPosition + new Vector3 (-dis, -dis),
									0.2f));
							}
						}
						// Once the knife is lifted, the line is hidden and cleared, and the knife
						// takes the sprite and trigger point for the next cut, so after cut 1 it
						// uses knife2.png and child Triggle2.
						seq.AppendCallback (() => {
							m_curCutLine.SetActive(false);
							m_curCutLine = null;
							drag.gameObject.GetComponent<DynamicAsset>().url = "pizza/tool/knife"+ (m_cutCount+1)+".png";
							drag.triggerPos = go.gameObject.transform.Find("Triggle"+(m_cutCount+1));
							go.GetComponent<BaseObject> ().flag = 0;
							drag.enabled = true;
						});
					} else if (m_cutCount == 2) {
						Sequence seq = DOTween.Sequence ();
						seq.AppendInterval (0.5f);
						seq.AppendCallback(()=>{
							GuideManager.Instance.ShowGuideDisplay("line",m_pizza.transform.position,true,0,Vector2.zero,Vector3.zero);
						});
						seq.Append (go.transform.DOMove (m_pizza.transform.position + new Vector3 (0, 2, 0), 0.5f));
						// The mapping lists slices 1, 2 and 5 first, which move down-right, then
						// 0, 3 and 4, which move up-left.
						int[] mapping = new int[]{ 1, 2, 5, 0, 3, 4 };
						for (int i = 0; i < 6; i++) {
							var sliceT = m_slices [mapping [i]];
							if (i < 3) {
									seq.Join (sliceT.transform.DOLocalMove (
									sliceT.transform.localPosition + new Vector3 (dis, -dis),
									0.2f));
							} else {
								seq.Join (sliceT.transform.DOLocalMove (
									sliceT.transform.localPosition + new Vector3 (-dis, dis),
									0.2f));
							}
						}
						seq.AppendCallback (() => {
							m_curCutLine.SetActive(false);
							m_curCutLine = null;
							drag.gameObject.GetComponent<DynamicAsset>().url = "pizza/tool/knife"+ (m_cutCount+1)+".png";
							drag.triggerPos = go.gameObject.transform.Find("Triggle"+(m_cutCount+1));
							go.GetComponent<BaseObject> ().flag = 0;
							drag.enabled = true;
						});
					} else if (m_cutCount == 3) {
						Sequence seq = DOTween.Sequence ();
						seq.AppendInterval (0.5f);
						seq.AppendCallback(()=>{
							drag.gameObject.GetComponent<UIEffect>().disAppear(true);
							m_curCutLine.SetActive(false);
						});
						// On the final cut, slices 0, 1 and 3 move up and slices 2, 4 and 5 move
						// down while the knife disappears.
						int[] mapping = new int[]{ 0,1,3,2,4,5 };
						for (int i = 0; i < 6; i++) {
							var sliceT = m_slices [mapping [i]];
							if (i < 3) {
								seq.Join (sliceT.transform.DOLocalMove (
									sliceT.transform.localPosition + new Vector3 (0, dis),
									0.2f));
							} else {
								seq.Join (sliceT.transform.DOLocalMove (
									sliceT.transform.localPosition + new Vector3 (0, -dis),
									0.2f));
							}
						}
						seq.AppendInterval (0.5f);
						// After a further 0.5 s the recipe is updated with the package index and
						// the next step is requested.
						seq.AppendCallback(()=>{
							m_curCutLine = null;
							m_recipy.GetComponent<RecipeLayer>().UpdateRecipe(GameDatas.Instance.m_packageIndex);
							OnNextStep(1f,-1);
						});

					}
				}

			}
		}
	}
	public void OnToolHoverOutCollision(Collider2D col, SpriteDrag drag)
	{
		GameObject go = drag.gameObject;

		if (go == m_knife) {
			// Leaving the pizza clears the flag, and m_cutCount is unchanged, so re-entering loads
			// the same line's texture and calls Init again.
			if (go.GetComponent<BaseObject> ().flag == 1) 
			{
				go.GetComponent<BaseObject> ().flag = 0;
			}
			// No line is active once m_curCutLine is null after a finished cut.
			if (m_curCutLine) {
				m_curCutLine.GetComponent<RenderTexturePainter> ().EndDraw ();
				m_curCutLine.GetComponent<PaintCompleteChecker> ().EndDraw ();
			}
		}


	}
}
