/*
 * Runs a staged mixing step for pizza dough. First salt, sugar and water are poured into the bowl
 * in any order. Then baking powder goes in by spoon, three spoons of flour go into a sieve, and
 * the sieve is shaken three times by tap or by tilting the device. Last, a mixing tool is chosen
 * and held over the bowl until MixMananger reports the mix done. Start routes every child of
 * m_Ingredients to OnDragActionTrigger, which branches on the dragged object's BaseObject tag. The
 * shared counter m_addCount, raised by each pour's finish callback, decides when
 * FinishAddIngredient reveals the next group of tools.
 */
using UnityEngine;
using DG.Tweening;


namespace PizzaPage
{
    public class MixFlourLayer : BaseLayer {


        /// <summary>
        /// Receives every poured ingredient through its Container, and its foodRoot is handed to
        /// MixMananger as the mixture to stir.
        /// </summary>
        public GameObject m_bowl;
        /// <summary>
        /// Only the direct children of this object are wired in Start; the mix tool icons are wired
        /// later, in ShowMixTool.
        /// </summary>
        public GameObject m_Ingredients;

        /// <summary>
        /// FinishAddIngredient switches these ingredient objects on in groups: the powder jar and
        /// spoon at step 0, and the flour, flour spoon and sieve at step 1.
        /// </summary>
        public GameObject m_salt;
        public GameObject m_sugar;
        public GameObject m_powder;
        public GameObject m_powderSpoon;
        public GameObject m_water;
        public GameObject m_flour;

        /// <summary>
        /// Holds flour between scoops: it is emptied while pouring into the sieve and refilled
        /// after it returns to its place.
        /// </summary>
        public GameObject m_flourSpoon;
        public GameObject m_sieve;
        public GameObject m_mixToolElectric;
        public GameObject m_mixToolNormal;
        public GameObject m_mixToolElectricIcon;
        public GameObject m_mixToolNormalIcon;
        /// <summary>
        /// Set in OnDragActionTrigger to whichever of the two real tools the player picked;
        /// OnFinish and OnSpriteDragToolEnd act on it.
        /// </summary>
        public GameObject m_mixTool;

        public GameObject m_mixCollider;

        /// <summary>
        /// Material passed to the bowl's AddFood for the salt, sugar and water layers, and to
        /// MixMananger.
        /// </summary>
        public Material m_bowMat;

        /// <summary>
        /// Progress bar set to Manual mode when a tool is picked; OnToolHoverCollision feeds it a
        /// percentage.
        /// </summary>
        public GameObject m_progress;

        /// <summary>
        /// While this is zero, OnToolHoverCollision calls DoMix with true rather than false.
        /// </summary>
        private int m_mixCount = 0;
        /// <summary>
        /// Shared stage counter: salt, sugar and water take it to 3, the powder pour to 4, and the
        /// three flour scoops to 7.
        /// </summary>
        private int m_addCount = 0;
        /// <summary>
        /// Completed sieve shakes, from 0 to 3; SieveFlour uses it to pick which flour image lands
        /// in the bowl.
        /// </summary>
        private int m_sieveCount=0;

        /// <summary>
        /// Last accelerometer reading that counted as a swing; only its x component is compared.
        /// </summary>
        private Vector3 m_startAcc = new Vector3();
        /// <summary>
        /// Gates Update. It is on only while the sieve is waiting for its next shake, and
        /// SieveFlour clears it so a running shake is not triggered again.
        /// </summary>
        private bool m_accEnable = false;
        /// <summary>
        /// Counts x-axis swings; the 40th swing starts a sieve shake and resets the count.
        /// </summary>
        private int m_accCount = 0;
        /// <summary>
        /// Update reads the accelerometer only while this is 0.
        /// </summary>
        private int m_accStep = 0;

        /// <summary>
        /// Keeps OnFinish to a single run, even if the mix-finished event fires again.
        /// </summary>
        private bool finished = false;

        /// <summary>
        /// Values match the integer BaseObject.tag set on the draggable objects. ePowder is carried
        /// by the object that is dragged first to the powder jar and then to the bowl.
        /// </summary>
        enum IngredientTag
        {
            eSalt = 0,
            eSugar = 1,
            ePowder = 2,
            eWater = 3,
            eFloorSpoon = 4,
            eMixToolNormal = 5,
            eMixTollElectric = 6,

        }

        /// <summary>
        /// Each child with a CollisionSpriteTool gets OnDragActionTrigger as its drop handler. Each
        /// child with a SpriteDrag gets the begin and end handlers, which switch sorting layers and
        /// stop the mixing sound.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            foreach (Transform obj in m_Ingredients.transform)
            {
                if (obj.GetComponent<CollisionSpriteTool>())
                {
                    obj.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTrigger;
                }
                if (obj.GetComponent<SpriteDrag>())
                {
                    obj.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
                    obj.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

                }
            }
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0.3f);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_yummy_pizza_lunch, 0.5f);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_make_pizza_shape, 3);

            ModuleManager.Instance.EnterModule("food1.0_core_pizza", false);
        }

        /// <summary>
        /// Tilt-shake detection for the sieve. A swing counts when x moves more than 0.3 from the
        /// last counted reading, and that reading then becomes the new reference. For example, x
        /// going 0.0 to 0.35 counts one swing, and the next swing needs x below 0.05 or above 0.65.
        /// Forty swings start SieveFlour.
        /// </summary>
        protected void Update()
        {
            if (!m_accEnable)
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
                    // Because the counter is reset here, this test only passes on exactly the 40th
                    // swing.
                    if (m_accCount % 40 == 0)
                    {
                        m_accCount = 0;
                      
                        SieveFlour();
                    }
                }
            }


        }

        /// <summary>
        /// Stops the looping mixing sound, which would otherwise keep playing after the layer ends.
        /// </summary>
        protected override void OnEnd()
        {
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
        }

        /// <summary>
        /// Called when a dragged object reaches its collision target. It branches on the object's
        /// tag to set up pour callbacks, run the powder spoon's two phases, or swap a tool icon for
        /// the real mixing tool.
        /// </summary>
        private void OnDragActionTrigger(SpriteDrag dragSprite, CollisionSpriteTool tool)
        {

            GameObject go = dragSprite.gameObject;
            int tag = go.GetComponent<BaseObject>().tag;
            Debug.Log("==========tag=="+tag);
            // While any pour or egg crack is still running, a new drop is refused and the sprite
            // is sent back to its place.
            if (PourIngredient.isPouring || CrackEgg.isCracking)
            {
                dragSprite.BackPosition();
                return;
            }
            // Moves the object back from the "Tool" layer, which OnDragBegin set, to the "Make"
            // layer.
            go.GetComponent<SpriteRenderer>().sortingLayerName = "Make";
            Container c = go.GetComponent<Container>();
            if (c != null) c.SetSortLayer("Make");
            // Salt: the particle is parented to the shaker and turned by minus
            // PourIngredient.rotateAngle.
            if (tag == (int)IngredientTag.eSalt)
            {
                GameObject particle = Instantiate(Resources.Load("Prefab/PourSugar") as GameObject) as GameObject; 
                particle.transform.SetParent(go.transform,false);
                particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";
                particle.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -go.GetComponent<PourIngredient>().rotateAngle));
              
                // Runs while pouring: it adds a salt layer to the bowl and moves the particle to
                // the trigger point before playing it.
                go.GetComponent<PourIngredient>().onPouring = delegate() {

                   AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_salt_shaker);

                    m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/salt1.png", m_bowMat,true,3,Vector2.zero);
                    particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
                    particle.GetComponent<Particle2DSystem>().Play();
                };
                // Each of salt, sugar and water raises m_addCount once, so whichever finishes
                // third triggers stage 0.
                go.GetComponent<PourIngredient>().onPourFinish = delegate() {

                    particle.GetComponent<Particle2DSystem>().Stop();
                    m_addCount++;
                    if (m_addCount == 3)
                    {
                        FinishAddIngredient(0);
                    }

                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great);
                };
                // The pour starts only inside the asset-load callback, after the shaker's sprite
                // url has been set.
                ResManager.Instance.LoadAsset(new ResManager.Asset("Ingredient/salt.png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), delegate(ResManager.Asset asset) {
                    go.GetComponent<DynamicAsset>().url = "Ingredient/salt.png";

                    PourIngredient pi = go.GetComponent<PourIngredient>();
                   pi.DoPourIngredient();
                });

              

            }
            else if (tag == (int)IngredientTag.eSugar)
            {
                // Sugar follows the same pattern as salt, but its bowl layer is offset by (0.5,
                // -0.2).
                GameObject particle = Instantiate(Resources.Load("Prefab/PourSugar") as GameObject) as GameObject; 
                particle.transform.SetParent(go.transform, false);
                particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";
                particle.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -go.GetComponent<PourIngredient>().rotateAngle));
               
                go.GetComponent<PourIngredient>().onPouring = delegate() {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_salt_shaker);
                    m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/sugar1.png", m_bowMat, true, 3,new Vector3(0.5f,-0.2f));
                    particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
                    particle.GetComponent<Particle2DSystem>().Play();
                };
                go.GetComponent<PourIngredient>().onPourFinish = delegate() {
                    particle.GetComponent<Particle2DSystem>().Stop();
                    m_addCount++;
                    if (m_addCount == 3)
                    {
                        FinishAddIngredient(0);
                    }
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great);
                };
                // As with salt, DoPourIngredient runs from the load callback, after the url is set
                // to the sugar sprite.
                ResManager.Instance.LoadAsset(new ResManager.Asset("Ingredient/salt.png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), delegate(ResManager.Asset asset) {
                    go.GetComponent<DynamicAsset>().url = "Ingredient/sugar.png";

                    PourIngredient pi = go.GetComponent<PourIngredient>();
                    pi.DoPourIngredient();
                });
                

            }
            else if (tag == (int)IngredientTag.eWater)
            {
                // Water particles are looked up by name under this layer and created only when
                // missing, so repeated drops reuse one pair instead of stacking copies.
                GameObject particleWater;
                GameObject particleWaterDrop;
                if (transform.Find("waterParticle"))
                {
                    particleWater = transform.Find("waterParticle").gameObject;
                }
                else
                {
                    particleWater = Instantiate(Resources.Load("Prefab/Water") as GameObject);
                    particleWater.name = "waterParticle";
                        
                    particleWater.transform.SetParent(transform, false);
                }
                particleWater.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
                if (transform.Find("dropParticle"))
                {
                    particleWaterDrop = transform.Find("dropParticle").gameObject;
                }
                else
                {
                    particleWaterDrop = Instantiate(Resources.Load("Prefab/WaterDrop") as GameObject) as GameObject;
                    particleWaterDrop.name = "dropParticle";

                    particleWaterDrop.transform.SetParent(transform, false);
                }
                particleWaterDrop.GetComponent<Particle2DSystem>().sortingLayerName = "UI";

				PourIngredient pi = go.GetComponent<PourIngredient>();
	                pi.onPouring = delegate() {
					AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pouring_juice);
				
	                    // The kettle sprite switches to kettle2 while pouring and back to kettle0
	                    // in the finish callback.
	                    go.GetComponent<DynamicAsset>().url = "Ingredient/kettle2.png";
	                    m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/water.png", m_bowMat, true, 3,Vector2.zero);
	                    particleWater.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
	                    particleWater.GetComponent<Particle2DSystem>().Play();
	                    particleWaterDrop.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
	                    particleWaterDrop.GetComponent<Particle2DSystem>().Play();
	                };
					pi.onPourFinish = delegate() {
	                    particleWater.GetComponent<Particle2DSystem>().Stop();
	                    particleWaterDrop.GetComponent<Particle2DSystem>().Stop();
	                    m_addCount++;
	                    if (m_addCount == 3)
	                    {
	                        FinishAddIngredient(0);
	                    }
                        go.GetComponent<DynamicAsset>().url = "Ingredient/kettle0.png";

	                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_good);                
	                };

					pi.DoPourIngredient();
            }
            else if (tag == (int)IngredientTag.ePowder)
            {
                // The powder tag runs in two phases kept in BaseObject.flag. Flag 0 scoops at the
                // jar. Flag 1 pours into the bowl.
                if (go.GetComponent<BaseObject>().flag == 0)
                {
                    // Scoop animation, 1.2 s in total: move to the jar offset by (1, 1.2), tilt to
                    // 30 then 15 degrees, show the filled spoon, then level back to 0.
                    Sequence s = DOTween.Sequence();
                    s.Append(go.transform.DOMove(m_powder.transform.position + new Vector3(1f, 1.2f, 0), 0.3f));
                    s.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 30), 0.3f, RotateMode.Fast));
                    s.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 15), 0.3f, RotateMode.Fast));
                    s.AppendCallback(delegate() { go.GetComponent<DynamicAsset>().url = "Ingredient/powder_spoon2.png"; });
                    s.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.3f, RotateMode.Fast));
                    // When the scoop ends, flag 1 is set and the collision target changes to the
                    // bowl, so the next drop goes to the flag 1 branch. Dragging is turned back
                    // on.
                    s.AppendCallback(delegate() { go.GetComponent<BaseObject>().flag = 1;
                    go.GetComponent<CollisionSpriteTool>().collidersContainer = m_bowl.transform;
                    go.GetComponent<CollisionSpriteTool>().updateContainer();
                    go.GetComponent<SpriteDrag>().canDrag = true;
                    go.GetComponent<SpriteDrag>().enabled = true;
                    

                    });
                }
                else if (go.GetComponent<BaseObject>().flag == 1)
                {
                    GameObject particle = Instantiate(Resources.Load("Prefab/PourFlour") as GameObject) as GameObject;
                    particle.transform.SetParent(go.transform.parent, false);
                    particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";
                    go.GetComponent<PourIngredient>().onPouring = delegate()
                    {
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pour_flour);
                        particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
                        particle.GetComponent<Particle2DSystem>().Play();
                        // The powder adds a single layer with no material, offset by (-0.3, -0.3).
                        m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/sugar1.png",null,true, 1, new Vector3(-0.3f, -0.3f));
                    };
                    go.GetComponent<PourIngredient>().onPourFinish = delegate()
                    {                        
                        go.GetComponent<DynamicAsset>().url = "Ingredient/powder_spoon1.png";
                        m_powder.GetComponent<UIEffect>().disAppear();
                        particle.GetComponent<Particle2DSystem>().Stop();
                        m_addCount++;
                        // An exact match with 4 means this advances only once the three liquids
                        // have all counted.
                        if (m_addCount == 4)
                        {
                            FinishAddIngredient(1);
                        }

                    };
                    PourIngredient pi = go.GetComponent<PourIngredient>();
		            pi.DoPourIngredient();
                }
               

            }
            else if (tag == (int)IngredientTag.eFloorSpoon)
            {
                // Flour spoon: three scoops, each emptying the spoon into the sieve.
                GameObject particle = Instantiate(Resources.Load("Prefab/PourFlour") as GameObject) as GameObject;
                particle.transform.SetParent(go.transform.parent,false);
                particle.GetComponent<Particle2DSystem>().sortingLayerName = "MakeFront";
                // The m_addCount value when flour begins (three liquids plus powder); the scoop
                // number is m_addCount minus this.
                int preStep = 4;
                go.GetComponent<PourIngredient>().onPouring = delegate ()
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pour_flour);
                    particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
                    particle.GetComponent<Particle2DSystem>().Play();
                    m_flourSpoon.GetComponent<Container>().PourFood(true, 2.5f);
                    int[] num = { 4, 2, 1 };
                    // Sieve images follow the scoop number. Scoop 0 (m_addCount 4) adds
                    // sieve_flour5 and then sieve_flour4, scoop 1 adds sieve_flour2, and scoop 2
                    // adds sieve_flour1.
                    if (m_addCount == preStep)
                    {
                        m_sieve.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_flour5.png");
                    }
                    Debug.Log("==============================m_addCount==="+m_addCount);
                    m_sieve.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_flour" + num[m_addCount - preStep] + ".png");
                };
                go.GetComponent<PourIngredient>().onPourFinish = delegate ()
                {
                    particle.GetComponent<Particle2DSystem>().Stop();
                    m_addCount++;
                    // After the third scoop (m_addCount 7) the flour bag and spoon disappear and
                    // stage 2 enables shaking.
                    if (m_addCount >= preStep+3)
                    {
                        m_flour.GetComponent<UIEffect>().disAppear();
                        go.GetComponent<UIEffect>().disAppear();
                        FinishAddIngredient(2);
                      AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_sieve_flour);
                    }
                    else
                    {
                        // Otherwise the spoon returns home, and once backDuring, the length of
                        // that return, has passed it is refilled with the loaded-spoon image for
                        // the next scoop.
                        go.GetComponent<SpriteDrag>().BackPosition();

                         Sequence s = DOTween.Sequence();
                        s.AppendInterval(go.GetComponent<SpriteDrag>().backDuring);
                        s.AppendCallback(delegate ()
                        {
                            go.GetComponent<Container>().AddFood("Ingredient/flour_spoon1.png", null, false, 3, Vector2.zero);

                        });
                    }

                };
                PourIngredient pi = go.GetComponent<PourIngredient>();
                
                pi.DoPourIngredient();
            }
            else if (tag == (int)IngredientTag.eMixToolNormal || tag == (int)IngredientTag.eMixTollElectric)
            {
                // Picking a tool hides the other icon, shows the chosen real tool near the bowl
                // (the electric one placed higher, at +3 instead of +1 on y), and hides the icon
                // that was dropped.
                if (tag == (int)IngredientTag.eMixToolNormal)
                {
                    m_mixToolElectricIcon.GetComponent<UIEffect>().disAppear();
                    m_mixToolNormal.SetActive(true);
                    m_mixTool = m_mixToolNormal;
                    m_mixTool.transform.position = m_bowl.transform.position + new Vector3(1f,1f,0f);
                    go.GetComponent<UIEffect>().Restart();
                    go.SetActive(false);
                }
                else
                {
                    m_mixToolNormalIcon.GetComponent<UIEffect>().disAppear();
                    m_mixToolElectric.SetActive(true);
                    m_mixTool = m_mixToolElectric;
                    m_mixTool.transform.position = m_bowl.transform.position + new Vector3(1f, 3f, 0f);
                    go.GetComponent<UIEffect>().Restart();
                    go.SetActive(false);
                }
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great_choice);
                m_mixTool.GetComponent<SpriteRenderer>().enabled = true;
                m_mixTool.GetComponent<SpriteDrag>().enabled = true;
                
                // Mix settings: 4 stages at a speed of 200, so OnToolHoverCollision treats 4 × 200
                // = 800 as full progress. The bowl's foodRoot is the mixture.
                MixMananger.Instance.Reset();
                MixMananger.Instance.m_mixStartIndex = -1;
                MixMananger.Instance.m_mixNumbs = 4;
                MixMananger.Instance.m_mixSpeed = 200;
                MixMananger.Instance.m_mixRotateSpeed = 0;
                MixMananger.Instance.m_mixPath = "pizza/batter/stir";
                MixMananger.Instance.m_mixture = m_bowl.GetComponent<Container>().foodRoot;
                MixMananger.Instance.m_material = m_bowMat;
                MixMananger.Instance.onMixFinishEvent = delegate() {
                    Debug.Log("========mix finished =======");
                    OnFinish();
                };
                // A voice prompt plays when the mix reaches stage 2.
                MixMananger.Instance.onMixCallbackEvent = delegate(int step) {
                    if (step == 2)
                    {
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_keep_stir_smooth);
                    }
                };
                // Reset and switched to Manual so only OnToolHoverCollision moves the bar.
                m_progress.SetActive(true);
                m_progress.GetComponent<UIEffect>().show();
                m_progress.GetComponent<Progress>().Reset();
                m_progress.GetComponent<Progress>().m_type = Progress.ProgressType.Manual;

            }
        }

    

        /// <summary>
        /// Lifts the dragged sprite and its container to the "Tool" sorting layer. For mix tool
        /// icons it also asks the optional RewardManager, and when Requeset returns true the drag
        /// is cancelled by sending the icon back.
        /// </summary>
        public void OnDragBegin(SpriteDrag go)
        {
            go.GetComponent<SpriteRenderer>().sortingLayerName = "Tool";

            Container c = go.GetComponent<Container>();
            if (c != null) c.SetSortLayer("Tool");

            int tag = go.GetComponent<BaseObject>().tag;
            if (tag == (int)IngredientTag.eMixToolNormal || tag == (int)IngredientTag.eMixTollElectric)
            {
                RewardManager rm = gameObject.GetComponent<RewardManager>();
                if (rm != null)
                {
                    bool b = rm.Requeset(go.gameObject, go.GetComponent<BaseObject>().tag);
                    Debug.Log("======request===" + b);
                    if (b)
                    {
                        go.GetComponent<SpriteDrag>().BackPosition();
                        return;
                    }

                }

            }

        }


        /// <summary>
        /// Stops the mixing sound whenever any wired drag ends.
        /// </summary>
        public void OnDragEnd(SpriteDrag go)
        {
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);

        }

        /// <summary>
        /// Called on each hover contact between a real mix tool and the mix collider. It keeps the
        /// looping sound going, advances the mix one DoMix call, and updates the bar. For example,
        /// mixCurrentCount 200 gives 100 × 200 / 800 = 25%.
        /// </summary>
        public void OnToolHoverCollision(Collider2D col, SpriteDrag drag)
        {
           AudioManager.Instance.PlayMusic(SoundConifgs.Sound_liquid_mix, 1.0f,true);
            if (m_mixCount == 0)
            {
                MixMananger.Instance.DoMix(true);
            }
            else
            {
                MixMananger.Instance.DoMix(false);
            }
            float max = MixMananger.Instance.m_mixNumbs * MixMananger.Instance.m_mixSpeed;
            m_progress.GetComponent<Progress>().UpdateManualPercent(100f * MixMananger.Instance.mixCurrentCount / max);


        }

        /// <summary>
        /// Leaving the bowl's collider silences the mixing loop.
        /// </summary>
        public void OnToolHoverOutCollision(Collider2D col, SpriteDrag drag)
        {
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);

        }

        /// <summary>
        /// Releasing the electric tool also stops its Agitator stick animation; the hand tool only
        /// stops the sound.
        /// </summary>
        public void OnSpriteDragToolEnd(SpriteDrag drag)
        {
            Debug.Log("========OnSpriteDragToolEnd =======");

           GameObject go = drag.gameObject;
            int tag = go.GetComponent<BaseObject>().tag;
            if (tag == (int)IngredientTag.eMixTollElectric)
            {
                m_mixTool.GetComponent<Agitator>().StopStickAnimation();
            }
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
        }


        /// <summary>
        /// Tap route to a sieve shake; the tilt route in Update ends in the same SieveFlour.
        /// </summary>
        public void OnSieveClick()
        {
            SieveFlour();
        }

        /// <summary>
        /// One sieve shake lasts 2 s. Both input routes, the SpriteTouch and m_accEnable, are off
        /// for that time, so shakes cannot overlap.
        /// </summary>
        private void SieveFlour()
        {
            GuideManager.Instance.RemoveAllGuides();
            m_sieve.GetComponent<SpriteTouch>().enabled = false;
            m_accEnable = false;
            AudioManager.Instance.PlayMusic(SoundConifgs.Sound_shake, 1.0f, true);
            m_sieve.GetComponent<SpriteTouch>().enabled = false;
            m_sieve.GetComponent<Container>().PourFoodLastLayer(1.6f);
		
            int[] num = { 4, 2, 1 };
		
            // Bowl images run opposite to the fill order. Shake 0 adds sieve_flour1, shake 1 adds
            // sieve_flour2, and shake 2 adds sieve_flour4.
            m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_flour" + num[2 - m_sieveCount] + ".png");
         
            m_sieve.GetComponent<FlourFall>().ShowAnimation();
            Sequence s = DOTween.Sequence();
            // Shake tween: 2 s long, strength 0.5, vibrato 5 and randomness 0. Its callback runs
            // when the shake ends.
            s.Append(m_sieve.transform.DOShakePosition(2.0f, 0.5f, 5, 0f));
            s.AppendCallback(delegate ()
            {
                m_sieveCount++;
                m_sieve.GetComponent<FlourFall>().StopAnimation();
                AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_shake);
                // The third shake hides the sieve and moves on to the mixing tools. Earlier shakes
                // show the guide again and turn both input routes back on.
                if (m_sieveCount >= 3)
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_good_job);
                    m_sieve.GetComponent<UIEffect>().disAppear();
                    FinishAddIngredient(3);

                }
                else
                {
                    GuideManager.Instance.ShowGuideDisplay("shake", m_sieve.transform.position + new Vector3(0, 1), true);
                    m_sieve.GetComponent<SpriteTouch>().enabled = true;
                    m_accEnable = true;
                }




            });
        }

        /// <summary>
        /// Moves the step forward. Step 0 follows the liquids, 1 the powder, 2 the third flour
        /// scoop, and 3 the third sieve shake. Any other value does nothing.
        /// </summary>
        private void FinishAddIngredient(int step)
        {
            if (step == 0)
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);
                m_powder.SetActive(true);
                m_powderSpoon.SetActive(true);
            }
            else if (step == 1)
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);
                m_flour.SetActive(true);
                m_flourSpoon.SetActive(true);
                m_sieve.SetActive(true);
                // The sieve appears with touch off, so it cannot be shaken before stage 2 has
                // filled it.
                m_sieve.GetComponent<SpriteTouch>().enabled = false;
            }
            else if (step == 2)
            {
                GuideManager.Instance.ShowGuideDisplay("shake", m_sieve.transform.position + new Vector3(0, 1), true);
                m_sieve.GetComponent<SpriteTouch>().enabled = true;
                m_accEnable = true;
            }
            else if (step == 3)
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);
                ShowMixTool();
                return;
            }
        }


        /// <summary>
        /// Shows both tool icons, with dragging off until each one's show animation ends. Icon
        /// drops are routed to OnDragActionTrigger, and the two real tools are hooked to the hover
        /// and release handlers that drive the mix. Handlers are added with +=, so each call adds
        /// another subscription.
        /// </summary>
        private void ShowMixTool()
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_try_automatic_mixer);
            
            m_mixCollider.SetActive(true);
            m_mixToolElectricIcon.SetActive(true);
            m_mixToolNormalIcon.SetActive(true);

            m_mixToolNormalIcon.GetComponent<SpriteDrag>().enabled = false;
            m_mixToolElectricIcon.GetComponent<SpriteDrag>().enabled = false;
            m_mixToolNormalIcon.GetComponent<UIEffect>().OnShowEnd += delegate ()
            {
                m_mixToolNormalIcon.GetComponent<SpriteDrag>().enabled = true;
            };
            m_mixToolElectricIcon.GetComponent<UIEffect>().OnShowEnd += delegate ()
            {
                m_mixToolElectricIcon.GetComponent<SpriteDrag>().enabled = true;
            };
            m_mixToolElectricIcon.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTrigger;
            m_mixToolNormalIcon.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTrigger;
            
            
            m_mixToolElectricIcon.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
            m_mixToolElectricIcon.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;
            m_mixToolNormalIcon.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
            m_mixToolNormalIcon.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

            CollisionSpriteTool c1 = m_mixToolElectric.GetComponent<CollisionSpriteTool>();
            c1.m_onHoverCollisions += OnToolHoverCollision;
            c1.m_onHoverOutCollisions += OnToolHoverOutCollision;
            m_mixToolElectric.GetComponent<SpriteDrag>().OnEndDragAction += OnSpriteDragToolEnd;

            CollisionSpriteTool c2 = m_mixToolNormal.GetComponent<CollisionSpriteTool>();
            c2.m_onHoverCollisions += OnToolHoverCollision;
            c2.m_onHoverOutCollisions += OnToolHoverOutCollision;
            m_mixToolNormal.GetComponent<SpriteDrag>().OnEndDragAction += OnSpriteDragToolEnd;

        }

        /// <summary>
        /// Runs once. It advances the page through OnNextStep, then locks and hides the chosen tool
        /// and the progress bar.
        /// </summary>
        private void OnFinish()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            OnNextStep(1, -1);
            m_mixTool.GetComponent<SpriteDrag>().enabled = false;
            m_mixTool.GetComponent<UIEffect>().disAppear();
            m_progress.GetComponent<UIEffect>().disAppear();
           
        }
    }
}
