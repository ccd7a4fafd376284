using System;
using System.Linq;
using CorndogPage;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Bake = CorndogPage.BakeLayer;
using Decorate = CorndogPage.DecorateLayer;
using MixFlour = CorndogPage.MixFlourLayer;

public class CorndogTests : GameTest
{
    GameUIManager m_ui;
    GameObject m_next;
    GameObject m_prefabs;

    public CorndogTests()
    {
        PourIngredient.isPouring = false;
        CrackEgg.isCracking = false;
    }

    // Camera, game UI, the layer under test (inactive until Begin) and the step after it.
    T Scene<T>() where T : BaseLayer
    {
        MainCamera();
        m_ui = Ui("Btn_Next", "Btn_Reset", "Btn_EatAgain", "Btn_Back");
        T layer = Layer<T>();
        m_next = Layer<BaseObject>("Next").gameObject;
        Controller<BasePageManager>(layer.gameObject, m_next);
        return layer;
    }

    static void Begin(BaseLayer layer)
    {
        layer.gameObject.SetActive(true);
        Settle();
    }

    void AssertMovedOn(BaseLayer layer)
    {
        Assert.True(Host.RunUntil(() => m_next.activeSelf, 5));
        Assert.False(layer.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    bool Shown(string button)
    {
        return m_ui.GetButton(button).activeSelf;
    }

    void Click(string button)
    {
        Host.Click(m_ui.GetButton(button));
        Host.Run(0.6f);
    }

    static GameObject Obj(string name, Vector3 pos, Component parent, bool collider, params Type[] types)
    {
        GameObject go = Sprite(name, pos, parent == null ? null : parent.transform, collider);
        foreach (Type t in types)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static GameObject Obj(string name, Vector3 pos, GameObject parent, bool collider, params Type[] types)
    {
        return Obj(name, pos, parent.transform, collider, types);
    }

    // A scroll list (ScrollViewController or TypeScrollViewController) of decType, inactive, with its cell prefab.
    T List<T>(string decType) where T : MonoBehaviour
    {
        if (m_prefabs == null)
        {
            m_prefabs = new GameObject("Prefabs");
            m_prefabs.SetActive(false);
        }
        GameObject go = new GameObject(decType, typeof(ScrollRect), typeof(UIEffect));
        go.SetActive(false);
        GameObject content = new GameObject("Content", typeof(GridLayoutGroup));
        content.transform.SetParent(go.transform);
        ItemCell cell = new GameObject("Cell", typeof(RectTransform)).AddComponent<ItemCell>();
        cell.transform.SetParent(m_prefabs.transform);
        cell.m_Bg = new GameObject("Bg", typeof(Image), typeof(DynamicAsset));
        cell.m_Btn = new GameObject("Btn", typeof(Image), typeof(DynamicAsset));
        cell.m_Bg_h = new GameObject("Bg_h", typeof(Image), typeof(DynamicAsset));
        foreach (GameObject part in new[] { cell.m_Bg, cell.m_Btn, cell.m_Bg_h })
        {
            part.transform.SetParent(cell.transform);
        }
        dynamic list = go.AddComponent<T>();
        list.m_content = content;
        list.m_itemPrefab = cell.gameObject;
        list.m_decType = decType;
        return (T)list;
    }

    static GameObject ProgressBar()
    {
        GameObject go = new GameObject("Progress");
        go.SetActive(false);
        Progress progress = go.AddComponent<Progress>();
        progress.m_bar = new GameObject("Bar", typeof(RectTransform));
        progress.m_check = new GameObject("Check");
        progress.m_bar.transform.SetParent(go.transform);
        progress.m_check.transform.SetParent(go.transform);
        go.AddComponent<UIEffect>();
        return go;
    }

    static void DragTo(GameObject go, GameObject target)
    {
        Host.Drag(go.transform.position, target.transform.position);
    }

    static void SpoonTrips(Bake layer)
    {
        for (int i = 0; i < 2; i++)
        {
            Host.Run(1.1f);
            DragTo(layer.m_spoon, layer.m_bowl);
            Host.Run(1.3f);
            DragTo(layer.m_spoon, layer.m_oven);
            Host.Run(1.5f);
        }
    }

    static GameObject Holder(GameObject go)
    {
        GameObject food = new GameObject("Food");
        food.transform.SetParent(go.transform, false);
        go.AddComponent<Container>().foodRoot = food;
        return go;
    }

    static string[] Food(GameObject container)
    {
        return container.GetComponent<Container>().foodRoot.GetComponentsInChildren<DynamicAsset>()
            .Select(d => System.IO.Path.GetFileNameWithoutExtension(d.url)).ToArray();
    }

    // A draggable ingredient of the given tag, dropped on target; hidden when it waits for its turn.
    static GameObject Tool(string name, Vector3 pos, Component parent, int tag, GameObject target, bool active, params Type[] types)
    {
        GameObject go = Obj(name, pos, parent, true, types);
        go.AddComponent<DynamicAsset>();
        go.AddComponent<SpriteDrag>();
        go.AddComponent<CollisionSpriteTool>().collidersContainer = target.transform;
        go.AddComponent<BaseObject>().tag = tag;
        PourIngredient pour = go.GetComponent<PourIngredient>();
        if (pour != null)
        {
            pour.target = target;
            pour.pourTime = 1;
        }
        if (go.GetComponent<CrackEgg>() != null)
        {
            go.GetComponent<CrackEgg>().target = target;
        }
        go.SetActive(active);
        return go;
    }

    static GameObject Sieve(string name, Vector3 pos, MixFlour layer)
    {
        GameObject sieve = Holder(Obj(name, pos, layer, true, typeof(FlourFall), typeof(UIEffect)));
        SpriteTouch touch = sieve.AddComponent<SpriteTouch>();
        touch.m_target = layer.gameObject;
        touch.m_downMethod = "OnSieveClick";
        sieve.GetComponent<FlourFall>().m_fall = Obj("Fall", pos, sieve, false);
        sieve.SetActive(false);
        return sieve;
    }

    static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject Recipe()
    {
        GameObject go = new GameObject("Recipe", typeof(RectTransform));
        go.SetActive(false);
        go.AddComponent<UIEffect>().autoShow = false;
        RecipeLayer recipe = go.AddComponent<RecipeLayer>();
        recipe.m_btnNext = Child(go, "Next", typeof(Image));
        recipe.m_btnPhoto = Child(go, "Photo", typeof(Image));
        recipe.m_food = Child(go, "Food", typeof(Image));
        recipe.m_foodFrame = Child(go, "Frame", typeof(Image), typeof(DynamicAsset));
        recipe.m_mask = Child(go, "Mask", typeof(RectTransform));
        recipe.m_photoMask = Child(go, "Flash", typeof(Image)).GetComponent<Image>();
        return go;
    }

    static RenderTexturePainter Painter(string name, Vector3 pos, GameObject parent)
    {
        GameObject go = Child(parent, name, typeof(SpriteRenderer), typeof(RenderTexturePainter));
        go.transform.position = pos;
        go.GetComponent<SpriteRenderer>().sortingOrder = 1;
        return go.GetComponent<RenderTexturePainter>();
    }

    static int Opaque(Texture2D picture)
    {
        return picture.GetPixels().Count(c => c.a > 0);
    }

    static GameObject Item(Component list, int index)
    {
        return list.transform.Find("Content").GetChild(index).gameObject;
    }

    static void Pick(Component list, int index)
    {
        Host.Click(Item(list, index));
        Host.Step(2);
    }

    [Fact]
    public void AStickTapMovesTheTickSlidesThePreviewInAndStoresTheStick()
    {
        ChooseStickLayer layer = Scene<ChooseStickLayer>();
        layer.m_ok = new GameObject("Ok", typeof(ScaleEffect));
        layer.m_ok.SetActive(false);
        layer.m_scrollview = List<ScrollViewController>("corndog_stick");
        Begin(layer);

        Host.Click(Item(layer.m_scrollview, 2));
        Host.Run(0.6f);
        Assert.Same(Item(layer.m_scrollview, 2).transform, layer.m_ok.transform.parent);
        Assert.Equal(Vector3.one, layer.m_ok.transform.localScale);
        Assert.Equal(2, GameDatas.Instance.m_strawIndex);
        DynamicAsset stick = layer.GetComponentInChildren<DynamicAsset>();
        Assert.Equal("corndog/stick/stick3.png", stick.url);
        Assert.Equal(0f, stick.transform.position.x, 3);
        Assert.True(Shown("Btn_Next"));

        Host.Click(Item(layer.m_scrollview, 4));
        Host.Run(0.6f);
        Assert.False(stick);
        Assert.Equal("corndog/stick/stick5.png", layer.GetComponentInChildren<DynamicAsset>().url);
        Assert.Equal(4, GameDatas.Instance.m_strawIndex);

        Click("Btn_Next");
        Assert.False(layer.m_scrollview.gameObject.activeSelf);
        AssertMovedOn(layer);
    }

    [Fact]
    public void TheSausageDroppedOnTheStickSlidesDownOntoIt()
    {
        GameDatas.Instance.m_strawIndex = 3;
        StickSaudageLayer layer = Scene<StickSaudageLayer>();
        layer.m_plate = Obj("Plate", new Vector3(-3, -2, 0), layer, false, typeof(UIEffect));
        layer.m_stick = Obj("Stick", new Vector3(3, 0, 0), layer, true, typeof(DynamicAsset));
        GameObject sausage = layer.m_sausage = Obj("Sausage", new Vector3(-3, -2, 0), layer.m_plate, true,
            typeof(DynamicAsset), typeof(SpriteDrag), typeof(CollisionSpriteTool), typeof(SortLayerManager));
        sausage.GetComponent<CollisionSpriteTool>().collidersContainer = layer.m_stick.transform;
        Begin(layer);
        Assert.Equal("corndog/stick/stick4.png", layer.m_stick.GetComponent<DynamicAsset>().url);

        Host.Drag(sausage.transform.position, layer.m_stick.transform.position);
        Assert.Equal("corndog/stick/sausage1.png", sausage.GetComponent<DynamicAsset>().url);
        Assert.Equal("Tool", sausage.GetComponent<SpriteRenderer>().sortingLayerName);
        Host.Run(2.5f);
        Assert.Same(layer.m_stick.transform, sausage.transform.parent);
        Assert.Equal(Vector3.zero, sausage.transform.localPosition);
        Assert.False(layer.m_plate.activeSelf);
        AssertMovedOn(layer);
    }
    [Fact]
    public void BatterSausagesASprinkleAndTopBatterBakeIntoCorndogs()
    {
        GameDatas.Instance.m_strawIndex = 1;
        Bake layer = Scene<Bake>();
        GameObject oven = layer.m_oven = Obj("Oven", Vector3.zero, layer, true, typeof(CorndogOven));
        oven.GetComponent<BoxCollider2D>().size = new Vector2(4, 3);
        CorndogOven machine = oven.GetComponent<CorndogOven>();
        machine.m_up = Obj("Up", new Vector3(0, 1, 0), oven, false);
        machine.m_cover = Obj("Cover", Vector3.zero, oven, false);
        machine.m_cover.SetActive(false);
        machine.m_foods = new GameObject("Foods");
        machine.m_foods.transform.SetParent(oven.transform);
        layer.m_bowl = Obj("Bowl", new Vector3(5, -3, 0), layer, true, typeof(UIEffect));
        GameObject spoon = layer.m_spoon = Obj("Spoon", new Vector3(3, -3, 0), layer, true,
            typeof(CollisionSpriteTool), typeof(SpriteDrag), typeof(UIEffect), typeof(BaseObject));
        spoon.GetComponent<CollisionSpriteTool>().collidersContainer = layer.m_bowl.transform;
        Obj("SpoonIn", spoon.transform.position, spoon, false).GetComponent<SpriteRenderer>().enabled = false;
        layer.m_plate = Obj("Plate", new Vector3(-5, -3, 0), layer, false, typeof(UIEffect));
        layer.m_sausages = Obj("Sausages", new Vector3(-5, -3, 0), layer, false, typeof(UIEffect));
        layer.m_plate.SetActive(false);
        layer.m_sausages.SetActive(false);
        layer.m_decScrollView = List<ScrollViewController>("corndog_sprinkle").gameObject;
        layer.m_progress = ProgressBar();
        Begin(layer);
        Func<string, GameObject[]> foods = url => machine.m_foods.GetComponentsInChildren<DynamicAsset>()
            .Where(d => d.url == url).Select(d => d.gameObject).ToArray();

        SpoonTrips(layer);
        Host.Run(1.1f);
        Assert.Equal(6, foods("corndog/tool/machine_batter1.png").Length);
        Assert.False(spoon.activeSelf);
        for (int i = 0; i < 6; i++)
        {
            Host.Run(0.6f);
            DragTo(layer.m_sausages.GetComponentInChildren<SpriteDrag>().gameObject, oven);
        }
        Host.Run(1.6f);
        GameObject[] sausages = machine.m_foods.transform.Cast<Transform>().Where(t => t.name == "Sausage").Select(t => t.gameObject).ToArray();
        Assert.Equal(6, sausages.Length);
        Assert.All(sausages, s => Assert.Equal("corndog/stick/stick2.png", s.transform.Find("Stick").GetComponent<DynamicAsset>().url));
        Assert.False(layer.m_plate.activeSelf);

        ScrollViewController list = layer.m_decScrollView.GetComponent<ScrollViewController>();
        Host.Click(Item(list, 0));
        Host.Click(Item(list, 3));
        Host.Step();
        Assert.Equal(6, machine.m_foods.transform.Cast<Transform>().Count(t => t.name == "sprite" && t.GetComponent<SpriteRenderer>().sortingOrder == 4));
        Assert.Equal(6, foods("corndog/sprinkle/4.png").Length);
        Assert.True(Shown("Btn_Next"));

        Click("Btn_Next");
        Host.Click(Item(list, 1));
        Host.Run(0.5f);
        Assert.Empty(foods("corndog/sprinkle/2.png"));
        Assert.False(Shown("Btn_Next"));
        SpoonTrips(layer);
        Host.Run(1.5f);
        Assert.True(machine.m_cover.activeSelf);
        Assert.False(machine.m_up.activeSelf);
        Assert.All(machine.m_foods.transform.Cast<Transform>(), t => Assert.Equal("corndog/bake/corndog.png", t.GetComponent<DynamicAsset>().url));
        Assert.Equal(6, machine.m_foods.transform.childCount);
        Host.Run(8);
        Assert.False(m_next.activeSelf);
        Host.Run(3);
        Assert.True(machine.m_up.activeSelf);
        AssertMovedOn(layer);
    }
    [Fact]
    public void LiquidsEggsTwoFloursSiftedByTapAndShakeAndAStirMakeTheBatter()
    {
        MixFlour layer = Scene<MixFlour>();
        GameObject bowl = layer.m_bowl = Holder(Obj("Bowl", new Vector3(0, -2, 0), layer, true));
        bowl.GetComponent<BoxCollider2D>().size = new Vector2(3, 2);
        layer.m_bowMat = new Material(Shader.Find("Sprites/Default"));
        layer.m_cornSieve = Sieve("CornSieve", new Vector3(-1.5f, 1.5f, 0), layer);
        layer.m_sieve = Sieve("Sieve", new Vector3(1.5f, 1.5f, 0), layer);
        GameObject items = layer.m_Ingredients = Obj("Ingredients", Vector3.zero, layer, false);
        GameObject[] liquids = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            liquids[i] = Tool("Liquid" + i, new Vector3(-6 + 2 * i, 3, 0), items.transform, i, bowl, true, typeof(PourIngredient));
        }
        layer.m_eggPlate = Obj("EggPlate", new Vector3(-5, -3.5f, 0), layer, false, typeof(UIEffect));
        layer.m_eggPlate.SetActive(false);
        GameObject[] eggs = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            eggs[i] = Tool("Egg" + i, new Vector3(-6 + i, -3, 0), items.transform, 3, bowl, false, typeof(CrackEgg));
        }
        layer.m_egg0 = eggs[0];
        layer.m_egg1 = eggs[1];
        layer.m_egg2 = eggs[2];
        GameObject corn = layer.m_cornFlour = Tool("CornFlour", new Vector3(-5, 1, 0), items.transform, 4, layer.m_cornSieve, false, typeof(PourIngredient), typeof(UIEffect));
        GameObject spoon = layer.m_flourSpoon = Holder(Tool("FlourSpoon", new Vector3(5, -3, 0), items.transform, 6, layer.m_sieve, false, typeof(PourIngredient), typeof(UIEffect)));
        spoon.GetComponent<PourIngredient>().disAppearAffterEffect = false;
        spoon.GetComponent<PourIngredient>().destoryAffterDisppear = false;
        layer.m_flour = Obj("Flour", new Vector3(5, 0, 0), layer, false, typeof(UIEffect));
        layer.m_flour.SetActive(false);
        GameObject normalIcon = layer.m_mixToolNormalIcon = Tool("NormalIcon", new Vector3(-6, 0, 0), layer, 7, bowl, false, typeof(UIEffect));
        layer.m_mixToolElectricIcon = Tool("ElectricIcon", new Vector3(-4, 0, 0), layer, 8, bowl, false, typeof(UIEffect));
        layer.m_mixCollider = Obj("MixCollider", bowl.transform.position, layer, true);
        layer.m_mixCollider.SetActive(false);
        GameObject mixer = layer.m_mixToolNormal = Tool("Mixer", Vector3.zero, layer, 7, layer.m_mixCollider, false, typeof(UIEffect));
        layer.m_mixToolElectric = Tool("Electric", Vector3.zero, layer, 8, layer.m_mixCollider, false, typeof(UIEffect));
        layer.m_progress = ProgressBar();
        Begin(layer);

        foreach (GameObject liquid in liquids)
        {
            DragTo(liquid, bowl);
            Host.Run(3);
        }
        Assert.Equal(new[] { "milk2", "salt1" }, Food(bowl));
        foreach (GameObject egg in eggs)
        {
            Assert.True(egg.activeSelf);
            DragTo(egg, bowl);
            Host.Run(1.5f);
        }
        Assert.Equal(5, Food(bowl).Length);
        Host.Run(1.1f);
        DragTo(corn, layer.m_cornSieve);
        Host.Run(3);
        Assert.Equal(4, Food(layer.m_cornSieve).Length);
        for (int i = 0; i < 3; i++)
        {
            Host.Tap(layer.m_cornSieve.transform.position);
            Host.Run(2.1f);
        }
        Assert.Equal(new[] { "sieve_cornflour1", "sieve_cornflour2", "sieve_cornflour4" }, Food(bowl).Skip(5));
        Assert.Single(Food(layer.m_cornSieve));
        Host.Run(1);
        Assert.False(layer.m_cornSieve.activeSelf);
        for (int i = 0; i < 3; i++)
        {
            Host.Run(1.1f);
            DragTo(spoon, layer.m_sieve);
            Host.Run(3);
        }
        Assert.Equal(new[] { "sieve_flour5", "sieve_flour4", "sieve_flour2", "sieve_flour1" }, Food(layer.m_sieve));
        for (int i = 0; i < 3; i++)
        {
            for (int k = 0; k < 40; k++)
            {
                Host.Acceleration = new Vector3(k % 2 == 0 ? 0.4f : -0.4f, 0, 0);
                Host.Step();
            }
            Host.Run(2.1f);
        }
        Assert.Equal(new[] { "sieve_flour1", "sieve_flour2", "sieve_flour4" }, Food(bowl).Skip(8));
        Host.Run(1);
        Assert.False(layer.m_sieve.activeSelf);
        DragTo(normalIcon, bowl);
        Assert.True(mixer.activeSelf);
        Host.Run(1.1f);
        Host.PointerDown(Camera.main.WorldToScreenPoint(mixer.transform.position));
        Host.Step();
        Host.PointerMove(Camera.main.WorldToScreenPoint(bowl.transform.position));
        Host.Step(800);
        Host.PointerUp();
        Assert.Equal(new[] { "batter1_4" }, Food(bowl));
        Assert.False(layer.m_mixToolElectricIcon.activeSelf);
        AssertMovedOn(layer);
    }
    Decorate DecorateScene()
    {
        GameDatas.Instance.m_strawIndex = 2;
        GameDatas.Instance.m_packageIndex = 2;
        Decorate layer = Scene<Decorate>();
        layer.m_bg = Obj("Bg", new Vector3(0, 10, 0), layer, false);
        layer.m_bg.SetActive(false);
        GameObject sausage = layer.m_sausage = Obj("Sausage", new Vector3(0, 1, 0), layer, false);
        Obj("Stick", new Vector3(0, 0, 0), sausage, false, typeof(DynamicAsset));
        layer.m_sauce = Painter("Sauce", sausage.transform.position, sausage);
        layer.m_foodShapCol = Child(sausage, "Shape", typeof(BoxCollider2D));
        layer.m_decorations = Child(sausage, "Decorations", typeof(SpriteMask2)).transform;
        layer.m_decorations.GetComponent<SpriteMask2>().maskSize = new Rect(-0.5f, -0.5f, 1, 1);
        layer.m_decorations.gameObject.SetActive(false);
        layer.m_sauceBottles = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject bottle = layer.m_sauceBottles[i] = Obj("Bottle" + i, new Vector3(-4 + 2 * i, -3, 0), layer, true,
                typeof(SpriteDrag), typeof(CollisionSpriteTool), typeof(SortLayerManager), typeof(UIEffect));
            bottle.AddComponent<BaseObject>().tag = i;
            bottle.GetComponent<SpriteDrag>().triggerPos = Child(bottle, "Nozzle").transform;
            bottle.GetComponent<CollisionSpriteTool>().collidersContainer = sausage.transform;
        }
        layer.m_typeScrollView = List<TypeScrollViewController>("corndog").gameObject;
        layer.m_typeScrollView.GetComponent<TypeScrollViewController>().m_autoLoad = true;
        layer.m_decorateionScrollView = List<ScrollViewController>("corndog_candy").gameObject;
        layer.m_decorateionScrollView.GetComponent<ScrollViewController>().m_autoLoad = false;
        layer.m_banner = Obj("Banner", new Vector3(0, 4, 0), layer, false, typeof(UIEffect));
        layer.m_banner.SetActive(false);
        layer.m_plate = Child(layer.gameObject, "Plate");
        layer.m_plate.transform.position = new Vector3(0, -1, 0);
        layer.m_plate.SetActive(false);
        Child(layer.m_plate, "SausagePos").transform.localPosition = new Vector3(-1, 0, 0);
        layer.m_dish = Obj("Dish", new Vector3(1.5f, -1, 0), layer.m_plate, false, typeof(DynamicAsset));
        layer.m_sauceCup = Obj("SauceCup", new Vector3(1.5f, -2.5f, 0), layer.m_plate, false);
        Obj("Sauce", new Vector3(1.5f, -2.5f, 0), layer.m_sauceCup, false, typeof(DynamicAsset));
        layer.m_dish.SetActive(false);
        layer.m_sauceCup.SetActive(false);
        layer.m_sausageMat = new Material(Shader.Find("Sprites/Default"));
        layer.m_recipy = Recipe();
        layer.m_capture = new GameObject("Capture").AddComponent<ScreenCaptureRect>();
        layer.m_capture.SetCaptureList(layer.m_plate.transform);
        Begin(layer);
        Host.Run(1.1f);
        return layer;
    }

    [Fact]
    public void SauceToppingsASideAndADipDecorateTheCorndogAndThePlateIsCaptured()
    {
        Decorate layer = DecorateScene();
        GameObject sausage = layer.m_sausage;
        Func<int> sauce = () => Opaque(layer.m_sauce.GetComponent<SpriteRenderer>().sprite.texture);
        Assert.Equal("corndog/stick/stick3.png", sausage.transform.Find("Stick").GetComponent<DynamicAsset>().url);
        Host.Drag(layer.m_sauceBottles[1].transform.position, sausage.transform.position);
        Assert.True(sauce() > 0);
        Assert.True(Shown("Btn_Next") && Shown("Btn_Reset"));
        Click("Btn_Reset");
        Assert.Equal(0, sauce());
        Host.Drag(layer.m_sauceBottles[1].transform.position, sausage.transform.position);
        int painted = sauce();
        Assert.True(painted > 0);

        Click("Btn_Next");
        Host.Run(0.5f);
        Assert.Equal(Vector3.zero, sausage.transform.position);
        Assert.False(layer.m_sauceBottles[0].activeSelf);
        Component types = layer.m_typeScrollView.GetComponent<TypeScrollViewController>();
        Component items = layer.m_decorateionScrollView.GetComponent<ScrollViewController>();
        Pick(types, 1);
        Pick(items, 2);
        Host.Tap(new Vector3(0.45f, 0.2f, 0));
        Host.Tap(new Vector3(4, 2, 0));
        SpriteRenderer piece = layer.m_decorations.GetComponentInChildren<SpriteRenderer>();
        Assert.Equal("corndog/dec/sprinkle2/3.png", piece.GetComponent<DynamicAsset>().url);
        Assert.Equal(new Renderer[] { piece }, layer.m_decorations.GetComponent<SpriteMask2>().maskRenderer);
        Assert.Same(layer.m_sausageMat, piece.sharedMaterial);
        Assert.NotNull(layer.transform.Find("sausage_particle"));
        Host.Run(2.1f);
        Assert.Single(layer.GetComponentsInChildren<BakeUtil>());
        Pick(types, 0);
        Pick(items, 0);
        Host.Tap(new Vector3(0.3f, 0.2f, 0));
        Assert.Equal(2, layer.m_decorations.childCount);
        Assert.Equal(0f, layer.m_decorations.GetChild(1).position.x);

        Click("Btn_Next");
        Assert.Equal(0, Vector3.Distance(new Vector3(-1, -1, 0), sausage.transform.position), 3);
        Pick(types, 0);
        Pick(items, 3);
        Pick(types, 1);
        Pick(items, 1);
        Assert.Equal("corndog/dec/side/4.png", layer.m_dish.GetComponent<DynamicAsset>().url);
        Assert.Equal("corndog/dec/sauce/2.png", layer.m_sauceCup.transform.Find("Sauce").GetComponent<DynamicAsset>().url);
        Assert.True(layer.m_dish.activeSelf && layer.m_sauceCup.activeSelf);
        Assert.Equal(3, GameDatas.Instance.m_dishIndex);
        Assert.Equal(1, GameDatas.Instance.m_sauceIndex);

        Click("Btn_Next");
        Assert.Equal("recipe/recipe_cottoncandy.png", layer.m_recipy.GetComponent<RecipeLayer>().m_foodFrame.GetComponent<DynamicAsset>().url);
        Texture2D picture = layer.m_capture.texture;
        Assert.Equal(500, picture.width);
        Assert.Equal(1, picture.GetPixel(150, 200).a);
        Assert.Equal(1, picture.GetPixel(150, 260).a);
        Assert.Equal(0, picture.GetPixel(225, 220).a);
        Assert.Equal(0, picture.GetPixel(150, 100).a);
        Assert.True(sausage.transform.Find("Stick").gameObject.activeSelf);
        AssertMovedOn(layer);
    }
}
