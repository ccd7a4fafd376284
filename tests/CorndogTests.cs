/*
 * Drives each step of the corndog game in the loaded "CorndogMakeScene": mixing batter, choosing a
 * stick, skewering, baking, decorating and eating. Each test builds the layer for one step by
 * hand: helpers create GameObjects, add the components they need and assign them to the layer's
 * fields. Begin then activates the layer, and the test feeds it drags, taps, clicks and
 * accelerometer values through Host, advancing time between inputs. Scene sets m_ui and m_next,
 * which Shown, Click and AssertMovedOn read later. GameDatas.Instance carries choices between
 * steps, so tests set its indexes before Scene when a step reads them. The call order is always
 * Scene, wiring, Begin, input, and most tests end with AssertMovedOn.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Bake = CorndogPage.BakeLayer;
using ChooseStick = CorndogPage.ChooseStickLayer;
using Decorate = CorndogPage.DecorateLayer;
using Eat = IcecreamPage.EatLayer;
using MixFlour = CorndogPage.MixFlourLayer;

public class CorndogTests : GameTest
{
    /// <summary>
    /// Set by Scene's load callback. Shown and Click look buttons up here, so neither works before
    /// Scene has run.
    /// </summary>
    GameUIManager m_ui;
    /// <summary>
    /// The object handed to the page controller as the step that follows the layer under test.
    /// AssertMovedOn treats its activation as the sign that the step finished.
    /// </summary>
    GameObject m_next;
    /// <summary>
    /// Inactive parent for list cell prefabs, created on the first List call and shared by later
    /// calls in the same test. Each call adds one more Cell under it.
    /// </summary>
    GameObject m_prefabs;

    // CorndogMakeScene, loaded: camera, the layer under test (inactive until Begin), the step after it, then the game
    // UI: a scene change disables the layers before the UI they unsubscribe from goes.
    T Scene<T>() where T : BaseLayer
    {
        // Only the load callback assigns this, and the value is returned after LoadScene comes
        // back.
        T layer = null;
        Host.LoadScene("CorndogMakeScene", () =>
        {
            MainCamera();
            layer = Layer<T>();
            m_next = Layer<BaseObject>("Next").gameObject;
            m_ui = Ui("Btn_Next", "Btn_Reset", "Btn_EatAgain", "Btn_Back");
            // The order of the arguments sets the sequence: the layer under test, then m_next.
            Controller<BasePageManager>(layer.gameObject, m_next);
        });
        return layer;
    }

    /// <summary>
    /// Activation is what starts a layer here, so every field must be wired before this call.
    /// Settle lets the start-up work run before the test sends any input.
    /// </summary>
    static void Begin(BaseLayer layer)
    {
        layer.gameObject.SetActive(true);
        Settle();
    }

    /// <summary>
    /// Waits up to 5 for the next step to become active, then requires the layer itself to be off.
    /// Exceptions are collected by Host across the whole test, so this also fails on an error from
    /// any earlier step.
    /// </summary>
    void AssertMovedOn(BaseLayer layer)
    {
        Assert.True(Host.RunUntil(() => m_next.activeSelf, 5));
        Assert.False(layer.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    bool Shown(string button) => m_ui.GetButton(button).activeSelf;

    /// <summary>
    /// Advances 0.6 after the click so that whatever the click started has run before the next
    /// assertion.
    /// </summary>
    void Click(string button)
    {
        Host.Click(m_ui.GetButton(button));
        Host.Run(0.6f);
    }

    /// <summary>
    /// Wraps Sprite and adds each extra component type in the given order. Tools pass collider true
    /// so that drops and taps can hit them.
    /// </summary>
    static GameObject Obj(string name, Vector3 pos, Component parent, bool collider = false, params Type[] types)
    {
        GameObject go = Sprite(name, pos, parent.transform, collider);
        foreach (Type t in types)
        {
            go.AddComponent(t);
        }
        return go;
    }

    /// <summary>
    /// Returns the same object so that a deactivation can be written inline inside an assignment.
    /// </summary>
    static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Passing false to SetParent keeps the new object's local transform, so it sits at the
    /// parent's origin with no offset.
    /// </summary>
    static GameObject Child(Component parent, string name, params Type[] types)
    {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void DragTo(GameObject go, GameObject target) => Host.Drag(go.transform.position, target.transform.position);

    /// <summary>
    /// Reads the asset path that a DynamicAsset holds, and throws if the object has no
    /// DynamicAsset.
    /// </summary>
    static string Url(Component c) => c.GetComponent<DynamicAsset>().url;

    /// <summary>
    /// Counts pixels with non-zero alpha in the sprite's texture. Tests use this as a measure of
    /// how much paint is left after painting, resetting or biting.
    /// </summary>
    static int Opaque(Component c) => c.GetComponent<SpriteRenderer>().sprite.texture.GetPixels().Count(p => p.a > 0);

    // A scroll list (ScrollViewController or TypeScrollViewController) of decType, inactive, with its cell prefab.
    T List<T>(string decType) where T : MonoBehaviour
    {
        // Created only once per test. Inactive, so prefab cells parented under it stay inactive.
        m_prefabs = m_prefabs ?? Hidden(new GameObject("Prefabs"));
        // The list object starts hidden, and no test here activates it directly.
        GameObject go = Hidden(new GameObject(decType, typeof(ScrollRect), typeof(UIEffect)));
        // Each cell prefab gets three image children carrying DynamicAsset: Bg, Btn and Bg_h.
        ItemCell cell = Child(m_prefabs.transform, "Cell", typeof(RectTransform)).AddComponent<ItemCell>();
        cell.m_Bg = Child(cell, "Bg", typeof(Image), typeof(DynamicAsset));
        cell.m_Btn = Child(cell, "Btn", typeof(Image), typeof(DynamicAsset));
        cell.m_Bg_h = Child(cell, "Bg_h", typeof(Image), typeof(DynamicAsset));
        // dynamic binds the field names at run time, because T is only constrained to
        // MonoBehaviour. A field missing from either list class fails only when the test runs.
        dynamic list = go.AddComponent<T>();
        list.m_content = Child(go.transform, "Content", typeof(GridLayoutGroup));
        list.m_itemPrefab = cell.gameObject;
        list.m_decType = decType;
        return (T)list;
    }

    /// <summary>
    /// Content starts empty, so cells exist only after the list has filled itself in. Indexes are
    /// zero-based in hierarchy order.
    /// </summary>
    static GameObject Item(Component list, int index) => list.transform.Find("Content").GetChild(index).gameObject;

    /// <summary>
    /// The two steps after the click give the selection time to take effect before the next pick or
    /// tap.
    /// </summary>
    static void Pick(Component list, int index)
    {
        Host.Click(Item(list, index));
        Host.Step(2);
    }

    /// <summary>
    /// An inactive progress object with a Bar and a Check child, which MixScene and the bake test
    /// assign to the layer.
    /// </summary>
    static GameObject ProgressBar()
    {
        GameObject go = Hidden(new GameObject("Progress", typeof(UIEffect)));
        Progress progress = go.AddComponent<Progress>();
        progress.m_bar = Child(go.transform, "Bar", typeof(RectTransform));
        progress.m_check = Child(go.transform, "Check");
        return go;
    }

    static GameObject Holder(GameObject go)
    {
        // The Food child is the container's food root. Food later reads pieces from there.
        go.AddComponent<Container>().foodRoot = Child(go.transform, "Food");
        return go;
    }

    /// <summary>
    /// Returns asset file names without extension, in hierarchy order: "a/milk2.png" gives "milk2".
    /// GetComponentsInChildren skips inactive objects here, so hidden pieces are not counted.
    /// </summary>
    static string[] Food(GameObject container) => container.GetComponent<Container>().foodRoot.GetComponentsInChildren<DynamicAsset>()
        .Select(d => System.IO.Path.GetFileNameWithoutExtension(d.url)).ToArray();

    // A draggable ingredient or tool of the given tag, dropped on target (also the target of its pour or crack).
    static GameObject Tool(string name, Vector3 pos, Component parent, int tag, GameObject target, bool active, params Type[] types)
    {
        // Tools always get a collider so that they can be dragged.
        GameObject go = Obj(name, pos, parent, true, types);
        go.AddComponent<DynamicAsset>();
        go.AddComponent<SpriteDrag>();
        // The drop target's transform is the collider container that the drag is checked against.
        go.AddComponent<CollisionSpriteTool>().collidersContainer = target.transform;
        // Tag identifies the ingredient or tool. MixScene gives the icons and the real mixers the
        // same tag, 7 or 8, as pairs.
        go.AddComponent<BaseObject>().tag = tag;
        if (go.GetComponent<PourIngredient>() != null)
        {
            go.GetComponent<PourIngredient>().target = target;
            // A pour time of 1 keeps pours shorter than the 3 the tests wait after each drag.
            go.GetComponent<PourIngredient>().pourTime = 1;
        }
        if (go.GetComponent<CrackEgg>() != null)
        {
            go.GetComponent<CrackEgg>().target = target;
        }
        // Visibility is applied last, after every field has been wired.
        go.SetActive(active);
        return go;
    }

    static GameObject Sieve(string name, Vector3 pos, MixFlour layer)
    {
        GameObject sieve = Holder(Obj(name, pos, layer, true, typeof(FlourFall), typeof(UIEffect)));
        // A tap on the sieve is routed by name to the layer's OnSieveClick. Renaming that method
        // breaks this only at run time.
        SpriteTouch touch = sieve.AddComponent<SpriteTouch>();
        touch.m_target = layer.gameObject;
        touch.m_downMethod = "OnSieveClick";
        // The falling-flour object sits at the sieve's own position, as a child of the sieve.
        sieve.GetComponent<FlourFall>().m_fall = Obj("Fall", pos, sieve.transform);
        return Hidden(sieve);
    }

    /// <summary>
    /// Builds the mixing step. Three liquids (tags 0 to 2) and three eggs (tag 3) drop on the bowl.
    /// Corn flour (tag 4) drops on the corn sieve, and the flour spoon (tag 6) on the plain sieve.
    /// The mixer icons (tags 7 and 8) drop on the bowl, while the mixers themselves drop on
    /// MixCollider at the bowl's position.
    /// </summary>
    MixFlour MixScene()
    {
        MixFlour layer = Scene<MixFlour>();
        GameObject bowl = layer.m_bowl = Holder(Obj("Bowl", new Vector3(0, -2, 0), layer, true));
        // A 3 by 2 drop zone centred on the bowl at (0,-2).
        bowl.GetComponent<BoxCollider2D>().size = new Vector2(3, 2);
        layer.m_bowMat = new Material(Shader.Find("Sprites/Default"));
        layer.m_cornSieve = Sieve("CornSieve", new Vector3(-1.5f, 1.5f, 0), layer);
        layer.m_sieve = Sieve("Sieve", new Vector3(1.5f, 1.5f, 0), layer);
        Transform items = (layer.m_Ingredients = Child(layer, "Ingredients")).transform;
        // Liquid0, Liquid1 and Liquid2 go at x = -6, -4 and -2 on y = 3, all active from the
        // start, unlike every other tool.
        for (int i = 0; i < 3; i++)
        {
            Tool("Liquid" + i, new Vector3(-6 + 2 * i, 3, 0), items, i, bowl, true, typeof(PourIngredient));
        }
        layer.m_eggPlate = Hidden(Obj("EggPlate", new Vector3(-5, -3.5f, 0), layer, false, typeof(UIEffect)));
        layer.m_egg0 = Tool("Egg0", new Vector3(-6, -3, 0), items, 3, bowl, false, typeof(CrackEgg));
        layer.m_egg1 = Tool("Egg1", new Vector3(-5, -3, 0), items, 3, bowl, false, typeof(CrackEgg));
        layer.m_egg2 = Tool("Egg2", new Vector3(-4, -3, 0), items, 3, bowl, false, typeof(CrackEgg));
        layer.m_cornFlour = Tool("CornFlour", new Vector3(-5, 1, 0), items, 4, layer.m_cornSieve, false, typeof(PourIngredient), typeof(UIEffect));
        // The spoon is also a Holder, so it has a food root of its own.
        GameObject spoon = layer.m_flourSpoon = Holder(Tool("FlourSpoon", new Vector3(5, -3, 0), items, 6, layer.m_sieve, false, typeof(PourIngredient), typeof(UIEffect)));
        // Both flags are off so the spoon stays after each pour; the main test uses it three
        // times.
        spoon.GetComponent<PourIngredient>().disAppearAffterEffect = false;
        spoon.GetComponent<PourIngredient>().destoryAffterDisppear = false;
        layer.m_flour = Hidden(Obj("Flour", new Vector3(5, 0, 0), layer, false, typeof(UIEffect)));
        layer.m_mixToolNormalIcon = Tool("NormalIcon", new Vector3(-6, 0, 0), layer, 7, bowl, false, typeof(UIEffect));
        layer.m_mixToolElectricIcon = Tool("ElectricIcon", new Vector3(-4, 0, 0), layer, 8, bowl, false, typeof(UIEffect));
        layer.m_mixCollider = Hidden(Obj("MixCollider", bowl.transform.position, layer, true));
        layer.m_mixToolNormal = Tool("Mixer", Vector3.zero, layer, 7, layer.m_mixCollider, false, typeof(UIEffect));
        layer.m_mixToolElectric = Tool("Electric", Vector3.zero, layer, 8, layer.m_mixCollider, false, typeof(UIEffect));
        layer.m_progress = ProgressBar();
        Begin(layer);
        return layer;
    }

    [Fact]
    public void LiquidsEggsTwoFloursSiftedByTapAndShakeAndAStirMakeTheBatter()
    {
        MixFlour layer = MixScene();
        GameObject bowl = layer.m_bowl;
        // The first three children are copied out before the loop starts. Later iterations then do
        // not depend on how pouring changes the container's children.
        foreach (Transform liquid in layer.m_Ingredients.transform.Cast<Transform>().Take(3).ToArray())
        {
            DragTo(liquid.gameObject, bowl);
            // Waits 3 per liquid, which is longer than the pour time of 1.
            Host.Run(3);
        }
        // Three pours are expected to leave exactly two sprites in the bowl, in this order.
        Assert.Equal(new[] { "milk2", "salt1" }, Food(bowl));
        foreach (GameObject egg in new[] { layer.m_egg0, layer.m_egg1, layer.m_egg2 })
        {
            // Each egg is expected to be visible by the time its turn comes.
            Assert.True(egg.activeSelf);
            DragTo(egg, bowl);
            Host.Run(1.5f);
        }
        // Each egg adds one piece: 2 from the liquids plus 3 from the eggs gives 5.
        Assert.Equal(5, Food(bowl).Length);
        Host.Run(1.1f);
        DragTo(layer.m_cornFlour, layer.m_cornSieve);
        Host.Run(3);
        // One corn flour drop fills the corn sieve with four pieces.
        Assert.Equal(4, Food(layer.m_cornSieve).Length);
        // Three taps 2.1 apart each let one piece fall. The bowl's entries from index 5 onward are
        // those three, and one piece stays in the sieve.
        for (int i = 0; i < 3; i++)
        {
            Host.Tap(layer.m_cornSieve.transform.position);
            Host.Run(2.1f);
        }
        Assert.Equal(new[] { "sieve_cornflour1", "sieve_cornflour2", "sieve_cornflour4" }, Food(bowl).Skip(5));
        Assert.Single(Food(layer.m_cornSieve));
        Host.Run(1);
        Assert.False(layer.m_cornSieve.activeSelf);
        // Three spoon trips, each 1.1 after the last pour ends, put four pieces in the plain
        // sieve.
        for (int i = 0; i < 3; i++)
        {
            Host.Run(1.1f);
            DragTo(layer.m_flourSpoon, layer.m_sieve);
            Host.Run(3);
        }
        Assert.Equal(new[] { "sieve_flour5", "sieve_flour4", "sieve_flour2", "sieve_flour1" }, Food(layer.m_sieve));
        // Shaking alternates x acceleration between +0.4 and -0.4 on every step. Every 40 steps (i
        // = 39, 79, 119) it pauses 2.1, giving three bursts. After the bursts the bowl's entries
        // from index 8 onward are expected to be three flour pieces.
        for (int i = 0; i < 120; i++)
        {
            Host.Acceleration = new Vector3(i % 2 == 0 ? 0.4f : -0.4f, 0, 0);
            Host.Step();
            if (i % 40 == 39)
            {
                Host.Run(2.1f);
            }
        }
        Assert.Equal(new[] { "sieve_flour1", "sieve_flour2", "sieve_flour4" }, Food(bowl).Skip(8));
        Host.Run(1);
        Assert.False(layer.m_sieve.activeSelf);

        // Dropping the icon is expected to bring up the matching mixer at once, before any time
        // passes.
        DragTo(layer.m_mixToolNormalIcon, bowl);
        Assert.True(layer.m_mixToolNormal.activeSelf);
        Host.Run(1.1f);
        // The stir is a press on the mixer, a move to the bowl and 800 steps of holding before
        // release.
        Host.PointerDown(Camera.main.WorldToScreenPoint(layer.m_mixToolNormal.transform.position));
        Host.Step();
        Host.PointerMove(Camera.main.WorldToScreenPoint(bowl.transform.position));
        Host.Step(800);
        Host.PointerUp();
        // A finished stir replaces every earlier piece in the bowl with one batter sprite, and the
        // unused electric icon is hidden.
        Assert.Equal(new[] { "batter1_4" }, Food(bowl));
        Assert.False(layer.m_mixToolElectricIcon.activeSelf);
        AssertMovedOn(layer);
    }

    [Fact]
    public void AnIngredientDroppedWhileAnotherPoursGoesBackAndAddsNothing()
    {
        MixFlour layer = MixScene();
        GameObject salt = layer.m_Ingredients.transform.GetChild(1).gameObject;
        Vector3 start = salt.transform.position;
        // The milk is still pouring 0.5 later, when the salt is dropped.
        DragTo(layer.m_Ingredients.transform.GetChild(0).gameObject, layer.m_bowl);
        Host.Run(0.5f);
        DragTo(salt, layer.m_bowl);
        Host.Run(0.6f);
        // Within 0.6 of the rejected drop, the salt is back at its starting position.
        Assert.Equal(start, salt.transform.position);
        Host.Run(3);
        // After the milk finishes, the rejected salt has added nothing to the bowl.
        Assert.Equal(new[] { "milk2" }, Food(layer.m_bowl));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AStickTapMovesTheTickSlidesThePreviewInAndStoresTheStick()
    {
        ChooseStick layer = Scene<ChooseStick>();
        // The tick object, which the layer moves onto the chosen cell.
        layer.m_ok = Hidden(new GameObject("Ok", typeof(ScaleEffect)));
        layer.m_scrollview = List<ScrollViewController>("corndog_stick");
        Begin(layer);

        Host.Click(Item(layer.m_scrollview, 2));
        Host.Run(0.6f);
        // Tapping cell 2 reparents the tick under that cell.
        Assert.Same(Item(layer.m_scrollview, 2).transform, layer.m_ok.transform.parent);
        Assert.Equal(2, GameDatas.Instance.m_strawIndex);
        DynamicAsset stick = layer.GetComponentInChildren<DynamicAsset>();
        // The stick asset number is the index plus one: index 2 gives stick3.png, and the stick is
        // expected at x = 0.
        Assert.Equal("corndog/stick/stick3.png", stick.url);
        Assert.Equal(0f, stick.transform.position.x, 3);
        Assert.True(Shown("Btn_Next"));

        Host.Click(Item(layer.m_scrollview, 4));
        Host.Run(0.6f);
        // The Unity bool conversion is false for a destroyed object, so this checks that the first
        // stick was destroyed and not reused.
        Assert.False(stick);
        Assert.Equal("corndog/stick/stick5.png", Url(layer.GetComponentInChildren<DynamicAsset>()));
        Assert.Equal(4, GameDatas.Instance.m_strawIndex);

        Click("Btn_Next");
        Assert.False(layer.m_scrollview.gameObject.activeSelf);
        AssertMovedOn(layer);
    }

    [Fact]
    public void TheSausageDroppedOnTheStickSlidesDownOntoIt()
    {
        // Index 3 is expected to show stick4.png, following the same index-plus-one rule.
        GameDatas.Instance.m_strawIndex = 3;
        StickSaudageLayer layer = Scene<StickSaudageLayer>();
        layer.m_plate = Obj("Plate", new Vector3(-3, -2, 0), layer, false, typeof(UIEffect));
        layer.m_stick = Obj("Stick", new Vector3(3, 0, 0), layer, true, typeof(DynamicAsset));
        // The sausage starts on the plate at the plate's own position, and its drop target is the
        // stick.
        GameObject sausage = layer.m_sausage = Obj("Sausage", new Vector3(-3, -2, 0), layer.m_plate.transform, true,
            typeof(DynamicAsset), typeof(SpriteDrag), typeof(CollisionSpriteTool), typeof(SortLayerManager));
        sausage.GetComponent<CollisionSpriteTool>().collidersContainer = layer.m_stick.transform;
        Begin(layer);
        Assert.Equal("corndog/stick/stick4.png", Url(layer.m_stick.transform));

        DragTo(sausage, layer.m_stick);
        // The drop swaps the sprite and moves the sausage to the "Tool" sorting layer straight
        // away, before any time passes.
        Assert.Equal("corndog/stick/sausage1.png", Url(sausage.transform));
        Assert.Equal("Tool", sausage.GetComponent<SpriteRenderer>().sortingLayerName);
        Host.Run(2.5f);
        // After 2.5 the sausage is a child of the stick at local zero, the stick has not moved and
        // the plate is hidden.
        Assert.Same(layer.m_stick.transform, sausage.transform.parent);
        Assert.Equal(Vector3.zero, sausage.transform.localPosition);
        Assert.Equal(Vector3.zero, layer.m_stick.transform.localPosition);
        Assert.False(layer.m_plate.activeSelf);
        AssertMovedOn(layer);
    }

    /// <summary>
    /// Two trips, each carrying the spoon from the bowl to the oven, with pauses that let each drop
    /// finish before the next drag.
    /// </summary>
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

    [Fact]
    public void BatterSausagesASprinkleAndTopBatterBakeIntoCorndogs()
    {
        // Index 1 should put stick2.png on every baked sausage.
        GameDatas.Instance.m_strawIndex = 1;
        Bake layer = Scene<Bake>();
        GameObject oven = layer.m_oven = Obj("Oven", Vector3.zero, layer, true, typeof(CorndogOven));
        // A 4 by 3 drop zone centred on the oven at the origin.
        oven.GetComponent<BoxCollider2D>().size = new Vector2(4, 3);
        CorndogOven machine = oven.GetComponent<CorndogOven>();
        machine.m_up = Obj("Up", new Vector3(0, 1, 0), oven.transform);
        machine.m_cover = Hidden(Obj("Cover", Vector3.zero, oven.transform));
        machine.m_foods = Child(oven.transform, "Foods");
        layer.m_bowl = Obj("Bowl", new Vector3(5, -3, 0), layer, true, typeof(UIEffect));
        GameObject spoon = layer.m_spoon = Obj("Spoon", new Vector3(3, -3, 0), layer, true,
            typeof(CollisionSpriteTool), typeof(SpriteDrag), typeof(UIEffect), typeof(BaseObject));
        spoon.GetComponent<CollisionSpriteTool>().collidersContainer = layer.m_bowl.transform;
        // An invisible child at the spoon's position, whose renderer is switched off.
        Obj("SpoonIn", spoon.transform.position, spoon.transform).GetComponent<SpriteRenderer>().enabled = false;
        layer.m_plate = Hidden(Obj("Plate", new Vector3(-5, -3, 0), layer, false, typeof(UIEffect)));
        layer.m_sausages = Hidden(Obj("Sausages", new Vector3(-5, -3, 0), layer, false, typeof(UIEffect)));
        ScrollViewController list = List<ScrollViewController>("corndog_sprinkle");
        layer.m_decScrollView = list.gameObject;
        layer.m_progress = ProgressBar();
        Begin(layer);
        // Counts the oven's food pieces whose asset path matches exactly.
        Func<string, int> foods = url => machine.m_foods.GetComponentsInChildren<DynamicAsset>().Count(d => d.url == url);

        SpoonTrips(layer);
        Host.Run(1.1f);
        // Two spoon trips are expected to give six batter sprites, after which the spoon is
        // hidden.
        Assert.Equal(6, foods("corndog/tool/machine_batter1.png"));
        Assert.False(spoon.activeSelf);
        for (int i = 0; i < 6; i++)
        {
            Host.Run(0.6f);
            // Each drag takes whichever draggable sausage comes first under m_sausages and drops
            // it on the oven.
            DragTo(layer.m_sausages.GetComponentInChildren<SpriteDrag>().gameObject, oven);
        }
        Host.Run(1.6f);
        Transform[] sausages = machine.m_foods.transform.Cast<Transform>().Where(t => t.name == "Sausage").ToArray();
        Assert.Equal(6, sausages.Length);
        Assert.All(sausages, s => Assert.Equal("corndog/stick/stick2.png", Url(s.Find("Stick"))));
        Assert.False(layer.m_plate.activeSelf);

        // Two clicks in the same frame: only the second choice, cell 3 (sprinkle 4.png), is
        // expected to end up on all six foods, at sorting order 4.
        Host.Click(Item(list, 0));
        Host.Click(Item(list, 3));
        Host.Step();
        Assert.Equal(6, machine.m_foods.transform.Cast<Transform>().Count(t => t.GetComponent<SpriteRenderer>().sortingOrder == 4));
        Assert.Equal(6, foods("corndog/sprinkle/4.png"));
        Assert.True(Shown("Btn_Next"));

        Click("Btn_Next");
        // Once Next is clicked, a further pick from the sprinkle list adds nothing and keeps Next
        // hidden.
        Host.Click(Item(list, 1));
        Host.Run(0.5f);
        Assert.Equal(0, foods("corndog/sprinkle/2.png"));
        Assert.False(Shown("Btn_Next"));
        SpoonTrips(layer);
        Host.Run(1.5f);
        // After the last two spoon trips the cover is on and the top is hidden. The foods become
        // six corndog sprites, with no extra children.
        Assert.True(machine.m_cover.activeSelf && !machine.m_up.activeSelf);
        Assert.Equal(6, machine.m_foods.transform.childCount);
        Assert.Equal(6, foods("corndog/bake/corndog.png"));
        // The step must not move on within the first 8, but should do so after 3 more.
        Host.Run(8);
        Assert.False(m_next.activeSelf);
        Host.Run(3);
        Assert.True(machine.m_up.activeSelf);
        AssertMovedOn(layer);
    }

    static GameObject Recipe()
    {
        // Hidden, and its UIEffect is told not to show itself automatically.
        GameObject go = Hidden(new GameObject("Recipe", typeof(RectTransform)));
        go.AddComponent<UIEffect>().autoShow = false;
        RecipeLayer recipe = go.AddComponent<RecipeLayer>();
        recipe.m_btnNext = Child(go.transform, "Next", typeof(Image));
        recipe.m_btnPhoto = Child(go.transform, "Photo", typeof(Image));
        recipe.m_food = Child(go.transform, "Food", typeof(Image));
        recipe.m_foodFrame = Child(go.transform, "Frame", typeof(Image), typeof(DynamicAsset));
        recipe.m_mask = Child(go.transform, "Mask", typeof(RectTransform));
        recipe.m_photoMask = Child(go.transform, "Flash", typeof(Image)).GetComponent<Image>();
        return go;
    }

    static RenderTexturePainter Painter(string name, Vector3 pos, Component parent)
    {
        GameObject go = Child(parent, name, typeof(SpriteRenderer), typeof(RenderTexturePainter));
        go.transform.position = pos;
        // Sorting order 1 draws the painted layer above sprites at the default order 0.
        go.GetComponent<SpriteRenderer>().sortingOrder = 1;
        return go.GetComponent<RenderTexturePainter>();
    }

    // The corndog (1 x 1 unit at 0,1) with its stick below, sauce painter, shape collider and masked decorations;
    // the plate (at 0,-1) with SausagePos, Dish and the sauce cup.
    Decorate DecorateScene()
    {
        // Index 2 should show stick3.png on the corndog.
        GameDatas.Instance.m_strawIndex = 2;
        GameDatas.Instance.m_packageIndex = 2;
        Decorate layer = Scene<Decorate>();
        layer.m_bg = Hidden(Obj("Bg", new Vector3(0, 10, 0), layer));
        GameObject sausage = layer.m_sausage = Obj("Sausage", new Vector3(0, 1, 0), layer);
        Obj("Stick", Vector3.zero, sausage.transform, false, typeof(DynamicAsset));
        layer.m_sauce = Painter("Sauce", sausage.transform.position, sausage.transform);
        layer.m_foodShapCol = Child(sausage.transform, "Shape", typeof(BoxCollider2D));
        layer.m_decorations = Hidden(Child(sausage.transform, "Decorations", typeof(SpriteMask2))).transform;
        // The mask covers local -0.5 to 0.5 on both axes, matching the 1 by 1 corndog body.
        layer.m_decorations.GetComponent<SpriteMask2>().maskSize = new Rect(-0.5f, -0.5f, 1, 1);
        layer.m_sauceBottles = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject bottle = layer.m_sauceBottles[i] = Obj("Bottle" + i, new Vector3(-4 + 2 * i, -3, 0), layer, true,
                typeof(SpriteDrag), typeof(CollisionSpriteTool), typeof(SortLayerManager), typeof(UIEffect));
            bottle.AddComponent<BaseObject>().tag = i;
            // Each bottle's trigger point is a Nozzle child at the bottle's origin.
            bottle.GetComponent<SpriteDrag>().triggerPos = Child(bottle.transform, "Nozzle").transform;
            bottle.GetComponent<CollisionSpriteTool>().collidersContainer = sausage.transform;
        }
        layer.m_typeScrollView = List<TypeScrollViewController>("corndog").gameObject;
        // The type list loads itself, while the item list is left to the layer to fill after a
        // type is picked.
        layer.m_typeScrollView.GetComponent<TypeScrollViewController>().m_autoLoad = true;
        layer.m_decorateionScrollView = List<ScrollViewController>("corndog_candy").gameObject;
        layer.m_decorateionScrollView.GetComponent<ScrollViewController>().m_autoLoad = false;
        layer.m_banner = Hidden(Obj("Banner", new Vector3(0, 4, 0), layer, false, typeof(UIEffect)));
        layer.m_plate = Hidden(Child(layer, "Plate"));
        layer.m_plate.transform.position = new Vector3(0, -1, 0);
        Child(layer.m_plate.transform, "SausagePos").transform.localPosition = new Vector3(-1, 0, 0);
        layer.m_dish = Hidden(Obj("Dish", new Vector3(1.5f, -1, 0), layer.m_plate.transform, false, typeof(DynamicAsset)));
        layer.m_sauceCup = Hidden(Obj("SauceCup", new Vector3(1.5f, -2.5f, 0), layer.m_plate.transform));
        Obj("Sauce", new Vector3(1.5f, -2.5f, 0), layer.m_sauceCup.transform, false, typeof(DynamicAsset));
        layer.m_sausageMat = new Material(Shader.Find("Sprites/Default"));
        layer.m_recipy = Recipe();
        layer.m_capture = new GameObject("Capture").AddComponent<ScreenCaptureRect>();
        // The capture records the plate and everything under it.
        layer.m_capture.SetCaptureList(layer.m_plate.transform);
        Begin(layer);
        // Waits 1.1 after Begin before the scene is handed back.
        Host.Run(1.1f);
        return layer;
    }

    void SauceAndNext(Decorate layer)
    {
        // Paints with the middle bottle, then moves past the sauce stage.
        Host.Drag(layer.m_sauceBottles[1].transform.position, layer.m_sausage.transform.position);
        Click("Btn_Next");
        Host.Run(0.5f);
    }

    [Fact]
    public void SauceToppingsASideAndADipDecorateTheCorndogAndThePlateIsCaptured()
    {
        Decorate layer = DecorateScene();
        GameObject sausage = layer.m_sausage;
        Assert.Equal("corndog/stick/stick3.png", Url(sausage.transform.Find("Stick")));
        Host.Drag(layer.m_sauceBottles[1].transform.position, sausage.transform.position);
        // One drag is enough to leave painted pixels. Reset then clears them to zero.
        Assert.True(Opaque(layer.m_sauce) > 0);
        Assert.True(Shown("Btn_Next") && Shown("Btn_Reset"));
        Click("Btn_Reset");
        Assert.Equal(0, Opaque(layer.m_sauce));

        SauceAndNext(layer);
        Assert.True(Opaque(layer.m_sauce) > 0);
        // After Next the corndog is at the origin, and the other bottles are hidden.
        Assert.Equal(Vector3.zero, sausage.transform.position);
        Assert.False(layer.m_sauceBottles[0].activeSelf);
        Component types = layer.m_typeScrollView.GetComponent<TypeScrollViewController>();
        Component items = layer.m_decorateionScrollView.GetComponent<ScrollViewController>();
        Assert.False(types.GetComponent<ScrollRect>().horizontal);
        Pick(types, 1);
        Pick(items, 2);
        // (0.45, 0.2) lies inside the mask, which spans -0.5 to 0.5 around the corndog at the
        // origin. (4, 2) lies outside it and places nothing, which leaves exactly one piece.
        Host.Tap(new Vector3(0.45f, 0.2f, 0));
        Host.Tap(new Vector3(4, 2, 0));
        SpriteRenderer piece = layer.m_decorations.GetComponentInChildren<SpriteRenderer>();
        Assert.Equal("corndog/dec/sprinkle2/3.png", Url(piece));
        Assert.Equal(new Renderer[] { piece }, layer.m_decorations.GetComponent<SpriteMask2>().maskRenderer);
        Assert.Same(layer.m_sausageMat, piece.sharedMaterial);
        // The first piece is expected at sorting order 10, using the layer's sausage material and
        // with a particle object added under the layer.
        Assert.Equal(10, piece.sortingOrder);
        Assert.NotNull(layer.transform.Find("sausage_particle"));
        Host.Run(2.1f);
        Assert.Single(layer.GetComponentsInChildren<BakeUtil>());
        Click("Btn_Reset");
        Assert.Equal(0, layer.m_decorations.childCount);
        // A tap right after Reset still places a piece using the topping chosen before Reset. The
        // new pick then adds a second one.
        Host.Tap(new Vector3(0.45f, 0.2f, 0));
        Pick(types, 0);
        Pick(items, 0);
        Host.Tap(new Vector3(0.3f, 0.2f, 0));
        Assert.Equal(2, layer.m_decorations.childCount);
        // Type 0 is expected to put its piece at the corndog's centre x = 0, not at the tapped x =
        // 0.3, and at sorting order 12.
        Assert.Equal(0f, layer.m_decorations.GetChild(1).position.x);
        Assert.Equal(12, layer.m_decorations.GetChild(1).GetComponent<SpriteRenderer>().sortingOrder);

        Click("Btn_Next");
        // Next moves the corndog to SausagePos: the plate at (0,-1) plus local (-1,0) gives
        // (-1,-1).
        Assert.Equal(0, Vector3.Distance(new Vector3(-1, -1, 0), sausage.transform.position), 3);
        Pick(types, 0);
        Pick(items, 3);
        Pick(types, 1);
        Pick(items, 1);
        // Cell numbers are zero-based and asset numbers one-based: type 0 cell 3 gives side/4.png
        // and dish index 3, and type 1 cell 1 gives sauce/2.png and sauce index 1.
        Assert.Equal("corndog/dec/side/4.png", Url(layer.m_dish.transform));
        Assert.Equal("corndog/dec/sauce/2.png", Url(layer.m_sauceCup.transform.Find("Sauce")));
        Assert.True(layer.m_dish.activeSelf && layer.m_sauceCup.activeSelf);
        Assert.Equal(3, GameDatas.Instance.m_dishIndex);
        Assert.Equal(1, GameDatas.Instance.m_sauceIndex);

        Click("Btn_Next");
        Assert.Equal("recipe/recipe_cottoncandy.png", Url(layer.m_recipy.GetComponent<RecipeLayer>().m_foodFrame.transform));
        // The picture spans (-2.5,-3)..(2.5,1) at 100 px a unit: the corndog, a candy crossing its top edge, the
        // sprinkle clipped at its right edge, the hidden stick below.
        Texture2D picture = layer.m_capture.texture;
        // Pixel (x,y) maps to world (-2.5 + x/100, -3 + y/100). So (150,200) is the body centre
        // (-1,-1), (150,260) is (-1,-0.4), (225,220) is (-0.25,-0.8) past the body's right edge at
        // -0.5, and (150,100) is (-1,-2) below the body.
        Assert.Equal(1, picture.GetPixel(150, 200).a);
        Assert.Equal(1, picture.GetPixel(150, 260).a);
        Assert.Equal(0, picture.GetPixel(225, 220).a);
        Assert.Equal(0, picture.GetPixel(150, 100).a);
        // The stick is left out of the picture but is visible again once the capture is done.
        Assert.True(sausage.transform.Find("Stick").gameObject.activeSelf);
        AssertMovedOn(layer);
    }

    [Fact]
    public void ATapOnTheCorndogBeforeAToppingIsPickedPlacesNothing()
    {
        Decorate layer = DecorateScene();
        SauceAndNext(layer);
        Host.Tap(layer.m_sausage.transform.position);
        Assert.Equal(0, layer.m_decorations.childCount);
        Assert.Empty(Host.Exceptions);
    }

    // The corndog, side dish and dip (in its cup) bite renders side by side on the plate at (0,-1).
    Eat EatScene(int sauce, int dish)
    {
        GameDatas.Instance.m_sauceIndex = sauce;
        GameDatas.Instance.m_dishIndex = dish;
        Eat layer = Scene<Eat>();
        GameObject plate = layer.m_plate = Child(layer, "Plate");
        plate.transform.position = new Vector3(0, -1, 0);
        GameObject corndog = Child(plate.transform, "Corndog");
        corndog.transform.localPosition = new Vector3(-1.5f, 0, 0);
        layer.m_foodRender = Painter("Food", corndog.transform.position, corndog.transform);
        layer.m_foodRender.sourceTexture = Resources.Load<Texture2D>("corndog");
        layer.m_stick = Obj("Stick", corndog.transform.position + new Vector3(0, -0.9f, 0), corndog.transform);
        layer.m_dishRender = Painter("Dish", plate.transform.position, plate.transform);
        layer.m_sauceCup = Hidden(Child(plate.transform, "SauceCup"));
        layer.m_sauceRender = Painter("Sauce", plate.transform.position + new Vector3(1.5f, 0, 0), layer.m_sauceCup.transform);
        RenderTexturePainter[] renders = { layer.m_foodRender, layer.m_dishRender, layer.m_sauceRender };
        foreach (RenderTexturePainter render in renders)
        {
            // With erasing on, taps remove pixels, which is how bites are measured.
            render.isErase = true;
        }
        layer.m_recipy = Recipe();
        layer.m_recipy.SetActive(true);
        layer.m_tapEat = Obj("TapEat", new Vector3(0, 3, 0), layer, false, typeof(UIEffect));
        layer.m_capture = new GameObject("Capture").AddComponent<ScreenCaptureRect>();
        layer.m_capture.SetCaptureList(renders.Select(r => r.transform).ToArray());
        layer.m_capture.SetLefTopPosition(new Vector3(-2.5f, 0, 0));
        layer.m_capture.SetRightBottomPosition(new Vector3(2.5f, -2, 0));
        Begin(layer);
        Host.Step(2);
        return layer;
    }

    static void Bite(Component render)
    {
        for (int i = 0; i < 9; i++)
        {
            // Nine taps on a 3 by 3 grid 0.33 apart: i = 0 hits (-0.33,-0.33) from the centre, i =
            // 4 the centre and i = 8 (0.33,0.33).
            Host.Tap(render.transform.position + new Vector3(i % 3 - 1, i / 3 - 1, 0) * 0.33f);
        }
    }

    [Fact]
    public void BitesEatTheCorndogItsDipAndSideThenTheRecipeCardCountsTheLevel()
    {
        Eat layer = EatScene(1, 3);
        Assert.True(layer.m_sauceCup.activeSelf);
        // The layer is expected to add a child named "stick", lower case, under the plate.
        Assert.NotNull(layer.m_plate.transform.Find("stick"));
        RenderTexturePainter[] renders = { layer.m_foodRender, layer.m_dishRender, layer.m_sauceRender };
        Func<int> left = () => renders.Sum(r => Opaque(r));
        // The three renders start with 30000 opaque pixels between them.
        Assert.Equal(30000, left());

        Bite(layer.m_foodRender);
        // When a side and a dip exist, eating only the corndog must not show Next.
        Assert.False(Shown("Btn_Next"));
        Bite(layer.m_dishRender);
        Bite(layer.m_sauceRender);
        // After all three bites fewer than 3000 pixels remain, meaning more than 90 percent has
        // been eaten.
        Assert.True(left() < 3000);
        Host.Run(0.5f);
        Assert.False(layer.m_tapEat.activeSelf);
        Assert.True(Shown("Btn_Next") && Shown("Btn_EatAgain"));
        // Eat Again restores all 30000 pixels and then hides itself within 0.5.
        Click("Btn_EatAgain");
        Assert.Equal(30000, left());
        Host.Run(0.5f);
        Assert.False(Shown("Btn_EatAgain"));

        Click("Btn_Next");
        Host.Run(1.1f);
        RecipeLayer recipe = layer.m_recipy.GetComponent<RecipeLayer>();
        LeaveThroughRecipeCard(recipe);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void WithoutADipOrASideOnlyTheCorndogIsThereToEat()
    {
        // An index of -1 for both the dip and the side leaves the cup hidden and the side painter
        // uninitialised.
        Eat layer = EatScene(-1, -1);
        Assert.False(layer.m_sauceCup.activeSelf);
        Assert.False(layer.m_dishRender.isInited);
        Bite(layer.m_foodRender);
        // With nothing else on the plate, biting the corndog alone is enough to show Next.
        Assert.True(Shown("Btn_Next"));
        Assert.Empty(Host.Exceptions);
    }
}
