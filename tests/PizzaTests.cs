using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PizzaTests : GameTest
{
    GameObject m_next;

    public PizzaTests()
    {
        PourIngredient.isPouring = false;
        MixMananger.Instance.Reset();
    }

    // The scene around one step: camera, UI buttons, the layer and an empty layer after it.
    T Scene<T>() where T : BaseLayer
    {
        MainCamera();
        Ui("Btn_Next", "Btn_Reset", "Btn_EatAgain", "Btn_Back");
        T layer = Layer<T>();
        m_next = new GameObject("NextStep");
        m_next.SetActive(false);
        Controller<BasePageManager>(layer.gameObject, m_next);
        return layer;
    }

    static GameObject Go(string name, Vector3 pos, object parent, bool collider, params Type[] types)
    {
        GameObject go = Sprite(name, pos, Tr(parent), collider);
        foreach (Type t in types)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static GameObject Child(object parent, string name, params Type[] types)
    {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(Tr(parent), false);
        return go;
    }

    static Transform Tr(object o)
    {
        return o is GameObject ? ((GameObject)o).transform : o != null ? ((Component)o).transform : null;
    }

    // A draggable tool dropped or hovered on target's colliders.
    static GameObject Tool(string name, Vector3 pos, object parent, int tag, object target, params Type[] types)
    {
        GameObject go = Go(name, pos, parent, true, types.Concat(new[] { typeof(BaseObject), typeof(SpriteDrag), typeof(CollisionSpriteTool), typeof(DynamicAsset) }).ToArray());
        go.GetComponent<BaseObject>().tag = tag;
        go.GetComponent<CollisionSpriteTool>().collidersContainer = Tr(target);
        return go;
    }

    static T Box<T>(GameObject go) where T : Container
    {
        T c = go.GetComponent<T>() ?? go.AddComponent<T>();
        c.foodRoot = Child(go, "food");
        return c;
    }

    static Progress Bar(object parent)
    {
        GameObject go = new GameObject("Progress");
        go.SetActive(false);
        go.transform.SetParent(Tr(parent));
        Progress p = go.AddComponent<Progress>();
        p.m_bar = Child(go, "bar", typeof(RectTransform));
        p.m_check = Child(go, "check");
        go.AddComponent<UIEffect>();
        return p;
    }

    static void Pour(PourIngredient p, GameObject target, bool stays = false)
    {
        p.target = target;
        p.pourTime = 0.5f;
        p.disAppearAffterEffect = p.destoryAffterDisppear = !stays;
    }

    static Vector3 Px(Vector3 world)
    {
        return Camera.main.WorldToScreenPoint(world);
    }

    static void Drop(GameObject go, Vector3 to)
    {
        Host.Drag(go.transform.position, to, 5);
    }

    // Holds a tool dragged onto a point for some frames, then lets it go.
    static void Hold(GameObject go, Vector3 at, int frames)
    {
        Host.PointerDown(Px(go.transform.position));
        Host.Step();
        Host.PointerMove(Px(at));
        Host.Step(frames);
        Host.PointerUp();
        Host.Step();
    }

    // Waits for an object to show and its slide-in (1 s) to end.
    static void Shown(GameObject go, float within)
    {
        Assert.True(Host.RunUntil(() => go.activeInHierarchy, within));
        Host.Run(1.1f);
    }

    // Drags a tool onto at, then along the offsets from it, a frame each.
    static void Rub(GameObject go, Vector3 at, params float[] path)
    {
        Host.PointerDown(Px(go.transform.position));
        Host.Step();
        for (int i = -2; i < path.Length; i += 2)
        {
            Host.PointerMove(Px(i < 0 ? at : at + new Vector3(path[i], path[i + 1])));
            Host.Step();
        }
        Host.PointerUp();
        Host.Step();
    }

    static readonly float[] Square = { -0.3f, -0.3f, 0.3f, -0.3f, 0.3f, 0.3f, -0.3f, 0.3f, -0.3f, -0.3f };

    static void Poured()
    {
        Assert.True(Host.RunUntil(() => PourIngredient.isPouring, 1) && Host.RunUntil(() => !PourIngredient.isPouring, 10));
    }

    // A scroll list (ScrollViewController or TypeScrollViewController) of cells for a catalogue key.
    static T List<T>(object parent, string decType) where T : MonoBehaviour
    {
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(ScrollRect), typeof(UIEffect));
        go.SetActive(false);
        go.transform.SetParent(Tr(parent), false);
        ItemCell cell = Child(go, "Cell", typeof(RectTransform), typeof(ItemCell)).GetComponent<ItemCell>();
        cell.m_Bg = Child(cell, "Bg", typeof(Image), typeof(DynamicAsset));
        cell.m_Btn = Child(cell, "Btn", typeof(Image), typeof(DynamicAsset));
        cell.m_Bg_h = Child(cell, "High", typeof(Image), typeof(DynamicAsset));
        T c = go.AddComponent<T>();
        typeof(T).GetField("m_content").SetValue(c, Child(go, "Content", typeof(RectTransform), typeof(GridLayoutGroup)));
        typeof(T).GetField("m_itemPrefab").SetValue(c, cell.gameObject);
        typeof(T).GetField("m_decType").SetValue(c, decType);
        return c;
    }

    static string Url(GameObject go)
    {
        return go.GetComponent<DynamicAsset>().url;
    }

    // ---- 1. Dough ----

    class Dough
    {
        public PizzaPage.MixFlourLayer layer;
        public GameObject bowl, salt, sugar, water, jar, powderSpoon, flourSpoon, sieve, normalIcon, electricIcon;
    }

    Dough BuildDough()
    {
        Dough d = new Dough();
        PizzaPage.MixFlourLayer l = d.layer = Scene<PizzaPage.MixFlourLayer>();
        d.bowl = Go("Bowl", new Vector3(0, -2), l, true);
        l.m_bowl = d.bowl;
        Box<Container>(d.bowl);
        l.m_Ingredients = Child(l, "Ingredients");
        Type[] pour = { typeof(PourIngredient) };
        d.salt = Tool("Salt", new Vector3(-6, 3), l.m_Ingredients, 0, d.bowl, pour);
        d.sugar = Tool("Sugar", new Vector3(-4, 3), l.m_Ingredients, 1, d.bowl, pour);
        d.water = Tool("Water", new Vector3(-2, 3), l.m_Ingredients, 3, d.bowl, pour);
        foreach (GameObject go in new[] { d.salt, d.sugar, d.water })
        {
            Pour(go.GetComponent<PourIngredient>(), d.bowl);
        }
        d.jar = l.m_powder = Go("Powder", new Vector3(4, 3), l, true, typeof(UIEffect));
        d.powderSpoon = l.m_powderSpoon = Tool("PowderSpoon", new Vector3(6, 3), l.m_Ingredients, 2, d.jar, pour);
        Pour(d.powderSpoon.GetComponent<PourIngredient>(), d.bowl);
        l.m_flour = Go("Flour", new Vector3(4, 0), l, false, typeof(UIEffect));
        d.sieve = l.m_sieve = Go("Sieve", new Vector3(0, 1.5f), l, true, typeof(SpriteTouch), typeof(FlourFall), typeof(UIEffect));
        Box<Container>(d.sieve);
        d.sieve.GetComponent<FlourFall>().m_fall = Child(d.sieve, "fall");
        d.sieve.GetComponent<SpriteTouch>().m_target = l.gameObject;
        d.sieve.GetComponent<SpriteTouch>().m_downMethod = "OnSieveClick";
        d.flourSpoon = l.m_flourSpoon = Tool("FlourSpoon", new Vector3(6, 0), l.m_Ingredients, 4, d.sieve, typeof(PourIngredient), typeof(UIEffect));
        Box<Container>(d.flourSpoon);
        Pour(d.flourSpoon.GetComponent<PourIngredient>(), d.sieve, true);
        d.normalIcon = l.m_mixToolNormalIcon = Tool("NormalIcon", new Vector3(-6, 0), l, 5, d.bowl, typeof(UIEffect));
        d.electricIcon = l.m_mixToolElectricIcon = Tool("ElectricIcon", new Vector3(-4, 0), l, 6, d.bowl, typeof(UIEffect));
        l.m_mixCollider = Go("MixCollider", d.bowl.transform.position, l, true);
        l.m_mixToolNormal = Tool("Mixer", new Vector3(1, -1), l, 5, l.m_mixCollider, typeof(UIEffect));
        l.m_mixToolElectric = Tool("Electric", new Vector3(1, 1), l, 6, l.m_mixCollider, typeof(UIEffect));
        l.m_progress = Bar(l).gameObject;
        foreach (GameObject go in new[] { d.jar, d.powderSpoon, l.m_flour, d.flourSpoon, d.sieve, d.normalIcon, d.electricIcon, l.m_mixCollider, l.m_mixToolNormal, l.m_mixToolElectric })
        {
            go.SetActive(false);
        }
        l.gameObject.SetActive(true);
        Settle();
        return d;
    }

    // Salt, sugar and water poured, the powder scooped and poured, three flour spoons into the sieve.
    void FillSieve(Dough d)
    {
        foreach (GameObject go in new[] { d.salt, d.sugar, d.water })
        {
            Drop(go, d.bowl.transform.position);
            Poured();
        }
        Assert.True(d.powderSpoon.activeSelf);
        Drop(d.powderSpoon, d.jar.transform.position);
        Host.Run(1.5f);
        Drop(d.powderSpoon, d.bowl.transform.position);
        Shown(d.flourSpoon, 10);
        for (int i = 0; i < 3; i++)
        {
            Drop(d.flourSpoon, d.sieve.transform.position);
            Poured();
            Host.Run(1f);
        }
    }

    [Fact]
    public void DoughIsMixedFromIngredientsSiftedFlourAndAMixer()
    {
        Dough d = BuildDough();
        FillSieve(d);
        Assert.Equal(4, d.sieve.GetComponent<Container>().foodRoot.transform.childCount);
        for (int i = 0; i < 3; i++)
        {
            Host.Tap(d.sieve.transform.position);
            Host.Run(2.2f);
        }
        Shown(d.normalIcon, 3);
        Assert.False(d.sieve.activeSelf);
        Drop(d.normalIcon, d.bowl.transform.position);
        GameObject mixer = d.layer.m_mixToolNormal;
        Assert.True(mixer.activeSelf);
        Host.Run(1.1f);
        Hold(mixer, d.bowl.transform.position, 810);
        Transform mix = d.bowl.GetComponent<Container>().foodRoot.transform.Find("mixture");
        Assert.Equal("pizza/batter/stir4.png", Url(mix.gameObject));
        Host.Run(1.2f);
        Assert.True(m_next.activeSelf);
        Assert.False(d.layer.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // ---- 2. Shape and roll ----

    [Fact]
    public void ATappedShapeIsRolledOutOfTheDough()
    {
        RollBatterLayer l = Scene<RollBatterLayer>();
        l.m_shapeScrollView = List<ScrollViewController>(l, "pizza_shape");
        GameObject root = Child(l, "DoughRoot");
        l.m_dough = Go("Dough", new Vector3(0, -1), root, true, typeof(DynamicAsset));
        l.m_flour = Go("Flour", new Vector3(0, -1), l, false);
        l.m_flourSpoon = Go("FlourSpoon", new Vector3(3, 2), l, false, typeof(UIEffect), typeof(PourIngredient));
        l.m_bowl = Go("Bowl", new Vector3(-3, 2), l, false, typeof(UIEffect), typeof(PourIngredient));
        foreach (GameObject go in new[] { l.m_flourSpoon, l.m_bowl })
        {
            Box<Container>(go);
            Pour(go.GetComponent<PourIngredient>(), l.m_dough);
            go.SetActive(false);
        }
        l.m_tool = Tool("Pin", new Vector3(4, -3), l, 0, l.m_dough, typeof(SortLayerManager), typeof(UIEffect));
        l.m_tool.SetActive(false);
        l.gameObject.SetActive(true);
        Settle();

        Host.Click(l.m_shapeScrollView.ItemsList[2]);
        Assert.Equal(2, GameDatas.Instance.m_shapeIndex);
        Shown(l.m_tool, 15);
        Assert.False(l.m_shapeScrollView.gameObject.activeSelf);
        Hold(l.m_tool, l.m_dough.transform.position, 810);
        Assert.Equal("pizza/roll/tortilla3.png", Url(l.m_dough));
        Assert.Equal(Vector3.one * 1.1f, root.transform.localScale);
        Host.Run(2.2f);
        Assert.True(m_next.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // ---- 3. Toppings ----

    class Deco
    {
        public PizzaPage.DecorateLayer layer;
        public GameObject pan;
        public TypeScrollViewController types;
        public ScrollViewController items;
    }

    GameObject PaintTool(string name, Vector3 pos, object parent, object target)
    {
        GameObject go = Tool(name, pos, parent, 0, target, typeof(UIEffect), typeof(SortLayerManager));
        go.GetComponent<SpriteDrag>().triggerPos = Child(go, "Tip").transform;
        return go;
    }

    static ScribbleCheckData Check(params float[] at)
    {
        ScribbleCheckData data = ScriptableObject.CreateInstance<ScribbleCheckData>();
        data.points = at.SelectMany(x => at.Select(y => new Vector2(x, y))).ToArray();
        return data;
    }

    Deco BuildDeco(int shape)
    {
        GameDatas.Instance.m_shapeIndex = shape;
        Deco d = new Deco();
        PizzaPage.DecorateLayer l = d.layer = Scene<PizzaPage.DecorateLayer>();
        d.types = List<TypeScrollViewController>(l, "pizza");
        d.types.m_autoLoad = true;
        l.m_typeScrollView = d.types.gameObject;
        d.items = List<ScrollViewController>(l, "vegetable");
        l.m_decorateionScrollView = d.items.gameObject;
        l.m_banner = Go("Banner", Vector3.zero, l, false, typeof(UIEffect));
        Vector3 at = new Vector3(0, -1);
        d.pan = l.m_pan = Go("Pan", at, l, true);
        Box<Container>(d.pan);
        l.m_oilRender = Go("Oil", at, l, false, typeof(RenderTexturePainter), typeof(PaintCompleteChecker)).GetComponent<RenderTexturePainter>();
        l.m_sauceRender = Go("Sauce", at, l, false, typeof(RenderTexturePainter), typeof(PaintCompleteChecker)).GetComponent<RenderTexturePainter>();
        l.m_cheeseSlices = Go("CheeseSlices", at, l, false, typeof(SpriteMask2));
        l.checkData = Enumerable.Repeat(Check(0.2f, 0.5f, 0.8f), 4).ToArray();
        l.m_shapeCol = Enumerable.Range(0, 4).Select(i => Go("Shape" + i, at, l, true)).ToArray();
        l.m_decorations = Child(l, "Decorations").transform;
        l.m_oilPlate = Go("OilPlate", new Vector3(-5, 2), l, true, typeof(UIEffect));
        l.m_oilBrush = PaintTool("Brush", new Vector3(-3, 2), l, l.m_oilPlate);
        l.m_saucePlate = Go("SaucePlate", new Vector3(5, 2), l, true, typeof(UIEffect));
        l.m_sauceSpoon = PaintTool("Spoon", new Vector3(3, 2), l, l.m_saucePlate);
        l.m_grater = PaintTool("Grater", new Vector3(-5, -3), l, d.pan);
        l.m_cheesePlate = Go("CheesePlate", new Vector3(5, -3), l, false, typeof(UIEffect));
        l.m_cheese = PaintTool("Cheese", new Vector3(3, -3), l, d.pan);
        foreach (GameObject go in new[] { d.types.gameObject, d.items.gameObject, l.m_banner, l.m_decorations.gameObject, l.m_saucePlate, l.m_sauceSpoon, l.m_grater, l.m_cheesePlate, l.m_cheese })
        {
            go.SetActive(false);
        }
        l.gameObject.SetActive(true);
        Settle();
        return d;
    }

    // Oil and sauce painted, the grater set on the pan, the cheese grated: the topping bar shows.
    void Prepare(Deco d)
    {
        PizzaPage.DecorateLayer l = d.layer;
        Vector3 at = d.pan.transform.position;
        Host.Run(1.1f);
        Drop(l.m_oilBrush, l.m_oilPlate.transform.position);
        Host.Run(1f);
        Rub(l.m_oilBrush, at, Square);
        Assert.True(l.m_oilRender.GetComponent<PaintCompleteChecker>().Progress >= 0.95f);
        Shown(l.m_sauceSpoon, 1);
        Drop(l.m_sauceSpoon, l.m_saucePlate.transform.position);
        Host.Run(1f);
        Rub(l.m_sauceSpoon, at, Square);
        Shown(l.m_grater, 1);
        Drop(l.m_grater, at);
        Shown(l.m_cheese, 1);
        Hold(l.m_cheese, at, 260);
        Assert.Equal(125, l.m_cheeseSlices.transform.childCount);
        Assert.True(Host.RunUntil(() => d.types.m_content.transform.childCount == 3, 2));
    }

    [Fact]
    public void ToppingsGoOnAPizzaPreparedWithOilSauceAndCheese()
    {
        Deco d = BuildDeco(1);
        Prepare(d);
        Transform decorations = d.layer.m_decorations;
        Vector3 on = d.pan.transform.position, off = new Vector3(6, 0);
        // A tap before a topping is chosen places nothing.
        Host.Tap(on);
        Assert.Equal(0, decorations.childCount);

        Host.Click(d.types.m_content.transform.GetChild(0).gameObject);
        Host.Click(d.items.ItemsList[2]);
        Host.Tap(on);
        Host.Tap(off);
        GameObject topping = decorations.GetChild(0).gameObject;
        Assert.Equal(1, decorations.childCount);
        Assert.Equal("pizza/bake/before/vegetable/3.png", Url(topping));
        Assert.Equal("pizza/bake/after/vegetable/3.png", topping.GetComponent<BakeUtil>().m_pathPre + topping.GetComponent<BakeUtil>().m_backedName);
        GameObject falling = d.layer.GetComponentsInChildren<BakeUtil>().Single(b => b.transform.parent == d.layer.transform).gameObject;
        Host.Run(2.1f);
        Assert.True(falling == null);

        Host.Click(GameObject.Find("Btn_Reset"));
        Host.Step();
        Assert.Equal(0, decorations.childCount);
        Host.Tap(on);
        Host.Run(0.6f);
        Host.Click(GameObject.Find("Btn_Next"));
        Host.Run(1.6f);
        Assert.True(m_next.activeSelf);
        Assert.Equal(1, decorations.childCount);
        Assert.Empty(Host.Exceptions);
    }

    // ---- 4. Bake ----

    static GameObject Topping(object parent, string before, string type, int n)
    {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefab/BakeUtil"));
        go.transform.SetParent(Tr(parent), false);
        go.GetComponent<DynamicAsset>().url = "pizza/bake/before/" + type + "/" + n + ".png";
        go.GetComponent<BakeUtil>().m_pathPre = "pizza/bake/after/" + type + "/";
        go.GetComponent<BakeUtil>().m_backedName = n + ".png";
        return go;
    }

    [Fact]
    public void ThePeelBakesThePizzaInTheOvenAndBringsItOutForItsPicture()
    {
        GameDatas.Instance.m_shapeIndex = 1;
        PizzaPage.BakeLayer l = Scene<PizzaPage.BakeLayer>();
        l.m_bg = Go("Oven", new Vector3(3, 1), l, true);
        l.m_tool = Tool("Peel", new Vector3(-6, -2), l, 0, l.m_bg);
        Transform tip = l.m_tool.GetComponent<SpriteDrag>().triggerPos = Child(l.m_tool, "Tip").transform;
        tip.localPosition = new Vector3(1, 0);
        l.m_pan = Child(tip, "Pan");
        Box<Container>(l.m_pan);
        l.m_cheese = Go("Cheese", Vector3.zero, l, false);
        Go("Piece", Vector3.zero, l.m_cheese, false);
        l.m_decoration = Child(l, "Decoration");
        GameObject topping = Topping(l.m_decoration, "before", "meat", 2);
        l.m_light = Go("Light", new Vector3(3, 1), l, false);
        l.m_progress = Bar(l).gameObject;
        l.m_capture = Child(l, "PizzaCapture", typeof(ScreenCaptureRect)).GetComponent<ScreenCaptureRect>();
        l.gameObject.SetActive(true);
        Settle();
        Container pan = l.m_pan.GetComponent<Container>();
        Assert.Equal(new[] { "pizza/ingredient/tortilla2.png", "pizza/ingredient/oil2.png", "pizza/ingredient/sauce2.png" },
            pan.foodRoot.GetComponentsInChildren<DynamicAsset>().Select(a => a.url));

        Host.Run(2.1f);
        Host.Drag(l.m_tool.transform.position, l.m_tool.transform.position + l.m_bg.transform.position - tip.position, 5);
        Assert.Same(l.m_bg.transform, l.m_pan.transform.parent);
        Host.Run(2f + 2.4f);
        Assert.Equal("pizza/bake/before/meat/2.png", Url(topping));
        Host.Run(0.3f);
        Assert.Equal("pizza/bake/after/meat/2.png", Url(topping));
        Assert.Equal("pizza/bake/tortilla2.png", Url(pan.foodRoot.transform.GetChild(pan.foodRoot.transform.childCount - 1).gameObject));
        Assert.True(Host.RunUntil(() => l.m_tool.GetComponent<SpriteDrag>().canDrag, 10));
        Host.Run(0.2f);

        Host.Drag(l.m_tool.transform.position, l.m_tool.transform.position + l.m_bg.transform.position - tip.position, 5);
        Assert.Same(l.m_tool.transform, l.m_pan.transform.parent);
        Host.Run(2.1f);
        Assert.Equal(Vector3.one, l.m_bg.transform.localScale);
        Assert.Equal(new Vector3(0, -1), l.m_pan.transform.position);
        Assert.Equal(new Vector2(100, 120), new Vector2(l.m_capture.texture.width, l.m_capture.texture.height));
        Assert.Equal(1f, l.m_capture.texture.GetPixel(50, 70).a);
        Host.Run(1.1f);
        Assert.True(m_next.activeSelf);
        Assert.Same(topping.transform, l.m_decoration.transform.Cast<Transform>().Single());
        Assert.Equal(new[] { "pizza/bake/tortilla2.png" }, pan.foodRoot.GetComponentsInChildren<DynamicAsset>(true).Select(a => a.url));
        Assert.Empty(Host.Exceptions);
    }

    // ---- 5. Cut ----

    static RecipeLayer Recipe(object parent)
    {
        GameObject go = new GameObject("Recipe", typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(Tr(parent));
        go.AddComponent<UIEffect>().autoShow = false;
        RecipeLayer r = go.AddComponent<RecipeLayer>();
        r.m_btnNext = Child(go, "Next", typeof(Image));
        r.m_btnPhoto = Child(go, "Photo", typeof(Image));
        r.m_food = Child(go, "Food", typeof(RectTransform), typeof(Image));
        r.m_foodFrame = Child(go, "Frame", typeof(Image), typeof(DynamicAsset));
        r.m_mask = Child(go, "Mask", typeof(RectTransform));
        r.m_photoMask = Child(go, "Flash", typeof(Image)).GetComponent<Image>();
        return r;
    }

    // Drags the knife from its place along a guide line y = a x + b across the pizza.
    static void Cut(GameObject knife, float a, float b)
    {
        Host.PointerDown(Px(knife.transform.position));
        Host.Step();
        for (float x = -1.6f; x <= 1.3f; x += 0.2f)
        {
            Host.PointerMove(Px(new Vector3(x, a * x + b)));
            Host.Step();
        }
        Host.PointerUp();
        Host.Step();
    }

    [Fact]
    public void ThreeCutsAlongTheGuidesPartSixSlices()
    {
        GameDatas.Instance.m_shapeIndex = 1;
        SlicePizzaLayer l = Scene<SlicePizzaLayer>();
        l.m_decoration = Go("Decoration", Vector3.zero, l, false);
        l.m_decoration.SetActive(false);
        l.m_pizza = Go("Pizza", Vector3.zero, l, true, typeof(UIEffect));
        l.m_pizza.GetComponent<BoxCollider2D>().size = new Vector2(4, 3.8f);
        Child(l.m_pizza, "Pieces");
        for (int i = 0; i < 3; i++)
        {
            Go("Line" + i, Vector3.zero, l.m_pizza, false, typeof(RenderTexturePainter), typeof(PaintCompleteChecker));
        }
        l.m_pizzaCenter = Child(l.m_pizza, "Center").transform;
        l.m_knife = Tool("Knife", new Vector3(3, 3), l, 0, l.m_pizza, typeof(UIEffect), typeof(SortLayerManager));
        l.m_knife.GetComponent<SpriteDrag>().triggerPos = Child(l.m_knife, "Triggle1").transform;
        Child(l.m_knife, "Triggle2");
        Child(l.m_knife, "Triggle3");
        l.checkData = Enumerable.Repeat(Check(0.5f), 12).ToArray();
        RecipeLayer recipe = Recipe(l);
        l.m_recipy = recipe.gameObject;
        l.gameObject.SetActive(true);
        Settle();
        Host.Run(1.1f);

        Cut(l.m_knife, -0.8f, -0.2f);
        Assert.False(l.m_knife.GetComponent<SpriteDrag>().enabled);
        Host.Run(1.1f);
        Assert.Equal("pizza/tool/knife2.png", Url(l.m_knife));
        Cut(l.m_knife, 0.8f, -0.1f);
        Host.Run(1.1f);
        Assert.Equal("Triggle3", l.m_knife.GetComponent<SpriteDrag>().triggerPos.name);
        Cut(l.m_knife, 0, -0.1f);
        Host.Run(1.3f);
        Transform pieces = l.m_pizza.transform.Find("Pieces");
        Assert.Equal(Enumerable.Range(1, 6).Select(i => "pizza/cut/pizza2/" + i + ".png"), pieces.Cast<Transform>().Select(t => Url(t.gameObject)));
        float d = 0.08f;
        Vector3[] parted = { new Vector3(0, 3 * d), new Vector3(2 * d, d), new Vector3(2 * d, -d), new Vector3(-2 * d, d), new Vector3(-2 * d, -d), new Vector3(0, -3 * d) };
        Assert.Equal(parted, pieces.Cast<Transform>().Select(t => t.localPosition));
        Assert.Equal("recipe/recipe_cupcake.png", Url(recipe.m_foodFrame));
        Assert.NotNull(recipe.m_food.GetComponent<Image>().sprite);
        Host.Run(1f);
        Assert.True(m_next.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // ---- 6. Eat ----

    static float Left(Transform slice)
    {
        return slice.GetComponentsInChildren<RenderTexturePainter>(true).Sum(r => r.GetComponent<SpriteRenderer>().sprite.texture.GetPixels().Sum(c => c.a));
    }

    // Each slice dragged from the middle of the pizza and let go is eaten in three bites.
    static void EatAll(Transform pizza)
    {
        for (int i = 0; i < 6; i++)
        {
            Host.Drag(pizza.position, pizza.position + Vector3.down, 3);
            Host.Run(1f);
        }
    }

    [Fact]
    public void SlicesAreEatenTwiceThenTheRecipeLeadsBackToTheFoodChoice()
    {
        GameDatas.Instance.m_shapeIndex = 1;
        PizzaPage.EatLayer l = Scene<PizzaPage.EatLayer>();
        l.m_decoration = Go("Decoration", Vector3.zero, l, false);
        l.m_pizza = Child(l, "Pizza");
        l.m_tapEat = Go("TapEat", new Vector3(0, 3), l, false, typeof(UIEffect));
        RecipeLayer recipe = Recipe(l);
        l.m_recipy = recipe.gameObject;
        l.gameObject.SetActive(true);
        Settle();
        Host.Run(0.6f);
        Transform[] slices = l.m_pizza.transform.Cast<Transform>().ToArray();
        Assert.Equal(6, slices.Length);
        Assert.Equal("pizza/cut/pizza2/6.png", Url(slices[0].gameObject));
        float whole = Left(slices[0]);

        EatAll(l.m_pizza.transform);
        Assert.All(slices, t => Assert.False(t.gameObject.activeSelf));
        Assert.InRange(Left(slices[0]), 0, whole * 0.9f);
        GameObject again = GameObject.Find("Btn_EatAgain");
        Assert.True(GameObject.Find("Btn_Next") != null && again != null);

        Host.Run(0.3f);
        Host.Click(again);
        Host.Run(0.6f);
        Assert.All(slices, t => Assert.True(t.gameObject.activeSelf));
        Assert.Equal(whole, Left(slices[0]));
        EatAll(l.m_pizza.transform);
        Assert.All(slices, t => Assert.False(t.gameObject.activeSelf));

        Host.Run(0.6f);
        Host.Click(GameObject.Find("Btn_Next"));
        Host.Run(1.2f);
        Assert.Empty(Host.Exceptions);
        // Leaving the scene, EatLayer.OnEnd may meet the UI layer already gone (unload order).
        Host.Click(recipe.m_btnNext);
        Host.Run(1.2f);
        Assert.Equal("ChooseScene", ActiveScene);
        Assert.True(GameDatas.Instance.m_backMapWithCompleted);
        Assert.Equal(1, PlayerPrefs.GetInt("lv_complete_count"));
    }
}
