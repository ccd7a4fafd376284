/*
 * Runs the corndog decoration stage as three steps counted by m_step. In step 0, sauce bottles are
 * dragged over the corndog and paint into m_sauce while they hover over a collider. In step 1, a
 * chosen candy or sprinkle item is stamped wherever a touch lands on m_foodShapCol. In step 2, a
 * side dish and a dipping sauce are picked for the plate. Next advances the step, and its last
 * press captures the plate and calls OnNextStep, while Reset undoes only the current step's work.
 * The touch and UI click handlers stay attached only between OnStart and OnEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using DG.Tweening.Core.Easing;

namespace CorndogPage
{
    public class DecorateLayer : BaseLayer
    {
        /// <summary>
        /// Flags for whether a guide has been shown. Only slots 0 and 1 are read, and each is
        /// shared: slot 0 serves the candy guide and the side-dish voice, and slot 1 serves the
        /// sprinkle guide and the sauce voice. Reset in step 1 clears them all.
        /// </summary>
        [SerializeField]
        private bool[] m_guidesShow = new bool[6];

        public GameObject m_bg;
        public GameObject[] m_sauceBottles;
        public GameObject m_sausage;
        public RenderTexturePainter m_sauce;

        public GameObject m_typeScrollView;
        public GameObject m_decorateionScrollView;
        public GameObject m_banner;

        public GameObject m_foodShapCol;

        public Transform m_decorations;

        public GameObject m_plate;
        public GameObject m_sauceCup;
        public GameObject m_dish;

        public Material m_sausageMat;

        public GameObject m_recipy;

        public ScreenCaptureRect m_capture;

        /// <summary>
        /// The selected decoration item. m_curIndex stays -1 until an item is clicked and goes back
        /// to -1 on every type click. Paths are built as typePath/(beginIndex + m_curIndex).png, so
        /// beginIndex 4 with item 2 loads 6.png.
        /// </summary>
        DecorationUtil m_curUtil;
        int m_curIndex = -1;
        /// <summary>
        /// Gates OnFirtTouchBegin. It is set true only when a candy or sprinkle item is selected,
        /// or when the step 1 UI opens with an item already selected.
        /// </summary>
        bool m_canTouchDec = false;

        /// <summary>
        /// 0 is sauce painting, 1 is placing decorations and 2 is choosing the dish and sauce. Only
        /// the Next button changes it.
        /// </summary>
        int m_step = 0;
        // Use this for initialization
        protected override void Start() {
            base.Start();
            // The painter needs its source and mask textures before Init, so Init runs inside the
            // load callback rather than after the call.
            ResManager.Instance.LoadAsset(new ResManager.Asset("corndog/bake/corndog.png"), asset =>
            {
                m_sauce.sourceTexture = asset.sprite.texture;
                m_sauce.maskTexture = asset.sprite.texture;
                m_sauce.Init();
            });

            // Requests sauce_dot1 to sauce_dot3 and does nothing when they load. OnHoverCollisions
            // asks for the same paths when a stroke begins.
            for(int i=0;i<3;i++){
				ResManager.Instance.LoadAsset(new ResManager.Asset("corndog/dec/sauce_dot" + (i + 1) + ".png"), asset => { });
            }
            foreach (GameObject _go in m_sauceBottles )
            {
                _go.GetComponent<CollisionSpriteTool>().m_onHoverCollisions = OnHoverCollisions;
                _go.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions = OnHoverOutCollisions;
                _go.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
                _go.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;
            }

            // m_strawIndex counts from zero while the file names start at 1, so index 0 loads
            // stick1.png.
            m_sausage.transform.Find("Stick").GetComponent<DynamicAsset>().url = "corndog/stick/stick"+(GameDatas.Instance.m_strawIndex+1)+".png";
            // -1 marks that no sauce or dish has been chosen. The step 2 Reset writes the same
            // value.
            GameDatas.Instance.m_sauceIndex = -1;
            GameDatas.Instance.m_dishIndex = -1;
        
            m_recipy.SetActive(true);
        }
        protected void Update() {
        }
        protected override void OnStart()
        {
            // These subscriptions are removed in OnEnd. Without that, the shared TouchManager and
            // UI would keep calling into this layer after it ends.
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
            TouchManager.Instance.onFirstTouchBegan += OnFirtTouchBegin;
        }
        protected override void OnEnd()
        {
            TouchManager.Instance.onFirstTouchBegan -= OnFirtTouchBegin;
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
            m_decorations.gameObject.SetActive(false);
            m_typeScrollView.SetActive(false);
            m_banner.gameObject.SetActive(false);
            m_decorateionScrollView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Turns on the step 1 UI. Touch placement comes back only if an item was already selected.
        /// The mask list is replaced with an empty one, so only sprinkles added from now on are
        /// masked. Assigning onItemSelected with = replaces any earlier handler.
        /// </summary>
        void ShowDecorateUI(){
            m_typeScrollView.SetActive(true);
            m_banner.gameObject.SetActive(true);
            m_decorateionScrollView.gameObject.SetActive(true);
            m_typeScrollView.GetComponent<UIEffect>().show();
            m_decorations.gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bar_in,0.5f);
            if(m_curIndex>=0){
                m_canTouchDec = true;
            }
            m_decorations.GetComponent<SpriteMask2>().maskRenderer = new List<Renderer>();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_time_decorate,1);
            m_typeScrollView.GetComponent<TypeScrollViewController>().allowScroll = false;
            m_typeScrollView.GetComponent<TypeScrollViewController>().onItemSelected = OnTypeButtonClick;
            m_decorateionScrollView.GetComponent<ScrollViewController>().onItemSelected = OnDecorationItemClick;

        }

        public void OnDragBegin(SpriteDrag go)
        {
            // The Tool sort layer draws the bottle over the food while it is being dragged. The
            // 80-degree tilt is undone in OnDragEnd.
            go.GetComponent<SortLayerManager>().SetSortLayer("Tool");
            go.transform.DOLocalRotate(new Vector3(0, 0, 80), 0.3f);
        }

        public void OnDragEnd(SpriteDrag go)
        {
            // Ends the stroke and clears the flag, so the next hover starts a new stroke and picks
            // the pen texture again.
            m_sauce.EndDraw();
            go.gameObject.GetComponent<BaseObject>().flag = 0;
            go.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.3f);
        }
        /// <summary>
        /// Called while a bottle's trigger overlaps a collider. BaseObject.flag works as a
        /// per-stroke latch: on the first call it becomes 1, the pen texture is chosen from the
        /// bottle's tag (tag 0 loads sauce_dot1.png), and Next and Reset appear. Every call, the
        /// first included, draws at the bottle's triggerPos.
        /// </summary>
        void OnHoverCollisions(Collider2D col, SpriteDrag drag)
        {

            if (drag.gameObject.GetComponent<BaseObject>().flag == 0)
             {
                drag.gameObject.GetComponent<BaseObject>().flag = 1;
                ResManager.Instance.LoadAsset(new ResManager.Asset("corndog/dec/sauce_dot" + (drag.gameObject.GetComponent<BaseObject>().tag + 1) + ".png"), asset =>
                {
                    m_sauce.penTex = asset.sprite.texture;
                });
				m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
				m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
			}
            // Drawing takes screen coordinates, so the trigger's world position is converted
            // through the main camera.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(   drag.triggerPos.transform.position);
            m_sauce.Drawing(screenPos);
        }
        void OnHoverOutCollisions(Collider2D col, SpriteDrag drag)
        {
            m_sauce.EndDraw();
            drag.gameObject.GetComponent<BaseObject>().flag = 0;
        }
        /// <summary>
        /// Stamps the selected decoration at the touch point. A BakeUtil sprite is created on every
        /// allowed touch. A hit on the food shape keeps it on the corndog. A miss parents it to
        /// this layer, moves it 15 units down over 2 seconds and then destroys it.
        /// </summary>
        void OnFirtTouchBegin(TouchEventArgs args)
        {
            Vector3 touchPos = (Vector3)args.touchedPos;
            if (!m_canTouchDec) return;
            string path = "corndog/dec/" + m_curUtil.typePath + "/" + (m_curUtil.beginIndex + m_curIndex) + ".png";
            Debug.Log("==========path==="+path);
            GameObject tmpDec = Instantiate<GameObject>(Resources.Load("Prefab/BakeUtil") as GameObject);
            tmpDec.GetComponent<DynamicAsset>().url = path;
            // The hit test uses the raw touch point, before the candy adjustment further down
            // changes touchPos.
            if (ContainWorldPos(touchPos))
            {
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
                GuideManager.Instance.RemoveAllGuides();
                tmpDec.transform.SetParent(m_decorations.transform, false);
                tmpDec.GetComponent<SpriteRenderer>().sortingOrder = 10;
                tmpDec.GetComponent<SpriteRenderer>().sortingLayerName = "Make";
                // Sprinkles are clipped: their renderer joins the SpriteMask2 list and they take
                // m_sausageMat.
                if(m_curUtil.typeName == "corndog_sprinkle2"){
                    m_decorations.GetComponent<SpriteMask2>().maskRenderer.Add(tmpDec.GetComponent<SpriteRenderer>());
                    tmpDec.GetComponent<SpriteRenderer>().material = m_sausageMat;
                    /* particle */
                    GameObject particle;
                    // The particle object is created on first use and named, so later touches find
                    // it and replay it instead of creating another.
                    Transform particleTran = transform.Find("sausage_particle");
                    if(particleTran!=null){
                        particle = particleTran.gameObject;
                    }else{
                        particle = Instantiate<GameObject>(Resources.Load("Prefab/Dec") as GameObject);
                        particle.name = "sausage_particle";
                        particle.transform.SetParent(this.transform,false);
                    }
                    particle.transform.position = touchPos;
                    particle.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
                    particle.GetComponent<Particle2DSystem>().Play();
                }
                if(m_curUtil.typeName == "corndog_sprinkle2"){
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_shake_sprinkles);
                }else{
                    // Candy is raised from order 10 to 12, above the sprinkles.
                    tmpDec.GetComponent<SpriteRenderer>().sortingOrder = 12;
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
                }
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
            }else{
                tmpDec.transform.SetParent(this.transform, false);
                tmpDec.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
                Sequence seq = DOTween.Sequence();
                seq.Append(tmpDec.transform.DOLocalMove(touchPos+new Vector3(0,-15,0), 2));
                seq.AppendCallback(() => {
                    Destroy(tmpDec);
                });
            }
            // Candy items 0, 5 and 6 are centred at x = 0, with y kept at -1 or above and no
            // rotation, so a touch at (1.3, -2) places them at (0, -1). Every other item gets a
            // random tilt: Random.Range(1, 20) on ints yields 1 to 19, so the angle runs from -18
            // to 18 degrees in steps of 2.
            if (m_curUtil.typeName == "corndog_candy"){
				if (m_curIndex == 0 ||m_curIndex==5||m_curIndex==6)
				{
					touchPos.x = 0;
                    touchPos.y = Mathf.Max(touchPos.y,-1);
				}
				else
				{
				    tmpDec.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -20 + UnityEngine.Random.Range(1, 20) * 2));
				}
                tmpDec.transform.position = touchPos;
            }else{
                tmpDec.transform.position = touchPos;
                tmpDec.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -20 + UnityEngine.Random.Range(1, 20) * 2));
            }
        }
        /// <summary>
        /// Next moves m_step forward. Reset clears only what the current step added.
        /// </summary>
        void OnGameUIClick(GameObject go)
        {
            if (go.name == "Btn_Next")
            {
                if (m_step == 0)
                {
                    // Step 0 to 1 hides the bottles, slides the corndog to y = 0 and opens the
                    // decoration lists. Reset stays hidden until something is placed.
                    m_step = 1;
                    foreach (GameObject _go in m_sauceBottles)
                    {
                        _go.GetComponent<UIEffect>().disAppear(true);
                    }
                    m_sausage.transform.DOLocalMoveY(0,0.5f);
                    ShowDecorateUI();
					m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", false);
                }
                else if(m_step == 1)
                {
                    // Step 1 to 2 reloads the type list with the corndog2 set and eases the
                    // corndog to the plate's SausagePos rotation and scale over 0.5 seconds.
                    // Reparenting to the plate waits until the tween ends, because the tweened
                    // local values are in the old parent's space. Both buttons stay hidden until a
                    // dish or sauce is picked.
                    m_step = 2;
                    GuideManager.Instance.RemoveAllGuides();
                    m_decorateionScrollView.SetActive(false);
                    m_typeScrollView.GetComponent<TypeScrollViewController>().m_decType = "corndog2";
                    m_typeScrollView.GetComponent<TypeScrollViewController>().LoadItem();
                    m_banner.SetActive(false);
                    m_bg.SetActive(true);
                    Sequence seq = DOTween.Sequence();
                    seq.Append(m_sausage.transform.DOLocalRotateQuaternion(m_plate.transform.Find("SausagePos").localRotation,0.5f));
                    seq.Join(m_sausage.transform.DOScale(m_plate.transform.Find("SausagePos").localScale, 0.5f));
                    seq.Join(m_sausage.transform.DOLocalMove(new Vector3(0, -1, 0), 0.5f));
                    seq.Join(m_bg.transform.DOLocalMove(new Vector3(0, -0, 0), 0.5f));
                    seq.AppendCallback(()=>{
                        m_sausage.transform.SetParent(m_plate.transform);
                        m_sausage.transform.localPosition =  m_plate.transform.Find("SausagePos").localPosition;
                    });
                    m_plate.SetActive(true);
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", false);
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);
                    m_canTouchDec = false;
                }else{
                    // The final press leaves m_step at 2. The capture covers a 5 by 4 world-unit
                    // rectangle centred on the plate, running from (-2.5, 2) to (2.5, -2) around
                    // it. The stick is hidden just before Capture and shown again 0.5 seconds
                    // later, when OnNextStep(1, -1) runs.
                    GuideManager.Instance.RemoveAllGuides();
                    m_decorateionScrollView.SetActive(false);
                    m_typeScrollView.SetActive(false);
                    m_banner.SetActive(false);
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", false);
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);
                    m_recipy.GetComponent<RecipeLayer>().UpdateRecipe(GameDatas.Instance.m_packageIndex);
                    Sequence seq = DOTween.Sequence();
                    seq.AppendInterval(0.5f);

                    seq.AppendCallback(()=>{
                        m_sausage.transform.Find("Stick").gameObject.SetActive(true);
                        OnNextStep(1,-1);
                    });
                    m_capture.SetLefTopPosition(m_plate.transform.position+new Vector3(-2.5f,2,0));
                    m_capture.SetRightBottomPosition(m_plate.transform.position+new Vector3(2.5f,-2,0));
                    m_sausage.transform.Find("Stick").gameObject.SetActive(false);
                    m_capture.Capture(true);
                }
            }
            else if (go.name == "Btn_Reset")
            {
				AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_reset);
				GuideManager.Instance.RemoveAllGuides();
                if (m_step == 0)
                {
                    m_sauce.ResetCanvas();
                }
                else if(m_step == 1)
                {
                    // Clearing the flags lets the guides and voice prompts show again. Every child
                    // of m_decorations, meaning every placed candy and sprinkle, is destroyed.
                    m_guidesShow = new bool[6];
                    foreach (Transform _tran in m_decorations)
                    {
                        DestroyObject(_tran.gameObject);
                    }
                }
                else
                {
                    // Hides the chosen dish and sauce and marks both as not chosen.
                    m_sauceCup.SetActive(false);
                    m_dish.SetActive(false);
                    GameDatas.Instance.m_sauceIndex = -1;
                    GameDatas.Instance.m_dishIndex = -1;
                }
            }
        }
        /// <summary>
        /// Opens the item list for the chosen type and drops the current selection, so touches
        /// place nothing until an item is clicked. The side and sauce voice prompts play while
        /// flags 0 and 1 are unset, and this method never sets them.
        /// </summary>
        void OnTypeButtonClick(int index,DecorationTypeUtil unit)
        {
            Debug.Log("==========OnTypeButtonClick==="+index); 
            
			m_decorateionScrollView.SetActive(true);
			m_banner.SetActive(true);
			m_banner.GetComponent<UIEffect>().show();
			m_decorateionScrollView.GetComponent<UIEffect>().show();
			AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);

			ScrollViewController controller = m_decorateionScrollView.GetComponent<ScrollViewController>();
			controller.m_decType = unit.typeName;
            controller.LoadItem();
			m_canTouchDec = false;
			m_curIndex = -1;
			if (unit.typeName == "corndog_side")
			{
                if (!m_guidesShow[0])
                {
					AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_dec_sidedish);
                }
			}
			else if (unit.typeName == "corndog_sauce")
			{
                if (!m_guidesShow[1])
                {
					AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_dec_sauce );
                }
			}
        }
        /// <summary>
        /// Records the clicked item. Candy and sprinkles turn touch placement on, show the touch
        /// guide once per flag and return without showing Next or Reset, which appear when a piece
        /// lands. Side and sauce items go onto the plate at once and their index is stored in
        /// GameDatas. For those and any other type, touch is turned off and both buttons are shown.
        /// </summary>
        void OnDecorationItemClick(int index,DecorationUtil util)
        {
            Debug.Log("==========OnDecorationItemClick==="+index);
            m_curUtil = util;
            m_curIndex = index;
            string id = util.typeName;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
			AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice(),0.3f);
            if (id == "corndog_candy" || id == "corndog_sprinkle2")
            {
				m_canTouchDec = true;
                if (id == "corndog_candy")
                {
                    if (!m_guidesShow[0])
                    {
                        m_guidesShow[0] = true;
                        GuideManager.Instance.ShowGuideTouch (Vector3.zero);
                    }
                }
                else if (id == "corndog_sprinkle2")
                {
                    if (!m_guidesShow[1])
                    {
                        m_guidesShow[1] = true;
						GuideManager.Instance.ShowGuideTouch(Vector3.zero);
                    }
                }
                return;
            }

            else if (id == "corndog_side")
            {
                m_dish.SetActive(true);
				string _path = "corndog/dec/" + m_curUtil.typePath + "/" + (m_curUtil.beginIndex + m_curIndex) + ".png";
                m_plate.transform.Find("Dish").GetComponent<DynamicAsset>().url = _path;
                GameDatas.Instance.m_dishIndex = m_curIndex;
            }
            else if (id == "corndog_sauce")
            {
				string _path = "corndog/dec/" + m_curUtil.typePath + "/" + (m_curUtil.beginIndex + m_curIndex) + ".png";
                m_sauceCup.SetActive(true);
                m_sauceCup.transform.Find("Sauce").GetComponent<DynamicAsset>().url = _path;
                GameDatas.Instance.m_sauceIndex = m_curIndex;
            }
			m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
			m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
			m_canTouchDec = false;
    }

    /// <summary>
    /// A zero direction with zero distance makes RaycastAll a point query, and layer mask -1 covers
    /// every layer. Returns true when any collider under the point is m_foodShapCol or one of its
    /// descendants.
    /// </summary>
    public bool ContainWorldPos(Vector3 pos)
        {
            int layer = -1;
            RaycastHit2D[] hits = Physics2D.RaycastAll((Vector2)pos, Vector2.zero, 0, layer);
            if(hits!=null && hits.Length>0)
            {
                foreach (RaycastHit2D _hit in hits)
                {
                    if (Contain(m_foodShapCol, _hit.collider.gameObject))return true;
                }
            }
            return false;
        }
		/// <summary>
		/// Depth-first search of go's hierarchy for col. Returns false only after every descendant
		/// has been checked.
		/// </summary>
		bool Contain(GameObject go,GameObject col)
        {
            if (go == col) return true;
            foreach (Transform child in go.transform)
            {
                if (Contain(child.gameObject, col))return true;
            }
            return false;
        }
    }
}
