/*
 * Runs the ice cream step of the drink: a scroll view of flavor boxes, a spoon the player drags,
 * and a drink that collects scoops. Start draws the saved cup, juice and ice pieces and wires the
 * callbacks, while OnStart and OnEnd hook the game UI each time the layer opens or closes. The
 * spoon's BaseObject.flag drives OnToolHoverCollision as a small state machine: 0 means the spoon
 * seeks a box, 1 means it carries a scoop to the drink, and -1 means a tween is running. Clicking
 * an empty box stores a choice in GameDatas and swaps this layer for m_prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class AddCreamLayer : BaseLayer
{
    public IcecreamScrollView m_creamScrollview;
    public Drink m_drink;
    public GameObject m_spoon;
    public GameObject m_prefab;

    /// <summary>
    /// Six rows of four flavor indices, read by OnEmptyBoxClick at offset (tag - 4) * 4, so only
    /// box tags 4 through 9 have a row; tag 5 reads entries 4 to 7, giving 4, 3, 7, 8.
    /// </summary>
    private int[] m_flavorSort = {7,5,9,4,4,3,7,8,3,2,1,9,9,0,3,7,7,1,9,4,8,9,4,2};

    private Vector3 m_drinkPos;
    /// <summary>
    /// Counts OnEnd calls; Start wires the scroll view callbacks only while it is still zero.
    /// </summary>
    private int m_count = 0;

    private int m_flavorIndex;
    /// <summary>
    /// Tag of the box last scooped, used to build the ball and thaw sprite paths as index + 1.
    /// </summary>
    private int m_creamIndex;
    /// <summary>
    /// Number of scoops dropped into the drink; it names each scoop child cream0, cream1 and so on,
    /// raises its sort order, and limits the spoon guide to the first scoop.
    /// </summary>
    private int m_addCount;
    /// <summary>
    /// Set while a reward request is handled, so further hovers are ignored for the 0.5 second
    /// delay.
    /// </summary>
    private bool m_isLocked;

    protected override void Start()
    {
        base.Start();
        Debug.Log("=========Start=");
        if (m_count == 0)
        {
            m_creamScrollview.GetComponent<UIEffect>().show();
            m_creamScrollview.onEmptyBoxClick = OnEmptyBoxClick;
            m_creamScrollview.onIcecreamDragEnd = OnIcecreamDragEnd;
            m_creamScrollview.onIcecreamDragBegin = OnIcecreamDragBegin;
        }

        m_drinkPos = m_drink.transform.position;
        m_drink.UpdateCup(GameDatas.Instance.m_cupIndex);
        m_drink.ShowJuice(GameDatas.Instance.m_flavorIndex);
        int modelIndex = GameDatas.Instance.m_shapeIndex;

        // Shape 5 gets five ice pieces, every other shape four.
        int waterTotal = 4;
        if (modelIndex == 5)
            waterTotal = 5;
        // The ice pieces are built only after the sprite loads, so the callback can read sprite
        // bounds; the file number is the shape index plus one, e.g. shape 2 loads ice3.png.
        ResManager.Instance.LoadAsset(new ResManager.Asset("tool/module/ice/ice" + (
                                       modelIndex + 1) + ".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets), (ResManager.Asset asset) =>
        {

            for (int i = 0; i < waterTotal; i++)
            {
                GameObject water = GameObject.Instantiate(Resources.Load("Prefab/ice") as GameObject);
                water.GetComponent<DynamicAsset>().url = "tool/module/ice/ice" + (modelIndex + 1) + ".png";
                water.name = "ice" + i;
                Vector2 vector = water.GetComponent<SpriteRenderer>().sprite.bounds.size;
                CircleCollider2D collider = water.AddComponent<CircleCollider2D>();
                // The collider fits inside the sprite: a 1.0 by 0.8 sprite gets radius 0.4.
                collider.radius = Mathf.Min(vector.x, vector.y) * 0.5f;
                water.GetComponent<SpriteRenderer>().material = m_drink.GetComponent<SpriteMask>().maskMaterials[0];
                water.transform.SetParent(m_drink.transform, false);
                // All pieces start stacked at the drink's local origin, scaled to 0.6.
                water.transform.localPosition = Vector3.zero;
                water.transform.localScale = Vector3.one * 0.6f;
                water.GetComponent<SpriteRenderer>().sortingOrder = 2;
                water.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
            }
        });

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_so_many_flavors, 0.3f);

        // Once the scroll view has appeared, it scrolls toward the saved box and a guide points
        // from the spoon to it.
        m_creamScrollview.GetComponent<UIEffect>().OnShowEnd += () =>
        {
            int index = GameDatas.Instance.m_creamIndex;

            if (index >= 3)
            {
                // For a saved index of 3 or more, the content scrolls so box index - 2 sits at the
                // top, e.g. index 6 scrolls to box 4; the Min keeps the offset within the content
                // height minus 960.
                float pos = -m_creamScrollview.GetBox(index - 2).transform.localPosition.y;
                pos = Mathf.Min(pos, m_creamScrollview.m_content.GetComponent<RectTransform>().rect.size.y - 960);
                m_creamScrollview.m_content.transform.DOLocalMoveY(pos, 1f);
            }
            else
            {
                // Lower indices need no scroll, and the guide points at box 2.
                index = 2;
            }
            GuideManager.Instance.ShowGuideMove(m_spoon.transform.position, m_creamScrollview.GetBox(index).transform.position);
        };


        CollisionSpriteTool collisionSprite = m_spoon.GetComponent<CollisionSpriteTool>();
        collisionSprite.m_onHoverCollisions += OnToolHoverCollision;
        m_spoon.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
        m_spoon.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;
        // Only after the spoon finishes its show effect do the scroll view's boxes become its
        // collision targets.
        m_spoon.GetComponent<UIEffect>().OnShowEnd += () =>
        {
            collisionSprite.collidersContainer = m_creamScrollview.transform;
            collisionSprite.updateContainer();
        };

    }

    private void Update()
    {

    }

    protected override void OnStart()
    {
        // Subscribed here and removed in OnEnd, so clicks reach this layer only while it is
        // active.
        m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
        Debug.Log("=========OnEnable=");
        m_creamScrollview.gameObject.SetActive(true);
        m_drink.gameObject.SetActive(true);

        List<int> list = GameDatas.Instance.m_icecreamUnlock;
        foreach (var item in list)
        {
            // Every unlocked box is marked empty and decorated; only the box matching the saved
            // m_creamIndex also gets the particle burst.
            m_creamScrollview.SetBoxEmpty(item);
            m_creamScrollview.GetBox(item).GetComponent<IcecreamBox>().ShowDecoration(true);
            if (item == GameDatas.Instance.m_creamIndex)
            {
                // Reuses the DecParticle child if an earlier opening created it, so repeated
                // openings keep one particle object.
                Transform effect = transform.Find("DecParticle");
                GameObject obj;                
                if (effect)
                {
                    obj = effect.gameObject;
                }
                else
                {
                    obj = GameObject.Instantiate(Resources.Load("Prefab/Dec") as GameObject);
                    obj.name = "DecParticle";
                    obj.transform.SetParent(transform);
                }
                obj.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
                obj.GetComponent<Particle2DSystem>().transform.position = m_creamScrollview.GetBox(item).transform.position;
                obj.GetComponent<Particle2DSystem>().Play();
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_magic_effect);
            }

        }
    }

    protected override void OnEnd()
    {
        m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
        Debug.Log("=========OnDisable=");
        m_count++;
        m_creamScrollview.gameObject.SetActive(false);
    }

    void OnGameUIClick(GameObject go)
    {
        string name = go.name;
        if (name == "Btn_Next")
        {
            Debug.Log("=====AddCreamLayer====OnGameUIClick=");
            // Hides the scroll view and slides the drink to (0, -1), then moves on through
            // OnNextStep once the slide ends.
            m_creamScrollview.GetComponent<UIEffect>().disAppear(true);

            Sequence mySeq = DOTween.Sequence();
            mySeq.Append(m_drink.transform.DOMove(new Vector3(0, -1f, 0), 0.5f));
            mySeq.AppendCallback(() =>
            {
                OnNextStep(1f, 8);
            });
        }
    }
    //更换冰激淋模型
    void OnEmptyBoxClick(GameObject go)
    {

        Debug.Log("=========OnEmptyBoxClick=");
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
        // The box tag becomes the chosen cream and selects the row of m_flavorSort that is copied
        // into a fresh four-entry flavors array.
        GameDatas.Instance.m_creamIndex = go.GetComponent<BaseObject>().tag;

        GameDatas.Instance.m_flavorsIndex = new int[4];
        for (int i = 0; i < 4; i++)
        {            
            GameDatas.Instance.m_flavorsIndex[i] = m_flavorSort[(GameDatas.Instance.m_creamIndex - 4) * 4 + i];
        }

        GuideManager.Instance.RemoveAllGuides();
        // GameDatas keeps the scene manager and this object before the layer and drink are hidden
        // and m_prefab is spawned under the main camera's parent at the origin.
        gameObject.SetActive(false);
        GameDatas.Instance.m_sumSceneManager = m_sceneManager;
        GameDatas.Instance.m_preSceneObj = gameObject;
        m_drink.gameObject.SetActive(false);
        GameObject obj = Instantiate(m_prefab);
        obj.transform.SetParent(Camera.main.transform.parent, false);
        obj.transform.position = Vector3.zero;
    }

    void OnIcecreamDragBegin(GameObject go)
    {
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_spoon_ice_cone);
        int index = go.GetComponent<BaseObject>().tag;
        // Only boxes tagged 4 or above show a sprinkle topping while dragged; it is created once
        // under the box's cream and re-enabled on later drags.
        if (index >= 4)
        {
            IcecreamBox icecreamBox = go.GetComponent<IcecreamBox>();
            Transform dec = icecreamBox.m_cream.transform.Find("sprinkle");
            if (dec == null)
            {
                GameObject pistachio = GameObject.Instantiate(Resources.Load("Prefab/Sprite") as GameObject);
                pistachio.name = "sprinkle";
                pistachio.GetComponent<DynamicAsset>().url = "icecream/dec/cream/sprinkle.png";
                pistachio.transform.SetParent(icecreamBox.m_cream.transform, false);
                pistachio.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
                pistachio.GetComponent<SpriteRenderer>().sortingOrder = 2;
                pistachio.transform.localScale = Vector3.one * 100;
                pistachio.transform.localPosition = new Vector3(0, 50, 0);
            }
            else
            {
                dec.GetComponent<SpriteRenderer>().enabled = true;
            }

        }
    }
    //移除引导
    void OnIcecreamDragEnd(GameObject go)
    {
        GuideManager.Instance.RemoveAllGuides();
    }

    void OnDragBegin(SpriteDrag go)
    {

        // Puts the spoon on the UI sorting layer for the drag.
        go.GetComponent<SortLayerManager>().SetSortLayer("UI");
    }

    void OnDragEnd(SpriteDrag go)
    {

    }

    //在勺子触碰里一盒物体时调用
    public void OnToolHoverCollision(Collider2D col, SpriteDrag drag)
    {
        // Hovers during the reward delay are dropped before the spoon is touched.
        if (m_isLocked)
        {
            return;
        }
        // Drag is switched off on every accepted hover; with flag -1 neither branch below runs, so
        // it stays off until the running sequence turns it back on.
        m_spoon.GetComponent<SpriteDrag>().enabled = false;
        BaseObject baseObj = m_spoon.GetComponent<BaseObject>();
        Debug.LogWarning("==============" + baseObj.flag);
        if (baseObj.flag == 0)
        {
            RewardManager rewardManager = m_creamScrollview.gameObject.GetComponent<RewardManager>();
            if (rewardManager != null)
            {
                // A true result returns the spoon, locks hovers and re-enables dragging after 0.5
                // seconds without scooping; a false result or a missing manager falls through to
                // the normal scoop.
                bool request = rewardManager.Requeset(col.gameObject, col.GetComponent<BaseObject>().tag);
                Debug.Log("======request==="+request);
                if (request)
                {
                    m_isLocked = true;
                    drag.BackPosition();
                    Sequence s = DOTween.Sequence();
                    s.AppendInterval(0.5f);
                    s.AppendCallback(() =>
                    {
                        m_isLocked = false;
                        m_spoon.GetComponent<SpriteDrag>().enabled = true;
                    });
                    return;
                }
            }

            // An empty box cannot be scooped, so the spoon returns and stays draggable.
            if (col.GetComponent<IcecreamBox>().Empty)
            {
                drag.BackPosition();
                m_spoon.GetComponent<SpriteDrag>().enabled = true;
                return;
            }
            // Flag -1 marks the scoop animation as running.
            baseObj.flag = -1;
            m_spoon.GetComponent<SpriteDrag>().enabled = false;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_pour_cereal);
            m_creamIndex = col.gameObject.GetComponent<BaseObject>().tag;
            // Scrolling stays off until the spoon has reached the drink, where the final callback
            // turns it back on.
            m_creamScrollview.gameObject.GetComponent<UnityEngine.UI.ScrollRect>().vertical = false;
            var mySeq = DOTween.Sequence();
            // The spoon moves beside the box, tilts to 10 and then -5 degrees, gains a ball sprite
            // for this cream, straightens, then hovers 3.5 units above the drink.
            mySeq.Append(m_spoon.transform.DOMove(col.gameObject.transform.position + new Vector3(0.8f, 0.8f, 0), 0.5f));
            mySeq.Append(m_spoon.transform.DORotate(new Vector3(0, 0, 10), 0.5f));
            mySeq.Append(m_spoon.transform.DORotate(new Vector3(0, 0, -5), 0.5f));
            mySeq.AppendCallback(() =>
            {
                GameObject cream = m_spoon.transform.Find("ball").gameObject;
                cream.SetActive(true);
                // The ball sprite number is the box tag plus one, e.g. tag 4 uses ball5.png; it
                // starts transparent at the spoon's Triggle point and fades in over 0.5 seconds.
                cream.GetComponent<DynamicAsset>().url = "make_cream/cream/ball" + (m_creamIndex + 1) + ".png";
                cream.transform.localScale = new Vector3(1, 1, 1);
                cream.transform.localPosition = m_spoon.transform.Find("Triggle").localPosition;
                cream.GetComponent<SpriteRenderer>().sortingLayerName = m_spoon.GetComponent<SpriteRenderer>().sortingLayerName;
                cream.GetComponent<SpriteRenderer>().sortingOrder = 20;
                Color co = cream.GetComponent<SpriteRenderer>().color;
                co.a = 0;
                cream.GetComponent<SpriteRenderer>().color = co;
                cream.GetComponent<SpriteRenderer>().DOFade(1, 0.5f);

            });
            mySeq.Append(m_spoon.transform.DORotate(new Vector3(0, 0, 0), 0.2f));
            mySeq.Append(m_spoon.transform.DOMove(m_drink.transform.position + new Vector3(0, 3.5f, 0), 0.5f));
            mySeq.AppendCallback(() =>
            {
                // Switches to the carry state: colliders are cleared and rebuilt from the drink's
                // children, and the drag trigger becomes a circle.
                baseObj.flag = 1;
                m_spoon.GetComponent<CollisionSpriteTool>().colliders = null;
                m_spoon.GetComponent<CollisionSpriteTool>().collidersContainer = m_drink.transform;
                m_spoon.GetComponent<CollisionSpriteTool>().updateContainer();
                m_spoon.GetComponent<SpriteDrag>().triggerType = SpriteDrag.TriggerType.Circle;
                m_spoon.GetComponent<SpriteDrag>().enabled = true;
                if (m_addCount == 0)
                {
                    GuideManager.Instance.ShowGuideMove(m_spoon.transform.position, m_drink.transform.position);
                }
                m_creamScrollview.gameObject.GetComponent<UnityEngine.UI.ScrollRect>().vertical = true;

            });
        }
        else if (baseObj.flag == 1)
        {
            // Dropping a scoop: flag -1 blocks re-entry until the final callback resets it to 0.
            baseObj.flag = -1;
            m_spoon.GetComponent<SpriteDrag>().enabled = false;
            if (m_addCount == 0)
            {
                GuideManager.Instance.RemoveAllGuides();
            }
            var mySeq = DOTween.Sequence();
            mySeq.Append(m_spoon.transform.DOMove(m_drink.transform.position + new Vector3(0.3f, 3.4f, 0), 0.5f));
            mySeq.Append(m_spoon.transform.DORotate(new Vector3(0, 0, 10), 0.5f));
            mySeq.AppendCallback(() =>
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_liquid_hit);
                GameObject cream = m_spoon.transform.Find("ball").gameObject;
                cream.SetActive(false);
                GameObject spece;
                // Each scoop gets its own child named by m_addCount; sort order 6 + m_addCount,
                // set only when the child is created, draws later scoops above earlier ones, e.g.
                // the third scoop gets 8.
                Transform tran = m_drink.m_top.transform.Find("cream" + m_addCount);
                if (tran)
                {
                    spece = tran.gameObject;
                }
                else
                {
                    spece = GameObject.Instantiate(Resources.Load("Prefab/SpriteDynamic") as GameObject);
                    spece.name = "cream" + m_addCount;
                    spece.GetComponent<SpriteRenderer>().sortingOrder = 6 + m_addCount;
                    spece.GetComponent<SpriteRenderer>().material = m_drink.m_cupMat;
                    spece.transform.SetParent(m_drink.m_top.transform, false);
                }
                spece.GetComponent<DynamicAsset>().url = "make_cream/cream/ball" + (m_creamIndex + 1) + ".png";
                // The scoop starts at the ball's world position and slides to local (0, 1.2) on
                // the drink top.
                spece.transform.position = cream.transform.position;
                spece.transform.DOLocalMove(new Vector3(0, 1.2f, 0), 0.3f).OnComplete(() =>
                {
                    // After the slide, the single cream child at sort order 1 is created or
                    // switched to the thaw sprite of the latest flavor.
                    Transform x = m_drink.m_top.transform.Find("cream");
                    if (x)
                    {
                        x.GetComponent<DynamicAsset>().url = ("make_cream/cream/thaw" + (m_creamIndex + 1) + ".png");
                    }
                    else
                    {
                        GameObject cr = GameObject.Instantiate(Resources.Load("Prefab/SpriteDynamic") as GameObject);
                        cr.name = "cream";
                        cr.GetComponent<DynamicAsset>().url = ("make_cream/cream/thaw" + (m_creamIndex + 1) + ".png");
                        cr.GetComponent<SpriteRenderer>().material = m_drink.m_cupMat;
                        cr.GetComponent<SpriteRenderer>().sortingOrder = 1;
                        cr.transform.SetParent(m_drink.m_top.transform, false);
                        cr.transform.localPosition = new Vector3(-0.2f, 0.7f, 0);
                    }
                });
            });
            // The one-second wait runs alongside the slide and thaw steps started above, before
            // the spoon straightens.
            mySeq.AppendInterval(1f);
            mySeq.Append(m_spoon.transform.DORotate(new Vector3(0, 0, 0), 0.5f));
            mySeq.AppendCallback(() =>
            {
                // Counts the scoop, shows Next, and puts the spoon back in the seek state, aimed
                // at the scroll view's boxes with a point trigger.
                m_addCount++;
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.GoodJob());
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
                baseObj.flag = 0;
                m_spoon.GetComponent<CollisionSpriteTool>().collidersContainer = m_creamScrollview.transform;
                m_spoon.GetComponent<CollisionSpriteTool>().updateContainer();
                m_spoon.GetComponent<SpriteDrag>().triggerType = SpriteDrag.TriggerType.Point;
                m_spoon.GetComponent<SpriteDrag>().enabled = true;
            });
        }
    }

    public void OnActionDrag(SpriteDrag go, CollisionSpriteTool tool)
    {

    }
}
