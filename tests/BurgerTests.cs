/*
 * Drives each step of the burger scene through simulated pointer input and checks what the step
 * leaves behind. Every test builds its fixture with Step and the builder helpers, starts the layer
 * with Begin, then moves time and input through Host with DragTo, Trace, Press, clicks and taps.
 * Step fills the shared fields m_ui, m_manager and m_steps, which Press and Reached read
 * afterwards, so Step has to run before either. Checks read GameDatas values, DynamicAsset urls,
 * transforms and which step slot is active, and every test ends by requiring Host.Exceptions to be
 * empty.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BurgerTests : GameTest
{
    GameUIManager m_ui;
    BasePageManager m_manager;
    /// <summary>
    /// Ten slots from the last Step call, indexed the same way as m_manager.m_stepIndex; Reached
    /// compares two of them.
    /// </summary>
    GameObject[] m_steps;
    /// <summary>
    /// Item cell template built by the first Picker call and reused by every later picker; xUnit
    /// makes a new test class instance per test, so each test starts with null here.
    /// </summary>
    GameObject m_cell;

    // BurgerMakeScene, loaded, with its ten step slots; the layer under test is the current step.
    T Step<T>(int at, int flavor = 0) where T : BaseLayer
    {
        T layer = null;
        Host.LoadScene("BurgerMakeScene", () =>
        {
            layer = Layer<T>();
            MainCamera();
            m_ui = Ui("Btn_Next", "Btn_Reset", "Btn_EatAgain", "Btn_Back", "Btn_Home");
            m_steps = new GameObject[10];
            for (int i = 0; i < 10; i++)
            {
                // Slots other than at get objects named Step0 to Step9 from Layer<Transform>, so
                // the array handed to the manager is always ten long and only index at holds the
                // layer under test.
                m_steps[i] = i == at ? layer.gameObject : Layer<Transform>("Step" + i).gameObject;
            }
            m_manager = Controller<BasePageManager>(m_steps);
            // Sets the manager's current step to the tested slot, which Reached later reads as the
            // step being left.
            m_manager.m_stepIndex = at;
        });
        // Assigned after the scene load and before any test calls Begin, so the value is in place
        // when the layer starts.
        GameDatas.Instance.m_flavorIndex = flavor;
        return layer;
    }

    static void Begin(Component layer)
    {
        layer.gameObject.SetActive(true);
        Settle();
    }

    bool Reached(int step)
    {
        // The step current at the time of the call is the one that must go inactive; asking for
        // the current step itself therefore always gives false, since that slot cannot be both
        // active and inactive.
        GameObject from = m_steps[m_manager.m_stepIndex];
        // Waits, with a limit of 60, for the target slot to become active, then also requires the
        // slot being left to be inactive.
        return Host.RunUntil(() => m_steps[step].activeSelf, 60) && !from.activeSelf;
    }

    static GameObject Obj(string name, Vector3 pos, Component parent, bool collider, params Type[] types)
    {
        // Object types are added in the order given, after whatever Sprite sets up.
        GameObject go = Sprite(name, pos, parent.transform, collider);
        foreach (Type t in types)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static GameObject Child(string name, GameObject parent)
    {
        // Placed at the parent's world position, with no collider, and given a DynamicAsset so
        // Urls on an ancestor lists it.
        GameObject go = Obj(name, parent.transform.position, parent.transform, false);
        go.AddComponent<DynamicAsset>();
        return go;
    }

    static Container Box(string name, Vector3 pos, Component parent, params Type[] types)
    {
        Container c = Obj(name, pos, parent, true, types).AddComponent<Container>();
        c.gameObject.AddComponent<DynamicAsset>();
        // The Food child sits at the box's origin and serves as both foodRoot and foodMask, so
        // food added to the container shows up in Urls(foodRoot) without the box's own
        // DynamicAsset.
        c.foodRoot = new GameObject("Food");
        c.foodRoot.transform.SetParent(c.transform, false);
        c.foodMask = c.foodRoot;
        return c;
    }

    static T Tool<T>(GameObject go, GameObject target, bool triggerChild = false) where T : Component
    {
        go.AddComponent<SpriteDrag>();
        go.AddComponent<SortLayerManager>();
        if (triggerChild)
        {
            // A Trigger child at the tool's own origin, created only when asked for.
            go.GetComponent<SpriteDrag>().triggerPos = new GameObject("Trigger").transform;
            go.GetComponent<SpriteDrag>().triggerPos.SetParent(go.transform, false);
        }
        // A null target leaves collidersContainer null, as the spoon, press and wrap tools use.
        go.AddComponent<CollisionSpriteTool>().collidersContainer = target != null ? target.transform : null;
        // Returns the component already on the object when there is one, so Tool<SpriteDrag> hands
        // back the SpriteDrag added above; otherwise T is added, as with Clamp or the press tool's
        // UIEffect.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void DragTo(GameObject go, Vector3 to)
    {
        Host.Drag(go.transform.position, to);
    }

    // Presses on the object, moves it through the points (ten frames a leg), holds it some frames and lets go.
    static void Trace(GameObject go, int hold, params Vector3[] points)
    {
        // Each call starts from where the object is at that moment, so a second Trace continues
        // from wherever the first left it.
        Vector3 from = go.transform.position;
        Host.PointerDown(Camera.main.WorldToScreenPoint(from));
        Host.Step();
        foreach (Vector3 to in points)
        {
            for (int i = 1; i <= 10; i++)
            {
                // i runs 1 to 10, so each leg ends exactly on its point; one point with hold 30
                // takes 1 + 10 + 30 + 1 = 42 steps.
                Host.PointerMove(Camera.main.WorldToScreenPoint(Vector3.Lerp(from, to, i / 10f)));
                Host.Step();
            }
            from = to;
        }
        Host.Step(hold);
        Host.PointerUp();
        Host.Step();
    }

    static string[] Urls(GameObject root)
    {
        // Includes inactive objects and the root itself when it holds a DynamicAsset; the order
        // follows child order, which the url assertions depend on.
        return root.GetComponentsInChildren<DynamicAsset>(true).Select(d => d.url).ToArray();
    }

    void Press(string button)
    {
        GameObject go = m_ui.GetButton(button);
        // The button name is the failure message; the wait covers both the object becoming active
        // and its EventTriggerListener being enabled, with a limit of 5.
        Assert.True(Host.RunUntil(() => go.activeSelf && go.GetComponent<EventTriggerListener>().enabled, 5), button);
        Host.Run(0.6f);
        Host.Click(go);
    }

    // A picker in the UI: a ScrollRect with a grid content and an item cell template (Bg, Btn, highlight).
    GameObject Picker(string name, Component parent, out GameObject content)
    {
        if (m_cell == null)
        {
            m_cell = new GameObject("Cell", typeof(RectTransform), typeof(Image));
            ItemCell cell = m_cell.AddComponent<ItemCell>();
            cell.m_Bg = UiPart("Bg", m_cell);
            cell.m_Btn = UiPart("Btn", m_cell);
            cell.m_Bg_h = UiPart("Bg_h", m_cell);
        }
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(ScrollRect), typeof(UIEffect));
        go.transform.SetParent(parent.transform, false);
        // The picker starts inactive.
        go.SetActive(false);
        content = UiPart("Content", go);
        content.AddComponent<GridLayoutGroup>();
        go.GetComponent<ScrollRect>().content = content.GetComponent<RectTransform>();
        go.GetComponent<ScrollRect>().viewport = UiPart("Viewport", go).GetComponent<RectTransform>();
        // The viewport mask starts disabled; the patty test asserts that the layer has enabled it
        // after Next.
        go.GetComponent<ScrollRect>().viewport.gameObject.AddComponent<Mask>().enabled = false;
        return go;
    }

    ScrollViewController Items(string type, Component parent)
    {
        GameObject content;
        ScrollViewController list = Picker(type, parent, out content).AddComponent<ScrollViewController>();
        list.m_content = content;
        list.m_itemPrefab = m_cell;
        list.m_decType = type;
        return list;
    }

    static GameObject UiPart(string name, GameObject parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(DynamicAsset));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    [Theory]
    [InlineData(2, 1)]
    [InlineData(6, 4)]
    public void ChoosingABunStoresItAndGoesToTheBunOrTheRicePath(int bun, int next)
    {
        ChooseLayer layer = Step<ChooseLayer>(0);
        layer.m_scrollview = Items("burger_bread", m_ui);
        Begin(layer);

        // The bread list is expected to hold eight items once the layer starts.
        Assert.Equal(8, layer.m_scrollview.ItemsList.Count);
        Host.Click(layer.m_scrollview.ItemsList[bun]);
        // A second pick of the other bun is made on purpose: the assertion below requires the
        // first pick to stay.
        Host.Click(layer.m_scrollview.ItemsList[bun == 2 ? 6 : 2]);

        Assert.Equal(bun, GameDatas.Instance.m_flavorIndex);
        Assert.True(Reached(next));
        // The step on the path not taken stays hidden: reaching step 1 means step 4 is checked,
        // and reaching step 4 means step 1 is.
        Assert.False(m_steps[next == 1 ? 4 : 1].activeSelf);
        Assert.False(layer.m_scrollview.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheKnifeHeldOnTheBreadCutsItAndTheTopLifts()
    {
        // Flavour 2 makes the bread urls down3 and up3, as asserted below.
        CutBreadLayer layer = Step<CutBreadLayer>(1, 2);
        layer.m_bread = Obj("Bread", Vector3.zero, layer, true, typeof(UIEffect));
        layer.m_breadDown = Child("Down", layer.m_bread);
        layer.m_breadUp = Child("Up", layer.m_bread);
        layer.m_knife = Obj("Knife", new Vector3(3, -2, 0), layer, true, typeof(UIEffect));
        Tool<SpriteDrag>(layer.m_knife, layer.m_bread, true);
        Begin(layer);
        // Waits 1.5 s after Begin before any input.
        Host.Run(1.5f);

        // The first stroke alone must not cut: the top half is still at local y 0 afterwards.
        Trace(layer.m_knife, 30, new Vector3(0, 0.3f, 0));
        Assert.Equal(0f, layer.m_breadUp.transform.localPosition.y);
        Trace(layer.m_knife, 30, new Vector3(0.2f, 0.3f, 0));

        Assert.True(Reached(2));
        Assert.Equal(new[] { "burger/bread/down3.png", "burger/bread/up3.png" }, Urls(layer.m_bread));
        // After the second stroke, the top half is lifted to local y 1 and turned 20 degrees about
        // z.
        Assert.Equal(1f, layer.m_breadUp.transform.localPosition.y, 3);
        Assert.Equal(20f, layer.m_breadUp.transform.localEulerAngles.z, 1);
        Assert.False(layer.m_knife.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ThePattyPickedLastIsTickedAndNextClosesTheList()
    {
        ChooseMeatLayer layer = Step<ChooseMeatLayer>(2);
        layer.m_scrollview = Items("burger_meat", m_ui);
        layer.m_ok = new GameObject("Ok", typeof(RectTransform));
        Begin(layer);

        Host.Click(layer.m_scrollview.ItemsList[1]);
        // Unlike the bun choice, the later patty pick replaces the earlier one and moves the tick
        // under item 3.
        Host.Click(layer.m_scrollview.ItemsList[3]);
        Assert.Equal(3, GameDatas.Instance.m_meatIndex);
        Assert.Same(layer.m_scrollview.ItemsList[3].transform, layer.m_ok.transform.parent);

        Press("Btn_Next");
        // A pick after Next has no effect: the index stays 3.
        Host.Click(layer.m_scrollview.ItemsList[0]);
        Assert.Equal(3, GameDatas.Instance.m_meatIndex);
        Assert.True(layer.m_scrollview.GetComponent<ScrollRect>().viewport.GetComponent<Mask>().enabled);
        Assert.True(Reached(3));
        Assert.False(layer.m_scrollview.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheClampGrillsThePattyOnBothSidesAndServesIt()
    {
        RoastMeatLayer layer = Step<RoastMeatLayer>(3);
        // Meat index 2 gives urls under burger/roast/3, as asserted below.
        GameDatas.Instance.m_meatIndex = 2;
        layer.m_plate = Obj("Plate", new Vector3(-4, -1, 0), layer, true, typeof(UIEffect));
        layer.m_stove = Obj("Stove", new Vector3(2, 0, 0), layer, true);
        layer.m_meat = Child("Meat", layer.m_plate);
        Clamp clamp = Tool<Clamp>(Obj("Clamp", new Vector3(4, -3, 0), layer, true, typeof(BaseObject), typeof(UIEffect)), layer.m_plate);
        clamp.m_up = Child("Up", clamp.gameObject);
        clamp.m_food = Child("Food", clamp.gameObject);
        clamp.m_food.SetActive(false);
        layer.m_clamp = clamp.gameObject;
        // Both the plate and the clamp get disAppearAffterEffect false before the layer starts.
        layer.m_plate.GetComponent<UIEffect>().disAppearAffterEffect = false;
        clamp.GetComponent<UIEffect>().disAppearAffterEffect = false;
        Begin(layer);
        Host.Run(1.5f);

        // Dragging the clamp to the plate picks the patty up: the clamp's food shows and the
        // plate's meat hides.
        DragTo(layer.m_clamp, layer.m_plate.transform.position);
        Host.Run(2.5f);
        Assert.True(clamp.m_food.activeSelf);
        Assert.False(layer.m_meat.activeSelf);
        DragTo(layer.m_clamp, layer.m_stove.transform.position);
        // On the stove the first side shows 3.png after 12 s and 4.png after 10 s more.
        Host.Run(12f);
        Assert.Equal("burger/roast/3/3.png", layer.m_meat.GetComponent<DynamicAsset>().url);
        Host.Run(10f);
        Assert.Equal("burger/roast/3/4.png", layer.m_meat.GetComponent<DynamicAsset>().url);

        // A second drag to the stove turns the patty, and the url goes back to 1.png; 22 s later a
        // third drag lifts it again.
        DragTo(layer.m_clamp, layer.m_stove.transform.position);
        Host.Run(2f);
        Assert.Equal("burger/roast/3/1.png", layer.m_meat.GetComponent<DynamicAsset>().url);
        Host.Run(22f);
        DragTo(layer.m_clamp, layer.m_stove.transform.position);
        Host.Run(2.5f);
        // The plate is now at world x 0, moved from its start at -4.
        Assert.Equal(0f, layer.m_plate.transform.position.x, 3);
        DragTo(layer.m_clamp, layer.m_plate.transform.position);

        Assert.True(Reached(8));
        Assert.Same(layer.m_plate.transform, layer.m_meat.transform.parent);
        Assert.True(layer.m_meat.activeSelf);
        // Served onto the plate, the patty is a child of the plate at half scale and keeps the
        // fully cooked url.
        Assert.Equal(Vector3.one * 0.5f, layer.m_meat.transform.localScale);
        Assert.Equal("burger/roast/3/4.png", layer.m_meat.GetComponent<DynamicAsset>().url);
        Assert.Empty(Host.Exceptions);
    }

    static GameObject Pan(string name, Vector3 pos, Component parent, bool keep)
    {
        UIEffect fx = Box(name, pos, parent, typeof(UIEffect)).GetComponent<UIEffect>();
        fx.autoShow = false;
        fx.appearDirection = UIEffect.AppearDirection.Left;
        fx.appearOffset = 10;
        // keep true leaves disAppearAffterEffect false.
        fx.disAppearAffterEffect = !keep;
        return fx.gameObject;
    }

    static GameObject Bowl(string name, Vector3 pos, Transform parent, int tag)
    {
        GameObject bowl = Obj(name, pos, parent, true, typeof(BaseObject), typeof(UIEffect));
        // Sets the BaseObject's tag field, used here as the bowl index 0 to 2.
        bowl.GetComponent<BaseObject>().tag = tag;
        Child("Rice", bowl);
        return bowl;
    }

    RollRiceLayer Rice(int flavor)
    {
        RollRiceLayer layer = Step<RollRiceLayer>(4, flavor);
        // Two pans at x -2 and 2, each with an empty container.
        layer.m_pans = new[] { Pan("Pan0", new Vector3(-2, 0, 0), layer, true), Pan("Pan1", new Vector3(2, 0, 0), layer, true) };
        layer.m_riceBowls = new GameObject("Bowls", typeof(UIEffect));
        layer.m_riceBowls.transform.SetParent(layer.transform);
        layer.m_riceBowls.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            // Three bowls in a row at y 3, x -3, 0 and 3, tagged 0, 1 and 2, held in an inactive
            // group.
            Bowl("Bowl" + i, new Vector3(3 * i - 3, 3, 0), layer.m_riceBowls.transform, i);
        }
        // A single bowl at (0, 3) tagged 0, also inactive; the rice-one test scoops from it.
        layer.m_riceBowl = Bowl("Bowl", new Vector3(0, 3, 0), layer.transform, 0);
        layer.m_riceBowl.SetActive(false);
        layer.m_spoon = Tool<BaseObject>(Obj("Spoon", new Vector3(4, -3, 0), layer, true, typeof(UIEffect)), null).gameObject;
        Child("Rice", layer.m_spoon);
        layer.m_spoon.SetActive(false);
        layer.m_tool = Tool<UIEffect>(Obj("Press", new Vector3(-4, -3, 0), layer, true), null).gameObject;
        layer.m_tool.SetActive(false);
        Begin(layer);
        // Waits 4 s after Begin before any scoop.
        Host.Run(4f);
        return layer;
    }

    static void Scoop(RollRiceLayer layer, GameObject bowl)
    {
        DragTo(layer.m_spoon, bowl.transform.position);
        Host.Run(1.5f);
        // Each scoop is carried to the origin, between the two pans.
        DragTo(layer.m_spoon, new Vector3(0, 0, 0));
        Host.Run(2f);
    }

    static void PressMoulds(RollRiceLayer layer)
    {
        // Six presses in all; the third waits 3 s, the others 1.6 s.
        for (int i = 0; i < 6; i++)
        {
            DragTo(layer.m_tool, Vector3.zero);
            Host.Run(i == 2 ? 3f : 1.6f);
        }
    }

    [Fact]
    public void FlavourSevenTakesThreeBowlsPerMouldAndEachMouldIsPressedThreeTimes()
    {
        // Starts from a four-element array; the six-element result asserted below shows the layer
        // replaced it.
        GameDatas.Instance.m_flavorsIndex = new int[4];
        RollRiceLayer layer = Rice(7);
        Transform bowls = layer.m_riceBowls.transform;
        // The first three scoops fill the first mould, the next three the second.
        foreach (int bowl in new[] { 0, 1, 2, 2, 1, 0 })
        {
            Scoop(layer, bowls.GetChild(bowl).gameObject);
        }
        Assert.Equal(new[] { 0, 1, 2, 2, 1, 0 }, GameDatas.Instance.m_flavorsIndex);
        // The second mould's urls follow its scoops, bowls 2, 1, 0, each index plus one: rice3,
        // rice2, rice1.
        Assert.Equal(new[] { "burger/make/rice3/rice3.png", "burger/make/rice3/rice2.png", "burger/make/rice3/rice1.png" },
            Urls(layer.m_pans[1].GetComponent<Container>().foodRoot));
        Assert.Equal("RiceMask2", layer.m_pans[1].GetComponent<Container>().foodRoot.transform.GetChild(2).GetComponent<SpriteRenderer>().material.name);

        Host.Run(1.5f);
        PressMoulds(layer);

        Assert.True(Reached(7));
        // After pressing, the first pan's food mask is tilted 30 degrees about x.
        Assert.Equal(30f, layer.m_pans[0].GetComponent<Container>().foodMask.transform.localEulerAngles.x, 1);
        Assert.NotNull(layer.transform.parent.Find("FinishParticle"));
        Assert.Equal("burger/make/rice3/plasticwrap.png", layer.m_pans[0].transform.Find("Plastic").GetComponent<DynamicAsset>().url);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void RiceOneTakesTwoScoopsFromItsBowlAndGoesOnToTheWrap()
    {
        RollRiceLayer layer = Rice(5);
        for (int i = 0; i < 4; i++)
        {
            Scoop(layer, layer.m_riceBowl);
        }
        // Four scoops leave two in the second pan, scoop1 and scoop2, so each mould takes two
        // scoops.
        Assert.Equal(new[] { "burger/make/rice1/scoop1.png", "burger/make/rice1/scoop2.png" }, Urls(layer.m_pans[1].GetComponent<Container>().foodRoot));
        Host.Run(1.5f);
        PressMoulds(layer);

        Assert.True(Reached(5));
        // After pressing, the first pan's food holds a single url, the pressed control3.
        Assert.Equal(new[] { "burger/make/rice1/control3.png" }, Urls(layer.m_pans[0].GetComponent<Container>().foodRoot));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheWrapPulledDownOverEachPanInTurnWrapsBoth()
    {
        AddPlasticwrapLayer layer = Step<AddPlasticwrapLayer>(5, 5);
        // keep false leaves disAppearAffterEffect true on both pans.
        layer.m_pans = new[] { Pan("Pan0", new Vector3(-2, 0, 0), layer, false), Pan("Pan1", new Vector3(2, 0, 0), layer, false) };
        layer.m_plasticwrapBox = Obj("WrapBox", new Vector3(0, 3.5f, 0), layer, false, typeof(UIEffect));
        // The wrap is a child of the box, so showing or hiding the box shows or hides the wrap
        // with it.
        layer.m_plasticwrap = Tool<SpriteDrag>(Obj("Wrap", new Vector3(0, 3, 0), layer.m_plasticwrapBox.transform, true), null).gameObject;
        layer.m_plasticwrapBox.SetActive(false);
        Begin(layer);
        Host.Run(4f);

        for (int i = 0; i < 2; i++)
        {
            // Each pull goes to the origin; the pans are wrapped in order, pan 0 first.
            DragTo(layer.m_plasticwrap, Vector3.zero);
            Host.Run(3f);
            Assert.Equal("burger/make/rice1/plasticwrap.png", layer.m_pans[i].transform.Find("Plastic").GetComponent<DynamicAsset>().url);
        }

        Assert.True(Reached(6));
        Assert.Equal("burger/make/rice1/container.png", layer.m_pans[1].GetComponent<DynamicAsset>().url);
        Assert.False(layer.m_plasticwrapBox.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OilCoversThePanAndEachRiceCakeIsFriedAndStackedOnTheSecondPlate()
    {
        FryRiceLayer layer = Step<FryRiceLayer>(6, 5);
        layer.m_stove = Obj("Stove", new Vector3(0, -1, 0), layer, false);
        layer.m_fire = Obj("Fire", new Vector3(0, -1.5f, 0), layer, false);
        layer.m_pan = Obj("Pan", Vector3.zero, layer, true);
        // A 2 by 2 collider centred on the origin, which the oil traces below stay inside.
        layer.m_pan.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
        layer.m_oilRender = Obj("Oil", Vector3.zero, layer.m_pan.transform, false, typeof(RenderTexturePainter), typeof(PaintCompleteChecker)).GetComponent<RenderTexturePainter>();
        layer.m_plate = Obj("Plate", new Vector3(-4, -2, 0), layer, false, typeof(UIEffect));
        for (int i = 0; i < 2; i++)
        {
            // Two cakes on the plate at x -4.5 and -3.5, each dragged onto the pan.
            Tool<SpriteDrag>(Obj("Cake" + i, new Vector3(-4.5f + i, -2, 0), layer.m_plate.transform, true, typeof(BaseObject), typeof(DynamicAsset)), layer.m_pan);
        }
        layer.m_plate.SetActive(false);
        layer.m_plate2 = Obj("Plate2", new Vector3(4, -2, 0), layer, true, typeof(UIEffect));
        layer.m_plate2.SetActive(false);
        layer.m_oilBottle = Obj("Bottle", new Vector3(4, 2, 0), layer, true, typeof(BaseObject), typeof(DynamicAsset), typeof(UIEffect));
        Tool<SpriteDrag>(layer.m_oilBottle, layer.m_pan, true);
        Begin(layer);
        Host.Run(1.5f);

        // Three corners of oil are not enough: the plate of cakes stays hidden.
        Trace(layer.m_oilBottle, 0, new Vector3(0.4f, 0.4f, 0), new Vector3(0.4f, -0.4f, 0), new Vector3(-0.4f, -0.4f, 0));
        Assert.False(layer.m_plate.activeSelf);
        // The fourth corner and a stroke back across finish the oil, which shows the plate and
        // turns the bottle to oil2.
        Trace(layer.m_oilBottle, 0, new Vector3(-0.4f, 0.4f, 0), new Vector3(0.4f, 0.4f, 0));
        Assert.True(layer.m_plate.activeSelf);
        Assert.Equal("burger/make/fry/oil2.png", layer.m_oilBottle.GetComponent<DynamicAsset>().url);
        Host.Run(1.5f);

        for (int i = 0; i < 2; i++)
        {
            // Always takes the plate's first child, because a fried cake leaves the plate for the
            // second one.
            GameObject cake = layer.m_plate.transform.GetChild(0).gameObject;
            DragTo(cake, Vector3.zero);
            Host.Run(5.5f);
            DragTo(cake, layer.m_plate2.transform.position);
            Host.Run(1.5f);
            // Cakes stack 0.2 apart on the second plate: the first at local y 0.27, the second at
            // 0.47.
            Assert.Equal(new Vector3(0, 0.27f + 0.2f * i, 0), cake.transform.localPosition);
            Assert.Equal("burger/make/fry/rice_cake2.png", cake.GetComponent<DynamicAsset>().url);
        }

        // Frying is followed by step 2, not the next index.
        Assert.True(Reached(2));
        Assert.Equal(2, layer.m_plate2.transform.childCount);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EachBallIsUnwrappedAndSesameIsShakenOnEach()
    {
        AddRiceTopLayer layer = Step<AddRiceTopLayer>(7, 7);
        // Six rice kinds, three for each ball in turn.
        GameDatas.Instance.m_flavorsIndex = new[] { 2, 0, 1, 1, 2, 0 };
        layer.m_balls = Obj("Balls", Vector3.zero, layer, false, typeof(UIEffect));
        layer.m_riceBalls = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            RiceBall ball = Obj("RiceBall" + i, new Vector3(4 * i - 2, 0, 0), layer.m_balls.transform, false, typeof(RiceBall)).GetComponent<RiceBall>();
            ball.m_ball = Box("Ball", ball.transform.position, ball).gameObject;
            ball.m_plastic = Tool<SpriteDrag>(Obj("Plastic", ball.transform.position, ball, true), ball.m_ball).gameObject;
            layer.m_riceBalls[i] = ball.gameObject;
        }
        layer.m_sesame = Obj("Sesame", new Vector3(0, 3, 0), layer, true, typeof(UIEffect));
        PourIngredient pour = Tool<PourIngredient>(layer.m_sesame, layer.m_balls);
        pour.disAppearAffterEffect = pour.destoryAffterDisppear = false;
        layer.m_sesame.SetActive(false);
        Begin(layer);
        Host.Run(1.5f);

        foreach (GameObject ball in layer.m_riceBalls)
        {
            GameObject plastic = ball.GetComponent<RiceBall>().m_plastic;
            // Pulls each wrap 2 units straight up; once both are off, the sesame shows.
            DragTo(plastic, plastic.transform.position + new Vector3(0, 2, 0));
        }
        Assert.True(layer.m_sesame.activeSelf);
        Host.Run(1.5f);
        foreach (GameObject ball in layer.m_riceBalls)
        {
            DragTo(layer.m_sesame, ball.transform.position);
            Host.Run(6f);
        }

        Assert.True(Reached(2));
        // The first ball stacks kinds 2, 0 and 1, each plus one, as up3, up1, up2, then the
        // sesame; the second uses 1, 2 and 0.
        Assert.Equal(new[] { "burger/make/finish/rice_up3.png", "burger/make/finish/rice_up1.png", "burger/make/finish/rice_up2.png", "burger/make/ingredient/sesame0.png" },
            Urls(layer.m_riceBalls[0].GetComponent<RiceBall>().m_ball.GetComponent<Container>().foodRoot));
        Assert.Equal(new[] { "burger/make/finish/rice_up2.png", "burger/make/finish/rice_up3.png", "burger/make/finish/rice_up1.png", "burger/make/ingredient/sesame0.png" },
            Urls(layer.m_riceBalls[1].GetComponent<RiceBall>().m_ball.GetComponent<Container>().foodRoot));
        // The second ball's wrap ends at world x 10.
        Assert.Equal(10f, layer.m_riceBalls[1].GetComponent<RiceBall>().m_plastic.transform.position.x, 2);
        Assert.Empty(Host.Exceptions);
    }

    TypeScrollViewController Types(string type, Component parent)
    {
        GameObject content;
        TypeScrollViewController list = Picker(type, parent, out content).AddComponent<TypeScrollViewController>();
        list.m_content = content;
        list.m_itemPrefab = m_cell;
        list.m_decType = type;
        // Unlike the item lists built by Items, the type list loads on its own.
        list.m_autoLoad = true;
        return list;
    }

    // The recipe card: waits off screen (above) until shown.
    GameObject Recipe()
    {
        GameObject card = new GameObject("Recipe", typeof(RectTransform));
        card.SetActive(false);
        card.transform.SetParent(m_ui.transform.parent, false);
        UIEffect fx = card.AddComponent<UIEffect>();
        fx.autoShow = fx.showScreen = false;
        fx.appearDirection = UIEffect.AppearDirection.Up;
        fx.appearOffset = 10;
        RecipeLayer recipe = card.AddComponent<RecipeLayer>();
        recipe.m_btnNext = UiPart("Next", card);
        recipe.m_btnPhoto = UiPart("Photo", card);
        recipe.m_food = UiPart("Food", card);
        recipe.m_foodFrame = UiPart("Frame", card);
        recipe.m_mask = UiPart("Mask", card);
        // The Flash part's Image serves as the layer's photo mask.
        recipe.m_photoMask = UiPart("Flash", card).GetComponent<Image>();
        return card;
    }

    static ScreenCaptureRect Capture(Component root)
    {
        ScreenCaptureRect capture = new GameObject("Capture").AddComponent<ScreenCaptureRect>();
        capture.m_captureList = new[] { root.transform };
        // A 2 by 2 world-unit rectangle centred on root; for the burger at (0, -1) it runs from
        // (-1, 0) to (1, -2).
        capture.m_leftTop = root.transform.position + new Vector3(-1, 1, 0);
        capture.m_rightBottom = root.transform.position + new Vector3(1, -1, 0);
        return capture;
    }

    BurgerPage.DecorateLayer Decorate(int flavor)
    {
        BurgerPage.DecorateLayer layer = Step<BurgerPage.DecorateLayer>(8, flavor);
        GameDatas.Instance.m_meatIndex = 1;
        GameDatas.Instance.m_packageIndex = 1;
        layer.m_typeScrollView = Types("burger", m_ui).gameObject;
        ScrollViewController items = Items("", m_ui);
        // The item list waits for a type to be picked and does not load on its own.
        items.m_autoLoad = false;
        layer.m_decorateionScrollView = items.gameObject;
        layer.m_banner = UiPart("Banner", m_ui.gameObject);
        layer.m_banner.AddComponent<UIEffect>();
        layer.m_banner.SetActive(false);
        Burger burger = Obj("Burger", new Vector3(0, -1, 0), layer, true, typeof(Burger)).GetComponent<Burger>();
        burger.m_down = Box("Down", burger.transform.position, burger).gameObject;
        burger.m_up = Box("Up", burger.transform.position, burger).gameObject;
        burger.m_meat = Child("Meat", burger.gameObject);
        burger.m_decoration = new GameObject("Decoration");
        burger.m_decoration.transform.SetParent(burger.transform, false);
        // Lid and patty start hidden; the patty appears only when the loose meat is dropped on the
        // burger.
        burger.m_up.SetActive(false);
        burger.m_meat.SetActive(false);
        layer.m_burger = burger;
        layer.m_meatPlate = Obj("MeatPlate", new Vector3(4, -2, 0), layer, false, typeof(UIEffect));
        // The loose patty sits on its plate and is dragged onto the burger.
        layer.m_meat = Tool<SpriteDrag>(Obj("LooseMeat", new Vector3(4, -2, 0), layer.m_meatPlate.transform, true, typeof(DynamicAsset)), burger.gameObject).gameObject;
        layer.m_capture = Capture(burger);
        layer.m_recipy = Recipe();
        Begin(layer);
        Host.Run(1.5f);
        return layer;
    }

    [Fact]
    public void ThePattyGoesOnTheBunToppingsStackAndNextCoversAndCapturesTheBurger()
    {
        BurgerPage.DecorateLayer layer = Decorate(2);
        Burger burger = layer.m_burger;
        ScrollViewController items = layer.m_decorateionScrollView.GetComponent<ScrollViewController>();

        // Inactive parts count too: flavour 2 gives bread 3, and meat index 1 gives roast/2.
        Assert.Equal(new[] { "burger/bread/down3.png", "burger/bread/up3.png", "burger/roast/2/4.png" }, Urls(burger.gameObject));
        DragTo(layer.m_meat, burger.transform.position);
        // The drop takes effect at once, with no time run.
        Assert.True(burger.m_meat.activeSelf);
        Assert.False(layer.m_meat.activeSelf);
        Settle();
        // The second type tab opens the cheese items.
        Host.Click(layer.m_typeScrollView.GetComponent<TypeScrollViewController>().m_content.transform.GetChild(1).gameObject);
        Host.Click(items.ItemsList[2]);
        // Reset, after one step, empties the decoration holder.
        Press("Btn_Reset");
        Host.Step();
        Assert.Equal(0, burger.m_decoration.transform.childCount);
        Host.Click(items.ItemsList[0]);
        Host.Click(items.ItemsList[3]);
        // Items 0 and 3 give cheese 1 and 4, in the order placed.
        Assert.Equal(new[] { "burger/dec/cheese/1.png", "burger/dec/cheese/4.png" }, Urls(burger.m_decoration));

        Press("Btn_Next");
        Assert.True(Reached(9));
        Assert.True(burger.m_up.activeSelf);
        // Next puts the lid on at local y 1.4 and captures the burger, leaving at least one pixel
        // with alpha above 0.
        Assert.Equal(1.4f, burger.m_up.transform.localPosition.y, 3);
        Assert.Contains(layer.m_capture.texture.GetPixels(), c => c.a > 0);
        Assert.Equal("recipe/recipe_icecream.png", layer.m_recipy.GetComponent<RecipeLayer>().m_foodFrame.GetComponent<DynamicAsset>().url);
        Assert.NotNull(layer.m_recipy.GetComponent<RecipeLayer>().m_food.GetComponent<Image>().sprite);
        Assert.False(items.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    BurgerPage.EatLayer Eat()
    {
        BurgerPage.EatLayer layer = Step<BurgerPage.EatLayer>(9);
        layer.m_foodRender = Obj("Food", Vector3.zero, layer, false, typeof(RenderTexturePainter)).GetComponent<RenderTexturePainter>();
        // The painter erases the burger texture, so bites lower its alpha.
        layer.m_foodRender.isErase = true;
        layer.m_foodRender.sourceTexture = Resources.Load<Texture2D>("burger/eat/burger");
        layer.m_tapEat = Obj("TapEat", new Vector3(3, 3, 0), layer, false, typeof(UIEffect));
        layer.m_capture = Capture(layer.m_foodRender);
        layer.m_recipy = Recipe();
        // Not started here; each test calls Begin itself or moves the manager directly.
        return layer;
    }

    static float Left(BurgerPage.EatLayer layer)
    {
        Color[] pixels = layer.m_foodRender.GetComponent<SpriteRenderer>().sprite.texture.GetPixels();
        // Mean alpha over the eaten texture: 1 is untouched; 0.4 means 60% of the alpha is gone on
        // average.
        return pixels.Sum(c => c.a) / pixels.Length;
    }

    [Fact]
    public void BitesEatTheBurgerAndNextShowsTheRecipeCardThenCountsTheLevel()
    {
        BurgerPage.EatLayer layer = Eat();
        Begin(layer);
        Host.Run(1f);

        // Seven bites at the centre are not enough to show Next.
        for (int i = 0; i < 7; i++)
        {
            Host.Tap(Vector3.zero);
        }
        Assert.False(m_ui.GetButton("Btn_Next").activeSelf);
        // Six more bites at x -0.33 and 0.33, y -0.33, 0 and 0.33, bring the mean alpha down to
        // 0.4 or less.
        foreach (float x in new[] { -0.33f, 0.33f })
        {
            foreach (float y in new[] { -0.33f, 0, 0.33f })
            {
                Host.Tap(new Vector3(x, y, 0));
            }
        }
        Assert.InRange(Left(layer), 0f, 0.4f);
        Assert.True(m_ui.GetButton("Btn_Next").activeSelf);
        Assert.NotNull(layer.transform.Find("eat_particle"));
        // Eat again restores the full burger, to within three decimals.
        Press("Btn_EatAgain");
        Assert.Equal(1f, Left(layer), 3);

        Press("Btn_Next");
        RecipeLayer recipe = layer.m_recipy.GetComponent<RecipeLayer>();
        Host.Run(1f);
        Assert.True(Host.RunUntil(() => recipe.m_btnNext.activeSelf, 5));
        Assert.False(m_ui.GetButton("Btn_Back").activeSelf);
        // A tap while the recipe card is showing does not bite.
        Host.Tap(Vector3.zero);
        Assert.Equal(1f, Left(layer), 3);
        LeaveThroughRecipeCard(recipe);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BackLeavesTheBitesAndReturnsToDecorating()
    {
        BurgerPage.EatLayer layer = Eat();
        // The Back button is shown by hand, and the manager is moved to step 8 and then on with
        // FinishByStep(0), without Begin.
        m_ui.GetButton("Btn_Back").SetActive(true);
        m_manager.m_stepIndex = 8;
        m_steps[8].SetActive(true);
        Settle();
        m_manager.FinishByStep(0);
        Settle();
        // A single bite, which leaves between 60% and 90% of the alpha.
        Host.Tap(new Vector3(0.3f, 0, 0));

        Press("Btn_Back");
        Host.Step();
        Assert.True(m_steps[8].activeSelf);
        Assert.False(layer.gameObject.activeSelf);
        Assert.True(m_ui.GetButton("Btn_Reset").activeSelf);
        float left = Left(layer);
        // After going back, taps no longer bite.
        Host.Tap(Vector3.zero);
        Assert.Equal(left, Left(layer));
        Assert.InRange(left, 0.6f, 0.9f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AFlavourSevenBunIsStackedFromTheRiceKindsOfBothMoulds()
    {
        GameDatas.Instance.m_flavorsIndex = new[] { 2, 0, 1, 1, 2, 0 };
        BurgerPage.DecorateLayer layer = Decorate(7);
        Burger burger = layer.m_burger;

        // The bottom bun stacks the first three kinds (2, 0, 1, each plus one) and the top the
        // last three plus the sesame.
        Assert.Equal(new[] { "burger/make/finish/rice_down3.png", "burger/make/finish/rice_down1.png", "burger/make/finish/rice_down2.png" },
            Urls(burger.m_down.GetComponent<Container>().foodRoot));
        Assert.Equal(new[] { "burger/make/finish/rice_up2.png", "burger/make/finish/rice_up3.png", "burger/make/finish/rice_up1.png", "burger/make/ingredient/sesame0.png" },
            Urls(burger.m_up.GetComponent<Container>().foodRoot));
        // The bottom bun sits at local y 0.2.
        Assert.Equal(0.2f, burger.m_down.transform.localPosition.y, 3);

        // Next with no topping placed hides a Reset that was never shown.
        DragTo(layer.m_meat, burger.transform.position);
        Press("Btn_Next");
        Assert.True(Reached(9));
        Assert.Empty(Host.Exceptions);
    }
}
