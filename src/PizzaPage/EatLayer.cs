/*
 * Runs the eating stage of a pizza. On Start it spawns six draggable slices from one prefab under
 * the pizza container, and each slice gets two painter layers: the decoration texture cut by a
 * per-slice mask, and a per-shape slice image that loads asynchronously. Releasing a dragged slice
 * hides its sprite and runs a DOTween sequence that stamps three bites into both layers, each with
 * a particle burst. The shared counter m_eatCount counts finished slices, and the sixth one
 * reveals the Next and Eat Again buttons. OnStart subscribes to UI clicks and OnEnd unsubscribes,
 * so the two calls must stay paired.
 */
using DG.Tweening;
using UnityEngine;
/// <summary>
/// 效果页逻辑
/// </summary>

namespace PizzaPage
{
    public class EatLayer : BaseLayer
    {
        public GameObject m_decoration; //pizza盘子
        public GameObject m_plate;//pizza上面的盘子
        public GameObject m_pizza;//每片pizza的集合
        public GameObject m_recipy; //食谱
        public GameObject m_tapEat; //点击吃食物的提示
        int m_eatCount; // 吃pizza的次数
        /// <summary>
        /// Copied from GameDatas in Start and used plus one in every per-shape path, so index 0
        /// selects the "shade1_" masks and the "pizza1" folder.
        /// </summary>
        private int m_shapeIndex;
        /// <summary>
        /// Pixel width and height of the decoration texture times its x scale. It is recomputed the
        /// same way on every loop pass, and OnDragEnd scales it by 0.01 before computing bite
        /// offsets.
        /// </summary>
        private Vector2 m_pizzaSize;
        // Use this for initialization
        override protected void Start()
        {
            base.Start();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_cant_wait_try, 0.5f, 1f);
            m_shapeIndex = GameDatas.Instance.m_shapeIndex;
            GameObject m_slice = Resources.Load("Prefab/PizzaSlice") as GameObject;
            // Counts down from 5 to 0, and i becomes the slice tag. Slices 0, 1 and 3 sit at y 0.1
            // and the rest at y -0.1. Slices 1 and 2 sit at x 0.3, slices 3 and 4 at x -0.3, and
            // slices 0 and 5 at x 0. For example, i = 2 gives (0.3, -0.1).
            for (int i = 5; i >= 0; i--)
            {
                GameObject slice = (GameObject)GameObject.Instantiate(m_slice);
                slice.GetComponent<BaseObject>().tag = i;
                Vector3 pos = Vector3.zero;

                if (i == 0 || i == 1 || i == 3)
                {
                    pos.y = 0.1f;
                }
                else
                {
                    pos.y = -0.1f;
                }
                if (i == 1 || i == 2)
                {
                    pos.x = 0.3f;
                }
                else if (i == 3 || i == 4)
                {
                    pos.x = -0.3f;
                }
                slice.transform.localPosition = pos;

                slice.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
                slice.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

                slice.name = "slice" + (i + 1);
                slice.transform.SetParent(m_pizza.transform, false);

                // Sorting order is i + 1, so slice 5 draws on top with order 6 and slice 0 draws
                // lowest with order 1.
                slice.GetComponent<SpriteRenderer>().sortingOrder = i + 1;
                int tempIndex = i;
                #region 设置render
                // Render1 copies the decoration's scale and texture and masks it per slice. For
                // shape index 0 and i = 2 the mask path is "Texture/pizza/shade1_3". Init runs
                // only after both textures are set.
                var render1 = slice.transform.Find("Render1").GetComponent<RenderTexturePainter>();
                render1.transform.localScale = m_decoration.transform.localScale;
                render1.GetComponent<RenderTexturePainter>().sourceTexture = m_decoration.GetComponent<SpriteRenderer>().sprite.texture;
                render1.GetComponent<RenderTexturePainter>().maskTexture = Resources.Load("Texture/pizza/shade" + (m_shapeIndex + 1) + "_" + (i + 1)) as Texture;
                render1.GetComponent<RenderTexturePainter>().Init();

                m_pizzaSize = new Vector2(m_decoration.GetComponent<SpriteRenderer>().sprite.texture.width, m_decoration.GetComponent<SpriteRenderer>().sprite.texture.height) * m_decoration.transform.localScale.x;

                ResManager.Instance.LoadAsset(new ResManager.Asset("burger/make/fry/oil0.png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets), delegate (ResManager.Asset asset)
                {
                });
                // For shape index 0 and i = 2 this gives "pizza/cut/pizza1/3.png", the same path
                // loaded into Render0 below.
                slice.GetComponent<DynamicAsset>().url = "pizza/cut/pizza" + (m_shapeIndex + 1) + '/' + (tempIndex + 1) + ".png";
                // A PolygonCollider2D added to a sprite object takes its outline from the sprite
                // present at that moment, so the add is deferred by 0.5 s instead of happening
                // immediately.
                if (slice.GetComponent<PolygonCollider2D>() == null)
                {
                    Sequence seq = DOTween.Sequence();
                    seq.AppendInterval(0.5f);
                    seq.AppendCallback(() =>
                    {
                        slice.AddComponent<PolygonCollider2D>();
                    });
                }

                ResManager.Instance.LoadAsset(new ResManager.Asset("pizza/cut/pizza" + (m_shapeIndex + 1) + '/' + (tempIndex + 1) + ".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets), delegate (ResManager.Asset asset)
                {
                    // If the load returns null, Render0 is left without a source texture and is
                    // never initialised.
                    if (asset != null)
                    {
                        var render0 = slice.transform.Find("Render0").GetComponent<RenderTexturePainter>();
                        render0.GetComponent<RenderTexturePainter>().sourceTexture = asset.sprite.texture;
                        render0.GetComponent<RenderTexturePainter>().Init();
                    }

                });
                #endregion

            }
        }

        // Update is called once per frame
        void Update()
        {

        }
        override protected void OnStart()
        {
            #region 初始化ui
            // The counter resets on every entry, so each visit needs all six slices eaten before
            // the end buttons appear.
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
            m_eatCount = 0;
            m_tapEat.SetActive(true);
            m_tapEat.GetComponent<UIEffect>().delayShow(0.5f);
            #endregion
        }

        /// <summary>
        /// 关闭页面逻辑
        /// </summary>
        override protected void OnEnd()
        {
            // Mirrors the subscription in OnStart, so handlers do not pile up when the layer is
            // entered again.
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
            m_tapEat.GetComponent<UIEffect>().Restart();
        }

        /// <summary>
        /// 拖拽pizza的回调函数
        /// </summary>
        /// <param name="go"></param>
        public void OnDragBegin(SpriteDrag go)
        {
            // The slice moves to the "Tool" layer while dragged and goes back to "Make" once its
            // bite sequence finishes.
            go.GetComponent<SortLayerManager>().SetSortLayer("Tool");

        }
        /// <summary>
        /// Returns the bite offset for a slice tag. Tag 0 gives (0, h/4) and tag 5 gives (0, -h/4).
        /// Tags 1 and 2 give x = w/4, and tags 3 and 4 give x = -w/4, with y = h/8 for tags 1 and 3
        /// and y = -h/8 for tags 2 and 4. For example, size (4, 4) with tag 1 gives (1, 0.5, 0).
        /// Any other tag gives a zero offset.
        /// </summary>
        private Vector3 GetPizzaPosition(int index, Vector2 size)
        {
            Vector3 offset = Vector3.zero;
            Debug.Log("==========" + index);
            if ((index < 3) && (index > 0))
            {
                offset.x = size.x / 4;
                Debug.Log("========x 1/4==");
            }

            if ((index < 5) && (index >= 3))
            {
                offset.x = -size.x / 4;
                Debug.Log("========x -1/4==");
            }

            if (index == 0)
            {
                offset.y = size.y / 4;
                Debug.Log("========y 1/4==");
            }

            if (index == 5)
            {
                offset.y = -size.y / 4;
                Debug.Log("========y -1/4==");
            }

            if ((index == 1) || (index == 3))
            {
                offset.y = size.y / 8;
                Debug.Log("========y 1/8==");
            }

            if ((index == 2) || (index == 4))
            {
                offset.y = -size.y / 8;
                Debug.Log("========y -1/8==");
            }

            return offset;
        }
        private void DoEat(RenderTexturePainter render, Vector3 pos, int count)
        {
            var camera = Camera.main;
            // ClickDraw works in screen coordinates, so the world point is converted first. The
            // brush factor 1 / localScale.x offsets the painter's scale, so a scale of 2 gives
            // 0.5.
            Vector3 viewPos = camera.WorldToScreenPoint(pos);
            render.ClickDraw(viewPos, null, null, 1.0f / render.transform.localScale.x,null,null);

            GameObject bit;
            // Particle objects are looked up by name and created only on first use, so at most
            // three exist, eat_particle0 to eat_particle2. Bites that overlap in time reuse the
            // same object and simply move it.
            var childeGo = transform.Find("eat_particle" + count);
            if (childeGo != null)
            {
                bit = childeGo.gameObject;
            }
            else
            {
                bit = (GameObject)GameObject.Instantiate(Resources.Load("Prefab/Bit"));
                bit.name = "eat_particle" + count;
                bit.transform.SetParent(this.transform, false);
            }

            bit.transform.position = pos;

            bit.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
            bit.GetComponent<Particle2DSystem>().Play();
        }       //开始吃东西

        /// <summary>
        /// 结束拖拽时回调函数
        /// </summary>
        /// <param name="go"></param>
        public void OnDragEnd(SpriteDrag go)
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_Eat_cream);
            // The tap hint slides out only on the first eat and only while it is still visible.
            if (m_eatCount == 0 && m_tapEat.activeSelf)
            {
                m_tapEat.transform.DOLocalMoveX(-9, 1).OnComplete(() => { m_tapEat.SetActive(false); });
            }
            // Dragging is turned off and the flat sprite is hidden, so only the two painter layers
            // remain and show the bites being cut away.
            go.enabled = false;
            go.gameObject.GetComponent<SpriteRenderer>().enabled = false;

            int tag = go.gameObject.GetComponent<BaseObject>().tag;
            var renderPizza = go.transform.Find("Render0").GetComponent<RenderTexturePainter>();
            var renderDec = go.transform.Find("Render1").GetComponent<RenderTexturePainter>();

            // The bite centre is the slice's current world position plus the tag offset from the
            // scaled size. For example, a 512 by 512 size gives (5.12, 5.12), and tag 0 then adds
            // (0, 1.28).
            Vector3 pos = GetPizzaPosition(tag, m_pizzaSize * 0.01f) + go.transform.position;
            // Three bites go at pos, pos - 0.6 x and pos + 0.6 x, 0.3 s apart, and each one paints
            // both layers and uses particle 0, 1 or 2. The final step runs another 0.3 s after the
            // third bite.
            Sequence seq = DOTween.Sequence();
            seq.AppendCallback(() =>
            {
                DoEat(renderPizza, pos, 0);
                DoEat(renderDec, pos, 0);

            });
            seq.AppendInterval(0.3f);
            seq.AppendCallback(() =>
            {
                DoEat(renderPizza, pos + new Vector3(-0.6f, 0, 0), 1);
                DoEat(renderDec, pos + new Vector3(-0.6f, 0, 0), 1);

            });
            seq.AppendInterval(0.3f);
            seq.AppendCallback(() =>
            {
                DoEat(renderPizza, pos + new Vector3(0.6f, 0, 0), 2);
                DoEat(renderDec, pos + new Vector3(0.6f, 0, 0), 2);
            });
            seq.AppendInterval(0.3f);
            seq.AppendCallback(() =>
            {
                // The counter rises only when a slice's sequence completes. At six it resets to 0,
                // so an Eat Again round counts from zero.
                m_eatCount++;
                go.gameObject.SetActive(false);
                go.GetComponent<SortLayerManager>().SetSortLayer("Make");
                if (m_eatCount >= 6)
                {
                    m_eatCount = 0;
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_EatAgain", true);
                }
            });
        }

        /// <summary>
        /// UI点击回调函数
        /// </summary>
        /// <param name="go"></param>
        void OnGameUIClick(GameObject go)
        {
            string bName = go.name;
            // Next clears both touch callbacks, hides Eat Again and Back, and shows the recipe.
            // When the recipe disappears, completion is saved, the map is flagged as finished and
            // the scene changes to ChooseScene.
            if (bName == "Btn_Next")
            {
                TouchManager.Instance.onFirstTouchBegan = null;
                TouchManager.Instance.onFirstTouchEnded = null;
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_EatAgain", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Back", false);
                m_recipy.SetActive(true);
                m_recipy.GetComponent<UIEffect>().show();
                m_recipy.GetComponent<RecipeLayer>().onRecipyDisappear = () =>
                {
                    UnlockManager.instance.SaveLvCompleteCount();
                    GameDatas.Instance.m_backMapWithCompleted = true;
                    MySceneManager.Instance.ReplaceScene("ChooseScene");
                };

            }
            else if (bName == "Btn_Back")
            {
                // Back hides Eat Again and Back, shows Next and Reset, and then calls GoBack.
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_EatAgain", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Back", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
                GoBack();
            }
            else if (bName == "Btn_EatAgain")
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0);
                m_gameUI.ShowButton("Btn_EatAgain", false);
                // Every slice is restored, draggable again, and its painted canvases cleared.
                foreach (Transform child in m_pizza.transform)
                {
                    child.GetComponent<SpriteRenderer>().enabled = true;
                    child.gameObject.SetActive(true);
                    child.GetComponent<SpriteDrag>().BackPosition();
                    child.GetComponent<SpriteDrag>().enabled = true;

                    var render0 = child.transform.Find("Render0").GetComponent<RenderTexturePainter>();
                    render0.ResetCanvas();
                    var render1 = child.transform.Find("Render1").GetComponent<RenderTexturePainter>();
                    render1.ResetCanvas();

                }
            }
        }


    }
}
