/*
 * Drives the soda-making flow through xUnit tests. Each test loads SodaMakeScene with Begin and
 * builds one step layer by hand: cup choice, ice, juice, ice cream, decoration, lid and straw, or
 * drinking. It wires in the objects that layer reads, then passes it to Scene, which puts it in
 * front of a hidden "After" placeholder. The test then plays clicks, drags, pointer holds and
 * elapsed time through Host and checks GameDatas, asset urls, positions and which objects are
 * active. The helpers must run in order: Begin before Layer, and every layer field set before
 * Scene, because Scene shows the first layer and settles it.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SodaTests : GameTest
{
    /// <summary>
    /// Set inside Begin's scene-load callback; Btn and Click look up buttons under it by name, so
    /// neither works before Begin has run.
    /// </summary>
    GameUIManager m_ui;
    /// <summary>
    /// The inactive placeholder that Scene appends after the given layers; a test reads its
    /// activeSelf to learn that the controller moved past the last built layer. Each Scene call
    /// replaces it.
    /// </summary>
    GameObject m_after;

    /// <summary>Camera, UI buttons, /SceneController with the layers and an empty placeholder after them; the first layer is shown.</summary>
    SlushyMakeSceneController Scene(params GameObject[] layers)
    {
        // Created inactive so that finding it active later can only mean the controller switched
        // to it.
        m_after = new GameObject("After");
        m_after.SetActive(false);
        // Appended last, so it is the step straight after the given layers; with eight layers, as
        // in AddCream, the placeholder is layer 8.
        SlushyMakeSceneController c = Controller<SlushyMakeSceneController>(layers.Concat(new[] { m_after }).ToArray());
        // Only the first layer is switched on here; the others keep the active state they were
        // built with, which is why the Idle fillers stay hidden.
        layers[0].SetActive(true);
        Settle();
        return c;
    }

    /// <summary>SodaMakeScene, loaded: camera, /GameLayer above /Canvas (the steps' OnEnd still reach the UI when the scene unloads) and the buttons.</summary>
    void Begin()
    {
        // The objects are built inside the load callback so they land in the loaded scene, and
        // GameLayer is created before Ui so it sits above the canvas.
        Host.LoadScene("SodaMakeScene", () =>
        {
            MainCamera();
            new GameObject("GameLayer");
            // These names are the only ones Btn can find; Click and the assertions on Btn refer to
            // them.
            m_ui = Ui("Btn_Next", "Btn_Back", "Btn_Reset", "Btn_DrinkAgain", "Btn_Home");
        });
    }

    /// <summary>
    /// Transform.Find returns null for an unknown name, so a mistyped button name fails with a
    /// NullReferenceException, not an assertion.
    /// </summary>
    GameObject Btn(string name) { return m_ui.transform.Find(name).gameObject; }

    void Click(string button)
    {
        // Waits 0.6 s first so a button that animates in has time to appear, then asserts it is
        // shown; a hidden button fails the test rather than being clicked anyway.
        Host.Run(0.6f);
        Assert.True(Btn(button).activeSelf, button + " shown");
        Host.Click(Btn(button));
    }

    static T With<T>(GameObject go) where T : Component { return go.GetComponent<T>() ?? go.AddComponent<T>(); }

    /// <summary>The components come after the parent, so under an inactive layer they wait for it, as in a loaded scene.</summary>
    static GameObject Rect(string name, Transform parent = null, params System.Type[] types)
    {
        // Built with a RectTransform from the start, so the object is a UI rect before any
        // component is added.
        GameObject go = new GameObject(name, typeof(RectTransform));
        // worldPositionStays false keeps the default local values, so the new rect sits at its
        // parent's origin.
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (System.Type t in types) go.AddComponent(t);
        return go;
    }

    SlushyPage.ChooseCupLayer ChooseCup(out Transform cells, bool rewards = false)
    {
        Begin();
        SlushyPage.ChooseCupLayer layer = Layer<SlushyPage.ChooseCupLayer>();
        // The tick starts hidden; the first test checks that a tap reparents it under the chosen
        // cell.
        layer.m_ok = new GameObject("ok", typeof(ScaleEffect));
        layer.m_ok.SetActive(false);
        GameObject list = Rect("cups", layer.transform, typeof(UIEffect), typeof(CupScrollView));
        if (rewards)
        {
            // The list's RewardManager locks every other cup; the layer's asks it on a tap.
            list.AddComponent<RewardManager>().m_lockKey = "cup";
            layer.gameObject.AddComponent<RewardManager>();
        }
        // The content rect is both stored in the list and returned through cells, so tests can
        // find cells by name such as "cup2".
        cells = (list.GetComponent<CupScrollView>().m_content = Rect("content", list.transform)).transform;
        layer.m_scrollview = list.GetComponent<CupScrollView>();
        // Called only after every field is set, because Scene shows the layer and lets it start.
        Scene(layer.gameObject);
        return layer;
    }

    /// <summary>
    /// A separate instance per call, so tests can use Assert.Same to check which material a
    /// renderer ended up with.
    /// </summary>
    static Material Mat() { return new Material((Shader)null); }

    /// <summary>
    /// A sprite with a DynamicAsset, whose url tells a test which file the game loaded into it; the
    /// active flag is applied last, so hidden parts are built hidden.
    /// </summary>
    static GameObject Art(string name, Vector3 pos, Transform parent, bool collider = false, bool active = true)
    {
        GameObject go = Sprite(name, pos, parent, collider);
        go.AddComponent<DynamicAsset>();
        go.SetActive(active);
        return go;
    }

    /// <summary>The soda at (0,-1): a 2x3 cup with a collider and a lid, hidden juice and straw (a SpriteTouch), the cream top.</summary>
    static Drink MakeDrink(Transform parent)
    {
        GameObject go = new GameObject("Drink");
        go.transform.SetParent(parent, false);
        // Set in world space after parenting, so the drink is at (0,-1) whatever the parent's
        // position; the ice step moves its layer to x=1 and the drink still stays at x=0.
        go.transform.position = new Vector3(0, -1, 0);
        Drink d = go.AddComponent<Drink>();
        // The mask's first material is the one the ice test expects every ice piece to render
        // with.
        go.AddComponent<SpriteMask>().maskMaterials = new[] { Mat() };
        d.m_cupMat = Mat();
        GameObject cup = Art("cup", go.transform.position, go.transform, true);
        // Scaled to 2x3 so the cup's collider covers the area that drags and taps aim at.
        cup.transform.localScale = new Vector3(2, 3, 1);
        d.m_cup = cup.AddComponent<UICup>();
        // Parented to the cup one unit above the drink centre and built hidden; the cup and straw
        // steps expect it to appear.
        d.m_cup.m_lid = Art("lid", go.transform.position + Vector3.up, cup.transform, false, false);
        d.m_juice = Art("juice", go.transform.position, go.transform, false, false);
        d.m_top = new GameObject("top");
        d.m_top.transform.SetParent(go.transform, false);
        // Offset by (0.5,2) from the drink centre and built hidden; the SpriteTouch lets Sip press
        // on it.
        d.m_straw = Art("straw", go.transform.position + new Vector3(0.5f, 2, 0), go.transform, true, false);
        d.m_straw.AddComponent<SpriteTouch>();
        return d;
    }

    [Fact]
    public void ChoosingACupMovesTheTickSlidesThePreviewInAndStoresTheCup()
    {
        Transform cells;
        SlushyPage.ChooseCupLayer layer = ChooseCup(out cells);

        // Cell names and m_cupIndex are zero-based and the art file is one-based: tapping cup2
        // stores 2 and shows soda/cup/3.png.
        Host.Click(cells.Find("cup2").gameObject);
        Assert.Equal(2, GameDatas.Instance.m_cupIndex);
        Assert.Same(cells.Find("cup2"), layer.m_ok.transform.parent);
        UICup cup = layer.GetComponentInChildren<UICup>();
        Assert.Equal("soda/cup/3.png", cup.GetComponent<DynamicAsset>().url);
        Assert.True(cup.m_lid.activeSelf);
        // The preview is at 1.2 scale right after the tap, and its x reaches 0 (centred) within
        // two decimals after 0.6 s.
        Assert.Equal(Vector3.one * 1.2f, cup.transform.localScale);
        Host.Run(0.6f);
        Assert.Equal(0f, cup.transform.position.x, 2);

        Click("Btn_Next");
        Host.Run(1.2f);
        Assert.True(m_after.activeSelf);
        // Unity's == reports a destroyed object as null, so this checks that the layer was
        // destroyed after Next, not just hidden.
        Assert.True(layer == null);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ALockedCupSwallowsTheTapAndStartsItsUnlockAndAFreeCupCanStillBeChosen()
    {
        Transform cells;
        SlushyPage.ChooseCupLayer layer = ChooseCup(out cells, true);
        // With rewards on, exactly the odd-numbered cells cup1, cup3 and cup5 carry a lock image.
        Assert.Equal(new[] { "cup1", "cup3", "cup5" }, cells.Cast<Transform>().Where(c => c.Find("rewardIcon/lockImg") != null).Select(c => c.name));

        // A -1 sentinel: if the value is unchanged after the tap, the locked cup was not chosen.
        GameDatas.Instance.m_cupIndex = -1;
        Host.Click(cells.Find("cup1").gameObject);
        Assert.Equal(-1, GameDatas.Instance.m_cupIndex);
        Assert.Null(layer.GetComponentInChildren<UICup>());
        // The tap creates a RewardAds object at once; after Settle it is gone and the lock image
        // is still there, so the cup stays locked.
        Assert.NotNull(Object.FindObjectOfType<RewardAds>());
        Settle();
        Assert.Null(Object.FindObjectOfType<RewardAds>());
        Assert.NotNull(cells.Find("cup1/rewardIcon/lockImg"));

        Host.Click(cells.Find("cup2").gameObject);
        Assert.Equal(2, GameDatas.Instance.m_cupIndex);
        Assert.NotNull(layer.GetComponentInChildren<UICup>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheIceMouldDroppedOnTheCupPoursItsIceIntoTheCup()
    {
        Begin();
        // Both indices are zero-based against one-based files: cup 1 shows soda/cup/2.png, and
        // shape 2 shows mold/3.png with the ice sprites in folder 3.
        GameDatas.Instance.m_cupIndex = 1;
        GameDatas.Instance.m_shapeIndex = 2;
        PourIceCupLayer layer = Layer<PourIceCupLayer>();
        // Moving the layer to x=1 leaves the drink at world (0,-1), because MakeDrink sets its
        // position in world space.
        layer.transform.position = new Vector3(1, 0, 0);
        layer.m_drink = MakeDrink(layer.transform);
        GameObject mould = Art("mould", new Vector3(-4, 2, 0), layer.transform, true);
        layer.m_model = mould;
        mould.AddComponent<Container>().foodRoot = new GameObject("food");
        mould.GetComponent<Container>().foodRoot.transform.SetParent(mould.transform, false);
        mould.AddComponent<SpriteDrag>();
        mould.AddComponent<CollisionSpriteTool>().collidersContainer = layer.m_drink.transform;
        mould.AddComponent<PourIngredient>().target = layer.m_drink.gameObject;
        mould.GetComponent<PourIngredient>().animationType = PourIngredient.PourAnimationType.Jump;
        Scene(layer.gameObject);

        Assert.Equal("tool/module/mold/3.png", mould.GetComponent<DynamicAsset>().url);
        // GetComponentsInChildren lists the mould's own DynamicAsset first; Skip(1) leaves the
        // four ice pieces inside it.
        Assert.Equal(new[] { "tool/module/3/ice1.png", "tool/module/3/ice2.png", "tool/module/3/ice3.png", "tool/module/3/ice4.png" },
            mould.GetComponentsInChildren<DynamicAsset>().Skip(1).Select(a => a.url));
        Assert.Equal("soda/cup/2.png", layer.m_drink.m_cup.GetComponent<DynamicAsset>().url);

        Host.Drag(mould.transform.position, layer.m_drink.transform.position);
        Host.Run(3.5f);
        // After the pour animation the mould sits above the drink at x=0 and keeps only one child,
        // because the four ice pieces have moved into the drink as ice(Clone).
        Assert.Equal(0, mould.transform.position.x, 3);
        Assert.Equal(1, mould.transform.childCount);
        SpriteRenderer[] ice = layer.m_drink.GetComponentsInChildren<SpriteRenderer>().Where(r => r.name == "ice(Clone)").ToArray();
        Assert.Equal(4, ice.Length);
        Assert.All(ice, r => Assert.Equal("tool/module/ice/ice3.png", r.GetComponent<DynamicAsset>().url));
        Assert.All(ice, r => Assert.Same(layer.m_drink.GetComponent<SpriteMask>().maskMaterials[0], r.material));
        // The step does not end as soon as the ice lands: the placeholder is still hidden 3.5 s
        // after the drag and shown 3 s later.
        Assert.False(m_after.activeSelf);
        Host.Run(3f);
        Assert.True(m_after.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>The juice step: a pager at 1/100 scale (a 19.2-unit page) with Page1..Page12 side by side.</summary>
    FillCupLayer FillCup(out PageView pager)
    {
        Begin();
        FillCupLayer layer = Layer<FillCupLayer>();
        layer.m_drink = MakeDrink(layer.transform);
        GameObject view = Rect("pager", layer.transform, typeof(PageView), typeof(UIEffect));
        // At 0.01 scale a 1920 px page is 19.2 world units wide, so one page spans the screen
        // width used by the tests.
        view.transform.localScale = Vector3.one * 0.01f;
        ((RectTransform)view.transform).sizeDelta = new Vector2(1920, 1080);
        pager = view.GetComponent<PageView>();
        pager.content = (RectTransform)Rect("content", view.transform).transform;
        // Pages sit side by side at x = 1920·i in content space, so page n is shown when content x
        // is −1920·n.
        for (int i = 0; i < 12; i++) Rect("Page" + (i + 1), pager.content).transform.localPosition = new Vector3(1920 * i, 0, 0);
        layer.m_scrollView = view;
        Scene(layer.gameObject);
        return layer;
    }

    static JuiceMachine Machine(PageView pager, int page)
    {
        // page is zero-based and the object names are one-based: page 11 reads Page12/Machine.
        return pager.content.Find("Page" + (page + 1) + "/Machine").GetComponent<JuiceMachine>();
    }

    [Fact]
    public void HoldingAMachineHandlePoursItsFlavourUntilTheCupIsFullAndNextStoresIt()
    {
        PageView pager;
        FillCupLayer layer = FillCup(out pager);
        // Page 11's flavour tag shows flavor12.png, the same zero-based index against a one-based
        // file.
        Assert.Equal("juice_machine/1/flavor12.png", Machine(pager, 11).m_Tag.GetComponent<DynamicAsset>().url);

        // A 1200 px leftward UI drag moves the pager by exactly one page, from 0 to 1.
        Host.UIDrag(pager.gameObject, new Vector2(1500, 500), new Vector2(300, 500));
        Host.Run(0.5f);
        Assert.Equal(1, pager.currentPage);
        Vector3 handle = Machine(pager, 1).m_handleButton.transform.position;
        // Once the pager has settled, page 1's handle lies between x=0 and x=1 on screen, so a
        // press on it lands on the machine.
        Assert.InRange(handle.x, 0f, 1f);

        // Holding for 0.6 s gives a partial fill, with the juice y between -2 and -0.5. While
        // pouring the pager's horizontal scrolling is off, and Next stays hidden until the cup is
        // full.
        Host.PointerDown(Camera.main.WorldToScreenPoint(handle));
        Host.Run(0.6f);
        Host.PointerUp();
        Host.Run(1f);
        GameObject juice = layer.m_drink.m_juice;
        Assert.True(juice.activeSelf);
        Assert.Equal("soda/juice/2.png", juice.GetComponent<DynamicAsset>().url);
        float part = juice.transform.localPosition.y;
        Assert.InRange(part, -2f, -0.5f);
        Assert.False(pager.horizontal);
        Assert.False(Btn("Btn_Next").activeSelf);

        // A further 2 s hold fills the cup to local y 0, and Next then stores the page, 1, as
        // m_flavorIndex.
        Host.PointerDown(Camera.main.WorldToScreenPoint(handle));
        Host.Run(2f);
        Host.PointerUp();
        Assert.Equal(0f, juice.transform.localPosition.y, 3);
        Click("Btn_Next");
        Host.Run(1.1f);
        Assert.Equal(1, GameDatas.Instance.m_flavorIndex);
        Assert.True(m_after.activeSelf);
        Assert.True(pager.horizontal);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void APressThatTurnsIntoASwipePoursNothing()
    {
        PageView pager;
        FillCupLayer layer = FillCup(out pager);
        Host.PointerDown(Camera.main.WorldToScreenPoint(Machine(pager, 0).m_handleButton.transform.position));
        Host.Step();
        // A press on page 0's handle followed by a 300 px drag in 5 steps counts as a swipe, so no
        // juice shows and the pager keeps scrolling.
        Host.UIDrag(pager.gameObject, new Vector2(1500, 500), new Vector2(1200, 500), 5);
        Host.Run(1f);
        Host.PointerUp();
        Host.Step();
        Assert.False(layer.m_drink.m_juice.activeSelf);
        Assert.True(pager.horizontal);
    }

    [Fact]
    public void TheNewFlavourButtonHandsOverToMakeJuiceSceneAndTheReturnOpensThatFlavoursPage()
    {
        PageView pager;
        FillCupLayer layer = FillCup(out pager);
        // The new-flavour button stores page 4 as the flavour, hides the layer and pager, and
        // keeps the layer in m_preSceneObj.
        Machine(pager, 4).OnNewButtonClick();
        Assert.Equal(4, GameDatas.Instance.m_flavorIndex);
        Assert.False(layer.gameObject.activeSelf);
        Assert.False(pager.gameObject.activeSelf);
        Assert.Same(layer.gameObject, GameDatas.Instance.m_preSceneObj);
        Host.Step(2);
        // Two frames later the juice scene is loaded as scene index 1, so it is added alongside
        // SodaMakeScene rather than replacing it.
        Assert.Equal("MakeJuiceScene", UnityEngine.SceneManagement.SceneManager.GetSceneAt(1).name);

        // Re-enabling the saved object plays the return; after 1.5 s the pager is on page 4, with
        // content x at -4·1920 = -7680.
        GameDatas.Instance.m_preSceneObj.SetActive(true);
        Host.Run(1.5f);
        Assert.Equal(4, pager.currentPage);
        Assert.Equal(-4 * 1920f, pager.content.localPosition.x, 1);
        Assert.Empty(Host.Exceptions);
    }

    static GameObject Idle()
    {
        // An inactive filler layer that only takes up a step index.
        GameObject go = new GameObject("Idle");
        go.SetActive(false);
        return go;
    }

    /// <summary>The ice-cream step as layer 0 of nine (the next is layer 8): ten tubs in a column at the left, the spoon at (4,0).</summary>
    AddCreamLayer AddCream()
    {
        Begin();
        // Flavour 2 is shown as soda/juice/3.png on the drink.
        GameDatas.Instance.m_flavorIndex = 2;
        AddCreamLayer layer = Layer<AddCreamLayer>();
        layer.m_drink = MakeDrink(layer.transform);
        GameObject view = Rect("creams", layer.transform, typeof(ScrollRect), typeof(UIEffect), typeof(IcecreamScrollView));
        // Tubs are placed at the left of the screen; at 0.01 scale their 150 px cells are 1.5
        // units, and scrolling is vertical only.
        view.transform.position = new Vector3(-6, 3, 0);
        view.transform.localScale = Vector3.one * 0.01f;
        view.GetComponent<ScrollRect>().horizontal = false;
        IcecreamScrollView tubs = layer.m_creamScrollview = view.GetComponent<IcecreamScrollView>();
        tubs.m_content = Rect("content", view.transform);
        tubs.m_decType = "icecream_box";
        tubs.m_cellSize = new Vector2(150, 150);
        tubs.m_autoLoadItem = true;
        GameObject spoon = Sprite("spoon", new Vector3(4, 0, 0), layer.transform, true);
        foreach (System.Type t in new[] { typeof(SpriteDrag), typeof(CollisionSpriteTool), typeof(UIEffect), typeof(BaseObject), typeof(SortLayerManager) }) spoon.AddComponent(t);
        // The scoop ball starts hidden under the spoon and is shown once a full tub has been
        // scooped.
        Art("ball", spoon.transform.position, spoon.transform, false, false);
        new GameObject("Triggle").transform.SetParent(spoon.transform, false);
        layer.m_spoon = spoon;
        layer.m_prefab = new GameObject("FlavourScreen");
        // The layer plus seven Idle fillers make layers 0 to 7, so the placeholder is layer 8.
        Scene(layer.gameObject, Idle(), Idle(), Idle(), Idle(), Idle(), Idle(), Idle());
        // Waits 1.2 s so the tubs and drink are in place before the test drags.
        Host.Run(1.2f);
        return layer;
    }

    [Fact]
    public void TheSpoonScoopsAFullTubAndDropsTheScoopOnTheDrinkThenNextJumpsToLayerEight()
    {
        AddCreamLayer layer = AddCream();
        Drink drink = layer.m_drink;
        Assert.Equal("soda/juice/3.png", drink.m_juice.GetComponent<DynamicAsset>().url);
        // The drink's children carry four CircleCollider2D, which the spoon's CollisionSpriteTool
        // can hit.
        Assert.Equal(4, drink.GetComponentsInChildren<CircleCollider2D>().Length);
        GameObject spoon = layer.m_spoon;

        // Box 2, the third tub, loads ball3.png into the spoon's ball.
        Host.Drag(spoon.transform.position, layer.m_creamScrollview.GetBox(2).transform.position);
        Host.Run(2.5f);
        GameObject ball = spoon.transform.Find("ball").gameObject;
        Assert.True(ball.activeSelf);
        Assert.Equal("make_cream/cream/ball3.png", ball.GetComponent<DynamicAsset>().url);

        Host.Drag(spoon.transform.position, drink.transform.position);
        Host.Run(2.5f);
        Assert.False(ball.activeSelf);
        // The dropped scoop becomes cream0 on the drink's top, and a melting "cream" sprite with
        // thaw3.png uses the cup material.
        Assert.Equal("make_cream/cream/ball3.png", drink.m_top.transform.Find("cream0").GetComponent<DynamicAsset>().url);
        SpriteRenderer melt = drink.m_top.transform.Find("cream").GetComponent<SpriteRenderer>();
        Assert.Equal("make_cream/cream/thaw3.png", melt.GetComponent<DynamicAsset>().url);
        Assert.Same(drink.m_cupMat, melt.material);

        // Next skips the seven idle layers and shows the placeholder at layer 8, and the drink is
        // back at (0,-1).
        Click("Btn_Next");
        Host.Run(2f);
        Assert.True(m_after.activeSelf);
        Assert.False(layer.gameObject.activeSelf);
        Assert.Equal(new Vector3(0, -1, 0), drink.transform.position);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnEmptyTubHandsOverToTheFlavourScreenAndTheReturnMarksItWithOneParticle()
    {
        AddCreamLayer layer = AddCream();
        IcecreamBox tub = layer.m_creamScrollview.GetBox(5).GetComponent<IcecreamBox>();
        // Tub 5 starts empty, so a tap on its grey box starts the flavour flow instead of a scoop.
        Assert.True(tub.Empty);
        Host.Click(tub.m_boxGray);
        Assert.Equal(5, GameDatas.Instance.m_creamIndex);
        // Stores the tub as m_creamIndex and a four-flavour list, hides the layer and drink, and
        // creates the FlavourScreen copy at the scene root.
        Assert.Equal(new[] { 4, 3, 7, 8 }, GameDatas.Instance.m_flavorsIndex);
        Assert.False(layer.gameObject.activeSelf);
        Assert.False(layer.m_drink.gameObject.activeSelf);
        Assert.Same(layer.gameObject, GameDatas.Instance.m_preSceneObj);
        Assert.NotNull(GameObject.Find("/FlavourScreen(Clone)"));

        // Adding the tub to the unlocked set plays a finished flavour flow.
        GameDatas.Instance.m_icecreamUnlock.Add(5);
        // Enabled twice with a frame between, so the single-particle check shows that a repeated
        // enable does not add a second mark.
        for (int i = 0; i < 2; i++)
        {
            layer.gameObject.SetActive(false);
            layer.gameObject.SetActive(true);
            Host.Step();
        }
        Assert.False(tub.Empty);
        Assert.True(tub.m_decoration.activeSelf);
        Assert.Single(layer.GetComponentsInChildren<Particle2DSystem>());
        Assert.Empty(Host.Exceptions);
    }

    static Transform Picker<T>(string name, Transform parent, GameObject cell, string type) where T : MonoBehaviour
    {
        GameObject view = Rect(name, parent, typeof(ScrollRect), typeof(UIEffect), typeof(T));
        GameObject content = Rect("content", view.transform, typeof(GridLayoutGroup));
        T list = view.GetComponent<T>();
        // Fields are set by reflection because both list types share these field names; GetField
        // returns null for a missing name, and the SetValue call then throws.
        typeof(T).GetField("m_content").SetValue(list, content);
        typeof(T).GetField("m_itemPrefab").SetValue(list, cell);
        typeof(T).GetField("m_decType").SetValue(list, type);
        // Only a list with a non-empty type loads on its own: the type bar loads "soda" and the
        // item list waits for a type to be picked.
        typeof(T).GetField("m_autoLoad").SetValue(list, type != "");
        return content.transform;
    }

    /// <summary>The decorate step: a type bar ("soda"), an item list and the drink's 2x3 shape at (0,-1).</summary>
    SodaPage.DecorateLayer Decorate(out Transform types, out Transform items)
    {
        Begin();
        SodaPage.DecorateLayer layer = Layer<SodaPage.DecorateLayer>();
        // An unparented cell template; each list copies it for its cells.
        GameObject cell = Rect("cell", null, typeof(ItemCell));
        ItemCell c = cell.GetComponent<ItemCell>();
        c.m_Bg = Rect("Bg", cell.transform, typeof(Image), typeof(DynamicAsset));
        c.m_Btn = Rect("Btn", cell.transform, typeof(Image), typeof(DynamicAsset));
        c.m_Bg_h = Rect("Bg_h", cell.transform, typeof(Image), typeof(DynamicAsset));
        types = Picker<TypeScrollViewController>("types", layer.transform, cell, "soda");
        items = Picker<ScrollViewController>("items", layer.transform, cell, "");
        // The layer is given the scroll views themselves, the parents of the returned content
        // rects.
        layer.m_typeScrollView = types.parent.gameObject;
        layer.m_decorateionScrollView = items.parent.gameObject;
        layer.m_banner = new GameObject("banner", typeof(UIEffect));
        layer.m_drink = MakeDrink(layer.transform);
        layer.m_foodShapCol = new GameObject("shapes");
        // A 2x3 shape at (0,-1) matching the cup; taps inside it stick a decoration and taps
        // outside miss.
        Sprite("shape", new Vector3(0, -1, 0), layer.m_foodShapCol.transform).transform.localScale = new Vector3(2, 3, 1);
        layer.m_decorations = new GameObject("decorations").transform;
        layer.m_recipy = new GameObject("recipe");
        Scene(layer.gameObject);
        return layer;
    }

    void Pick(Transform types, string type, Transform items, string item)
    {
        Host.Click(types.Find(type).gameObject);
        // A frame passes between the clicks so the item list can fill for the chosen type before
        // an item is clicked.
        Host.Step();
        Host.Click(items.Find(item).gameObject);
    }

    [Fact]
    public void ChosenSprinklesAndCandyStickToTheDrinkMaskedByTheCupAndAMissFallsAway()
    {
        Transform types, items;
        SodaPage.DecorateLayer layer = Decorate(out types, out items);
        // Type 1, item 2 is decoration/sprinkle/3.png, which sticks at sorting order 10 and is
        // masked by the cup material.
        Pick(types, "1", items, "2");
        Host.Tap(new Vector3(0, -1, 0));
        SpriteRenderer sprinkle = layer.m_decorations.GetChild(0).GetComponent<SpriteRenderer>();
        Assert.Equal("decoration/sprinkle/3.png", sprinkle.GetComponent<DynamicAsset>().url);
        Assert.Equal(10, sprinkle.sortingOrder);
        Assert.Same(layer.m_drink.m_cupMat, sprinkle.material);

        // Type 0, item 0 is decoration/candy/1.png, which sticks exactly at the tap point at
        // sorting order 12.
        Pick(types, "0", items, "0");
        Host.Tap(new Vector3(0.5f, 0, 0));
        Assert.Equal(2, layer.m_decorations.childCount);
        SpriteRenderer candy = layer.m_decorations.GetChild(1).GetComponent<SpriteRenderer>();
        Assert.Equal("decoration/candy/1.png", candy.GetComponent<DynamicAsset>().url);
        Assert.Equal(12, candy.sortingOrder);
        Assert.Equal(new Vector3(0.5f, 0, 0), candy.transform.position);

        // A tap at (5,3) lies outside the shape: no decoration is added, and the BakeUtil placed
        // directly under the layer is the falling piece, destroyed within 2.1 s.
        Host.Tap(new Vector3(5, 3, 0));
        Assert.Equal(2, layer.m_decorations.childCount);
        BakeUtil miss = layer.GetComponentsInChildren<BakeUtil>().Single(b => b.transform.parent == layer.transform);
        Host.Run(2.1f);
        Assert.True(miss == null);

        // Reset removes every stuck decoration; Next hides both pickers at once, and the
        // placeholder is shown after 1.6 s.
        Click("Btn_Reset");
        Host.Step();
        Assert.Equal(0, layer.m_decorations.childCount);
        Click("Btn_Next");
        Assert.False(types.parent.gameObject.activeSelf);
        Assert.False(items.parent.gameObject.activeSelf);
        Host.Run(1.6f);
        Assert.True(m_after.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    static GameObject Tool(string name, Vector3 pos, Transform parent, Transform target)
    {
        // A draggable sprite whose hit test uses the target's colliders, here the drink's.
        GameObject go = Art(name, pos, parent, true);
        go.AddComponent<SpriteDrag>();
        go.AddComponent<CollisionSpriteTool>().collidersContainer = target;
        return go;
    }

    /// <summary>The lid and straw step: the lid at (5,2), the tray of straws 1..5 below the screen until shown.</summary>
    static AddStrawLayer StrawStep(Drink drink)
    {
        AddStrawLayer layer = Layer<AddStrawLayer>();
        layer.m_drink = drink;
        layer.m_cap = Tool("cap", new Vector3(5, 2, 0), layer.transform, drink.transform);
        layer.m_cap.AddComponent<UIEffect>();
        layer.m_straws = new GameObject("straws");
        layer.m_straws.transform.SetParent(layer.transform, false);
        layer.m_straws.transform.position = new Vector3(5, -3, 0);
        UIEffect tray = layer.m_straws.AddComponent<UIEffect>();
        // The tray does not show on its own; it appears from below with offset 5, so it waits at y
        // -3 - 5 = -8 and rises to -3 after the lid is on.
        tray.autoShow = tray.showScreen = false;
        tray.appearDirection = UIEffect.AppearDirection.down;
        tray.appearOffset = 5;
        for (int i = 0; i < 5; i++)
        {
            // Tags are zero-based: straw3 has tag 2, which becomes m_strawIndex 2 and straw/3.png.
            Tool("straw" + (i + 1), new Vector3(3.5f + i * 0.8f, -3, 0), layer.m_straws.transform, drink.transform).AddComponent<BaseObject>().tag = i;
        }
        return layer;
    }

    [Fact]
    public void TheLidClosesTheCupAndADraggedStrawGoesIntoTheDrinkWhileTheTraysStrawReturns()
    {
        Begin();
        Drink drink = MakeDrink(GameObject.Find("/GameLayer").transform);
        AddStrawLayer layer = StrawStep(drink);
        Scene(layer.gameObject);
        Host.Run(1.2f);
        // The straw step moves the drink from (0,-1) to (-1.23,-0.92).
        Assert.Equal(new Vector3(-1.23f, -0.92f, 0), drink.transform.position);
        Assert.Equal(-8f, layer.m_straws.transform.position.y, 3);

        Host.Drag(layer.m_cap.transform.position, drink.transform.position);
        // The lid tool hides as soon as it is dropped on the drink, and the cup's own lid shows.
        Assert.False(layer.m_cap.activeSelf);
        Assert.True(drink.m_cup.m_lid.activeSelf);
        Host.Run(1.2f);
        Assert.Equal(-3f, layer.m_straws.transform.position.y, 3);

        GameObject straw = layer.m_straws.transform.Find("straw3").gameObject;
        Assert.Equal("soda/straw/3.png", straw.GetComponent<DynamicAsset>().url);
        Host.Drag(straw.transform.position, drink.transform.position);
        Assert.True(drink.m_straw.activeSelf);
        Assert.Equal("soda/straw/3.png", drink.m_straw.GetComponent<DynamicAsset>().url);
        Assert.Equal(2, GameDatas.Instance.m_strawIndex);
        Host.Run(0.6f);
        Assert.True(straw.activeSelf);
        // The tray straw reappears at its start, 3.5 + 2·0.8 = 5.1, while the drink keeps its own
        // straw.
        Assert.Equal(new Vector3(5.1f, -3, 0), straw.transform.position);

        Click("Btn_Next");
        Host.Run(1.1f);
        Assert.True(m_after.activeSelf);
        // After the straw step the Back button is shown for the next step.
        Assert.True(Btn("Btn_Back").activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>The last step with a full drink (as the ice-cream step left it), straw 3, the tap hint and the recipe card off screen.</summary>
    DrinkLayer DrinkStep(out RecipeLayer recipe)
    {
        Begin();
        GameDatas.Instance.m_strawIndex = 2;
        // Package index 4 selects the fifth content name, recipe_soda, so the frame loads
        // recipe/recipe_soda.png.
        GameDatas.Instance.m_packageIndex = 4;
        DrinkLayer layer = Layer<DrinkLayer>();
        layer.m_drink = MakeDrink(GameObject.Find("/GameLayer").transform);
        layer.m_drink.ShowJuice(0);
        layer.m_tapEat = new GameObject("tap", typeof(UIEffect));
        layer.m_tapEat.GetComponent<UIEffect>().autoShow = false;
        layer.m_tapEat.transform.SetParent(layer.transform, false);
        // The card goes under the canvas that Ui created; it starts hidden and appears from above
        // with offset 10.
        GameObject card = Rect("recipe", GameObject.Find("/Canvas").transform, typeof(UIEffect), typeof(RecipeLayer));
        UIEffect show = card.GetComponent<UIEffect>();
        show.autoShow = show.showScreen = false;
        show.appearDirection = UIEffect.AppearDirection.Up;
        show.appearOffset = 10;
        recipe = card.GetComponent<RecipeLayer>();
        recipe.m_btnNext = Rect("next", card.transform, typeof(Image));
        recipe.m_btnPhoto = Rect("photo", card.transform, typeof(Image));
        recipe.m_food = Rect("food", card.transform, typeof(Image));
        recipe.m_foodFrame = Rect("frame", card.transform, typeof(Image), typeof(DynamicAsset));
        recipe.m_mask = Rect("mask", card.transform);
        recipe.m_photoMask = Rect("flash", card.transform, typeof(Image)).GetComponent<Image>();
        recipe.m_contentName = new[] { "recipe_cake", "recipe_burger", "recipe_corndog", "recipe_pizza", "recipe_soda" };
        layer.m_recipy = card;
        return layer;
    }

    void Sip(Drink drink, float seconds)
    {
        // Presses on the straw's screen point for the given time, then releases and steps one
        // frame so the release is handled.
        Host.PointerDown(Camera.main.WorldToScreenPoint(drink.m_straw.transform.position));
        Host.Run(seconds);
        Host.PointerUp();
        Host.Step();
    }

    [Fact]
    public void SippingEmptiesTheDrinkDrinkAgainRefillsItAndNextShowsTheRecipeThenChooseScene()
    {
        RecipeLayer recipe;
        DrinkLayer layer = DrinkStep(out recipe);
        Drink drink = layer.m_drink;
        Scene(layer.gameObject);
        Host.Run(1.2f);
        Assert.Equal("soda/straw/3.png", drink.m_straw.GetComponent<DynamicAsset>().url);
        Assert.Equal("recipe/recipe_soda.png", recipe.m_foodFrame.GetComponent<DynamicAsset>().url);
        Transform juice = drink.m_juice.transform;

        // A 1 s sip leaves the level between -1.2 and -0.2, and it stays there after release; the
        // tap hint and Next are hidden while the drink is not empty.
        Sip(drink, 1f);
        float part = juice.localPosition.y;
        Assert.InRange(part, -1.2f, -0.2f);
        Host.Run(1f);
        Assert.Equal(part, juice.localPosition.y);
        Assert.False(layer.m_tapEat.activeSelf);
        Assert.False(Btn("Btn_Next").activeSelf);

        // A 3 s sip empties the drink and hides the juice; Drink Again shows it full again at y 0.
        Sip(drink, 3f);
        Assert.False(juice.gameObject.activeSelf);
        Click("Btn_DrinkAgain");
        Assert.True(juice.gameObject.activeSelf);
        Assert.Equal(0f, juice.localPosition.y);
        Host.Run(1f);
        Click("Btn_Next");
        Host.Run(1.5f);
        // Once Next has shown the recipe card, sipping no longer lowers the level.
        Sip(drink, 0.5f);
        Assert.Equal(0f, juice.localPosition.y);

        LeaveThroughRecipeCard(recipe);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BackRefillsTheDrinkAndReturnsToTheStrawStepShowingTheChosenStraw()
    {
        RecipeLayer recipe;
        DrinkLayer layer = DrinkStep(out recipe);
        Drink drink = layer.m_drink;
        AddStrawLayer straws = StrawStep(drink);
        // Idle is layer 0, so FinishByStep(0) moves on to the straw step; Next then opens the
        // drink step.
        SlushyMakeSceneController c = Scene(Idle(), straws.gameObject, layer.gameObject);
        c.FinishByStep(0);
        Host.Run(1.2f);
        Click("Btn_Next");
        Host.Run(1.2f);
        Assert.True(layer.gameObject.activeSelf);
        Sip(drink, 1f);
        // After a 1 s sip the level is below -0.2, so the refill on Back can be seen.
        Assert.True(drink.m_juice.transform.localPosition.y < -0.2f);

        Click("Btn_Back");
        // Back refills the drink to y 0, hides the drink layer and reopens the straw step, which
        // keeps straw 3 and shows Next again. The drink stays at the straw step's position.
        Assert.Equal(0f, drink.m_juice.transform.localPosition.y);
        Assert.False(layer.gameObject.activeSelf);
        Assert.True(straws.gameObject.activeSelf);
        Assert.Equal("soda/straw/3.png", drink.m_straw.GetComponent<DynamicAsset>().url);
        Host.Run(0.6f);
        Assert.True(Btn("Btn_Next").activeSelf);
        Assert.Equal(new Vector3(-1.23f, -0.92f, 0), drink.transform.position);
        Assert.Empty(Host.Exceptions);
    }
}
