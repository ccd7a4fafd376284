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
    GameObject[] m_steps;
    GameObject m_cell;

    // BurgerMakeScene with its ten step slots; the layer under test is the current step.
    T Step<T>(int at, int flavor = 0) where T : BaseLayer
    {
        MainCamera();
        m_ui = Ui("Btn_Next", "Btn_Reset", "Btn_EatAgain", "Btn_Back", "Btn_Home");
        T layer = Layer<T>();
        m_steps = new GameObject[10];
        for (int i = 0; i < 10; i++)
        {
            m_steps[i] = i == at ? layer.gameObject : Layer<Transform>("Step" + i).gameObject;
        }
        m_manager = Controller<BasePageManager>(m_steps);
        m_manager.m_stepIndex = at;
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
        GameObject from = m_steps[m_manager.m_stepIndex];
        return Host.RunUntil(() => m_steps[step].activeSelf, 60) && !from.activeSelf;
    }

    static GameObject Obj(string name, Vector3 pos, Component parent, bool collider, params Type[] types)
    {
        GameObject go = Sprite(name, pos, parent.transform, collider);
        foreach (Type t in types)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static GameObject Child(string name, GameObject parent, params Type[] types)
    {
        GameObject go = Obj(name, parent.transform.position, parent.transform, false, types);
        go.AddComponent<DynamicAsset>();
        return go;
    }

    static Container Box(string name, Vector3 pos, Component parent, params Type[] types)
    {
        Container c = Obj(name, pos, parent, true, types).AddComponent<Container>();
        c.gameObject.AddComponent<DynamicAsset>();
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
            go.GetComponent<SpriteDrag>().triggerPos = new GameObject("Trigger").transform;
            go.GetComponent<SpriteDrag>().triggerPos.SetParent(go.transform, false);
        }
        go.AddComponent<CollisionSpriteTool>().collidersContainer = target != null ? target.transform : null;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void DragTo(GameObject go, Vector3 to, int steps = 10)
    {
        Host.Drag(go.transform.position, to, steps);
    }

    static string[] Urls(GameObject root)
    {
        return root.GetComponentsInChildren<DynamicAsset>(true).Select(d => d.url).ToArray();
    }

    void Press(string button)
    {
        GameObject go = m_ui.GetButton(button);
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
        go.SetActive(false);
        content = UiPart("Content", go);
        content.AddComponent<GridLayoutGroup>();
        go.GetComponent<ScrollRect>().content = content.GetComponent<RectTransform>();
        go.GetComponent<ScrollRect>().viewport = UiPart("Viewport", go).GetComponent<RectTransform>();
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

        Assert.Equal(8, layer.m_scrollview.ItemsList.Count);
        Host.Click(layer.m_scrollview.ItemsList[bun]);
        Host.Click(layer.m_scrollview.ItemsList[bun == 2 ? 6 : 2]);

        Assert.Equal(bun, GameDatas.Instance.m_flavorIndex);
        Assert.True(Reached(next));
        Assert.False(m_steps[next == 1 ? 4 : 1].activeSelf);
        Assert.False(layer.m_scrollview.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // Presses on the object, moves it to a point and holds it there for some frames before letting go.
    static void Hold(GameObject go, Vector3 to, int frames)
    {
        Vector3 from = go.transform.position;
        Host.PointerDown(Camera.main.WorldToScreenPoint(from));
        Host.Step();
        for (int i = 1; i <= 10; i++)
        {
            Host.PointerMove(Camera.main.WorldToScreenPoint(Vector3.Lerp(from, to, i / 10f)));
            Host.Step();
        }
        Host.Step(frames);
        Host.PointerUp();
        Host.Step();
    }

    [Fact]
    public void TheKnifeHeldOnTheBreadCutsItAndTheTopLifts()
    {
        CutBreadLayer layer = Step<CutBreadLayer>(1, 2);
        layer.m_bread = Obj("Bread", Vector3.zero, layer, true, typeof(UIEffect));
        layer.m_breadDown = Child("Down", layer.m_bread);
        layer.m_breadUp = Child("Up", layer.m_bread);
        layer.m_knife = Obj("Knife", new Vector3(3, -2, 0), layer, true, typeof(UIEffect));
        Tool<SpriteDrag>(layer.m_knife, layer.m_bread, true);
        Begin(layer);
        Host.Run(1.5f);

        Hold(layer.m_knife, new Vector3(0, 0.3f, 0), 30);
        Assert.Equal(0f, layer.m_breadUp.transform.localPosition.y);
        Hold(layer.m_knife, new Vector3(0.2f, 0.3f, 0), 30);

        Assert.True(Reached(2));
        Assert.Equal(new[] { "burger/bread/down3.png", "burger/bread/up3.png" }, Urls(layer.m_bread));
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
        Host.Click(layer.m_scrollview.ItemsList[3]);
        Assert.Equal(3, GameDatas.Instance.m_meatIndex);
        Assert.Same(layer.m_scrollview.ItemsList[3].transform, layer.m_ok.transform.parent);

        Press("Btn_Next");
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
        GameDatas.Instance.m_meatIndex = 2;
        layer.m_plate = Obj("Plate", new Vector3(-4, -1, 0), layer, true, typeof(UIEffect));
        layer.m_stove = Obj("Stove", new Vector3(2, 0, 0), layer, true);
        layer.m_meat = Child("Meat", layer.m_plate);
        Clamp clamp = Tool<Clamp>(Obj("Clamp", new Vector3(4, -3, 0), layer, true, typeof(BaseObject), typeof(UIEffect)), layer.m_plate);
        clamp.m_up = Child("Up", clamp.gameObject);
        clamp.m_food = Child("Food", clamp.gameObject);
        clamp.m_food.SetActive(false);
        layer.m_clamp = clamp.gameObject;
        layer.m_plate.GetComponent<UIEffect>().disAppearAffterEffect = false;
        clamp.GetComponent<UIEffect>().disAppearAffterEffect = false;
        Begin(layer);
        Host.Run(1.5f);

        DragTo(layer.m_clamp, layer.m_plate.transform.position);
        Host.Run(2.5f);
        Assert.True(clamp.m_food.activeSelf);
        Assert.False(layer.m_meat.activeSelf);
        DragTo(layer.m_clamp, layer.m_stove.transform.position);
        Host.Run(12f);
        Assert.Equal("burger/roast/3/3.png", layer.m_meat.GetComponent<DynamicAsset>().url);
        Host.Run(10f);
        Assert.Equal("burger/roast/3/4.png", layer.m_meat.GetComponent<DynamicAsset>().url);

        DragTo(layer.m_clamp, layer.m_stove.transform.position);
        Host.Run(2f);
        Assert.Equal("burger/roast/3/1.png", layer.m_meat.GetComponent<DynamicAsset>().url);
        Host.Run(22f);
        DragTo(layer.m_clamp, layer.m_stove.transform.position);
        Host.Run(2.5f);
        Assert.Equal(0f, layer.m_plate.transform.position.x, 3);
        DragTo(layer.m_clamp, layer.m_plate.transform.position);

        Assert.True(Reached(8));
        Assert.Same(layer.m_plate.transform, layer.m_meat.transform.parent);
        Assert.True(layer.m_meat.activeSelf);
        Assert.Equal("burger/roast/3/4.png", layer.m_meat.GetComponent<DynamicAsset>().url);
        Assert.Empty(Host.Exceptions);
    }

    static GameObject Pan(string name, Vector3 pos, Component parent, bool keep)
    {
        UIEffect fx = Box(name, pos, parent, typeof(UIEffect)).GetComponent<UIEffect>();
        fx.autoShow = false;
        fx.appearDirection = UIEffect.AppearDirection.Left;
        fx.appearOffset = 10;
        fx.disAppearAffterEffect = !keep;
        return fx.gameObject;
    }

    static GameObject Bowl(string name, Vector3 pos, Transform parent, int tag)
    {
        GameObject bowl = Obj(name, pos, parent, true, typeof(BaseObject), typeof(UIEffect));
        bowl.GetComponent<BaseObject>().tag = tag;
        Child("Rice", bowl);
        return bowl;
    }

    RollRiceLayer Rice(int flavor)
    {
        RollRiceLayer layer = Step<RollRiceLayer>(4, flavor);
        layer.m_pans = new[] { Pan("Pan0", new Vector3(-2, 0, 0), layer, true), Pan("Pan1", new Vector3(2, 0, 0), layer, true) };
        layer.m_riceBowls = new GameObject("Bowls", typeof(UIEffect));
        layer.m_riceBowls.transform.SetParent(layer.transform);
        layer.m_riceBowls.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            Bowl("Bowl" + i, new Vector3(3 * i - 3, 3, 0), layer.m_riceBowls.transform, i);
        }
        layer.m_riceBowl = Bowl("Bowl", new Vector3(0, 3, 0), layer.transform, 0);
        layer.m_riceBowl.SetActive(false);
        layer.m_spoon = Tool<BaseObject>(Obj("Spoon", new Vector3(4, -3, 0), layer, true, typeof(UIEffect)), null).gameObject;
        Child("Rice", layer.m_spoon);
        layer.m_spoon.SetActive(false);
        layer.m_tool = Tool<UIEffect>(Obj("Press", new Vector3(-4, -3, 0), layer, true), null).gameObject;
        layer.m_tool.SetActive(false);
        Begin(layer);
        Host.Run(4f);
        return layer;
    }

    static void Scoop(RollRiceLayer layer, GameObject bowl)
    {
        DragTo(layer.m_spoon, bowl.transform.position);
        Host.Run(1.5f);
        DragTo(layer.m_spoon, new Vector3(0, 0, 0));
        Host.Run(2f);
    }

    static void PressMoulds(RollRiceLayer layer)
    {
        for (int i = 0; i < 6; i++)
        {
            DragTo(layer.m_tool, Vector3.zero);
            Host.Run(i == 2 ? 3f : 1.6f);
        }
    }

    [Fact]
    public void FlavourSevenTakesThreeBowlsPerMouldAndEachMouldIsPressedThreeTimes()
    {
        GameDatas.Instance.m_flavorsIndex = new int[4];
        RollRiceLayer layer = Rice(7);
        Transform bowls = layer.m_riceBowls.transform;
        foreach (int bowl in new[] { 0, 1, 2, 2, 1, 0 })
        {
            Scoop(layer, bowls.GetChild(bowl).gameObject);
        }
        Assert.Equal(new[] { 0, 1, 2, 2, 1, 0 }, GameDatas.Instance.m_flavorsIndex);
        Assert.Equal(new[] { "burger/make/rice3/rice3.png", "burger/make/rice3/rice2.png", "burger/make/rice3/rice1.png" },
            Urls(layer.m_pans[1].GetComponent<Container>().foodRoot));
        Assert.Equal("RiceMask2", layer.m_pans[1].GetComponent<Container>().foodRoot.transform.GetChild(2).GetComponent<SpriteRenderer>().material.name);

        Host.Run(1.5f);
        PressMoulds(layer);

        Assert.True(Reached(7));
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
        Assert.Equal(new[] { "burger/make/rice1/scoop1.png", "burger/make/rice1/scoop2.png" }, Urls(layer.m_pans[1].GetComponent<Container>().foodRoot));
        Host.Run(1.5f);
        PressMoulds(layer);

        Assert.True(Reached(5));
        Assert.Equal(new[] { "burger/make/rice1/control3.png" }, Urls(layer.m_pans[0].GetComponent<Container>().foodRoot));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheWrapPulledDownOverEachPanInTurnWrapsBoth()
    {
        AddPlasticwrapLayer layer = Step<AddPlasticwrapLayer>(5, 5);
        layer.m_pans = new[] { Pan("Pan0", new Vector3(-2, 0, 0), layer, false), Pan("Pan1", new Vector3(2, 0, 0), layer, false) };
        layer.m_plasticwrapBox = Obj("WrapBox", new Vector3(0, 3.5f, 0), layer, false, typeof(UIEffect));
        layer.m_plasticwrap = Tool<SpriteDrag>(Obj("Wrap", new Vector3(0, 3, 0), layer.m_plasticwrapBox.transform, true), null).gameObject;
        layer.m_plasticwrapBox.SetActive(false);
        Begin(layer);
        Host.Run(4f);

        for (int i = 0; i < 2; i++)
        {
            DragTo(layer.m_plasticwrap, Vector3.zero);
            Host.Run(3f);
            Assert.Equal("burger/make/rice1/plasticwrap.png", layer.m_pans[i].transform.Find("Plastic").GetComponent<DynamicAsset>().url);
        }

        Assert.True(Reached(6));
        Assert.Equal("burger/make/rice1/container.png", layer.m_pans[1].GetComponent<DynamicAsset>().url);
        Assert.False(layer.m_plasticwrapBox.activeSelf);
        Assert.Empty(Host.Exceptions);
    }
}
