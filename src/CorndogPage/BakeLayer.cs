/*
 * Drives the corndog baking stage as a fixed sequence: spoon the lower batter, drop six sausages,
 * pick sprinkles, spoon the top batter, then bake. m_step holds the current stage, and m_addCount
 * counts spoonfuls or sausages within it and is reset when a stage begins. Every spoon and sausage
 * drop arrives at OnDragActionTriggerEvent, where the spoon's BaseObject flag tells apart scoop
 * (0), pour (1) and busy (-1). Tween callbacks enable the next tool at each stage. The Next
 * button, heard through GameUIManager, moves from sprinkles to the top batter, and when the bake
 * progress finishes OnNextStep is called.
 */
using UnityEngine;
using DG.Tweening;
using Spine;
using Spine.Unity;
using CorndogPage;

namespace CorndogPage
{
    public class BakeLayer : BaseLayer
    {
        /// <summary>
        /// m_step starts at eStepAddBatterDown because a fresh enum field holds 0.
        /// </summary>
        private enum Step
        {
            eStepAddBatterDown = 0,
            eStepAddSausage,
            eStepAddDecorations,
            eStepAddBatterUp,
            eStepBake,
        }


        public GameObject m_oven;
        public GameObject m_bowl;
        public GameObject m_spoon;
        public GameObject m_plate;
        public GameObject m_sausages;

        public GameObject m_decScrollView;
        public GameObject m_progress;

        Step m_step;
        /// <summary>
        /// Counts spoonfuls in a batter stage (0, 1, 2) and sausages dropped in the sausage stage
        /// (0 to 6).
        /// </summary>
        int m_addCount;

        protected override void Start()
        {
            base.Start();
            m_spoon.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTriggerEvent;
            m_spoon.GetComponent<SpriteDrag>().enabled = false;
            // The spoon can't be dragged until its show effect ends, so no drag can begin
            // mid-animation.
            m_spoon.GetComponent<UIEffect>().OnShowEnd += delegate ()
            {
                GuideManager.Instance.ShowGuideMove(m_spoon.transform.position, m_bowl.transform.position);
                m_spoon.GetComponent<SpriteDrag>().enabled = true;
            };

            //生成Sausage
            GameObject prefab = Resources.Load("Prefab/Sausage") as GameObject;
            // Six sausages are built to match the six oven slots that the batter and sprinkles
            // fill.
            for (int k = 0; k < 6; ++k)
            {
                GameObject obj = Instantiate(prefab) as GameObject;
                obj.name = "Sausage";
                obj.transform.SetParent(m_sausages.transform);
                // Random.value lies in 0 to 1, so x falls in 0.1 to 0.5 and y in -0.2 to 0.9
                // inside m_sausages.
                obj.transform.localPosition = new Vector3(Random.value * 0.4f + 0.1f, Random.value * 1.1f - 0.2f, 0);
                obj.transform.localScale = Vector3.one * 0.7f;
                obj.GetComponent<CollisionSpriteTool>().collidersContainer = m_oven.transform;
                obj.GetComponent<CollisionSpriteTool>().updateContainer();
                obj.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTriggerEvent;
                obj.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
                obj.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;
                // Dragging stays off until m_sausages finishes showing, when the handler below
                // enables it on every child. The stick sprite uses m_strawIndex + 1, the value
                // stored by ChooseStickLayer, so 0 loads stick1.
                obj.GetComponent<SpriteDrag>().enabled = false;
                //Stick
                obj.transform.Find("Stick").GetComponent<DynamicAsset>().url = "corndog/stick/stick" + (GameDatas.Instance.m_strawIndex + 1) +".png";
            }

            m_sausages.GetComponent<UIEffect>().OnShowEnd += delegate ()
            {
                GuideManager.Instance.ShowGuideMove(m_plate.transform.position, m_oven.transform.position);
                foreach (Transform t in m_sausages.transform)
                {
                    t.GetComponent<SpriteDrag>().enabled = true;
                }
            };
            m_decScrollView.GetComponent<ScrollViewController>().onItemSelected = OnDecorationClick;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_pour_mixture_corndog_maker, 0.5f, 1);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0, 1);
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// OnStart and OnEnd add and remove the same handler, so Next clicks reach this layer only
        /// while its step is active.
        /// </summary>
        protected override void OnStart()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
        }

        protected override void OnEnd()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
        }

        private void OnGameUIClick(GameObject go)
        {
            string name = go.name;
            switch (name) 
            {
                case "Btn_Next":
                    m_gameUI.ShowButton("Btn_Next", false);
                    // Turning item clicks off stops later taps from calling OnDecorationClick
                    // and rewriting the sprinkles.
                    m_decScrollView.GetComponent<ScrollViewController>().SetItemClickedEnable(false);
                    m_decScrollView.GetComponent<UIEffect>().disAppear(true);

                    // The top batter starts with the count at 0, so its two spoonfuls again fill
                    // slots 0, 2, 4 and then 1, 3, 5. The spoon's flag is still 0 from the end of
                    // the lower batter, so its next drop scoops.
                    m_step = Step.eStepAddBatterUp;
                    m_addCount = 0;

                    m_bowl.SetActive(true);
                    m_spoon.SetActive(true);
                    m_bowl.GetComponent<UIEffect>().show();
                    m_spoon.GetComponent<UIEffect>().show();
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0, 1);
                    break;
                default:
                    break;
            }
        }

        public void OnDecorationClick(int index, DecorationUtil util)
        {
            // Each pick clears the old sprinkles and puts the chosen one on all six slots, so only
            // the latest choice stays; item index 2 loads sprinkle 3.
            m_oven.GetComponent<CorndogOven>().CleanDecoration();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0, 1);
            for (int k = 0; k < 6; ++k)
            {
                m_oven.GetComponent<CorndogOven>().AddDecoration(k, "corndog/sprinkle/" + (index + 1) + ".png");
            }
            m_gameUI.ShowButton("Btn_Next", true);
        }

        public void OnDragBegin(SpriteDrag go)
        {
            // Raised to the Tool layer while dragged; the landing callback sets it back to
            // Default.
            go.GetComponent<SortLayerManager>().SetSortLayer("Tool");
        }

        public void OnDragEnd(SpriteDrag go)
        {

        }

        public void OnDragActionTriggerEvent(SpriteDrag drag, CollisionSpriteTool tool)
        {
            GuideManager.Instance.RemoveAllGuides();
            GameObject go = drag.gameObject;
            // Spoon flag: 0 means the next drop scoops from the bowl and 1 means it pours into the
            // oven. While an animation runs the flag is -1, which matches neither branch, so any
            // drop then is ignored.
            if (go == m_spoon)
            {
                int v = go.GetComponent<BaseObject>().flag;
                if (v == 0)
                {
                    //加面糊底
                    go.GetComponent<BaseObject>().flag = -1;
                    Sequence s = DOTween.Sequence();
                    s.Append(go.transform.DOMove(m_bowl.transform.position + new Vector3(0.5f, 1, 0), 0.3f));
                    s.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 30),0.3f));
                    s.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 20),0.3f));
                    s.AppendCallback(()=>
                    {
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_spoon_icecream, 0, 1);
                        go.transform.Find("SpoonIn").GetComponent<SpriteRenderer>().enabled = true;
                        go.transform.Find("SpoonIn").GetComponent<SpriteRenderer>().DOFade(1, 0.2f);
                    });
                    s.Append(go.transform.DOLocalRotate(Vector3.zero, 0.3f));
                    s.AppendCallback(()=>
                    {
                        // After scooping, the spoon's drop target becomes the oven, so its next
                        // trigger comes from the oven and takes the pour branch.
                        go.GetComponent<CollisionSpriteTool>().collidersContainer = m_oven.transform;
                        go.GetComponent<CollisionSpriteTool>().updateContainer();
                        GuideManager.Instance.ShowGuideMove(m_spoon.transform.position, m_oven.transform.position);
                        go.GetComponent<BaseObject>().flag = 1;
                        drag.canDrag = true;
                        drag.enabled = true;
                    });
                }
                else if (v == 1)
                {
                    //加面糊顶
                    go.GetComponent<BaseObject>().flag = -1;
                    Sequence s = DOTween.Sequence();
                    // The first spoonful pours at the oven's position and the second 2 units to
                    // the right, over the odd slots.
                    if (m_addCount == 0)
                    {
                        s.Append(go.transform.DOMove(m_oven.transform.position + new Vector3(0, 1, 0), 0.3f));
                    }
                    else
                    {
                        s.Append(go.transform.DOMove(m_oven.transform.position + new Vector3(2, 1, 0), 0.3f));
                    }

                    s.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 30), 0.3f));
                    s.AppendCallback(()=>
                    {
                        // This side sequence runs on its own, lifting the spoon to local y 3 over
                        // 2 s and fading the scoop while the main sequence goes on with the pours.
                        Sequence s3 = DOTween.Sequence();
                        s3.Append(go.transform.DOLocalMoveY(3, 2));
                        s3.Join(go.transform.Find("SpoonIn").GetComponent<SpriteRenderer>().DOFade(0, 1));
                    });

                    for (int k = 0; k < 3; ++k)
                    {
                        // k is copied so each callback keeps its own value. Slot = index*2 +
                        // m_addCount, so the first spoonful (m_addCount 0) fills 0, 2, 4 and the
                        // second (1) fills 1, 3, 5.
                        int index = k;
                        if (k > 0)
                        {
                            s.AppendInterval(0.3f);
                            // The sound plays when the interval has run, with each later pour.
                            s.AppendCallback(()=>
                            {
                                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pouring_sauce, 0, 1);
                            });
                        }
                        s.AppendCallback(()=>
                        {
                            if (m_step == Step.eStepAddBatterDown)
                            {
                                m_oven.GetComponent<CorndogOven>().AddBatterDown(index*2 + m_addCount, "corndog/tool/machine_batter1.png");
                            }
                            else if (m_step == Step.eStepAddBatterUp)
                            {
                                m_oven.GetComponent<CorndogOven>().AddBatterUp(index*2 + m_addCount, "corndog/tool/machine_batter2.png");
                            }
                        });
                    }

                    s.Append(go.transform.DOLocalRotate(Vector3.zero, 0.3f));
                    s.AppendCallback(()=>
                    {
                        // Incremented only in this last callback, so the pour callbacks above
                        // still saw the count from the drop.
                        m_addCount++;
                        go.transform.Find("SpoonIn").GetComponent<SpriteRenderer>().enabled = false;
                        go.transform.Find("SpoonIn").GetComponent<SpriteRenderer>().DOFade(1, 0.1f);
                        go.GetComponent<CollisionSpriteTool>().collidersContainer = m_bowl.transform;
                        go.GetComponent<CollisionSpriteTool>().updateContainer();

                        // After one spoonful the spoon goes back to the bowl for a second; after
                        // two, the batter stage ends.
                        if (m_addCount == 1)
                        {
                            GuideManager.Instance.ShowGuideMove(m_spoon.transform.position, m_bowl.transform.position);
                            drag.canDrag = true;
                            drag.enabled = true;
                        }
                        else
                        {
                            m_spoon.GetComponent<UIEffect>().disAppear(true);
                            m_bowl.GetComponent<UIEffect>().disAppear(true);

                            AudioManager.Instance.PlaySoundEffect(SoundConifgs.GoodJob(), 0, 1);

                            if (m_step == Step.eStepAddBatterDown)
                            {
                                //进入放Sausage环节
                                m_plate.SetActive(true);
                                m_sausages.SetActive(true);
                                // Reset so sausage drops count their slots from 0.
                                m_addCount = 0;
                                m_step = Step.eStepAddSausage;
                                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0, 1);
                            }
                            else if (m_step == Step.eStepAddBatterUp)
                            {
                                //进入烘焙环节
                                //添加烘焙效果
                                m_oven.GetComponent<CorndogOven>().Open(false);
                                // Open(false) is called here and Open(true) when the bake progress
                                // finishes.
                                OnStartBake();
                            }
                        }
                        // Back to 0 so the next drop scoops; it is set after the stage checks, so
                        // it holds for either outcome.
                        go.GetComponent<BaseObject>().flag = 0;

                    });
                }
            }
            else if (go.name == "Sausage")
            {
                Sequence s2 = DOTween.Sequence();
                // The slot is counted at the drop, so a sausage dropped while another still moves
                // gets the next slot. Sausages alternate left and right. An even index gives x = -1
                // with a 270° turn, and an odd one gives x = 1.1 with 450°. The row height is 0.58 *
                // (index / 2), so sausages 0–5 fill rows 0, 0, 1, 1, 2, 2.
                int index = m_addCount++;
                // LocalAxisAdd adds the turn to the current rotation rather than setting an
                // absolute angle.
                s2.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 270 + 180 * (index % 2)), 0.5f, RotateMode.LocalAxisAdd));
                s2.Join(go.transform.DOMove(m_oven.transform.position +  new Vector3(-1+2.1f*(index % 2), 0.58f * (index / 2), 0), 0.5f));
                s2.Join(go.transform.DOScale(Vector3.one * 0.5f, 0.5f));
                s2.AppendCallback(()=>
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bread_fall, 0, 1);

                    //给添加面包Sausage Item添加特效
                    GameObject prefab;
                    // One particle object is kept as a child named sausage_particle, created on
                    // the first landing and reused for later ones.
                    Transform t = this.transform.Find("sausage_particle");
                    if (t != null)
                    {
                        prefab = t.gameObject;
                    }
                    else
                    {
                        prefab = Instantiate(Resources.Load("Prefab/Dec")) as GameObject;
                        prefab.name = "sausage_particle";
                        prefab.transform.SetParent(this.transform, false);
                    }
                    
                    prefab.transform.position = go.transform.position;
                    prefab.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
                    prefab.GetComponent<Particle2DSystem>().Play();

                    //把SPrite的Layer设置回default
                    go.GetComponent<SortLayerManager>().SetSortLayer("Default");
                    // The same index places the tween above and picks the slot, so they agree.
                    m_oven.GetComponent<CorndogOven>().AddSausage(index, go);

                    // Reached once, after the sixth sausage (index 5). The sprinkle scroll view
                    // then takes over.
                    if (index >= 5)
                    {
                        //sausage都添加好了
                        m_plate.GetComponent<UIEffect>().disAppear(true);
                        m_decScrollView.SetActive(true);
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_which_sprinkles_favorite, 0, 1);
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_slide_sight, 0, 1);
                    }
                    
                });
            }
        }



        void OnStartBake()
        {
            // The looping sound runs until the finish callback stops it by the same path.
            AudioManager.Instance.PlayMusic(SoundConifgs.Sound_freezer_running, 1, true, false);
            m_progress.SetActive(true);
            m_progress.GetComponent<Progress>().Reset();
            m_progress.GetComponent<Progress>().m_type = Progress.ProgressType.Normal;
            m_progress.GetComponent<UIEffect>().show();
            m_progress.GetComponent<Progress>().UpdatePercent(100, 10);
            // On finish it hides the bar, stops the loop, plays the ding, opens the oven and moves
            // on with OnNextStep.
            m_progress.GetComponent<Progress>().onProgressFinishCallback = delegate ()
            {
                m_progress.GetComponent<UIEffect>().disAppear(true);
                AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_freezer_running);
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_ding, 0, 1);
                m_oven.GetComponent<CorndogOven>().Open(true);
                OnNextStep(1, -1);
            };

            //烘焙开始
            foreach (Transform t in m_oven.GetComponent<CorndogOven>().m_foods.transform)
            {
                // Only sausages stay, switched to the baked corndog sprite and scale; batter and
                // sprinkle children are destroyed. Unity defers Destroy to the end of the frame,
                // so removing them here does not break this loop.
                if (t.name == "Sausage")
                {
                    t.GetComponent<DynamicAsset>().url = "corndog/bake/corndog.png";
                    t.transform.localScale = new Vector3(0.35f, 0.4f, 1);
                }
                else
                {
                    Destroy(t.gameObject);
                }
            }



        }


    }
}
