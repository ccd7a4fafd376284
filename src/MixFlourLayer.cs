/*
 * Runs a cake-batter mixing scene as a chain of drag-and-drop stages, each unlocked by
 * FinishAddIngredient. Dropping an ingredient on its target calls OnDragActionTrigger, which picks
 * a branch from the object's BaseObject tag, starts a PourIngredient or CrackEgg action and adds
 * sprites to the bowl's Container. All pours share the counter m_addCount, and reaching 3, 8 and
 * 11 moves the scene from milk, salt and powder, to eggs, sugar and butter, to three flour scoops
 * into the sieve. Three sieve shakes, by tap or by tilting the device, reveal the mix tools. The
 * MixMananger singleton is set up again on every tool drop; the first mix leads to sprinkles and a
 * second mix, then a capture of the bowl and OnNextStep.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

public class MixFlourLayer : BaseLayer
{
    /// <summary>
    /// Values are compared with the int tag on each dragged object's BaseObject, so each number
    /// must match the tag set on that object.
    /// </summary>
    private enum IngredientTag
    {
        eMilk = 0,
        eSalt = 1,
        ePowder = 2,
        eEgg = 3,
        eSugarSpoon = 4,
        eButter = 5,
        eFloorSpoon = 6,
        eMixToolNormal = 7,
        eMixTollElectric = 8,
        eSprinkle = 9,
    }

    /// <summary>
    /// Target of every pour; its Container receives the food sprites, and its foodRoot is both what
    /// MixMananger mixes and what gets captured at the end.
    /// </summary>
    public GameObject m_bowl;
    public GameObject m_Ingredients;

    public GameObject m_milk;
    public GameObject m_salt;
    public GameObject m_powder;
    public GameObject m_egg0;
    public GameObject m_egg1;
    public GameObject m_egg2;
    public GameObject m_butter;
    public GameObject m_sugar;
    public GameObject m_sugarSpoon;
    public GameObject m_flour;
    public GameObject m_flourSpoon;
    public GameObject m_sieve;
    public GameObject m_sprinkleBottle;

    public GameObject m_mixToolElectric;
    public GameObject m_mixToolNormal;

    public GameObject m_mixToolElectricIcon;
    public GameObject m_mixToolNormalIcon;

    /// <summary>
    /// Set to whichever of the two real mix tools was picked, and used afterwards by OnFinish and
    /// OnSpriteDragToolEnd.
    /// </summary>
    public GameObject m_mixTool;

    /// <summary>
    /// Only turned on in FinishAddIngredient steps 3 and 4, when mixing becomes possible.
    /// </summary>
    public GameObject m_mixCollider;
    public Material m_bowMat;

    public ScreenCaptureRect m_capture;
    public GameObject m_progress;
    /// <summary>
    /// 0 during the first mix, set to 1 by FinishAddIngredient(4) after the sprinkles; it selects
    /// the mix speed, the DoMix overload, the fade effect and what OnFinish does.
    /// </summary>
    int m_mixCount   = 0;
    /// <summary>
    /// Never reset; it counts across stages. Milk, salt and powder bring it to 3; three eggs,
    /// butter and the sugar spoon bring it to 8; three flour scoops bring it to 11.
    /// </summary>
    private int m_addCount = 0;
    /// <summary>
    /// Number of finished sieve shakes, 0 to 3; it also picks which bowl layer SieveFlour adds.
    /// </summary>
    private int m_sieveCount = 0;

    /// <summary>
    /// True only while the scene waits for a sieve shake; both SieveFlour and PourSprinkle turn it
    /// off.
    /// </summary>
    bool m_accEnable = false;
    /// <summary>
    /// Last acceleration that counted as a shake, so each movement is measured from the previous
    /// counted one, not from the start.
    /// </summary>
    Vector3 m_startAcc = new Vector3();
    int m_accCount = 0;
    /// <summary>
    /// Stays 0 in this class, so the check in Update always passes.
    /// </summary>
    int m_accStep  = 0;

    /// <summary>
    /// Blocks OnFinish from running twice for one mix; FinishAddIngredient(4) clears it so the
    /// second mix can finish.
    /// </summary>
    bool finished  = false;
    protected override void Start()
    {
        base.Start();
        // Only direct children of m_Ingredients are wired here; the mix tool icons get the same
        // handlers later in ShowMixTool.
        foreach(Transform tran in this.m_Ingredients.transform)
        {
            if (tran.GetComponent<CollisionSpriteTool>())
            {
                tran.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = new CollisionSpriteTool.DragActionTrigger(OnDragActionTrigger);
            }
            if(tran.GetComponent<SpriteDrag>())
            {
                tran.GetComponent<SpriteDrag>().OnBeginDragAction += this.OnDragBegin;
                tran.GetComponent<SpriteDrag>().OnEndDragAction += this.OnDragEnd;
            }
        }
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0.3f);
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_icecreamcake_so_yummy, 0.5f);
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_make_icecream_maker, 3f);

        ModuleManager.Instance.EnterModule("food1.0_core_vanillastrawberryicecreamcake");
    }

    void Update()
    {
        if(!m_accEnable)
        {
            return;
        }
        // Shake detection: each time the x tilt moves more than 0.3 from the stored baseline, the
        // baseline moves to the new reading and one step is counted. After 40 such steps the count
        // resets and one sieve shake runs, so 80 counted swings give two shakes.
        Vector3 tempAcc = Input.acceleration;
        if (m_accStep == 0)
        {
            if (Mathf.Abs(tempAcc.x - m_startAcc.x) > 0.3f)
            {
                m_startAcc = tempAcc;
                m_accCount++;
                if (m_accCount % 40 == 0)
                {
                    m_accCount = 0;
                    SieveFlour();
                }
            }
        }
    }

    protected override void OnEnd()
    {
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
    }

    /// <summary>
    /// Called when a dragged ingredient or tool reaches its target; the tag chooses the branch, and
    /// for mix tools a shared block at the end sets up MixMananger and the progress bar.
    /// </summary>
    void OnDragActionTrigger(SpriteDrag dragSprite, CollisionSpriteTool tool)
    {
        GameObject go = dragSprite.gameObject;
        int tag = go.GetComponent<BaseObject>().tag;
        Debug.Log("==========tag=="+tag);
        // Only one pour or crack may run at a time; a second drop during one is sent back to its
        // start without changing any counter.
        if(PourIngredient.isPouring || CrackEgg.isCracking)
        {
            dragSprite.BackPosition();
            return;
        }
        // Moves the object, and its Container's sprites if it has one, onto the Make layer for the
        // pour, undoing the Tool layer set in OnDragBegin.
        go.GetComponent<SpriteRenderer>().sortingLayerName = ESortingLayeNames.Make;
        Container container = go.GetComponent<Container>();
        if(container != null)
        {
            container.SetSortLayer(ESortingLayeNames.Make);
        }
        if (tag == (int)IngredientTag.eMilk)
        {
            // The particle is parented to the bottle's parent, not the bottle, so it does not
            // follow the bottle's tilt; onPouring places it at the trigger point instead.
            GameObject particle = GameObject.Instantiate(Resources.Load("Prefab/PourMilk") as GameObject) as GameObject;
            particle.transform.SetParent(go.transform.parent, false);
            particle.GetComponent<Particle2DSystem>().sortingLayerName = ESortingLayeNames.MakeFront;
            // onPouring adds a bowl layer and restarts the particles; onPourFinish stops them and
            // counts the pour. The third of milk, salt and powder in any order calls
            // FinishAddIngredient(0).
            go.GetComponent<PourIngredient>().onPouring = delegate ()
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pouring_juice);
                m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/milk2.png", m_bowMat, true, 3, Vector2.zero);
                particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
                particle.GetComponent<Particle2DSystem>().Play();
            };
            go.GetComponent<PourIngredient>().onPourFinish = delegate ()
            {
                particle.GetComponent<Particle2DSystem>().Stop();
                this.m_addCount++;
                if(m_addCount == 3)
                {
                    this.FinishAddIngredient(0);
                }
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_good);
            };
            // The pour only starts after the asset has loaded, in the callback, which also
            // switches the bottle's sprite url.
            ResManager.Instance.LoadAsset(new ResManager.Asset("Ingredient/milk1_1.png"), delegate (ResManager.Asset asset)
            {
                go.GetComponent<DynamicAsset>().url = "Ingredient/milk1_1.png";
                PourIngredient pour = go.GetComponent<PourIngredient>();
                pour.DoPourIngredient();
                
            });
        }else if(tag == (int)IngredientTag.eSalt)
        {
            GameObject particle = GameObject.Instantiate(Resources.Load("Prefab/PourSugar") as GameObject) as GameObject;
            // Unlike milk, the salt particle is a child of the shaker, with a local rotation of
            // minus rotateAngle, so it is turned opposite to that angle.
            particle.transform.SetParent(go.transform, false);
            particle.GetComponent<Particle2DSystem>().sortingLayerName = ESortingLayeNames.MakeFront;
            particle.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -go.GetComponent<PourIngredient>().rotateAngle));

            go.GetComponent<PourIngredient>().onPouring = delegate ()
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_salt_shaker);
                m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/salt1.png", m_bowMat, true, 3, Vector2.zero);
                particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
                particle.GetComponent<Particle2DSystem>().Play();
            };
            go.GetComponent<PourIngredient>().onPourFinish = delegate ()
            {
                particle.GetComponent<Particle2DSystem>().Stop();
                this.m_addCount++;
                if (m_addCount == 3)
                {
                    this.FinishAddIngredient(0);
                }
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great);
            };
            ResManager.Instance.LoadAsset(new ResManager.Asset("Ingredient/salt.png"), delegate (ResManager.Asset asset)
            {
                go.GetComponent<DynamicAsset>().url = "Ingredient/salt.png";
                PourIngredient pour = go.GetComponent<PourIngredient>();
                pour.DoPourIngredient();
            });
        }
        else if (tag == (int)IngredientTag.ePowder)
        {
            GameObject particle = GameObject.Instantiate(Resources.Load("Prefab/PourFlour") as GameObject) as GameObject;
            particle.transform.SetParent(go.transform.parent, false);
            particle.GetComponent<Particle2DSystem>().sortingLayerName = ESortingLayeNames.MakeFront;

            go.GetComponent<PourIngredient>().onPouring = delegate ()
            {
                particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
                particle.GetComponent<Particle2DSystem>().Play();
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pour_flour);
                // The powder adds the same bowl sprite as the sugar spoon.
                m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/sugar1.png", m_bowMat, true, 3, Vector2.zero);
            };
            go.GetComponent<PourIngredient>().onPourFinish = delegate ()
            {
                particle.GetComponent<Particle2DSystem>().Stop();
                this.m_addCount++;
                if (m_addCount == 3)
                {
                    this.FinishAddIngredient(0);
                }
            };
            ResManager.Instance.LoadAsset(new ResManager.Asset("Ingredient/powder0.png"), delegate (ResManager.Asset asset)
            {
                go.GetComponent<DynamicAsset>().url = "Ingredient/powder0.png";
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bottle_open);
                PourIngredient pour = go.GetComponent<PourIngredient>();
                pour.DoPourIngredient();
            });
        }else if(tag == (int)IngredientTag.eEgg)
        {
            // Eggs crack instead of pour; each of the three raises m_addCount once, through
            // onCrackFinish.
            go.GetComponent<DynamicAsset>().url = "Ingredient/egg.png";
            go.GetComponent<CrackEgg>().onCracking = delegate ()
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_egg_break);
            };
            go.GetComponent<CrackEgg>().onCrackFinish = delegate ()
            {
                // Each egg is added as one unlayered sprite whose x offset comes from that egg's
                // targetOffset, with y fixed at 0, so eggs sit side by side.
                m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/egg1.png", m_bowMat, false, 1, new Vector2(go.GetComponent<CrackEgg>().targetOffset.x, 0));
                this.m_addCount++;
                // 8 means all five second-stage items (three eggs, butter, sugar spoon) are done
                // on top of the first three; whichever finishes last calls FinishAddIngredient(1).
                if (m_addCount == 8)
                {
                    this.FinishAddIngredient(1);
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.GoodJob());
                }
            };
           go.GetComponent<CrackEgg>().DoCrackEgg();
        }else if(tag == (int)IngredientTag.eButter)
        {
            go.GetComponent<PourIngredient>().onPouring = delegate ()
            {
                this.m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/butter1.png", m_bowMat, true, 3, Vector2.zero);
                // Pours from the butter's own Container, captured from the container looked up at
                // the top of this method.
                container.PourFood(true, 2.5f);
            };
            go.GetComponent<PourIngredient>().onPourFinish = delegate ()
            {
                this.m_addCount++;
                if (m_addCount == 8)
                {
                    FinishAddIngredient(1);
                }
            };
            PourIngredient pour = go.GetComponent<PourIngredient>();
            pour.DoPourIngredient();
        }else if(tag == (int)IngredientTag.eSugarSpoon)
        {
            GameObject particle = GameObject.Instantiate(Resources.Load("Prefab/PourFlour") as GameObject) as GameObject;
            particle.transform.SetParent(go.transform.parent, false);
            particle.GetComponent<Particle2DSystem>().sortingLayerName = ESortingLayeNames.MakeFront;
            go.GetComponent<PourIngredient>().onPouring = delegate ()
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pour_flour);
                particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
                particle.GetComponent<Particle2DSystem>().Play();
                m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/sugar1.png", null, true, 1, Vector2.zero);
            };
            go.GetComponent<PourIngredient>().onPourFinish = delegate ()
            {
                // After its pour the spoon's sprite changes and the sugar source is hidden, so the
                // sugar stage ends after one pour.
                go.GetComponent<DynamicAsset>().url = "Ingredient/sugar_spoon1.png";
                m_sugar.GetComponent<UIEffect>().disAppear();
                particle.GetComponent<Particle2DSystem>().Stop();
                this.m_addCount++;
                if (m_addCount == 8)
                {
                    this.FinishAddIngredient(1);
                }
            };
            go.GetComponent<PourIngredient>().DoPourIngredient();
        }else if(tag == (int)IngredientTag.eFloorSpoon)
        {
            GameObject particle = GameObject.Instantiate(Resources.Load("Prefab/PourFlour") as GameObject) as GameObject;
            particle.transform.SetParent(go.transform.parent, false);
            particle.GetComponent<Particle2DSystem>().sortingLayerName = ESortingLayeNames.MakeFront;
           
            // Held in an array so the delegates below read the base value 8, the m_addCount the
            // flour stage starts at.
            int[] preStep = new int[] { 8 };
            go.GetComponent<PourIngredient>().onPouring = delegate ()
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pour_flour);
                particle.transform.position = go.GetComponent<PourIngredient>().triggle.transform.position;
                particle.GetComponent<Particle2DSystem>().Play();
                m_flourSpoon.GetComponent<Container>().PourFood(true, 2.5f);

                // Each scoop adds a sieve layer by scoop index: with m_addCount 8, 9 and 10 the
                // index is 0, 1, 2, giving sieve_flour4, 2 and 1. The first scoop also adds
                // sieve_flour5 below them.
                int[] flourArr = new int[] { 4, 2, 1 };
                if(m_addCount == preStep[0])
                {
                    m_sieve.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_flour5.png", null, true, 1, Vector2.zero);
                }
                Debug.Log("==============================m_addCount==="+m_addCount);
                m_sieve.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_flour" + flourArr[(m_addCount - preStep[0])] + ".png", null, true, 1, Vector2.zero);
            };
            go.GetComponent<PourIngredient>().onPourFinish = delegate ()
            {
                particle.GetComponent<Particle2DSystem>().Stop();
                this.m_addCount++;
                // At 11, three scoops are done: the flour and spoon are hidden and step 2 starts
                // the sieve. Otherwise the spoon goes back and, after its back-move time, gets a
                // new flour_spoon1 sprite for the next scoop.
                if (m_addCount >= preStep[0]+3)
                {
                    m_flour.GetComponent<UIEffect>().disAppear();
                    go.GetComponent<UIEffect>().disAppear();
                    this.FinishAddIngredient(2);
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_sieve_flour);

                }
                else
                {
                    go.GetComponent<SpriteDrag>().BackPosition();
                    Sequence sq = DOTween.Sequence();
                    sq.AppendInterval(go.GetComponent<SpriteDrag>().backDuring);
                    sq.AppendCallback(delegate ()
                    {
                        go.GetComponent<Container>().AddFood("Ingredient/flour_spoon1.png", null, false, 3);
                    });
                }
            };
            PourIngredient pour = go.GetComponent<PourIngredient>();
            pour.DoPourIngredient();
        }else if(tag == (int)IngredientTag.eSprinkle)
        {
            PourSprinkle();
        }
        else if (tag == (int)IngredientTag.eMixTollElectric)
        {
            // Picking one tool hides the other icon, turns on the real electric tool at an offset
            // above the bowl and hides the dragged icon.
            m_mixToolNormalIcon.GetComponent<UIEffect>().disAppear();
            m_mixToolElectric.SetActive(true);
            m_mixTool = m_mixToolElectric;
            
            m_mixTool.transform.position = m_bowl.transform.position + new Vector3(1, 3);
            go.GetComponent<UIEffect>().Restart();
            go.SetActive(false);
        }else if (tag == (int)IngredientTag.eMixToolNormal)
        {
            m_mixToolElectricIcon.GetComponent<UIEffect>().disAppear();
            m_mixToolNormal.SetActive(true);
            m_mixTool = m_mixToolNormal;
           
            m_mixTool.transform.position = m_bowl.transform.position + new Vector3(1, 1);
            go.GetComponent<UIEffect>().Restart();
            go.SetActive(false);
        }
        // Shared by both tools; it runs again for the second mix.
        if(tag == (int)IngredientTag.eMixToolNormal || tag == (int)IngredientTag.eMixTollElectric)
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great_choice, 0);

            m_mixTool.GetComponent<SpriteDrag>().enabled = true;
            // MixMananger is a singleton, so it is reset and set up again on every tool drop
            // before its callbacks are replaced.
            MixMananger.Instance.Reset();
            // The first mix uses speed 200 and sets the batter frame path; the second uses speed
            // 100 and keeps the path from before.
            if (m_mixCount == 0)
            {
                MixMananger.Instance.m_mixStartIndex = -1;
                MixMananger.Instance.m_mixNumbs = 4;
                MixMananger.Instance.m_mixSpeed = 200;

                MixMananger.Instance.m_mixRotateSpeed = 0;
                MixMananger.Instance.m_mixPath = "cake/batter/batter1_";
            }
            else
            {
                MixMananger.Instance.m_mixStartIndex = -1;
                MixMananger.Instance.m_mixNumbs = 4;
                MixMananger.Instance.m_mixSpeed = 100;

                MixMananger.Instance.m_mixRotateSpeed = 0;
            }
            MixMananger.Instance.m_mixture = m_bowl.GetComponent<Container>().foodRoot;
            MixMananger.Instance.m_material = this.m_bowMat;
            // Both mixes end in OnFinish, which uses m_mixCount to choose between showing
            // sprinkles and capturing the bowl.
            MixMananger.Instance.onMixFinishEvent = delegate ()
            {
                Debug.Log("========mix finished =======");
                OnFinish();


            };
            MixMananger.Instance.onMixCallbackEvent = delegate (int step)
            {
                if (step == 2)
                {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_keep_stir_smooth);
                }
                // In the second mix, each bowl sprite named food fades to a random alpha of 0.1 to
                // 0.7 over 0.25 to 0.45 seconds and turns to a random z angle from -30 to 29.
                if (m_mixCount == 1)
                {
                    foreach (Transform tran in m_bowl.GetComponent<Container>().foodRoot.transform)
                    {
                        if (tran.name == "food" )
                        {
                            tran.GetComponent<SpriteRenderer>().DOFade(UnityEngine.Random.Range(1, 8) * 0.1f, UnityEngine.Random.Range(5, 10) * 0.05f);
                            tran.DORotate(new Vector3(0, 0, UnityEngine.Random.Range(-30, 30)), UnityEngine.Random.Range(5, 10) * 0.05f);
                        }

                    }
                }
            };
            // The progress bar is reset and shown for each mix; OnToolHoverCollision fills it.
            m_progress.GetComponent<Progress>().Reset();
            m_progress.GetComponent<Progress>().m_type = Progress.ProgressType.Normal;
            m_progress.SetActive(true);
            m_progress.GetComponent<UIEffect>().show();
        }
    }

    //将对象保持在前面显示
    public void OnDragBegin(SpriteDrag go)
    {
        // While dragged, the object and its Container's sprites move to the Tool layer;
        // OnDragActionTrigger moves them to Make when dropped.
        go.GetComponent<SpriteRenderer>().sortingLayerName = ESortingLayeNames.Tool;
        Container container = go.GetComponent<Container>();
        if (container != null)
        {
            container.SetSortLayer(ESortingLayeNames.Tool);
        }
        int tag = go.GetComponent<BaseObject>().tag;
        if (tag == (int)IngredientTag.eSugarSpoon)
        {
            // flag marks the spoon's first pick-up, so the sugar sprite swap and the spoon fade
            // run only once. The scale reset runs on every drag.
            if (go.GetComponent<BaseObject>().flag == 0)
            {
                go.GetComponent<BaseObject>().flag = 1;
                m_sugar.GetComponent<DynamicAsset>().url = "Ingredient/sugar1.png";
                m_sugarSpoon.GetComponent<SpriteRenderer>().DOFade(1, 0.1f);
            }
            m_sugarSpoon.transform.localScale = Vector3.one;
        }
        else if (tag == (int)IngredientTag.eMixToolNormal || tag == (int)IngredientTag.eMixTollElectric)
        {
            // For mix tools a RewardManager on this object may refuse the drag: when Requeset
            // returns true the tool is sent back.
            RewardManager reward = gameObject.GetComponent<RewardManager>();
            if (reward != null)
            {
               bool result =  reward.Requeset(go.gameObject, go.GetComponent<BaseObject>().tag);
                Debug.Log("======request===" + result);
                if (result)
                {
                    go.GetComponent<SpriteDrag>().BackPosition();
                    return;
                }
            }
        }

    }

    public void OnDragEnd(SpriteDrag go)
    {
        // Stops the looping mix sound on any drag end, since hover-out may not fire when a drag
        // stops over the bowl.
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
    }

    /// <summary>
    /// Called while the picked tool hovers over the mix collider; each call moves the mix on once
    /// and restarts the looping sound.
    /// </summary>
    public void OnToolHoverCollision(Collider2D col, SpriteDrag drag)
    {
        AudioManager.Instance.PlayMusic(SoundConifgs.Sound_liquid_mix, 1, true);
        if(m_mixCount == 0)
        {
            MixMananger.Instance.DoMix(true);
        }else
        {
            MixMananger.Instance.DoMix();
        }
        // The full mix takes m_mixNumbs times m_mixSpeed counts. Example: 4 frames at speed 200
        // gives 800, so mixCurrentCount 200 shows 25 percent. The second mix at speed 100 fills
        // twice as fast.
        float time = MixMananger.Instance.m_mixNumbs * MixMananger.Instance.m_mixSpeed;
        m_progress.GetComponent<Progress>().UpdateManualPercent(100*MixMananger.Instance.mixCurrentCount/ time);
    }
    public void OnToolHoverOutCollision(Collider2D col, SpriteDrag drag)
    {
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
    }

    public void OnSpriteDragToolEnd(SpriteDrag drag)
    {
        Debug.Log("========OnSpriteDragToolEnd =======");
        GameObject go = drag.gameObject;
        int tag = go.GetComponent<BaseObject>().tag;
        // Only the electric tool has the Agitator stick animation to stop.
        if (tag == (int)IngredientTag.eMixTollElectric)
        {
            m_mixTool.GetComponent<Agitator>().StopStickAnimation();
        }
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
    }

    /// <summary>
    /// Tap path for a sieve shake; Update is the tilt path to the same method.
    /// </summary>
    public void OnSieveClick()
    {
        SieveFlour();
    }

    void SieveFlour()
    {
        // Touch and tilt input are both off while the 2 second shake runs, so another tap or tilt
        // cannot start a second shake; the callback turns them on again.
        GuideManager.Instance.RemoveAllGuides();
        m_sieve.GetComponent<SpriteTouch>().enabled = false;
        m_accEnable = false;
        AudioManager.Instance.PlayMusic(SoundConifgs.Sound_shake, 1, true);
        m_sieve.GetComponent<SpriteTouch>().enabled = false;
        // The sieve loses its top layer each shake while the bowl gains one. With m_sieveCount 0,
        // 1, 2 the index 2 minus count is 2, 1, 0, so the bowl gets sieve_flour1, 2, then 4.
        m_sieve.GetComponent<Container>().PourFoodLastLayer(1.6f);
        int[] flourArr = new int[] { 4, 2, 1 };
        m_bowl.GetComponent<Container>().AddFood("Ingredient/inbowl/sieve_flour" + flourArr[2 - m_sieveCount] + ".png", null, true, 1, Vector2.zero);
        m_sieve.GetComponent<FlourFall>().ShowAnimation();
        Sequence sequence = DOTween.Sequence();
        sequence.Append(m_sieve.transform.DOShakePosition(2, 0.5f, 5, 0, false, true));
        sequence.AppendCallback(delegate ()
        {
            m_sieveCount++;

            m_sieve.GetComponent<FlourFall>().StopAnimation();

            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_shake);
            // After the third shake the sieve is hidden and step 3 brings in the mix tools; before
            // that the shake hint and both inputs return.
            if (m_sieveCount >= 3)
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_good_job);
                m_sieve.GetComponent<UIEffect>().disAppear();
                FinishAddIngredient(3);
            }
            else
            {
                GuideManager.Instance.ShowGuideDisplay("shake", m_sieve.transform.position + new Vector3(0, 1));
                m_sieve.GetComponent<SpriteTouch>().enabled = true;
                m_accEnable = true;
            }
        });
    }

    /// <summary>
    /// Runs when the sprinkle bottle is dropped on the bowl after the first mix.
    /// </summary>
    void PourSprinkle()
    {
        m_accEnable = false;
        GuideManager.Instance.RemoveAllGuides();
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bottle_open);
        m_sprinkleBottle.GetComponent<DynamicAsset>().url = "cake/sprinkle/sprinkle1.png";
        List<GameObject> particleList = new List<GameObject>();
        GameObject particleTmp = Resources.Load("Prefab/Sprinkle") as GameObject;

        // Seven particle systems, one per sprinkle texture numbered 1 to 7, so every color falls
        // at once.
        for (int i = 0; i < 7; i++)
        {
            GameObject particle = GameObject.Instantiate(particleTmp) as GameObject;
            particleList.Add(particle);
            particle.GetComponent<Particle2DSystem>().configValues.texture = Resources.Load("Texture/sprinkle_particle" + (i + 1)) as Texture;
            particle.transform.SetParent(m_sprinkleBottle.transform.parent, false);
            particle.GetComponent<Particle2DSystem>().sortingLayerName = ESortingLayeNames.MakeFront;
        }
        m_sprinkleBottle.GetComponent<PourIngredient>().onPouring = delegate ()
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_shake_sprinkles);
            foreach (var particle in particleList)
            {
                particle.transform.position = m_sprinkleBottle.GetComponent<PourIngredient>().triggle.transform.position;
                particle.GetComponent<Particle2DSystem>().Play();
            }
            // Each pour adds 50 sprinkle sprites cycling through the seven images, each at a
            // random offset with x from -1 to 0.99 and y from -0.7 to 0.69 around the bowl.
            for (int i = 0; i < 50; i++)
            {
                m_bowl.GetComponent<Container>().AddFood("cake/sprinkle/sprinkle_particle" + (i % 7 + 1) + ".png", m_bowMat, true, 3, new Vector3(Random.Range(-100, 100) * 0.01f, Random.Range(-70, 70) * 0.01f));
            }
        };
        m_sprinkleBottle.GetComponent<PourIngredient>().onPourFinish = delegate ()
        {
            foreach (var particle in particleList)
            {
                particle.GetComponent<Particle2DSystem>().Stop();
            }
            // The sprinkles have no counter; one pour goes straight to step 4.
            FinishAddIngredient(4);
        };
        PourIngredient pour = m_sprinkleBottle.GetComponent<PourIngredient>();
        pour.DoPourIngredient();
    }

    /// <summary>
    /// Moves the scene to the next stage: 0 shows eggs, sugar and butter; 1 shows flour and sieve;
    /// 2 starts sieve shaking; 3 shows the mix tools; 4 sets up the second mix.
    /// </summary>
    void FinishAddIngredient(int step)
    {

        if (step == 0)
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0);
            m_egg0.SetActive(true);
            m_egg1.SetActive(true);
            m_egg2.SetActive(true);
            m_sugar.SetActive(true);
            m_sugarSpoon.SetActive(true);
            m_butter.SetActive(true);
        }
        else if (step == 1)
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0);
            m_flour.SetActive(true);
            m_flourSpoon.SetActive(true);
            m_sieve.SetActive(true);
            // The sieve is shown but not tappable until the flour scoops are done and step 2
            // enables it.
            m_sieve.GetComponent<SpriteTouch>().enabled = false;
        }
        else if (step == 2)
        {
        
               GuideManager.Instance.ShowGuideDisplay("shake", m_sieve.transform.position + new Vector3(0, 1));
                m_sieve.GetComponent<SpriteTouch>().enabled = true;
                m_accEnable = true;

        }
        else if (step == 3)
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide, 0);
            ShowMixTool();


        }
        else if(step == 4)
        {
            // Step 4 shows the icons again but does not call ShowMixTool, so it uses the handlers
            // that step 3 already subscribed.
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_try_automatic_mixer , 0);
            m_mixCollider.SetActive(true);
            m_mixToolElectricIcon.SetActive(true);
            m_mixToolNormalIcon.SetActive(true);
            m_mixToolElectricIcon.GetComponent<UIEffect>().show();
            m_mixToolNormalIcon.GetComponent<UIEffect>().show();

            // Switches the scene to the second mix and reopens OnFinish, which the first mix
            // locked.
            m_mixCount = 1;
            finished = false;
        }
    }

    void ShowMixTool()
    {
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_try_automatic_mixer, 0.5f);
        m_mixCollider.SetActive(true);
        m_mixToolElectricIcon.SetActive(true);
        m_mixToolNormalIcon.SetActive(true);
        // The icons cannot be dragged until their show animation ends; the OnShowEnd handlers then
        // enable them.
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

        // The icons get the same drop and drag handlers as the ingredients, since Start did not
        // wire them.
        m_mixToolElectricIcon.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = new CollisionSpriteTool.DragActionTrigger(OnDragActionTrigger);
        m_mixToolNormalIcon.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = new CollisionSpriteTool.DragActionTrigger(OnDragActionTrigger);

        m_mixToolElectricIcon.GetComponent<SpriteDrag>().OnBeginDragAction += this.OnDragBegin;
        m_mixToolElectricIcon.GetComponent<SpriteDrag>().OnEndDragAction += this.OnDragEnd;
        m_mixToolNormalIcon.GetComponent<SpriteDrag>().OnBeginDragAction += this.OnDragBegin;
        m_mixToolNormalIcon.GetComponent<SpriteDrag>().OnEndDragAction += this.OnDragEnd;

        // The hover handlers go on the real tools, not the icons. They are added with +=, so they
        // are subscribed once, here at step 3.
        CollisionSpriteTool MixToolElectricColl = this.m_mixToolElectric.GetComponent<CollisionSpriteTool>();
        MixToolElectricColl.m_onHoverCollisions += this.OnToolHoverCollision;
        MixToolElectricColl.m_onHoverOutCollisions += this.OnToolHoverOutCollision;
        m_mixToolElectric.GetComponent<SpriteDrag>().OnEndDragAction += OnSpriteDragToolEnd;


        CollisionSpriteTool MixToolNormalColl = this.m_mixToolNormal.GetComponent<CollisionSpriteTool>();
        MixToolNormalColl.m_onHoverCollisions += this.OnToolHoverCollision;
        MixToolNormalColl.m_onHoverOutCollisions += this.OnToolHoverOutCollision;
        m_mixToolNormal.GetComponent<SpriteDrag>().OnEndDragAction += OnSpriteDragToolEnd;
    }

    void OnFinish()
    {
        if (finished)
        {
            return;
        }
        finished = true;
        // After the first mix the sprinkle bottle appears; after the second the bowl is captured
        // and the layer moves to its next step.
        if (m_mixCount == 0)
        {
            m_sprinkleBottle.SetActive(true);
        }
        else
        {
            m_capture.SetCaptureList(m_bowl.GetComponent<Container>().foodRoot.transform);
      
            // The capture box is the bowl's collider size centered on its position. Example: size
            // 4 by 3 at the origin gives top-left (-2, 1.5) and bottom-right (2, -1.5).
            Vector2 size = m_bowl.GetComponent<BoxCollider2D>().size;
            m_capture.SetLefTopPosition(m_bowl.transform.position + new Vector3(-size.x / 2 , (size.y / 2) ));
            m_capture.SetRightBottomPosition(m_bowl.transform.position + new Vector3( (size.x / 2), -size.y / 2 ));
            m_capture.Capture();
            this.OnNextStep(1  , -1);
        }

        // Runs after both mixes: stops the sound, locks and hides the used tool and hides the
        // progress bar.
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
        m_mixTool.GetComponent<SpriteDrag>().enabled = false;
        m_mixTool.GetComponent<UIEffect>().disAppear();
        m_progress.GetComponent<UIEffect>().disAppear();
    }
}
