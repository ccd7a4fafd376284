/*
 * Runs a pizza-topping stage in a fixed order: brush oil, spoon sauce, place the grater, grate
 * cheese, then place decorations by touch. Start loads sprites, paint sources and check data for
 * the chosen shape and wires every tool's drag and hover callbacks to shared handlers that branch
 * on which tool fired. The hover handlers paint through RenderTexturePainter and a
 * PaintCompleteChecker, and call Finish(step) once coverage passes a threshold. Finish waits half
 * a second and then reveals the next tool, with step 3 opening the decoration bar. Each tool's
 * progress is kept in its BaseObject.flag, and decoration placement depends on m_curUtil,
 * m_curIndex and m_canTouchDec.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DEngine.UI;
using RuntimeInspectorNamespace;
using Pm2dLite;
using System.Collections.Generic;

namespace PizzaPage {
	/// <summary>
	/// Topping and decorating layer; it subscribes to the game UI in OnStart and unsubscribes in
	/// OnEnd, so those calls must stay paired.
	/// </summary>
	public class DecorateLayer:BaseLayer {

        public GameObject m_typeScrollView;
        public GameObject m_decorateionScrollView;
        public GameObject m_banner;

        public GameObject m_oilPlate;
        public GameObject m_oilBrush;

        public GameObject m_saucePlate;
        public GameObject m_sauceSpoon;

        public GameObject m_cheesePlate;
        public GameObject m_cheese;
        public GameObject m_grater;

        public RenderTexturePainter m_oilRender;
        public RenderTexturePainter m_sauceRender;

        public GameObject m_cheeseSlices;

        /// <summary>
        /// Indexed by the shape index, so it needs at least as many entries as there are shapes.
        /// </summary>
        public ScribbleCheckData[] checkData;

        /// <summary>
        /// Collider roots, one per shape; the entry for the current shape decides whether a touch
        /// landed on the pizza.
        /// </summary>
        public GameObject[] m_shapeCol;

        Material m_pizzaMat;

        /// <summary>
        /// Zero-based shape index; asset names add one, so index 0 loads "tortilla1.png",
        /// "oil1.png" and so on.
        /// </summary>
        int m_shapeIndex = 0;

        public GameObject m_pan;

        public Material m_foodMat;
        GameObject m_foodShapCol;

        public Transform m_decorations;
        /// <summary>
        /// Template for grated cheese pieces, cloned five times for each mix step.
        /// </summary>
        GameObject m_slicePrefab;

        /// <summary>
        /// Current decoration selection from the item list; m_curIndex is -1 while nothing is
        /// picked.
        /// </summary>
        DecorationUtil m_curUtil;
        int m_curIndex = -1;

        /// <summary>
        /// Gates OnFirtTouchBegin so touches place nothing until a decoration item is picked and
        /// the bar is up.
        /// </summary>
        bool m_canTouchDec = false;

        /// <summary>
        /// One-time guide flags per decoration type; only indices 0 to 2 are set here, and
        /// Btn_Reset clears them all.
        /// </summary>
        bool[] m_guidesShow = new bool[6];

        protected override void Start()
        {
            base.Start();

            m_shapeIndex = GameDatas.Instance.m_shapeIndex;

            // Once the tortilla sprite loads, the cheese mask is sized from its pixel size times
            // 0.01, e.g. a 600x400 texture gives a 6x4 mask centred on the origin.
            ResManager.Instance.LoadAsset(new ResManager.Asset("pizza/ingredient/tortilla" + (m_shapeIndex + 1) + ".png", ResManager.AssetType.Sprite,ResManager.AssetPath.StreamingAssets), delegate (ResManager.Asset asset) {
                m_pan.GetComponent<Container>().AddFood("pizza/ingredient/tortilla" + (m_shapeIndex + 1) + ".png");
                m_cheeseSlices.GetComponent<SpriteMask2>().maskSize.size = new Vector2(asset.sprite.texture.width * 0.01f, asset.sprite.texture.height * 0.01f);
                m_cheeseSlices.GetComponent<SpriteMask2>().maskSize.center = Vector2.zero;
            });

            // Later used by ContainWorldPos to decide whether a touch falls on the pizza.
            m_foodShapCol = m_shapeCol[m_shapeIndex];

            // The type list cannot scroll; selections go to OnTypeButtonClick and
            // OnDecorationItemClick.
            m_typeScrollView.GetComponent<TypeScrollViewController>().allowScroll = false;
            m_typeScrollView.GetComponent<TypeScrollViewController>().onItemSelected = OnTypeButtonClick;
            m_decorateionScrollView.GetComponent<ScrollViewController>().onItemSelected = OnDecorationItemClick;

            // Oil brush, sauce spoon and cheese share the same handlers, which tell the tools
            // apart by comparing drag.gameObject.
            m_oilBrush.GetComponent<CollisionSpriteTool>().m_onHoverCollisions = OnToolHoverCollision;
            m_oilBrush.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions = OnToolHoverOutCollision;
            m_oilBrush.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
            m_oilBrush.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

            m_sauceSpoon.GetComponent<CollisionSpriteTool>().m_onHoverCollisions = OnToolHoverCollision;
            m_sauceSpoon.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions = OnToolHoverOutCollision;
            m_sauceSpoon.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
            m_sauceSpoon.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

            m_cheese.GetComponent<CollisionSpriteTool>().m_onHoverCollisions = OnToolHoverCollision;
            m_cheese.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions = OnToolHoverOutCollision;
            m_cheese.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
            m_cheese.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

            // The grater uses a trigger event and not hover callbacks, so one contact is enough to
            // move it onto the pan.
            m_grater.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTriggerEvent;
            m_grater.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
            m_grater.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

            // Each tool starts undraggable; when its show animation ends, a guide is drawn from
            // the tool to its target and dragging is enabled.
            m_oilBrush.GetComponent<SpriteDrag>().enabled = false;
            m_oilBrush.GetComponent<UIEffect>().OnShowEnd += ()=> {
                GuideManager.Instance.ShowGuideMove(m_oilBrush.transform.position,m_oilPlate.transform.position,true);
                m_oilBrush.GetComponent<SpriteDrag>().enabled = true;
            };

            m_sauceSpoon.GetComponent<SpriteDrag>().enabled = false;
            m_sauceSpoon.GetComponent<UIEffect>().OnShowEnd += () => {
                GuideManager.Instance.ShowGuideMove(m_sauceSpoon.transform.position, m_saucePlate.transform.position, true);
                m_sauceSpoon.GetComponent<SpriteDrag>().enabled = true;
            };

            m_cheese.GetComponent<SpriteDrag>().enabled = false;
            m_cheese.GetComponent<UIEffect>().OnShowEnd += () => {
                GuideManager.Instance.ShowGuideMove(m_cheese.transform.position, m_pan.transform.position, true);
                m_cheese.GetComponent<SpriteDrag>().enabled = true;
            };

            // The paint source is shape-specific; Init runs only after sourceTexture is set,
            // inside the load callback.
            ResManager.Instance.LoadAsset(new ResManager.Asset("pizza/ingredient/oil" + (m_shapeIndex + 1) + ".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets), delegate (ResManager.Asset asset) {
                m_oilRender.sourceTexture = asset.sprite.texture;
                m_oilRender.Init();
            });

            ResManager.Instance.LoadAsset(new ResManager.Asset("pizza/ingredient/sauce" + (m_shapeIndex + 1) + ".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets), delegate (ResManager.Asset asset) {
                m_sauceRender.sourceTexture = asset.sprite.texture;
                m_sauceRender.Init();
            });

            // Oil uses the shared check data asset, while sauce gets an instantiated copy, so the
            // two checkers do not work on the same object.
            m_oilRender.gameObject.GetComponent<PaintCompleteChecker>().checkData = checkData[m_shapeIndex];
            m_oilRender.GetComponent<PaintCompleteChecker>().Reset();
            m_sauceRender.gameObject.GetComponent<PaintCompleteChecker>().checkData = GameObject.Instantiate(checkData[m_shapeIndex]);
            m_sauceRender.GetComponent<PaintCompleteChecker>().Reset();

            // Starts empty; every grated cheese piece adds its renderer to this mask list.
            m_cheeseSlices.GetComponent<SpriteMask2>().maskRenderer = new List<Renderer>();

            // The shape-specific material goes on the slice template, so every cloned cheese piece
            // carries it.
            m_pizzaMat = Resources.Load("Material/PizzaMask" + (m_shapeIndex + 1)) as Material;
            m_slicePrefab = GameObject.Instantiate(Resources.Load("Prefab/SpriteDynamic") as GameObject);
            m_slicePrefab.GetComponent<DynamicAsset>().url = "pizza/ingredient/cheese_crush.png";
            m_slicePrefab.GetComponent<SpriteRenderer>().material = m_pizzaMat;
        }

        /// <summary>
        /// Empty per-frame hook; all work is event driven.
        /// </summary>
        protected void Update() {
        }

        /// <summary>
        /// Subscribes to game UI button clicks; OnEnd removes this handler.
        /// </summary>
        protected override void OnStart() {
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
        }

        /// <summary>
        /// Called from Finish(3) once the cheese is done; shows the type bar and starts listening
        /// for placement touches.
        /// </summary>
        private void ShowDecorateBar(){
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_time_decorate, 1f, 1f);
            m_typeScrollView.SetActive(true);
            m_banner.gameObject.SetActive(true);
            m_decorateionScrollView.gameObject.SetActive(true);

            m_typeScrollView.GetComponent<UIEffect>().show();
            m_decorations.gameObject.SetActive(true);
            TouchManager.Instance.onFirstTouchBegan += OnFirtTouchBegin;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bar_in, 0.5f, 1f);

            // If a decoration was already picked, placement is allowed again without a fresh pick.
            if (m_curIndex >= 0)
            {
                m_canTouchDec = true;
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in OnStart and ShowDecorateBar and hides the decoration
        /// bars.
        /// </summary>
        protected override void OnEnd() {
            TouchManager.Instance.onFirstTouchBegan -= OnFirtTouchBegin;
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;

            m_typeScrollView.SetActive(false);
            m_banner.gameObject.SetActive(false);
            m_decorateionScrollView.gameObject.SetActive(false);
        }

		/// <summary>
		/// Any grater trigger clears guides; only the grater snaps to 1.3 units above the pan and
		/// moves on to the cheese step through Finish(2).
		/// </summary>
		void OnDragActionTriggerEvent(SpriteDrag drag,  CollisionSpriteTool tool){
            GuideManager.Instance.RemoveAllGuides();
            GameObject go = drag.gameObject;
            if (go == m_grater)
            {
                m_grater.transform.DOMove(m_pan.transform.position + new Vector3(0f, 1.3f), 0.5f);
                Finish(2);
            }
        }

        /// <summary>
        /// Lifts the dragged tool onto the "Tool" sort layer and eases its rotation back to zero
        /// over half a second.
        /// </summary>
        public void OnDragBegin(SpriteDrag go)
        {
            go.GetComponent<SortLayerManager>().SetSortLayer("Tool");
            go.transform.DOLocalRotate(Vector3.zero, 0.5f);
        }

        /// <summary>
        /// Closes any open paint stroke for the brush or spoon and stops both looping tool sounds
        /// whatever tool was dropped.
        /// </summary>
        public void OnDragEnd(SpriteDrag drag) {
            if (drag.gameObject == m_oilBrush)
            {
                m_oilRender.EndDraw();
                m_oilRender.gameObject.GetComponent<PaintCompleteChecker>().EndDraw();
            }
                
            if (drag.gameObject == m_sauceSpoon)
            {
                m_sauceRender.EndDraw();
                m_sauceRender.gameObject.GetComponent<PaintCompleteChecker>().EndDraw();
            }

            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_pouring_sauce);
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rubbing);
        }

        /// <summary>
        /// Per-tool state machine driven by BaseObject.flag: 0 means the tool still has to be
        /// loaded at its plate, 1 means it paints on the pan, -1 means its step is done and hover
        /// does nothing more.
        /// </summary>
        public void OnToolHoverCollision(Collider2D col, SpriteDrag drag)
        {
            GuideManager.Instance.RemoveAllGuides();

            GameObject go = drag.gameObject;
            BaseObject baseObj = go.GetComponent<BaseObject>();
            if (go == m_oilBrush)
            {
                if (baseObj.flag == 0)
                {
                    // Dragging stays off during the loading animation so the player cannot pull
                    // the tool away mid-tween.
                    drag.enabled = false;
                    Sequence seq = DOTween.Sequence();
                    seq.Append(go.transform.DOMove(m_oilPlate.transform.position + new Vector3(1f, 1f, 0), 0.3f));
                    seq.Append(go.transform.DOJump(m_oilPlate.transform.position + new Vector3(1f, 0f, 0f), 1f, 2, 0.5f));
                    seq.AppendCallback(delegate ()
                    {
                        // The brush swaps to its loaded sprite and its colliders now come from the
                        // pan, so later hovers hit the pan and take the painting branch.
                        go.GetComponent<DynamicAsset>().url = "pizza/tool/brush2.png";
                        go.GetComponent<CollisionSpriteTool>().collidersContainer = m_pan.transform;
                        go.GetComponent<CollisionSpriteTool>().updateContainer();
                        baseObj.flag = 1;
                        drag.enabled = true;
                        GuideManager.Instance.ShowGuideMove(m_oilBrush.transform.position, m_pan.transform.position, true);
                    });
                }
                else if (baseObj.flag == 1)
                {
                    AudioManager.Instance.PlayMusic(SoundConifgs.Sound_pouring_sauce);
                    // The painter and the checker both take screen coordinates, so the tool's
                    // trigger point is projected through the main camera.
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(drag.triggerPos.transform.position);                    
                    m_oilRender.Drawing(screenPos);
                    m_oilRender.gameObject.GetComponent<PaintCompleteChecker>().Drawing(screenPos);

                    // Progress is a fraction scaled to percent; 0.95 or more (95) counts as
                    // complete.
                    float progress = m_oilRender.gameObject.GetComponent<PaintCompleteChecker>().Progress * 100f;
                    if (progress >= 95f)
                    {
                        // Setting the flag to -1 ends painting for good, so Finish(0) is reached
                        // only once.
                        drag.enabled = false;
                        go.GetComponent<BaseObject>().flag = -1;
                        m_oilRender.EndDraw();
                        m_oilRender.gameObject.GetComponent<PaintCompleteChecker>().EndDraw();
                        m_oilRender.ShowScribbleComplete();
                        Finish(0);
                    }
                }
            } else if (go == m_sauceSpoon){
                if (baseObj.flag == 0)
                {
                    // Same load sequence as the brush: move beside the plate, tilt to 30 degrees,
                    // swap to the filled spoon sprite, tilt back, then retarget colliders to the
                    // pan.
                    drag.enabled = false;
                    Sequence seq = DOTween.Sequence();
                    seq.Append(go.transform.DOMove(m_saucePlate.transform.position + new Vector3(1f, 0.5f, 0), 0.3f));
                    seq.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 30f), 0.3f));
                    seq.AppendCallback(delegate ()
                    {
                        go.GetComponent<DynamicAsset>().url = "pizza/tool/spoon.png";
                    });
                    seq.Append(go.transform.DOLocalRotate(Vector3.zero, 0.3f));
                    seq.AppendCallback(delegate ()
                    {
                        go.GetComponent<CollisionSpriteTool>().collidersContainer = m_pan.transform;
                        go.GetComponent<CollisionSpriteTool>().updateContainer();
                        baseObj.flag = 1;
                        drag.enabled = true;
                        GuideManager.Instance.ShowGuideMove(m_sauceSpoon.transform.position,m_pan.transform.position,true);
                    });
                }
                else if (baseObj.flag == 1)
                {
                    AudioManager.Instance.PlayMusic(SoundConifgs.Sound_pouring_sauce);
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(drag.triggerPos.transform.position);
                    m_sauceRender.Drawing(screenPos);
                    m_sauceRender.gameObject.GetComponent<PaintCompleteChecker>().Drawing(screenPos);

                    float progress = m_sauceRender.gameObject.GetComponent<PaintCompleteChecker>().Progress * 100f;
                    // Same 95 percent threshold as the oil; reaching it moves on to the grater
                    // through Finish(1).
                    if (progress >= 95f)
                    {
                        drag.enabled = false;
                        go.GetComponent<BaseObject>().flag = -1;
                        m_sauceRender.EndDraw();
                        m_sauceRender.gameObject.GetComponent<PaintCompleteChecker>().EndDraw();
                        m_sauceRender.ShowScribbleComplete();

                        Finish(1);
                    }
                }
            }
            else if(go == m_cheese)
            {
                AudioManager.Instance.PlayMusic(SoundConifgs.Sound_rubbing);            
                MixMananger.Instance.DoMix(false);
            }
        }

        /// <summary>
        /// Leaving a collider ends the current paint stroke so the next hover starts a new one
        /// instead of joining the two points.
        /// </summary>
        public void OnToolHoverOutCollision(Collider2D col, SpriteDrag drag)
        {
            if (drag.gameObject == m_oilBrush)
            {
                m_oilRender.EndDraw();
                m_oilRender.gameObject.GetComponent<PaintCompleteChecker>().EndDraw();
            }

            if (drag.gameObject == m_sauceSpoon)
            {
                m_sauceRender.EndDraw();
                m_sauceRender.gameObject.GetComponent<PaintCompleteChecker>().EndDraw();
            }

            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_pouring_sauce);
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rubbing);
        }

		/// <summary>
		/// Places the selected decoration at the first touch; a hit on the pizza keeps it, a miss
		/// lets it drift off and be destroyed.
		/// </summary>
		private void OnFirtTouchBegin(TouchEventArgs args){
			Vector2 pos =  args.touchedPos;
            Debug.Log("==========OnFirtTouchBegin===");
            if (!m_canTouchDec)
            {
                return;
            }

            // Example: typePath "meat", beginIndex 10 and m_curIndex 2 give
            // "pizza/bake/before/meat/12.png".
            string path = "pizza/bake/before/" + m_curUtil.typePath + "/" +( m_curUtil.beginIndex + m_curIndex)+ ".png";
            Debug.Log("==========path==="+ path);

            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);

            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);

            // The decoration is created before the hit test, so both branches below handle the
            // same object.
            GameObject go = GameObject.Instantiate(Resources.Load("Prefab/BakeUtil") as GameObject);
            go.GetComponent<DynamicAsset>().url = path;

            if (ContainWorldPos(pos))
            {
                GuideManager.Instance.RemoveAllGuides();
                // Parenting under m_decorations lets Btn_Reset remove it; the baked sprite uses
                // the same number under the "after" folder.
                go.transform.SetParent(m_decorations.transform, false);
                go.GetComponent<SpriteRenderer>().sortingOrder = 15;
                go.GetComponent<BakeUtil>().m_pathPre = "pizza/bake/after/" +m_curUtil.typePath + "/";
                go.GetComponent<BakeUtil>().m_backedName = m_curUtil.beginIndex + m_curIndex + ".png";
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
            }
            else
            {
                // A miss goes on the UI layer, slides for two seconds and is destroyed when the
                // tween ends.
                go.transform.SetParent(this.transform, false);
                go.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
                Sequence seq = DOTween.Sequence();
                seq.Append(go.transform.DOLocalMove(pos + new Vector2(0f, -15f), 2f));
                seq.AppendCallback(delegate (){                   
                    Destroy(go);
                });              
            }

            go.transform.position = pos;
            // Random.Range with ints returns 1 to 19, so the tilt is -18 to 18 degrees in steps of
            // 2.
            go.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -20 + Random.Range(1, 20)*2));
        }

        /// <summary>
        /// Steps: 0 oil done, 1 sauce done, 2 grater placed, 3 cheese grated; every step except 2
        /// plays the magic sound and particles.
        /// </summary>
        private void Finish(int step)
        {
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_pouring_sauce);
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rubbing);
            if (step != 2)
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_magic_effect);
                // Reuses a particle object named "FinishParticle" under the parent if one exists,
                // so repeated steps do not pile up copies.
                Transform pParticle = base.transform.parent.Find("FinishParticle");
                GameObject PrefabParticle;
                if (pParticle)
                {
                    PrefabParticle = pParticle.gameObject;
                }
                else
                {
                    PrefabParticle = GameObject.Instantiate(Resources.Load("Prefab/Finish") as GameObject);
                    PrefabParticle.transform.SetParent(base.transform.parent);
                    PrefabParticle.name = "FinishParticle";
                }
                PrefabParticle.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
                PrefabParticle.GetComponent<Particle2DSystem>().Play();
            }

            // The half-second delay lets the finish effect play before tools swap.
            Sequence sqe = DOTween.Sequence();
            sqe.AppendInterval(0.5f);
            sqe.AppendCallback(delegate() {
                if (step == 0)
                {
                    m_oilPlate.GetComponent<UIEffect>().disAppear(true);
                    m_oilBrush.GetComponent<UIEffect>().disAppear(true);

                    m_saucePlate.SetActive(true);
                    m_sauceSpoon.SetActive(true);

                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);

                }else if (step == 1)
                {
                    m_saucePlate.GetComponent<UIEffect>().disAppear(true);
                    m_sauceSpoon.GetComponent<UIEffect>().disAppear(true);

                    m_grater.SetActive(true);
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);
                }else if(step == 2)
                {
                    m_cheesePlate.SetActive(true);                    
                    m_cheese.SetActive(true);
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);

                    // Sets up grating in 25 mix steps; the finish event runs Finish(3), which
                    // retires the tools and opens decorating.
                    MixMananger.Instance.Reset();
                    MixMananger.Instance.m_mixStartIndex = -1;
                    MixMananger.Instance.m_mixNumbs = 25;
                    MixMananger.Instance.m_mixSpeed = 10;
                    MixMananger.Instance.m_mixRotateSpeed = -1;
                    MixMananger.Instance.m_mixture = m_cheeseSlices;
                    MixMananger.Instance.onMixFinishEvent = delegate() {
                        Debug.Log("========mix finished =======");

                        m_cheese.GetComponent<SpriteDrag>().enabled = false;
                        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rubbing);
                        Finish(3);
                    };

                    MixMananger.Instance.onMixCallbackEvent = delegate (int stepIndex) {
                        // The cheese shrinks linearly toward half size: scale = 1 -
                        // stepIndex/25*0.5, so step 10 gives 0.8 and step 25 gives 0.5.
                        m_cheese.transform.DOScale(Vector3.one * (1 - (float)stepIndex / MixMananger.Instance.m_mixNumbs * 0.5f),0.3f);
                        // Five pieces per step start at the grater, join the mask list and scatter
                        // within 2.5 units sideways and 1.5 vertically around the pan.
                        for(int i =0;i < 5;i++) {
                            GameObject go = GameObject.Instantiate(m_slicePrefab);
                            m_cheeseSlices.GetComponent<SpriteMask2>().maskRenderer.Add(go.GetComponent<SpriteRenderer>());
                            go.transform.SetParent(m_cheeseSlices.transform,false);
                            go.transform.position = m_grater.transform.position;
                            go.GetComponent<SpriteRenderer>().sortingOrder = 13;

                            Sequence seq = DOTween.Sequence();
                            // Random.value - 0.5 gives a spin of only -0.5 to 0.5 degrees.
                            seq.Append(go.transform.DOLocalRotate(new Vector3(0f,0f,Random.value - 0.5f), 0.5f));
                            seq.Join(go.transform.DOMove(m_pan.transform.position + new Vector3(Random.value * 5 - 2.5f, Random.value * 3 - 1.5f,0), 0.8f));
                        }
                    };
                }
                else if(step == 3)
                {
                    m_grater.GetComponent<UIEffect>().disAppear(true);
                    m_cheesePlate.GetComponent<UIEffect>().disAppear(true);
                    m_cheese.GetComponent<UIEffect>().disAppear(true);
                    ShowDecorateBar();
                }
            });
        }

        public bool ContainWorldPos(Vector3 pos)
        {
            // A mask of -1 covers every layer; a zero direction with zero distance makes the
            // raycast a point test at pos.
            LayerMask mask = -1;
            RaycastHit2D[] results = Physics2D.RaycastAll(pos, Vector2.zero,0,mask);

            if(results != null && results.Length > 0)
            {
                foreach (RaycastHit2D hit in results)
                {
                    // True if any collider under the point is the shape root or one of its
                    // descendants.
                    if (Contain(m_foodShapCol,hit.collider.gameObject))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first search of col in go's hierarchy, go included.
        /// </summary>
        private bool Contain(GameObject go,GameObject col)
        {
            if (go == col) return true;
            foreach(Transform tran in go.transform)
            {
                if (Contain(tran.gameObject, col))
                    return true;
            }
            return false;
        }

        private void OnGameUIClick(GameObject go) {
            Debug.Log("============="+go.name);
            // Next closes the bars, stops placement and moves to the next layer after half a
            // second.
            if (go.name == "Btn_Next")
            {
                GuideManager.Instance.RemoveAllGuides();
                m_decorateionScrollView.SetActive(false);
                m_typeScrollView.SetActive(false);
                m_banner.SetActive(false);

                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);
                m_canTouchDec = false;

                Sequence seq = DOTween.Sequence();
                seq.AppendInterval(0.5f);
                seq.AppendCallback(delegate ()
                {
                    OnNextStep(1f,-1);
                });
            }else if(go.name == "Btn_Reset")
            {
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);

                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_reset);
                m_guidesShow = new bool[6];
                foreach (Transform child in m_decorations)
                {
                    DestroyObject(child.gameObject);
                }
                GuideManager.Instance.RemoveAllGuides();
            }
        }

        /// <summary>
        /// Loads the item list for the chosen type and clears the selection, so a touch cannot
        /// place an item of the previous type.
        /// </summary>
        private void OnTypeButtonClick(int index, DecorationTypeUtil unit)
        {
            Debug.Log("==========OnTypeButtonClick===" + index);
            m_decorateionScrollView.SetActive(true);
            m_banner.SetActive(true);

            m_banner.GetComponent<UIEffect>().show();
            m_decorateionScrollView.GetComponent<UIEffect>().show();

            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0f, 1f);

            ScrollViewController sc = m_decorateionScrollView.GetComponent<ScrollViewController>();
            sc.m_decType = unit.typeName;
            sc.LoadItem();

            m_canTouchDec = false;
            m_curIndex = -1;
        }

        /// <summary>
        /// Stores the picked item for OnFirtTouchBegin and enables placement; vegetable, meat and
        /// fruit show the touch guide only the first time each is picked.
        /// </summary>
        private void OnDecorationItemClick(int index,DecorationUtil util)
        {
            Debug.Log("==========OnDecorationItemClick===" + index);

            m_curUtil = util;
            m_curIndex = index;
            string type = util.typeName;

            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0f, 1f);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice(),0.3f,1f);

            m_canTouchDec = true;

            if (type == "vegetable" )
            {
                if (!m_guidesShow[0])
                {
                    m_guidesShow[0] = true;
                    GuideManager.Instance.ShowGuideTouch();
                }
            }else if (type == "meat")
            {
                if (!m_guidesShow[1])
                {
                    m_guidesShow[1] = true;
                    GuideManager.Instance.ShowGuideTouch();
                }
            }else if(type == "fruit")
            {
                if (!m_guidesShow[2])
                {
                    m_guidesShow[2] = true;
                    GuideManager.Instance.ShowGuideTouch();
                }
            }
        }
	}	
}
