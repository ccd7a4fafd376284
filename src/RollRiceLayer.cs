/*
 * Runs the rice-mold step in two phases over the pans in m_pans. In the filling phase, the spoon
 * moves back and forth between a bowl and the current pan, driven by hover callbacks and a flag on
 * the spoon. Each pan receives m_moldAddTotal scoops before the next pan slides to the centre, and
 * m_finishCount counts filled pans upward. FinishAddRice then activates the press tool. In the
 * pressing phase, each pan takes three presses while m_finishCount counts back down, so the pans
 * are visited from last to first. The multi-flavor variant (m_flavorIndex 2) uses several bowls,
 * records the flavor chosen for each scoop in GameDatas, and masks each scoop with its own
 * material.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using CookBurgerClass;

public class RollRiceLayer : BaseLayer
{
    public GameObject[] m_pans;
    public GameObject m_riceBowls;
    /// <summary>
    /// In the multi-flavor variant, this is overwritten with whichever bowl the spoon last hovered,
    /// and later code reads the chosen bowl through it.
    /// </summary>
    public GameObject m_riceBowl;
    public GameObject m_spoon;
    public GameObject m_tool;
    /// <summary>
    /// The pan currently centred and targeted by the spoon or tool. It starts at m_pans[0] and is
    /// advanced by both phases.
    /// </summary>
    GameObject m_pan;

    /// <summary>
    /// Filled only for the multi-flavor variant. It is indexed by m_addCount, so it needs at least
    /// m_moldAddTotal (3) entries.
    /// </summary>
    List<Material> m_riceMatList = new List<Material>();

    int m_moveCount = 0;

    /// <summary>
    /// Counts the work done on the current pan: scoops in the filling phase, presses in the
    /// pressing phase. It resets to 0 at each pan change and in FinishAddRice.
    /// </summary>
    int m_addCount = 0;

    /// <summary>
    /// Rises from 0 to m_pans.Length while filling, then falls back to 0 while pressing. It also
    /// selects the GameDatas slot and the next pan.
    /// </summary>
    int m_finishCount = 0;

    int m_flavorIndex;

    int m_moldAddTotal = 2;
    protected override void Start ()
	{
		base.Start ();

        m_moveCount = 0;

        // Example: a global flavor index of 7 gives 2, the multi-flavor variant, while 5 gives 0,
        // which also selects the OnNextStep arguments at the end.
        m_flavorIndex = GameDatas.Instance.m_flavorIndex - 5;

        if(m_flavorIndex == 2)
        {
            //最后一个口味米饭
            m_moldAddTotal = 3;
            // A soda visit leaves a 4-entry array here (AddCreamLayer), so each mold gets its three slots anew.
            GameDatas.Instance.m_flavorsIndex = new int[m_pans.Length * 3];
            // Loads RiceMask0, RiceMask1 and RiceMask2, one for each scoop position in a pan.
            for (int i = 0; i < 3; i++) {
                m_riceMatList.Add(Resources.Load("Material/RiceMask"+i) as Material);
            }
        }

        m_pan = m_pans[0];

        for(int i=0;i<m_pans.Length;i++)
        {
            GameObject go = m_pans[i];
            // Asset folders are numbered from 1, so m_flavorIndex 0 reads from rice1.
            go.GetComponent<DynamicAsset>().url = "burger/make/rice"+(m_flavorIndex+1)+"/container.png";
            go.GetComponent<Container>().AddOther("burger/make/rice"+(m_flavorIndex+1)+"/plasticwrap.png","Plastic",2,Vector3.zero);
        }

		m_spoon.GetComponent<SpriteDrag> ().enabled = true;

		m_spoon.GetComponent<SpriteDrag> ().OnBeginDragAction += OnDragBegin;

		m_spoon.GetComponent<SpriteDrag> ().OnEndDragAction += OnDragEnd;

        m_spoon.GetComponent<CollisionSpriteTool>().m_onHoverCollisions += OnHoverCollisions;

        m_spoon.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions += OnHoverOutCollisions;

        // Dragging starts disabled. The show-end handler below enables it and shows a guide toward
        // whatever pan is current at that moment.
        m_tool.GetComponent<SpriteDrag> ().enabled = false;
        m_tool.GetComponent<SpriteDrag> ().OnBeginDragAction += OnDragBegin;
        m_tool.GetComponent<SpriteDrag> ().OnEndDragAction += OnDragEnd;
        m_tool.GetComponent<CollisionSpriteTool> ().DragActionTriggerEvent += OnDragActionTrigger;
        m_tool.GetComponent<UIEffect> ().OnShowEnd += () => {
            m_tool.GetComponent<SpriteDrag> ().enabled = true;

            GuideManager.Instance.ShowGuideMove(m_tool.transform.position,m_pan.transform.position,true,0);
        };

		if (m_flavorIndex == 2) {
            m_riceBowls.GetComponent<UIEffect> ().OnShowEnd += () => {
                GuideManager.Instance.ShowGuideMove (m_spoon.transform.position, m_riceBowls.transform.position, true);
            };
            // The spoon only reacts to colliders under this container, so the container is
            // switched between the bowl or bowls and the pan as the spoon's state changes.
            m_spoon.GetComponent<CollisionSpriteTool>().collidersContainer = m_riceBowls.transform;
            m_spoon.GetComponent<CollisionSpriteTool>().updateContainer();
        }
        else {
            m_riceBowl.GetComponent<UIEffect> ().OnShowEnd += () => {
                GuideManager.Instance.ShowGuideMove (m_spoon.transform.position, m_riceBowl.transform.position, true);
            };
            m_spoon.GetComponent<CollisionSpriteTool>().collidersContainer = m_riceBowl.transform;
            m_spoon.GetComponent<CollisionSpriteTool>().updateContainer();
        }

        // After 2 s the other pans fade out, and the first pan slides to x 0 at 1.2 scale over 0.5
        // s. Only then do the spoon and the bowl or bowls appear.
        Sequence sequence = DOTween.Sequence ();

        sequence.AppendInterval (2);
        
        sequence.AppendCallback (() => {
            for(int i=1;i<m_pans.Length;i++)
            {
                GameObject go = m_pans[i];
                go.GetComponent<UIEffect> ().disAppear (true);
            }


        });
        sequence.Append(m_pan.transform.DOMoveX(0,.5f));
        sequence.Join(m_pan.transform.DOScale(Vector3.one*1.2f,.5f));

        sequence.AppendCallback (() => {
            m_spoon.SetActive (true);
			if (m_flavorIndex == 2) {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_so_many_flavors);
                m_riceBowls.SetActive (true);
			} else {
                m_riceBowl.SetActive (true);
			}

			
        });

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);
    }

    void Update()
    {
        
    }

    public void OnDragBegin (SpriteDrag go)
	{
		// Shared by the spoon and the tool. It raises the dragged object to the Tool layer and
		// resets its rotation to zero over 0.3 s.
		go.GetComponent<SortLayerManager> ().SetSortLayer ("Tool");
        go.transform.DOLocalRotate(Vector3.zero, .3f);
    }

	public void OnDragEnd (SpriteDrag go)
	{
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
	}

    public void OnHoverCollisions(Collider2D col,SpriteDrag drag)
    {
        GameObject go = drag.gameObject;
        GuideManager.Instance.RemoveAllGuides();
        // Only the spoon is handled here. Its BaseObject flag acts as a small state machine: 0
        // means empty and heading for a bowl, 1 means loaded and heading for the pan, and -1 means
        // mid-animation. Neither branch matches -1, so hovers during a tween are ignored.
        if (m_spoon == go)
        {
            int flag = go.GetComponent<BaseObject>().flag;

            // Dragging is cut for the whole tween and restored only in the final callback, so the
            // spoon cannot be moved while it scoops or pours.
            drag.enabled = false;
            drag.canDrag = false;

            if (flag == 0)
            {
                go.GetComponent<BaseObject>().flag = -1;
                Sequence sequence = DG.Tweening.DOTween.Sequence();
                if (m_flavorIndex == 2)
                {
                    // With several bowls, the hovered bowl becomes m_riceBowl, so both the image
                    // swap here and the pour in the loaded branch use the chosen flavor.
                    m_riceBowl = col.gameObject;
                }

                sequence.Append(go.transform.DOMove(m_riceBowl.transform.position+new Vector3(0.5f,1,0), .3f));
                sequence.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 40), .3f));
                sequence.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 30), .3f));
                sequence.AppendCallback(() => {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_drag_corn);
                    if (m_flavorIndex == 2)
                    {
                        int tag = col.gameObject.GetComponent<BaseObject>().tag;
                        // Slots are laid out three per pan. For example, the second pan
                        // (m_finishCount 1) on its third scoop (m_addCount 2) writes index 5,
                        // inside the m_pans.Length * 3 array created in Start.
                        GameDatas.Instance.m_flavorsIndex[m_finishCount*3+m_addCount] = tag;
                        m_spoon.transform.Find("Rice").GetComponent<DynamicAsset>().url = "burger/make/ingredient/spoon_rice"+(tag+1)+".png";
                        m_riceBowl.transform.Find("Rice").GetComponent<DynamicAsset>().url = "burger/make/ingredient/after"+(tag+1)+".png";
                    }
                   go.transform.Find("Rice").GetComponent<SpriteRenderer>().enabled = true;
                   m_riceBowl.transform.Find("Rice").GetComponent<SpriteRenderer>().enabled = true;
                });

                sequence.Append(go.transform.DOLocalRotate(Vector3.zero, .3f));
                sequence.AppendCallback(() => {
                    GuideManager.Instance.ShowGuideMove(go.transform.position, m_pan.transform.position, true);
                    // Collisions are retargeted to the pan before flag becomes 1, so the next
                    // hover takes the pour branch.
                    go.GetComponent<CollisionSpriteTool>().collidersContainer = m_pan.transform;
                    go.GetComponent<CollisionSpriteTool>().updateContainer();
                    go.GetComponent<BaseObject>().flag = 1;
                    drag.enabled = true;
                    drag.canDrag = true;
                });
            }
            else if (flag == 1)
            {
                go.GetComponent<BaseObject>().flag = -1;
                Sequence sequence = DOTween.Sequence();

                sequence.Append(go.transform.DOMove(m_pan.transform.position + new Vector3(1, 2.3f, 0), .3f));
                sequence.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 30), .3f));
                sequence.AppendCallback(() => {
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bread_fall);
                    if (m_flavorIndex == 2)
                    {
                        // Each scoop uses the mask material for its position and a fixed vertical
                        // offset, and its image is chosen by the bowl's tag, so one pan can show
                        // up to three flavors.
                        m_pan.GetComponent<Container>().AddFood("burger/make/rice" + (m_flavorIndex + 1) +"/rice"+(m_riceBowl.GetComponent<BaseObject>().tag+1)+".png",m_riceMatList[m_addCount],false,0,new Vector2(0,0.33f));    
                    }
        			else
                    {
                        m_pan.GetComponent<Container>().AddFood("burger/make/rice" + (m_flavorIndex + 1) +"/scoop"+(m_addCount+1)+".png",null,false,3);
                    }
                    go.transform.Find("Rice").GetComponent<SpriteRenderer>().enabled = false;
                });

                sequence.Append(go.transform.DOLocalRotate(Vector3.zero, .3f));
                sequence.AppendCallback(() => {
                    m_addCount++;
                    // Example with two pans and two scoops each: scoops one and two fill pans[0],
                    // then pans[1] slides in. After scoop four, m_finishCount is 2, FinishAddRice
                    // runs, and the check below hides the spoon and bowls.
                    if (m_addCount == m_moldAddTotal)
                    {
                        m_finishCount++;
                        m_addCount = 0;
                        if (m_finishCount < m_pans.Length)
                        {
                            m_pan.GetComponent<UIEffect>().disAppear(true);
                            m_pan = m_pans[m_finishCount];
                            Sequence seq = DOTween.Sequence();
                            seq.Append(m_pan.transform.DOMoveX(0, .5f));
                            seq.Join(m_pan.transform.DOScale(Vector3.one*1.2f,.5f));
                            
                        }
                        else
                        {
                            FinishAddRice();
                        }

                    }
                        
                    // When every pan is filled, the spoon is hidden and left at flag -1 with
                    // dragging off. Otherwise its collisions return to the bowl or bowls, it is
                    // shown again, and after 0.6 s it is rearmed at flag 0.
                    if(m_finishCount == m_pans.Length)
                    {
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.GoodJob());
                        if (m_flavorIndex == 2)
                        {
                            m_riceBowls.GetComponent<UIEffect>().disAppear(true);
                        }
                        else
                        {
                            m_riceBowl.GetComponent<UIEffect>().disAppear(true);
                        }
                        go.GetComponent<UIEffect>().disAppear(true);

                    }
                    else
                    {
                        if (m_flavorIndex == 2)
                        {
                            go.GetComponent<CollisionSpriteTool>().collidersContainer = m_riceBowls.transform;
                            go.GetComponent<CollisionSpriteTool>().updateContainer();
                        }
                        else
                        {
                            go.GetComponent<CollisionSpriteTool>().collidersContainer = m_riceBowl.transform;
                            go.GetComponent<CollisionSpriteTool>().updateContainer();
                        }
                        go.GetComponent<UIEffect> ().show();
                        Sequence sequence1 = DOTween.Sequence();
                        sequence1.AppendInterval(0.6f);
                        sequence1.AppendCallback(() => {
                            drag.enabled = true;
                            drag.canDrag = true;
                            go.GetComponent<BaseObject>().flag = 0;
                        });
                    }

                });
            }
                
        }
    }


    public void OnHoverOutCollisions(Collider2D col,SpriteDrag drag)
    {
    }

    public void OnDragActionTrigger(SpriteDrag drag,CollisionSpriteTool tool)
    {
        GameObject go = drag.gameObject;

        GuideManager.Instance.RemoveAllGuides();
        // Only the press tool is handled here. Each trigger plays one press of four down-up
        // bounces above the current pan.
        if (m_tool == go)
        {
            Sequence sequence = DOTween.Sequence ();


            sequence.Append (go.transform.DOMove (m_pan.transform.position + new Vector3 (0, 2.3f, 0), 0.3f));

            sequence.Append (go.transform.DOMove (m_pan.transform.position + new Vector3 (0, 1.5f, 0), 0.1f));
            sequence.Append (go.transform.DOMove (m_pan.transform.position + new Vector3 (0, 2f, 0), 0.1f));

            

            sequence.AppendCallback (() => {
                if (m_flavorIndex == 2) {
                    // Multi-flavor pans tilt the food mask about the X axis by 10, 20, then 30
                    // degrees over the three presses. Other pans pour and add the control image
                    // numbered by press.
                    m_pan.GetComponent<Container> ().foodMask.transform.DOLocalRotate(new Vector3(10*(m_addCount+1),0,0),0.5f);
                } else {
                    m_pan.GetComponent<Container> ().PourFood (true, 0.6f);
                    m_pan.GetComponent<Container> ().AddFood("burger/make/rice" + (m_flavorIndex + 1) + "/control" + (m_addCount + 1) + ".png",null, true, 0.5f);
                }
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_punch);
            });


            sequence.Append (go.transform.DOMove (m_pan.transform.position + new Vector3 (0, 1.5f, 0), 0.1f));
            sequence.Append (go.transform.DOMove (m_pan.transform.position + new Vector3 (0, 2f, 0), 0.1f));
            sequence.Append (go.transform.DOMove (m_pan.transform.position + new Vector3 (0, 1.5f, 0), 0.1f));
            sequence.Append (go.transform.DOMove (m_pan.transform.position + new Vector3 (0, 2f, 0), 0.1f));

            sequence.Append (go.transform.DOMove (m_pan.transform.position + new Vector3 (0.5f, 2.5f, 0), 0.3f));

			sequence.AppendCallback (() => {
                m_addCount++;
                // Three presses finish a pan, and m_finishCount then counts down from
                // m_pans.Length.
                if (m_addCount == 3)
                {
                    m_addCount = 0;
                    
                    m_finishCount--;
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.GoodJob());
                    if (m_finishCount > 0)
                    {
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_magic_effect);
                        // The particle object is looked up by name under the parent and created
                        // from the prefab only when it is not found, so later pans reuse it.
                        Transform trans = transform.parent.Find("FinishParticle");
                        GameObject finish;
                        if (trans)
                        {
                            finish = trans.gameObject;
                        }
                        else
                        {
                            finish = (Resources.Load("Prefab/Finish") as GameObject);
                            finish = Instantiate(finish);
                            finish.transform.SetParent(transform.parent);
                            finish.name = "FinishParticle";
                        }
                        finish.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
                        finish.GetComponent<Particle2DSystem>().Play();
                        
                        

                        m_pan.GetComponent<UIEffect>().disAppear(true);
                        // Pressing walks backward. With three pans, filling ends on pans[2] with
                        // m_finishCount 3. After its presses the count is 2 and pans[1] comes in,
                        // then pans[0]. When the count reaches 0, the tool is hidden and
                        // OnNextStep is called.
                        m_pan = m_pans[m_finishCount-1];

                        Sequence seq = DOTween.Sequence ();
                        seq.AppendInterval(1.0f);
                        seq.Append(m_pan.transform.DOMoveX(0,0.5f));
                        seq.Join(m_pan.transform.DOScale(Vector3.one*1.2f,.5f));
                        // The tool's collisions move to the new pan at once, while the pan itself
                        // arrives after a 1 s wait plus a 0.5 s slide.
                        m_tool.GetComponent<CollisionSpriteTool>().collidersContainer = m_pan.transform;
                        m_tool.GetComponent<CollisionSpriteTool>().updateContainer();
                    }
                    else
                    {
                        go.GetComponent<UIEffect>().disAppear(true);

                        if (m_flavorIndex == 0)
                        {
                            OnNextStep(3, -1);
                        }
                        else
                            OnNextStep(3, 7);
                    }
                    
                }
                if (m_finishCount >= 0)
                {
                    drag.enabled = true;
                    drag.canDrag = true;
                }
            });
        }
    }

    /// <summary>
    /// 添加材料完成，显示铲子
    /// </summary>
    public void FinishAddRice()
    {
        // Clears the scoop count so pressing starts at press one. m_pan is still the last filled
        // pan, so pressing begins there.
        m_addCount = 0;

        m_tool.GetComponent<CollisionSpriteTool> ().collidersContainer = m_pan.transform;
        m_tool.GetComponent<CollisionSpriteTool> ().updateContainer ();
        m_tool.SetActive (true);

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);
    }
}
