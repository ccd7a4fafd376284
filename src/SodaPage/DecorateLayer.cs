/*
 * Runs the decorating step. The type list picks a decoration category, which reloads the item
 * list, and picking an item arms placement for candy, sprinkle and fruit. While placement is
 * armed, each first touch creates a sprite loaded from a path built from the chosen item. A touch
 * over the food shape colliders attaches it under m_decorations with the cup material; any other
 * touch drops it off screen and destroys it. Reset destroys everything placed and re-arms the
 * one-time hints, and Next hides the menus and moves on after half a second.
 */
using System;
using SlushyPage;
using UnityEngine;
using DG.Tweening;

namespace SodaPage
{
    public class DecorateLayer : BaseLayer
    {
        public GameObject m_typeScrollView;
        public GameObject m_decorateionScrollView;

        public GameObject m_banner;
        public Drink m_drink;
        public GameObject m_foodShapCol;
        public Transform m_decorations;
        public ScreenCaptureRect m_capture;
        public GameObject m_recipy;

        /// <summary>
        /// Item chosen in the decoration list. m_curUtil stays set across type changes, while each
        /// type click resets m_curIndex to -1.
        /// </summary>
        private DecorationUtil m_curUtil;
        private int m_curIndex;
        /// <summary>
        /// Whether a touch places a decoration. It is set by picking an item of a placeable type
        /// and cleared by a type click, a non-placeable item or Next.
        /// </summary>
        private bool m_canTouchDec;
        /// <summary>
        /// One flag per hint; slots 0, 1 and 2 record that the candy, sprinkle and fruit hints have
        /// been shown.
        /// </summary>
        private bool[] m_guidesShow = new bool[6];
        protected override void Start()
        {
            base.Start();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_time_decorate, 1f, 1f);
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
            // The type list is set not to scroll. Its selection drives OnTypeButtonClick, and the
            // item list drives OnDecorationItemClick.
            m_typeScrollView.GetComponent<TypeScrollViewController>().allowScroll = false;
            m_typeScrollView.GetComponent<TypeScrollViewController>().onItemSelected = OnTypeButtonClick;
            m_decorateionScrollView.GetComponent<ScrollViewController>().onItemSelected = OnDecorationItemClick;
            // Gives each direct child of the food shape a PolygonCollider2D, so the point raycast
            // in ContainWorldPos has colliders to hit.
            foreach (Transform child in m_foodShapCol.transform)
            {
                child.gameObject.AddComponent<PolygonCollider2D>();
            }
        }

        protected void Update()
        {
        }

        protected override void OnStart()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
            m_typeScrollView.SetActive(true);
            m_banner.gameObject.SetActive(true);
            m_decorateionScrollView.gameObject.SetActive(true);
            m_drink.gameObject.SetActive(true);
            m_typeScrollView.GetComponent<UIEffect>().show();
            m_decorations.gameObject.SetActive(true);
            TouchManager.Instance.onFirstTouchBegan += OnFirtTouchBegin;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bar_in, 0.5f);
            // Re-arms placing when this step starts again with an item picked since the last type
            // click.
            if (m_curIndex >= 0 && m_curUtil != null)
            {
                m_canTouchDec = true;
            }
            m_recipy.SetActive(true);
        }

        protected override void OnEnd()
        {
            TouchManager.Instance.onFirstTouchBegan -= OnFirtTouchBegin;
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;

            m_typeScrollView.SetActive(false);
            m_banner.gameObject.SetActive(false);
            m_decorateionScrollView.gameObject.SetActive(false);
        }

        private void OnFirtTouchBegin(TouchEventArgs args)
        {
            // The touch position serves as a world position both for the hit test and for placing
            // the sprite.
            var worldpos = (Vector3)args.touchedPos;
            if (!m_canTouchDec)
            {
                return;
            }
            // The sprite number is beginIndex plus the picked item index; for example, a typePath
            // of t, beginIndex 3 and item 2 give decoration/t/5.png.
            var path = "decoration/" + m_curUtil.typePath + "/" + (m_curUtil.beginIndex + m_curIndex) + ".png";
            Debug.Log("==========path===" + path);
            var temp = GameObject.Instantiate(Resources.Load("Prefab/BakeUtil") as GameObject);
            temp.AddComponent<SpriteRenderer>();
            temp.GetComponent<DynamicAsset>().url = path;
            // A hit on the food shape keeps the sprite and removes all guides; a miss still
            // creates the sprite but then lets it fall away.
            if (ContainWorldPos(worldpos))
            {
                GuideManager.Instance.RemoveAllGuides();
                temp.transform.SetParent(m_decorations.transform, false);
                // Sprinkles draw at order 10 and other types are raised to 12, so candy and fruit
                // sit above sprinkles.
                temp.GetComponent<SpriteRenderer>().sortingOrder = 10;
                temp.GetComponent<SpriteRenderer>().material = m_drink.m_cupMat;
                if (m_curUtil.typeName == "sprinkle")
                {
                    const int count = 0;
                    for (var i = 0; i < count; i++)
                    {
                        var upPath = "decoration/" + m_curUtil.typePath + "/" + (m_curUtil.beginIndex + m_curIndex) + "_" + (i + 1) + ".png";
                        var temp2 = GameObject.Instantiate(Resources.Load("Prefab/BakeUtil") as GameObject);
                        temp2.AddComponent<SpriteRenderer>();
                        temp2.transform.position = worldpos +
                            new Vector3(i * 0.5f - 0.3f + UnityEngine.Random.Range(1, 10) * 0.02f,
                                                          -0.3f + UnityEngine.Random.Range(1, 10) * 0.05f,
                                                          0f);
                        temp2.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -20 + UnityEngine.Random.Range(1, 20) * 2));
                        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, upPath, temp2, null));
                        temp2.transform.SetParent(m_decorations.transform, false);
                        temp2.GetComponent<SpriteRenderer>().sortingOrder = 10;
                        temp2.GetComponent<SpriteRenderer>().material = m_drink.m_cupMat;
                    }
                    // Sprinkles play the shake sound, while other types play a click.
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_shake_sprinkles);
                }
                else
                {
                    temp.GetComponent<SpriteRenderer>().sortingOrder = 12;
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
                }
                // Reset becomes available once anything has been placed.
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
            }
            else
            {
                // A missed drop goes on the UI sorting layer, tweens 15 units down over 2 seconds
                // and is destroyed when the sequence reaches its callback.
                temp.transform.SetParent(transform, false);
                temp.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
                var sec = DOTween.Sequence();
                sec.Append(temp.transform.DOLocalMove(worldpos + new Vector3(0f, -15f, 0f), 2f));
                sec.AppendCallback(() =>
                    {
                        Destroy(temp);
                    });
            }
            // Set after parenting in both branches, because SetParent with false keeps local
            // values; this puts the sprite at the touch point in world space.
            temp.transform.position = worldpos;
            // Random.Range on ints excludes the maximum, so the tilt is -20 + 2 × (1 to 19), an
            // even angle from -18 to 18 degrees.
            temp.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -20 + UnityEngine.Random.Range(1, 20) * 2));
        }

        private void OnGameUIClick(GameObject go)
        {
            Debug.Log("============="+go.name);
            switch (go.name)
            {
                case "Btn_Next":
                    GuideManager.Instance.RemoveAllGuides();
                    m_decorateionScrollView.SetActive(false);
                    m_typeScrollView.SetActive(false);
                    m_banner.SetActive(false);
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", false);
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);
                    m_canTouchDec = false;
                    // Placing is disabled at once, and the half-second delay runs before
                    // OnNextStep with the menus already hidden.
                    var sec = DOTween.Sequence();
                    sec.AppendInterval(0.5f);
                    sec.AppendCallback(() =>
                        {
                            OnNextStep(1f);
                        });
                    break;
                case "Btn_Reset":
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_reset);

                    // A fresh array is all false, so each category's hint shows again on its next
                    // item pick.
                    m_guidesShow = new bool[6];
                    // Removes every placed decoration, since each kept drop is parented under
                    // m_decorations.
                    foreach (Transform child in m_decorations)
                    {
                        DestroyObject(child.gameObject);
                    }
                    GuideManager.Instance.RemoveAllGuides();
                    break;
            }
        }

        /// <summary>
        /// 类型点击
        /// </summary>
        /// <param name="index"></param>
        /// <param name="unit"></param>
        private void OnTypeButtonClick(int index, DecorationTypeUtil unit)
        {
            Debug.Log("==========OnTypeButtonClick===" + index);
            m_decorateionScrollView.SetActive(true);
            m_banner.SetActive(true);
            m_banner.GetComponent<UIEffect>().show();
            m_decorateionScrollView.GetComponent<UIEffect>().show();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
            var temp = m_decorateionScrollView.GetComponent<ScrollViewController>();
            // The item list reloads for the new category, and placing stays off until an item in
            // it is picked.
            temp.m_decType = unit.typeName;
            temp.LoadItem();
            m_canTouchDec = false;
            m_curIndex = -1;
        }

        /// <summary>
        /// 点击元素项
        /// </summary>
        /// <param name="index"></param>
        /// <param name="util"></param>
        private void OnDecorationItemClick(int index, DecorationUtil util)
        {
            Debug.Log("==========OnDecorationItemClick===" + index);
            m_curUtil = util;
            m_curIndex = index;
            var type = util.typeName;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice(), 0.3f);
            // Only these three types arm touch placement. Each shows its centred touch hint the
            // first time one of its items is picked since the step started or since the last
            // reset.
            if (type == "candy" ||
                type == "sprinkle" ||
                type == "fruit")
            {
                m_canTouchDec = true;
                if (type == "candy")
                {
                    if (!m_guidesShow[0])
                    {
                        m_guidesShow[0] = true;
                        GuideManager.Instance.ShowGuideTouch(new Vector3(0f, 0f, 0f));
                    }
                }
                else if (type == "sprinkle")
                {
                    if (!m_guidesShow[1])
                    {
                        m_guidesShow[1] = true;
                        GuideManager.Instance.ShowGuideTouch(new Vector3(0f, 0f, 0f));
                    }
                }
                else if (type == "fruit")
                {
                    if (!m_guidesShow[2])
                    {
                        m_guidesShow[2] = true;
                        GuideManager.Instance.ShowGuideTouch(new Vector3(0f, 0f, 0f));
                    }
                }
            }
            else
            {
                // Any other type disarms placing and shows Reset.
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
                m_canTouchDec = false;
            }
        }


        public bool ContainWorldPos(Vector3 pos)
        {
            RaycastHit2D[] hits;
            // A mask of -1 has every bit set, so colliders on all layers are tested.
            LayerMask mask = -1;
            // A zero direction and zero distance make this a point query that returns every
            // collider under pos.
            hits = Physics2D.RaycastAll(pos, Vector2.zero, 0f, mask);
            if (hits != null && hits.Length > 0)
            {
                foreach (var hit in hits)
                {
                    // A hit counts if its collider is m_foodShapCol itself or any of its
                    // descendants.
                    if (Contain(m_foodShapCol, hit.collider.gameObject))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Depth-first search of go's hierarchy for col; it returns on the first match and false
        /// when the subtree holds none.
        /// </summary>
        private bool Contain(GameObject go, GameObject col)
        {
            if (go == col)
            {
                return true;
            }
            foreach (Transform child in go.transform)
            {
                if (Contain(child.gameObject, col)) return true;
            }
            return false;
        }
    }



}
