/*
 * A decorating step where picking a type fills the item list, picking an item arms touch
 * placement, and each later touch spawns that item's sprite. A touch on the food's colliders
 * places the item on the food; a touch elsewhere makes it fall away and be destroyed. OnStart
 * subscribes the UI-click and touch handlers and OnEnd removes them. m_canTouchDec, m_curUtil and
 * m_curIndex carry the chosen item from the click handlers to the touch handler. Next captures the
 * screen, updates the recipe and advances; Reset clears everything placed on the food.
 */
using UnityEngine;
using System;
using DG.Tweening;

namespace CakePage
{
    public class DecorateLayer : BaseLayer
    {

        public GameObject m_typeScrollView;

        public GameObject m_decorateionScrollView;

        public GameObject m_banner;

        public GameObject m_cake;

        public Transform m_decorations;

        public GameObject m_foodShapCol;

        public ScreenCaptureRect m_capture;

        public GameObject m_recipy;

        /// <summary>
        /// Touch placement gate: set true only by picking an item, and set false by picking a type
        /// or pressing Next, so touches before a pick spawn nothing.
        /// </summary>
        private bool m_canTouchDec = false;

        private DecorationUtil m_curUtil;

        /// <summary>
        /// Offset inside the chosen type's sprite range; the file number is beginIndex +
        /// m_curIndex, so beginIndex 5 and index 2 load "7.png". It is -1 after a type click until
        /// an item is picked.
        /// </summary>
        private int m_curIndex;

        /// <summary>
        /// One flag per decoration type, so the touch guide appears only on the first pick of that
        /// type. Only slots 0 to 2 are used, and Reset replaces the array so the guides show again.
        /// </summary>
        private bool[] m_guidesShow = new bool[6];

        protected override void Start()
        {
            base.Start();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_time_decorate, 1f);
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
            // The type list cannot scroll; only its item-selected callback is used, wired here
            // alongside the item list's callback.
            m_typeScrollView.GetComponent<TypeScrollViewController>().allowScroll = false;
            m_typeScrollView.GetComponent<TypeScrollViewController>().onItemSelected = OnTypeButtonClick;
            m_decorateionScrollView.GetComponent<ScrollViewController>().onItemSelected = OnDecorationItemClick;
            m_recipy.SetActive(true);
        }

        protected void Update()
        {
        }

        protected override void OnStart()
        {
            // These subscriptions are paired with the removals in OnEnd; without them, touches and
            // button clicks would keep reaching this layer after the step ends.
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
            TouchManager.Instance.onFirstTouchBegan += OnFirtTouchBegin;
            m_typeScrollView.SetActive(true);
            m_banner.gameObject.SetActive(true);
            m_decorateionScrollView.gameObject.SetActive(true);
            m_typeScrollView.GetComponent<UIEffect>().show();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bar_in, 0.5f);
        }

        protected override void OnEnd()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
            TouchManager.Instance.onFirstTouchBegan -= OnFirtTouchBegin;
            m_typeScrollView.SetActive(false);
            m_banner.gameObject.SetActive(false);
            m_decorateionScrollView.gameObject.SetActive(false);
        }

        private void OnFirtTouchBegin(TouchEventArgs args)
        {
            Vector3 touchPos = args.touchedPos;
            // The guard runs before anything is instantiated, so no prefab is created while no
            // item is chosen and m_curIndex may be -1.
            if (!m_canTouchDec)
            {
                return;
            }
            string path = "decoration/" + m_curUtil.typePath + "/" + (m_curUtil.beginIndex + m_curIndex) + ".png";
            Debug.Log("==========path===" + path);
            GameObject decoration = Instantiate(Resources.Load("Prefab/BakeUtil") as GameObject) as GameObject;
            decoration.GetComponent<DynamicAsset>().url = path;
            // The hit test decides between keeping the decoration on the food and letting it fall.
            if (ContainWorldPos(touchPos))
            {
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
                GuideManager.Instance.RemoveAllGuides();
                decoration.transform.SetParent(m_decorations.transform, false);
                decoration.GetComponent<SpriteRenderer>().sortingOrder = 10;
                decoration.GetComponent<SpriteRenderer>().sortingLayerName = "Make";
                // Sprinkles keep sorting order 10, and other types are raised to 12, so solid
                // items draw above sprinkles in the "Make" layer.
                if (m_curUtil.typeName == "sprinkle")
                {
                    int pieceCount = 0;
                    for (int i = 0; i < pieceCount; i++)
                    {
                        string piecePath = "decoration/" + m_curUtil.typePath + "/" + (m_curUtil.beginIndex + m_curIndex) + "_" + (i + 1) + ".png";
                        GameObject piece = Instantiate(Resources.Load("Prefab/BakeUtil") as GameObject) as GameObject;
                        piece.GetComponent<DynamicAsset>().url = piecePath;
                        // Random.Range with int arguments excludes the upper bound, so r is 1 to
                        // 9. Piece i is offset by x = i*0.5 - 0.3 + r*0.02 and y = -0.3 + r*0.05;
                        // for example, i=1 and r=5 gives (0.3, -0.05).
                        piece.transform.position = touchPos + new Vector3((i * 0.5f) - 0.3f + UnityEngine.Random.Range(1, 10) * 0.02f, -0.3f + UnityEngine.Random.Range(1, 10) * 0.05f, 0);
                        piece.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -20 + UnityEngine.Random.Range(1, 20) * 2));
                        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, piecePath, piece));
                        piece.transform.SetParent(m_decorations.transform, false);
                        piece.GetComponent<SpriteRenderer>().sortingOrder = 10;
                        piece.transform.localScale = Vector3.one * 0.5f;
                    }
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_shake_sprinkles, 0f);
                }
                else
                {
                    decoration.GetComponent<SpriteRenderer>().sortingOrder = 12;
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0f);
                }
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
            }
            else
            {
                // A miss is parented to the layer itself on the "UI" sorting layer and moved 15
                // units down over 2 seconds, then destroyed. It never joins m_decorations, so
                // Reset does not touch it.
                decoration.transform.SetParent(this.transform, false);
                decoration.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
                Sequence fallSequence = DOTween.Sequence();
                fallSequence.Append(decoration.transform.DOLocalMove(touchPos + new Vector3(0, -15, 0), 2));
                fallSequence.AppendCallback(delegate
                {
                    Destroy(decoration);
                    return;
                });
            }
            // These run after parenting in both branches. The world position lands exactly on the
            // touch, and Random.Range(1, 20) yields 1 to 19, giving a tilt between -18 and 18
            // degrees.
            decoration.transform.position = touchPos;
            decoration.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -20 + UnityEngine.Random.Range(1, 20) * 2));
        }

        private void OnGameUIClick(GameObject go)
        {
            Debug.Log("=============" + go.name);
            if (go.name == "Btn_Next")
            {
                GuideManager.Instance.RemoveAllGuides();
                m_decorateionScrollView.SetActive(false);
                m_typeScrollView.SetActive(false);
                m_banner.SetActive(false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);
                m_canTouchDec = false;
                Sequence nextSequence = DOTween.Sequence();
                nextSequence.AppendInterval(1.2f);
                nextSequence.AppendCallback(delegate
                {
                    m_capture.Capture(true);
                    m_recipy.GetComponent<RecipeLayer>().UpdateRecipe(GameDatas.Instance.m_packageIndex);
                    return;
                });
                nextSequence.AppendInterval(0.5f);
                nextSequence.AppendCallback(delegate
                {
                    OnNextStep(1f, -1);
                    return;
                });
            }
            else
            {
                if (go.name == "Btn_Reset")
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_reset, 0f);
                    m_guidesShow = new bool[6];
                    // Only children of m_decorations are destroyed, so items that missed the food
                    // and are still falling stay until their own tween removes them.
                    foreach (Transform itemTrans in m_decorations)
                    {
                        DestroyObject(itemTrans.gameObject);
                    }
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_fall_down, 0.5f);
                    GuideManager.Instance.RemoveAllGuides();
                }
            }
        }

        /// <summary>
        /// A type click reloads the item list for unit.typeName and disarms placement until an item
        /// from the new list is picked.
        /// </summary>
        private void OnTypeButtonClick(int index, DecorationTypeUtil unit)
        {
            Debug.Log("==========OnTypeButtonClick===" + index);
            m_decorateionScrollView.SetActive(true);
            m_banner.SetActive(true);
            m_banner.GetComponent<UIEffect>().show();
            m_decorateionScrollView.GetComponent<UIEffect>().show();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0f);
            ScrollViewController scrollController = m_decorateionScrollView.GetComponent<ScrollViewController>();
            scrollController.m_decType = unit.typeName;
            scrollController.LoadItem();
            m_canTouchDec = false;
            m_curIndex = -1;
        }

        private void OnDecorationItemClick(int index, DecorationUtil util)
        {
            Debug.Log("==========OnDecorationItemClick===" + index);
            m_curUtil = util;
            m_curIndex = index;
            string typeName = util.typeName;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0f);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice(), 0.3f);
            m_canTouchDec = true;
            // Vegetable, meat and fruit each show the touch guide once; any other type shows none.
            if (typeName == "vegetable")
            {
                if (!m_guidesShow[0])
                {
                    m_guidesShow[0] = true;
                    GuideManager.Instance.ShowGuideTouch(new Vector3(0, 0, 0), true, 0f);
                }
            }
            else
            {
                if (typeName == "meat")
                {
                    if (!m_guidesShow[1])
                    {
                        m_guidesShow[1] = true;
                        GuideManager.Instance.ShowGuideTouch(new Vector3(0, 0, 0), true, 0f);
                    }
                }
                else
                {
                    if (typeName == "fruit")
                    {
                        if (!m_guidesShow[2])
                        {
                            m_guidesShow[2] = true;
                            GuideManager.Instance.ShowGuideTouch(new Vector3(0, 0, 0), true, 0f);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// With a zero direction and zero distance, RaycastAll acts as a point test over every
		/// layer (mask -1). It returns true if any collider under pos is m_foodShapCol or one of
		/// its descendants.
		/// </summary>
		public bool ContainWorldPos(Vector3 pos)
		{
			LayerMask mask = -1;
            RaycastHit2D[] hits = Physics2D.RaycastAll(pos, Vector2.zero, 0f, mask);
			if ((hits != null) && (hits.Length > 0))
			{
				var hitList = hits;
			    for (int i = 0; i < hitList.Length; i++)
			    {
			        RaycastHit2D hit = hitList[i];
					if (Contain(m_foodShapCol, hit.collider.gameObject))
					{
						return true;
					}
				}
			}
			return false;
        }

        /// <summary>
        /// Depth-first search of go's hierarchy: true when col is go itself or any descendant at
        /// any depth.
        /// </summary>
        private bool Contain(GameObject go, GameObject col)
		{
			if (go == col)
			{
				return true;
			}
			foreach (Transform itemTrans in go.transform)
			{
				if (Contain(itemTrans.gameObject, col))
				{
					return true;
				}
			}
			return false;
		}
    }
}
