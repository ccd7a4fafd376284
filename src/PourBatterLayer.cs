/*
 * Runs a two-part cooking step: the player greases a pan with one of two butter tools, then drags
 * a bowl to pour batter into it. Start wires the drag and hover callbacks and loads the butter
 * mask into the pan's painter. OnDragBegin records the active tool in m_curButter, and the hover
 * callbacks paint through it. Each tool's BaseObject.flag tracks its state: 0 untouched, 1 held, 2
 * painting. Past 80% coverage the bowl is shown, and the bowl's drag trigger pours and advances
 * the step.
 */
using DG.Tweening;
using UnityEngine;

[XLua.LuaCallCSharp]
public class PourBatterLayer : BaseLayer
{

    public GameObject m_butterSpray;          //涂抹工具
    public GameObject m_ButterPlate;
    public GameObject m_Butter;
    public GameObject m_bowl;
    public GameObject m_pan;
    public GameObject m_butterPan;
    public GameObject m_sprinkle;
    /// <summary>
    /// Tool grabbed most recently, set by OnDragBegin. The hover callbacks read this instead of
    /// their drag argument, so a tool must be grabbed before any hover arrives.
    /// </summary>
    private GameObject m_curButter;
    [System.NonSerialized] public Material m_bowlMat;



    protected override void Start()
    {
        base.Start();

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_slide_sight);
        // The bowl's trigger starts the pour, and the bowl is activated and shown only once
        // greasing completes.
        m_bowl.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent += new CollisionSpriteTool.DragActionTrigger(OnDragActionTrigger);
        m_bowl.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
        m_bowl.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

        //碰撞初始化
        m_Butter.GetComponent<CollisionSpriteTool>().m_onHoverCollisions = OnToolHoverCollision;
        m_Butter.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions = OnToolHoverOutCollision;
        m_Butter.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
        m_Butter.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

        m_butterSpray.GetComponent<CollisionSpriteTool>().m_onHoverCollisions = OnToolHoverCollision;
        m_butterSpray.GetComponent<CollisionSpriteTool>().m_onHoverOutCollisions = OnToolHoverOutCollision;
        m_butterSpray.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
        m_butterSpray.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;


        // Init runs only inside the load callback, after the butter texture has been set as the
        // painter's source.
        ResManager.Instance.LoadAsset(new ResManager.Asset("cake/mod/mod_butter.png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), (ResManager.Asset asset) =>
        {
            m_butterPan.GetComponent<RenderTexturePainter>().sourceTexture = asset.sprite.texture;
            m_butterPan.GetComponent<RenderTexturePainter>().Init();
        });

        // Parenting the sprinkle under the bowl's food root makes it follow the bowl's transform.
        m_sprinkle.transform.SetParent(m_bowl.GetComponent<Container>().foodRoot.transform);
    }

    void Update()
    {

    }

    public void OnDragBegin(SpriteDrag go)
    {
        // Only the two butter tools change state here. The bowl also passes through and only gets
        // the sort layer change below.
        if (go.gameObject == m_Butter || go.gameObject == m_butterSpray)
        {
            m_curButter = go.gameObject;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice());
            int flag = go.GetComponent<BaseObject>().flag;
            // A flag of 0 means the tool was never picked up. The first grab sets it to 1 and, for
            // the spray, swaps its sprite and plays the bottle-open sound.
            if (flag == 0)
            {
                go.GetComponent<BaseObject>().flag = 1;
                if (go.gameObject == m_butterSpray)
                {
                    go.GetComponent<DynamicAsset>().url = "Ingredient/butter_spray1.png";
                    AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_bottle_open);
                }
            }
        }
        // Every dragged object, the bowl included, is moved to the Tool sort layer.
        go.GetComponent<SortLayerManager>().SetSortLayer("Tool");
    }
    public void OnDragEnd(SpriteDrag drag)
    {
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_liquid_mix);
        var go = drag.gameObject;
        if (go == m_butterSpray || go == m_Butter)
        {
            // Releasing a butter tool drops it back to state 1 and restores its idle look, so the
            // next hover over the pan goes through the 1-to-2 switch again.
            go.GetComponent<BaseObject>().flag = 1;
            if (go == m_Butter)
            {
                go.GetComponent<DynamicAsset>().url = "Ingredient/butter0.png";
            }
            else if (go == m_butterSpray)
            {
                AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_butter_spray);
                go.GetComponent<DynamicAsset>().url = "Ingredient/butter_spray1.png";
                Transform spray = m_butterSpray.transform.Find("Spray");
                if (spray)
                {
                    spray.gameObject.SetActive(false);
                }
                go.transform.DOLocalRotate(Vector3.zero, 0.3f);
            }
            // The painter and the coverage checker are fed the same points and ended together,
            // which keeps them in step.
            m_butterPan.GetComponent<RenderTexturePainter>().EndDraw();
            m_butterPan.GetComponent<PaintCompleteChecker>().EndDraw();
        }
    }

    public void OnToolHoverCollision(Collider2D col, SpriteDrag drag)
    {
        // The tool grabbed most recently does the painting, whichever drag raised the collision.
        var go = m_curButter;
        int flag = go.GetComponent<BaseObject>().flag;
        // The first contact with the pan moves the tool from 1 to 2 and commits to it. The other
        // tool's drag is disabled, and the spray, or for the spray the butter plate, is hidden.
        if (flag == 1)
        {
            go.GetComponent<BaseObject>().flag = 2;
            if (go == m_Butter)
            {
                m_butterSpray.GetComponent<SpriteDrag>().enabled = false;
                m_butterSpray.GetComponent<UIEffect>().disAppear();
            }
            else if (go == m_butterSpray)
            {
                AudioManager.Instance.PlayMusic(SoundConifgs.Sound_butter_spray, 1, true);
                m_Butter.GetComponent<SpriteDrag>().enabled = false;
                m_ButterPlate.GetComponent<UIEffect>().disAppear();
            }
            if (go == m_Butter)
            {
                go.GetComponent<DynamicAsset>().url = "Ingredient/butter2.png";
            }
            else if (go == m_butterSpray)
            {
                go.GetComponent<DynamicAsset>().url = "Ingredient/butter_spray2.png";
                Transform spray = m_butterSpray.transform.Find("Spray");
                if (spray)
                {
                    spray.gameObject.SetActive(true);
                }
                go.transform.DOLocalRotate(new Vector3(0, 0, 30), 0.3f);
            }
        }
        // The local flag still holds the value read on entry, so nothing is painted on the call
        // that switches 1 to 2. Painting starts with the next hover callback.
        if (flag == 2)
        {
            // The tool's trigger point is converted to screen space, since both painter and
            // checker take screen coordinates.
            var screenPos = Camera.main.WorldToScreenPoint(go.GetComponent<SpriteDrag>().triggerPos.transform.position);
            m_butterPan.GetComponent<RenderTexturePainter>().Drawing(screenPos);
            m_butterPan.GetComponent<PaintCompleteChecker>().Drawing(screenPos);
            var Progress = m_butterPan.GetComponent<PaintCompleteChecker>().Progress;
            Debug.Log("=====================percent==="+Progress);

                
            
            // Progress is a fraction, so 0.8 means 80% of the mask covered. At that point drawing
            // ends, the bowl appears, and the active tool is disabled: the butter's plate is
            // hidden, or the spray itself along with its sound.
            if (Progress > 0.8f)
            {
                m_butterPan.GetComponent<RenderTexturePainter>().EndDraw();
                m_butterPan.GetComponent<PaintCompleteChecker>().EndDraw();
                m_bowl.SetActive(true);
                m_bowl.GetComponent<UIEffect>().show();

            //结束当前涂抹工具
            if (go == m_Butter)
            {
                    go.GetComponent<SpriteDrag>().enabled = false;
                    m_ButterPlate.GetComponent<UIEffect>().disAppear();
            }
            else if (go == m_butterSpray)
            {
                AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_butter_spray);
                    go.GetComponent<SpriteDrag>().enabled = false;
                    go.GetComponent<UIEffect>().disAppear();
            }
        }

            
        }
    }
    public void OnToolHoverOutCollision(Collider2D col, SpriteDrag drag)
    {
        GameObject go = m_curButter;
        // Leaving the pan resets the tool to 1. The spray also stops its loop, hides its Spray
        // child and rotates back upright.
        go.GetComponent<BaseObject>().flag = 1;
        if (go == m_Butter)
        {
            go.GetComponent<DynamicAsset>().url = "Ingredient/butter0.png";
        }
        else if (go == m_butterSpray)
        {
            AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_butter_spray);
            go.GetComponent<DynamicAsset>().url = "Ingredient/butter_spray1.png";
            Transform spray = m_butterSpray.transform.Find("Spray");
            if (spray)
            {
                spray.gameObject.SetActive(false);
            }
            go.transform.DOLocalRotate(Vector3.zero, 0.3f);
        }

        m_butterPan.GetComponent<RenderTexturePainter>().EndDraw();
        m_butterPan.GetComponent<PaintCompleteChecker>().EndDraw();
    }


    /// <summary>
    /// Only the bowl's trigger starts the pour.
    /// </summary>
    void OnDragActionTrigger(SpriteDrag dragSprite, CollisionSpriteTool tool)
    {
        if (dragSprite.gameObject == m_bowl)
        {
            PourBatter();
        }
    }
    private void PourBatter()
    {
        // The pour callbacks are assigned, not added, so a second trigger replaces them instead of
        // stacking another pour and finish.
        var pourIng = m_bowl.GetComponent<PourIngredient>();
        pourIng.onPouring = () =>
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pouring_sauce);
            // Each pouring callback empties food from the bowl's container and adds the batter
            // sprite to the pan's container.
            m_bowl.GetComponent<Container>().PourFood(true, 2.5f);
            m_pan.GetComponent<Container>().AddFood("cake/mod/mod_batter.png", null, false, 3);
        };
        pourIng.onPourFinish = () =>
        {
            FinishedPourBatter();
        };
        pourIng.DoPourIngredient();
    }
    private void FinishedPourBatter()
    {
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_talented);
        // OnNextStep(1) hands control to the base layer to move on once the pour has finished.
        OnNextStep(1);
    }

    /// <summary>
    /// Unlike OnDragActionTrigger, this public handler pours without checking which sprite raised
    /// the trigger.
    /// </summary>
    public void DragActionTriggerEvent(SpriteDrag go, CollisionSpriteTool tool)
    {
        PourBatter();
    }
}
