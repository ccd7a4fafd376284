/*
 * Runs the decorating step. The player drags the cooked meat from its plate onto the burger, which
 * reveals the decoration type list, the banner and the item list. Choosing a type reloads the item
 * list, and choosing an item stacks its sprite on the Burger. Btn_Next closes the burger, captures
 * the screen, fills the recipe and advances; Btn_Reset clears the decorations. OnStart subscribes
 * to GameUIManager clicks and OnEnd unsubscribes and hides the panels, so the click handler works
 * only between those two calls.
 */
using UnityEngine;
using DG.Tweening;

namespace BurgerPage
{
    public class DecorateLayer : BaseLayer
    {

        public GameObject m_typeScrollView;
        public GameObject m_decorateionScrollView;

        public GameObject m_banner;


        public Burger m_burger;

        public GameObject m_meatPlate;
        public GameObject m_meat;

        public ScreenCaptureRect m_capture;

        public GameObject m_recipy;

        private bool m_canTouchDec;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            // The type list stays fixed; a tap on a type goes to OnTypeButtonClick.
            m_typeScrollView.GetComponent<TypeScrollViewController>().allowScroll = false;
            m_typeScrollView.GetComponent<TypeScrollViewController>().onItemSelected = OnTypeButtonClick;
            m_decorateionScrollView.GetComponent<ScrollViewController>().onItemSelected = OnDecorationItemClick;

            // The burger is rebuilt from the flavor and meat chosen in earlier steps.
            m_burger.UpdateBurger(GameDatas.Instance.m_flavorIndex);
            m_burger.ShowMeat(GameDatas.Instance.m_meatIndex);

            m_meat.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTrigger;
            // Dragging stays off until the plate's show effect ends. The handler at 145 then shows
            // a plate-to-burger guide and enables the drag.
            m_meat.GetComponent<SpriteDrag>().enabled = false;
            // Uses the same one-based roast path as Burger.ShowMeat, so the plate meat matches the
            // burger meat.
            m_meat.GetComponent<DynamicAsset>().url = "burger/roast/" + (GameDatas.Instance.m_meatIndex + 1) + "/4.png";
            m_meatPlate.GetComponent<UIEffect>().OnShowEnd += delegate {
                GuideManager.Instance.ShowGuideMove(m_meatPlate.transform.position,m_burger.transform.position);
                m_meat.GetComponent<SpriteDrag>().enabled = true;
            };
            m_recipy.SetActive(true);
        }

        // Update is called once per frame
        protected void Update()
        {

        }

        protected override void OnStart()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
        }

        protected override void OnEnd()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
            m_typeScrollView.SetActive(false);
            m_banner.gameObject.SetActive(false);
            m_decorateionScrollView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called when the dragged meat hits its target. It swaps the loose copy for the burger's
        /// own meat and opens the decorating UI. Btn_Next first appears here, so the player cannot
        /// finish before the meat is placed.
        /// </summary>
        private void OnDragActionTrigger(SpriteDrag drag,CollisionSpriteTool tool)
        {
            GuideManager.Instance.RemoveAllGuides();
            drag.gameObject.SetActive(false);
            m_meatPlate.GetComponent<UIEffect>().disAppear(true);
            m_burger.m_meat.SetActive(true);
            m_typeScrollView.SetActive(true);
            m_banner.gameObject.SetActive(true);
            m_decorateionScrollView.gameObject.SetActive(true);
            m_burger.gameObject.SetActive(true);
            m_typeScrollView.GetComponent<UIEffect>().show();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bar_in,0.5f);

            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_time_decorate, 1f);
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
        }

        private void OnGameUIClick(GameObject go)
        {
            Debug.Log("======OnGameUIClick========================================================" + go.name);
            // Next hides both buttons so they cannot be pressed again while the timed sequence
            // runs.
            if (go.name == "Btn_Next")
            {
                GuideManager.Instance.RemoveAllGuides();
                m_decorateionScrollView.SetActive(false);
                m_typeScrollView.SetActive(false);
                m_banner.SetActive(false);
                // CoverBurger's tweens take 1.1 s, so the capture at 1.2 s records the closed
                // burger.
                m_burger.CoverBurger();
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);
                m_canTouchDec = false;
                Sequence seq = DOTween.Sequence();
                seq.AppendInterval(1.2f);
                seq.AppendCallback(delegate {
                    m_capture.Capture(true);
                    // The recipe is filled from m_packageIndex right after the capture. OnNextStep
                    // follows 0.5 s later.
                    m_recipy.GetComponent<RecipeLayer>().UpdateRecipe(GameDatas.Instance.m_packageIndex);
                });
                seq.AppendInterval(0.5f);
                seq.AppendCallback(delegate {
                    OnNextStep();
                });
            }
            else if (go.name == "Btn_Reset")
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_reset);
                // Only the decoration stack and its counter are cleared; the lid stays where it is
                // until the next cover.
                m_burger.ResetDecoration();
                GuideManager.Instance.RemoveAllGuides();
            }
        }

        private void OnTypeButtonClick(int index,DecorationTypeUtil unit)
        {
            Debug.Log("==========OnTypeButtonClick===" + index);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
            m_decorateionScrollView.SetActive(true);
            m_banner.SetActive(true);
            m_banner.GetComponent<UIEffect>().show();
            m_decorateionScrollView.GetComponent<UIEffect>().show();
            ScrollViewController scroll = m_decorateionScrollView.GetComponent<ScrollViewController>(); 
            // The type must be set before LoadItem, which loads the items for that type.
            scroll.m_decType = unit.typeName;
            scroll.LoadItem();
            m_canTouchDec = false;
        }

        private void OnDecorationItemClick(int index,DecorationUtil util)
        {
            Debug.Log("==========OnDecorationItemClick===" + index);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice(), 0.3f);
            // Item numbers are one-based: item 0 of type path X loads burger/dec/X/1.png.
            string url = "burger/dec/" + util.typePath + "/" + (index + 1) + ".png";
            m_burger.AddDecoration(url);
            // Reset is offered once at least one decoration exists.
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
            m_canTouchDec = false;
        }

        public bool ContainWorldPos(Vector3 pos)
        {
            LayerMask layer = -1;
            RaycastHit2D[] hits = Physics2D.RaycastAll(pos, Vector2.zero, 0, layer);
            if (hits != null && hits.Length > 0)
            {
                foreach (RaycastHit2D col in hits)
                {

                }
            }
            return false;


        }
        /// <summary>
        /// Depth-first search: true if col is go itself or any descendant of it.
        /// </summary>
        private bool Contain(GameObject go,GameObject col)
        {
            if (go == col)
            {
                return true;
            }
            foreach (Transform t in go.transform)
            {
                if (Contain(t.gameObject, col))
                {
                    return true;
                }
            }
            return false;
        }

    }

}
