/*
 * Runs the batter step of the corndog flow as a fixed chain: milk, salt and oil in any order, then
 * three eggs, then corn flour sifted through one sieve, then three spoonfuls of flour sifted
 * through a second sieve, and finally stirring with the chosen mixer. Drops reported by
 * CollisionSpriteTool reach OnDragActionTrigger, which branches on the dropped object's BaseObject
 * tag and wires pour or crack callbacks that raise the shared m_addCount. Fixed totals of
 * m_addCount (3, 6, 7, 10) and of m_sieveCount (3) call FinishAddIngredient with the next stage
 * number, and that method reveals the next props. Sifting runs through SieveFlour, from
 * OnSieveClick or from device shakes detected in Update. Stirring is handed to MixMananger, whose
 * finish event ends the layer through OnFinish.
 */
using UnityEngine;
using System;
using DG.Tweening;

namespace CorndogPage
{
    public class MixFlourLayer : BaseLayer
    {
        /// <summary>
        /// Bowl Container that receives the image layers for milk, salt, eggs and both sifted
        /// flours; its foodRoot is later given to MixMananger.
        /// </summary>
        public GameObject m_bowl;
        /// <summary>
        /// Start attaches drop and drag handlers only to the direct children of this object.
        /// </summary>
        public GameObject m_Ingredients; //configs.Ingredient
        public GameObject m_milk;
        public GameObject m_salt;
        public GameObject m_oil;
        public GameObject m_eggPlate;
        public GameObject m_egg0;
        public GameObject m_egg1;
        public GameObject m_egg2;
        public GameObject m_cornFlour;
        /// <summary>
        /// Sieve used first (m_sieveType 0); each corn flour pour fills it with four layers that
        /// SieveFlour pours out one pass at a time.
        /// </summary>
        public GameObject m_cornSieve; //configs.CornSieve; 
        public GameObject m_flour;
        public GameObject m_flourSpoon;
        /// <summary>
        /// Second sieve (m_sieveType 1), filled by the flour spoon scoops.
        /// </summary>
        public GameObject m_sieve;

        /// <summary>
        /// The two mixer tools start hidden; dropping the matching icon activates one of them and
        /// stores it in m_mixTool.
        /// </summary>
        public GameObject m_mixToolElectric; //配置里与变
        public GameObject m_mixToolNormal;   //配置里与变

        /// <summary>
        /// Draggable icons for choosing a mixer; ShowMixTool activates them and wires their
        /// handlers.
        /// </summary>
        public GameObject m_mixToolElectricIcon;
        public GameObject m_mixToolNormalIcon;

        /// <summary>
        /// Overwritten with the chosen mixer when an icon is dropped; OnFinish and
        /// OnSpriteDragToolEnd act on whatever it holds.
        /// </summary>
        public GameObject m_mixTool;
        public GameObject m_mixCollider;
        /// <summary>
        /// Passed to every AddFood call on the bowl and to MixMananger, so the bowl layers and the
        /// mixture share one material.
        /// </summary>
        public Material m_bowMat;

        /// <summary>
        /// Progress bar for stirring, shown and reset when a mixer is chosen and updated from
        /// OnToolHoverCollision.
        /// </summary>
        public GameObject m_progress;

        /// <summary>
        /// Values are compared with BaseObject.tag. eFlour and eSprinkle have no branch in
        /// OnDragActionTrigger, so a drop with either tag only moves the object to the "Make"
        /// sorting layer.
        /// </summary>
        private enum IngredientTag
        {
            eMilk = 0,
            eSalt = 1,
            eOil = 2,
            eEgg = 3,
            eCornFlour = 4,
            eFlour = 5,
            eFloorSpoon = 6,
            eMixToolNormal = 7,
            eMixTollElectric = 8,
            eSprinkle = 9
        }

        public MixFlourLayer()
        {
        }

        /// <summary>
        /// Only the ingredient children are wired here; the mixer icons and mixer tools get their
        /// handlers later in ShowMixTool.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            //注册事件
            foreach (Transform tran in m_Ingredients.transform)
            {
                if (tran.GetComponent<CollisionSpriteTool>())
                {
                    // Assigned rather than added, so it replaces any drop handler the child
                    // already had, while the drag events below are added to.
                    tran.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTrigger;
                }

                if (tran.GetComponent<SpriteDrag>())
                {
                    tran.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
                    tran.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;
                }
            }

            //Play sound
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0.3f, 1);

            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_corndog_popular, 0.5f, 1);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_make_corndog_maker, 3, 1);

            //Module
            ModuleManager.Instance.EnterModule("food1.0_core_corndog", false);
        }

        /// <summary>
        /// OnToolHoverCollision passes true to DoMix while this is 0 and false otherwise.
        /// </summary>
        private int m_mixCount;
        /// <summary>
        /// Running total of finished pours and cracks across stages: 1 to 3 after milk, salt and
        /// oil, 4 to 6 after the eggs, 7 after corn flour, 8 to 10 after the flour scoops. The
        /// flour spoon branch indexes its image table with it.
        /// </summary>
        private int m_addCount;
        /// <summary>
        /// Sifting passes done on the current sieve; reset to 0 in stages 2 and 4, and the sieve
        /// closes when it reaches 3.
        /// </summary>
        private int m_sieveCount;
        /// <summary>
        /// Gates shake detection in Update. SieveFlour clears it for the length of each shake
        /// animation so a second pass cannot start before the first one ends.
        /// </summary>
        private bool m_accEnable;
        /// <summary>
        /// Jolts counted toward the next sifting pass; 40 of them trigger one pass.
        /// </summary>
        private int m_accCount;
        /// <summary>
        /// Update counts jolts only while this is 0.
        /// </summary>
        private int m_accStep;
        /// <summary>
        /// 0 selects m_cornSieve and the corn flour images; any other value selects m_sieve and the
        /// plain flour images.
        /// </summary>
        private int m_sieveType;
        /// <summary>
        /// Reference reading for jolt detection; each counted jolt replaces it, so the next jolt is
        /// measured from the new reading.
        /// </summary>
        private Vector3 m_startAcc;


        /// <summary>
        /// A jolt is an x-axis reading that differs from the reference by more than 0.3. With the
        /// reference at x 0.0, a reading of 0.35 counts one jolt and becomes the new reference, and
        /// a following 0.5 differs by only 0.15 and is ignored. On the 40th jolt the counter
        /// returns to 0 and one sifting pass runs.
        /// </summary>
        protected void Update()
        {
            //handle input
            if (m_accEnable == false)
            {
                return;
            }

            Vector3 acc = Input.acceleration;
            if (m_accStep == 0)
            {
                if (Mathf.Abs(acc.x - m_startAcc.x) > 0.3f)
                {
                    m_startAcc = acc;
                    m_accCount++;
                    if (m_accCount % 40 == 0)
                    {
                        m_accCount = 0;
                        SieveFlour();
                    }
                }
            }
        }


        /// <summary>
        /// Stops the looping mix sound in case the layer ends while the mixer is still over the
        /// bowl.
        /// </summary>
        protected override void OnEnd()
        {
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
        }


        /// <summary>
        /// Called when an ingredient or a mixer icon is dropped on its target. Each branch assigns
        /// the PourIngredient or CrackEgg callbacks instead of adding them, so dropping the same
        /// object again replaces the earlier callbacks. The milk, salt, oil, corn flour and spoon
        /// branches also create a new particle object on every drop.
        /// </summary>
        void OnDragActionTrigger(SpriteDrag dragSprite, CollisionSpriteTool tool)
        {
            GameObject ingredientGO = dragSprite.gameObject;
            var tag = ingredientGO.GetComponent<BaseObject>().tag;
            Debug.Log("==========tag==" + tag);

            //正在倒东西，其他的不能倒
            if (PourIngredient.isPouring || CrackEgg.isCracking)
            {
                // PourIngredient.isPouring and CrackEgg.isCracking are static, so while any pour
                // or crack runs, every other drop is sent back and nothing is counted.
                dragSprite.BackPosition();
                return;
            }

            // Moves the dropped object from the "Tool" layer set in OnDragBegin to "Make", and its
            // Container children with it.
            ingredientGO.GetComponent<SpriteRenderer>().sortingLayerName = "Make";

            Container spriteContainer = ingredientGO.GetComponent<Container>();
            if (spriteContainer != null)
            {
                spriteContainer.SetSortLayer("Make");
            }

            // Milk, salt and oil each add one to m_addCount when their pour finishes, so whichever
            // of the three finishes last reaches 3 and opens stage 0 (the eggs).
            if (tag == (int)IngredientTag.eMilk)
            {
                // Parented beside the carton instead of under it, and moved to the pour trigger's
                // position on every onPouring call.
                GameObject particle = (GameObject)(GameObject.Instantiate(Resources.Load("Prefab/PourMilk")));
                particle.transform.SetParent(ingredientGO.transform.parent, false);
                particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";
                ingredientGO.GetComponent<PourIngredient>().onPouring = () =>
                {
                    //东西出来了，所以放东西
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pouring_juice, 0, 1);
                    m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/milk2.png", m_bowMat, true, 3);

                    particle.transform.position = ingredientGO.GetComponent<PourIngredient>().triggle.transform.position;
                    particle.GetComponent<Particle2DSystem>().Play();
                };
                ingredientGO.GetComponent<PourIngredient>().onPourFinish = () =>
                {
                    particle.GetComponent<Particle2DSystem>().Stop(false);


                    m_addCount++;
                    if (m_addCount == 3)
                    {
                        FinishAddIngredient(0);
                    }

                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_good, 0, 1);

                };

                //如果加载了，就倒东西
                ResManager.Instance.LoadAsset(new ResManager.Asset("Ingredient/milk1_1.png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets), asset =>
                {
                    // Runs only after the pouring sprite has loaded, so the image swap and the
                    // pour start together.
                    ingredientGO.GetComponent<DynamicAsset>().url = "Ingredient/milk1_1.png";
                    PourIngredient pour = ingredientGO.GetComponent<PourIngredient>();
                    pour.DoPourIngredient();

                });
            }
            else if (tag == (int)IngredientTag.eSalt)
            {
                GameObject particle = (GameObject)(GameObject.Instantiate(Resources.Load("Prefab/PourSugar")));
                // Unlike milk, the salt particle is a child of the shaker and is rotated by the
                // negative of PourIngredient.rotateAngle, counter to that angle.
                particle.transform.SetParent(ingredientGO.transform, false);
                particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";
                particle.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -ingredientGO.GetComponent<PourIngredient>().rotateAngle));
                ingredientGO.GetComponent<PourIngredient>().onPouring = () =>
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_salt_shaker, 0, 1);
                    m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/salt1.png", m_bowMat, true, 3);
                    particle.transform.position = ingredientGO.GetComponent<PourIngredient>().triggle.transform.position;
                    particle.GetComponent<Particle2DSystem>().Play();

                };
                ingredientGO.GetComponent<PourIngredient>().onPourFinish = () =>
                {
                    particle.GetComponent<Particle2DSystem>().Stop(false);

                    m_addCount++;
                    if (m_addCount == 3)
                    {
                        FinishAddIngredient(0);
                    }
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great, 0, 1);

                };
                ResManager.Instance.LoadAsset(new ResManager.Asset("Ingredient/salt.png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets), asset =>
                {
                    ingredientGO.GetComponent<DynamicAsset>().url = "Ingredient/salt.png";
                    PourIngredient pour = ingredientGO.GetComponent<PourIngredient>();
                    pour.DoPourIngredient();
                });
            }
            else if (tag == (int)IngredientTag.eOil)
            {
                // Oil adds no layer to the bowl; it plays the drop particle and counts toward the
                // total of 3.
                PourIngredient pour = ingredientGO.GetComponent<PourIngredient>();
                GameObject particle = (GameObject)(GameObject.Instantiate(Resources.Load("Prefab/CornDrop")));
                particle.transform.SetParent(ingredientGO.transform.parent, false);
                particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";


                pour.onPouring = () =>
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_water_drop, 0, 1);

                    particle.transform.position = ingredientGO.GetComponent<PourIngredient>().triggle.transform.position;
                    particle.GetComponent<Particle2DSystem>().Play();


                };
                pour.onPourFinish = () =>
                {
                    particle.GetComponent<Particle2DSystem>().Stop(false);
                   

                    m_addCount++;
                    if (m_addCount == 3)
                    {
                        FinishAddIngredient(0);
                    }

                };
                pour.DoPourIngredient();
            }
            else if (tag == (int)IngredientTag.eEgg)
            {
                //the second template wants to change to the other image (after crack!)
                ingredientGO.GetComponent<DynamicAsset>().url = "Ingredient/egg.png";


                // Eggs appear only after stage 0, so the count continues from 3 and the third
                // finished crack brings it to 6.
                CrackEgg crack = ingredientGO.GetComponent<CrackEgg>();
                //play crack sound
                crack.onCracking = () =>
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_egg_break, 0, 1);
                };
                //add food to bowl
                crack.onCrackFinish = () =>
                {
                    // Each egg layer is shifted horizontally by that egg's
                    // CrackEgg.targetOffset.x, with no vertical shift.
                    m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/egg1.png", m_bowMat, false, 1, new Vector2(ingredientGO.GetComponent<CrackEgg>().targetOffset.x, 0));

                    m_addCount++;
                    if (m_addCount == 6)
                    {
                        // The egg plate fades out only when all three eggs are done, and then
                        // stage 1 shows the corn flour and its sieve.
                        m_eggPlate.GetComponent<UIEffect>().disAppear(true);
                        FinishAddIngredient(1);

                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.GoodJob(), 0, 1);
                    }
                };
                crack.DoCrackEgg();
            }
            else if (tag == (int)IngredientTag.eCornFlour)
            {


                //the second template wants to change to the other image (after crack!)
                ingredientGO.GetComponent<DynamicAsset>().url = "Ingredient/cornflour2.png";

                GameObject particle = (GameObject)(GameObject.Instantiate(Resources.Load("Prefab/PourFlour")));
                particle.transform.SetParent(ingredientGO.transform.parent, false);
                particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";


                ingredientGO.GetComponent<PourIngredient>().onPouring = () =>
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pour_flour, 0, 1);

                    particle.transform.position = ingredientGO.GetComponent<PourIngredient>().triggle.transform.position;
                    particle.GetComponent<Particle2DSystem>().Play();

                    // The sieve is filled with four layers (5, 4, 2, 1); SieveFlour later pours
                    // them out with PourFoodLastLayer.
                    m_cornSieve.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_cornflour5.png", null, true, 1);
                    m_cornSieve.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_cornflour4.png", null, true, 2);
                    m_cornSieve.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_cornflour2.png", null, true, 3);
                    m_cornSieve.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_cornflour1.png", null, true, 4);
                };
                ingredientGO.GetComponent<PourIngredient>().onPourFinish = () =>
                {
                    particle.GetComponent<Particle2DSystem>().Stop(false);

                    m_addCount++;
                    // Corn flour takes a single pour, so m_addCount goes from 6 to 7 and opens
                    // stage 2, sifting with the corn sieve.
                    if (m_addCount == 7)
                    {
                        ingredientGO.GetComponent<UIEffect>().disAppear(true);
                        FinishAddIngredient(2);
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_sieve_flour, 0, 1);
                    }
                };

                PourIngredient pour = ingredientGO.GetComponent<PourIngredient>();

                pour.DoPourIngredient();
            }
            else if (tag == (int)IngredientTag.eFloorSpoon)
            {


                GameObject particle = (GameObject)(GameObject.Instantiate(Resources.Load("Prefab/PourFlour")));
                particle.transform.SetParent(ingredientGO.transform.parent, false);
                particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";
                // Value of m_addCount when scooping starts (after milk, salt, oil, three eggs and
                // corn flour); scoops are counted from here.
                int preStep = 7;

                ingredientGO.GetComponent<PourIngredient>().onPouring = () =>
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pour_flour, 0, 1);

                    particle.transform.position =
                        ingredientGO.GetComponent<PourIngredient>().triggle.transform.position;
                    particle.GetComponent<Particle2DSystem>().Play();

                    //dou!
                    m_flourSpoon.GetComponent<Container>().PourFood(true, 2.5f);

                    // On the first scoop m_addCount is 7, so sieve_flour5 is added first and
                    // ind[0] then adds sieve_flour4. The second scoop (8) adds sieve_flour2 and
                    // the third (9) adds sieve_flour1. The index stays inside the array only while
                    // m_addCount is 7, 8 or 9.
                    int[] ind = { 4, 2, 1 };
                    if (m_addCount == preStep)
                    {
                        m_sieve.GetComponent<Container>()
                            .AddFood("Ingredient/inbowl/sieve_flour5.png", null, true, 1);
                    }

                    Debug.Log("==============================m_addCount===" + m_addCount);

                    m_sieve.GetComponent<Container>()
                        .AddFood("Ingredient/inbowl/sieve_flour" + ind[m_addCount - preStep] + ".png", null, true, 1);
                };


                ingredientGO.GetComponent<PourIngredient>().onPourFinish = () =>
                {
                    particle.GetComponent<Particle2DSystem>().Stop(false);

                    m_addCount++;

                    // After the third scoop the count reaches 10; the flour bag and spoon fade out
                    // and stage 4 opens sifting with m_sieve. Before that, the spoon is sent back
                    // and refilled.
                    if (m_addCount >= preStep + 3)
                    {
                        m_flour.GetComponent<UIEffect>().disAppear(true);

                        ingredientGO.GetComponent<UIEffect>().disAppear(true);
                        FinishAddIngredient(4);

                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_sieve_flour, 0, 1);
                    }
                    else
                    {
                        ingredientGO.GetComponent<SpriteDrag>().BackPosition();

                        // The refill layer is added only after the spoon's return time
                        // (backDuring), so it appears once the spoon is back in place.
                        Sequence s = DOTween.Sequence();
                        s.AppendInterval(ingredientGO.GetComponent<SpriteDrag>().backDuring);
                        s.AppendCallback(() =>
                        {
                            ingredientGO.GetComponent<Container>().AddFood("Ingredient/flour_spoon1.png", null, false, 3);

                        });
                    }
                };
                PourIngredient pour = ingredientGO.GetComponent<PourIngredient>();

                pour.DoPourIngredient();
            }
            else if (tag == (int)IngredientTag.eMixTollElectric)
            {
                // Choosing the electric mixer fades out the other icon, shows the electric tool 1
                // unit right and 3 units above the bowl, and hides the dropped icon after
                // restarting its effect.
                m_mixToolNormalIcon.GetComponent<UIEffect>().disAppear(true);
                m_mixToolElectric.SetActive(true);
                m_mixTool = m_mixToolElectric;
                m_mixTool.transform.position = m_bowl.transform.position + new Vector3(1, 3);
                ingredientGO.GetComponent<UIEffect>().Restart();
                ingredientGO.SetActive(false);
            }
            else if (tag == (int)IngredientTag.eMixToolNormal)
            {
                // Same as the electric branch, but the hand mixer is placed only 1 unit above the
                // bowl.
                m_mixToolElectricIcon.GetComponent<UIEffect>().disAppear(true);
                m_mixToolNormal.SetActive(true);
                m_mixTool = m_mixToolNormal;
                m_mixTool.transform.position = m_bowl.transform.position + new Vector3(1, 1);
                ingredientGO.GetComponent<UIEffect>().Restart();
                ingredientGO.SetActive(false);
            }

            //Handle mix next step
            if (tag == (int)IngredientTag.eMixToolNormal || tag == (int)IngredientTag.eMixTollElectric)
            {
                // Setup shared by both mixers: the tool becomes draggable, MixMananger is reset
                // and configured, and then the progress bar is shown.
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0, 1);

                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great_choice, 0, 1);
                m_mixTool.GetComponent<SpriteDrag>().enabled = true;

                //playmisc
                MixMananger.Instance.Reset();
                MixMananger.Instance.m_mixStartIndex = -1; //配置里
                // m_mixNumbs 4 times m_mixSpeed 200 gives the total of 800 that
                // OnToolHoverCollision divides by.
                MixMananger.Instance.m_mixNumbs = 4; //配置里
                MixMananger.Instance.m_mixSpeed = 200;  //配置里
                MixMananger.Instance.m_mixRotateSpeed = 0;  //配置里
                MixMananger.Instance.m_mixPath = "corndog/batter/batter1_";
                // MixMananger works on the bowl's foodRoot with the same material used for the
                // bowl layers.
                MixMananger.Instance.m_mixture = m_bowl.GetComponent<Container>().foodRoot;
                MixMananger.Instance.m_material = this.m_bowMat;

                MixMananger.Instance.onMixFinishEvent = () =>
                {
                    Debug.Log("========mix finished =======");
                    // OnFinish guards itself with the finished flag, so extra finish events do
                    // nothing.
                    OnFinish(); //配置里面哪个步骤结束
                };
                MixMananger.Instance.onMixCallbackEvent = (int step) =>
                {
                    // Plays a voice prompt when MixMananger reports step 2 of stirring.
                    if (step == 2)
                    {
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_keep_stir_smooth, 0, 1);
                    }
                };

                m_progress.SetActive(true);
                m_progress.GetComponent<UIEffect>().show();
                // Reset before each mixer choice so the bar starts from zero in Normal mode.
                m_progress.GetComponent<Progress>().Reset();
                m_progress.GetComponent<Progress>().m_type = Progress.ProgressType.Normal;

            }
        }

        /// <summary>
        /// Raises the dragged object and its Container layers to "Tool" while it is dragged; a
        /// successful drop then moves them to "Make".
        /// </summary>
        public void OnDragBegin(SpriteDrag go)
        {
            go.GetComponent<SpriteRenderer>().sortingLayerName = "Tool";

            Container spriteContainer = go.GetComponent<Container>();
            if (spriteContainer != null)
            {
                spriteContainer.SetSortLayer("Tool");
            }
        }

        public void OnDragEnd(SpriteDrag go)
        {
            // Any registered drag ending stops the mix loop, so the sound cannot outlast the drag.
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
        }




        /// <summary>
        /// Called when the mixer hovers over a collider. It starts the loop sound, advances
        /// MixMananger, and sets progress to mixCurrentCount out of m_mixNumbs times m_mixSpeed;
        /// with 4 and 200 the total is 800, so a count of 200 shows 25 percent.
        /// </summary>
        public void OnToolHoverCollision(Collider2D col, SpriteDrag drag)
        {
            AudioManager.Instance.PlayMusic(SoundConifgs.Sound_liquid_mix, 1, true, false);

            if (m_mixCount == 0)
            {
                MixMananger.Instance.DoMix(true);
            }
            else
            {
                MixMananger.Instance.DoMix(false);
            }
            //set progress
            float total = MixMananger.Instance.m_mixNumbs * MixMananger.Instance.m_mixSpeed;
            m_progress.GetComponent<Progress>().UpdateManualPercent(100f * MixMananger.Instance.mixCurrentCount / total);
        }

        public void OnToolHoverOutCollision(Collider2D col, SpriteDrag drag)
        {
            // Stops the loop sound as soon as the mixer leaves the collider, while the drag may
            // still go on.
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
        }


        public void OnSpriteDragToolEnd(SpriteDrag drag)
        {
            Debug.Log("========OnSpriteDragToolEnd =======");
            GameObject ingredientGO = drag.gameObject;
            var tag = ingredientGO.GetComponent<BaseObject>().tag;

            // Only the electric mixer has a stick animation to stop; the check uses the dragged
            // tool's own tag.
            if (tag == (int)IngredientTag.eMixTollElectric)
            {
                m_mixTool.GetComponent<Agitator>().StopStickAnimation();
            }


            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
        }


        /// <summary>
        /// Entry point for tapping the sieve; it runs the same pass as a detected shake.
        /// </summary>
        public void OnSieveClick()
        {
            SieveFlour();
        }



        /// <summary>
        /// One sifting pass on the current sieve. Tap and shake input are switched off, the sieve's
        /// top layer is poured, a matching layer is added to the bowl, and a 2 second shake runs.
        /// The shake's callback counts the pass and either turns input back on or, after the third
        /// pass, closes the sieve and opens stage 3 (after corn flour) or stage 5 (after flour).
        /// </summary>
        private void SieveFlour()
        {
            GameObject curSievel;
            if (m_sieveType == 0)
            {
                curSievel = m_cornSieve;
            }
            else
            {
                curSievel = m_sieve;
            }
            GuideManager.Instance.RemoveAllGuides();
            curSievel.GetComponent<SpriteTouch>().enabled = false;
            m_accEnable = false;

            AudioManager.Instance.PlayMusic(SoundConifgs.Sound_shake, 1, true, false);
            curSievel.GetComponent<SpriteTouch>().enabled = false;

            curSievel.GetComponent<Container>().PourFoodLastLayer(1.6f);
            // ind[2 - m_sieveCount] maps passes 0, 1 and 2 to bowl images 1, 2 and 4; the index
            // stays inside the array only for counts 0 to 2.
            int[] ind = { 4, 2, 1 };
            if (m_sieveType == 0)
            {
                m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_cornflour" + ind[2 - m_sieveCount] + ".png", m_bowMat, true, 1);
            }
            else
            {
                m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_flour" + ind[2 - m_sieveCount] + ".png", m_bowMat, true, 1);
            }
            //add a visual layer for snow animation on sieve!
            curSievel.GetComponent<FlourFall>().ShowAnimation();

            Sequence s = DOTween.Sequence();
            // DOTween shake lasting 2 seconds with strength 0.5 and vibrato 5; the callback runs
            // only after it ends.
            s.Append(curSievel.transform.DOShakePosition(2, 0.5f, 5));
            s.AppendCallback(() =>
            {
                m_sieveCount++;
                curSievel.GetComponent<FlourFall>().StopAnimation();

                AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_shake);
                // The third pass ends sifting for this sieve; fewer passes bring back the shake
                // guide 1 unit above the sieve and re-enable tap and shake input.
                if (m_sieveCount >= 3)
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_good_job, 0, 1);

                    curSievel.GetComponent<UIEffect>().disAppear(true);
                    if (m_sieveType == 0)
                    {
                        FinishAddIngredient(3);
                    }
                    else
                    {
                        FinishAddIngredient(5);
                    }
                }
                else
                {
                    GuideManager.Instance.ShowGuideDisplay("shake", curSievel.transform.position + new Vector3(0, 1));
                    curSievel.GetComponent<SpriteTouch>().enabled = true;
                    m_accEnable = true;

                }
            });


        }

        /// <summary>
        /// Opens the next stage by number: 0 eggs, 1 corn flour and corn sieve, 2 corn sifting, 3
        /// flour, spoon and flour sieve, 4 flour sifting, 5 mixers. Sieves are shown with touch
        /// disabled and take input only once their sifting stage turns it on. Any other number does
        /// nothing.
        /// </summary>
        private void FinishAddIngredient(int step)
        {
            if (step == 0)
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0, 1);
                m_eggPlate.SetActive(true);
                m_egg0.SetActive(true);
                m_egg1.SetActive(true);
                m_egg2.SetActive(true);
            }
            else if (step == 1)
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0, 1);
                m_cornFlour.SetActive(true);
                m_cornSieve.SetActive(true);
                m_cornSieve.GetComponent<SpriteTouch>().enabled = false;
            }
            else if (step == 2)
            {
                // Sieve type and pass count are set before input is enabled, so the first pass
                // picks the corn sieve and image index 1.
                m_sieveType = 0;
                m_sieveCount = 0;

                GuideManager.Instance.ShowGuideDisplay("shake", m_cornSieve.transform.position + new Vector3(0, 1));

                m_cornSieve.GetComponent<SpriteTouch>().enabled = true;
                m_accEnable = true;
            }
            else if (step == 3)
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0, 1);





                m_flour.SetActive(true);
                m_flourSpoon.SetActive(true);
                m_sieve.SetActive(true);
                m_sieve.GetComponent<SpriteTouch>().enabled = false;
            }
            else if (step == 4)
            {
                // Switches SieveFlour to m_sieve and restarts the pass count, so the flour passes
                // also map to images 1, 2 and 4.
                m_sieveType = 1;
                m_sieveCount = 0;

                GuideManager.Instance.ShowGuideDisplay("shake", m_sieve.transform.position + new Vector3(0, 1));

                m_sieve.GetComponent<SpriteTouch>().enabled = true;

                m_accEnable = true;
            }
            else if (step == 5)
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0, 1);
                ShowMixTool();
            }
        }

        /// <summary>
        /// The icons are shown with dragging disabled and become draggable only after their show
        /// effect ends, so they cannot be dropped while still appearing.
        /// </summary>
        private void ShowMixTool()
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_try_automatic_mixer, 0, 1);

            m_mixCollider.SetActive(true);
            m_mixToolElectricIcon.SetActive(true);
            m_mixToolNormalIcon.SetActive(true);

            m_mixToolNormalIcon.GetComponent<SpriteDrag>().enabled = false;
            m_mixToolElectricIcon.GetComponent<SpriteDrag>().enabled = false;


            //这两个在layer里添加
            m_mixToolNormalIcon.GetComponent<UIEffect>().OnShowEnd += () =>
            {
                m_mixToolNormalIcon.GetComponent<SpriteDrag>().enabled = true;
            };

            m_mixToolElectricIcon.GetComponent<UIEffect>().OnShowEnd += () =>
            {
                m_mixToolElectricIcon.GetComponent<SpriteDrag>().enabled = true;
            };

            m_mixToolElectricIcon.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTrigger;
            m_mixToolNormalIcon.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTrigger;
            m_mixToolElectricIcon.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
            m_mixToolElectricIcon.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;
            m_mixToolNormalIcon.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
            m_mixToolNormalIcon.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

            //注册mixTool的事件
            CollisionSpriteTool tool1 = m_mixToolElectric.GetComponent<CollisionSpriteTool>();
            tool1.m_onHoverCollisions += OnToolHoverCollision;
            tool1.m_onHoverOutCollisions += OnToolHoverOutCollision;
            m_mixToolElectric.GetComponent<SpriteDrag>().OnEndDragAction += OnSpriteDragToolEnd;


            CollisionSpriteTool tool2 = m_mixToolNormal.GetComponent<CollisionSpriteTool>();
            tool2.m_onHoverCollisions += OnToolHoverCollision;
            tool2.m_onHoverOutCollisions += OnToolHoverOutCollision;

            m_mixToolNormal.GetComponent<SpriteDrag>().OnEndDragAction += OnSpriteDragToolEnd;
        }


        /// <summary>
        /// Set by the first OnFinish call so that later finish events are ignored.
        /// </summary>
        bool finished = false;
        private void OnFinish()
        {
            if (finished == true)
            {
                return;
            }
            finished = true;


            // Dragging is turned off before the tool fades out, so no more hover events reach the
            // mixer.
            m_mixTool.GetComponent<SpriteDrag>().enabled = false;
            m_mixTool.GetComponent<UIEffect>().disAppear(true);

            m_progress.GetComponent<UIEffect>().disAppear(true);

            OnNextStep(1f, -1);

        }




    }
}
