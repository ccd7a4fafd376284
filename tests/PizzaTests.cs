/*
 * Drives the pizza-making scene with scripted pointer input and checks what each step produces.
 * Helpers build each step layer's objects by hand: sprites, draggable tools aimed at target
 * colliders, containers with a food root, progress bars, scroll lists and a recipe card. They
 * assign these to the layer's fields, and then Open hides whatever the step should reveal later.
 * Tests feed drags, taps, tilts and waits through Host. They then assert on asset urls, child
 * counts, positions and whether the next step became active, and end by requiring no logged
 * exceptions. The decorate, bake, cut and eat layers share objects, so the last test runs all four
 * in one scene.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PizzaTests : GameTest
{
    /// <summary>
    /// The inactive object placed after the layer under test. A step counts as finished once this
    /// object becomes active.
    /// </summary>
    GameObject m_next;

    // PizzaMakeScene, loaded: camera, the step layers, UI buttons (a scene change disables the layers before the UI they
    // unsubscribe from goes) and the controller.
    static void Load(int shape, Func<GameObject[]> steps)
    {
        // Set before the scene loads so the layers built in the callback can read it. Scene
        // defaults to 1, and the roll test passes 0 and then expects a tap to change it to 2.
        GameDatas.Instance.m_shapeIndex = shape;
        Host.LoadScene("PizzaMakeScene", () =>
        {
            MainCamera();
            GameObject[] layers = steps();
            Ui("Btn_Next", "Btn_Reset", "Btn_EatAgain", "Btn_Back");
            Controller<BasePageManager>(layers);
        });
    }

    // The scene around one step: the layer and an empty step after it.
    T Scene<T>(int shape = 1) where T : BaseLayer
    {
        // Filled in by the builder callback. It is still null on return unless Load has run that
        // callback before returning.
        T layer = null;
        Load(shape, () =>
        {
            layer = Layer<T>();
            m_next = new GameObject("NextStep");
            // Starts hidden so that the layer handing on is visible as m_next.activeSelf turning
            // true.
            m_next.SetActive(false);
            return new[] { layer.gameObject, m_next };
        });
        return layer;
    }

    /// <summary>
    /// Hides the given objects before activating the layer, so they are already inactive when the
    /// layer's enable-time code runs; Settle then lets that code play out.
    /// </summary>
    static void Open(Component layer, params GameObject[] hidden)
    {
        foreach (GameObject go in hidden)
        {
            go.SetActive(false);
        }
        layer.gameObject.SetActive(true);
        Settle();
    }

    static GameObject Go(string name, Vector3 pos, object parent, bool collider, params Type[] types)
    {
        // Sprite places the object at the world position under the parent, with or without a
        // collider. The extra component types are added afterwards, in the order given.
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
        // worldPositionStays false keeps the child's local position at the parent's origin.
        go.transform.SetParent(Tr(parent), false);
        return go;
    }

    static Transform Tr(object o)
    {
        // Accepts a GameObject or any Component. Any other type fails the cast, and null fails
        // when .transform is read.
        return o is GameObject ? ((GameObject)o).transform : ((Component)o).transform;
    }

    // A draggable tool dropped or hovered on target's colliders.
    static GameObject Tool(string name, Vector3 pos, object parent, int tag, object target, params Type[] types)
    {
        // The caller's extra types come before the four drag components, so something like
        // UIEffect is added before SpriteDrag.
        GameObject go = Go(name, pos, parent, true, types.Concat(new[] { typeof(BaseObject), typeof(SpriteDrag), typeof(CollisionSpriteTool), typeof(DynamicAsset) }).ToArray());
        // A per-tool number on BaseObject. For example, Dough gives Salt 0, Sugar 1 and Water 3,
        // and the powder spoon gets 2.
        go.GetComponent<BaseObject>().tag = tag;
        // The tool is checked against the colliders under this transform, so a tool can target a
        // layer-wide object like the pan or a single collider like the oven.
        go.GetComponent<CollisionSpriteTool>().collidersContainer = Tr(target);
        return go;
    }

    static GameObject Tipped(GameObject tool)
    {
        // The trigger point becomes a new "Tip" child at the tool's origin; the bake step's peel
        // later moves it to (1, 0).
        tool.GetComponent<SpriteDrag>().triggerPos = Child(tool, "Tip").transform;
        return tool;
    }

    static Container Box(GameObject go)
    {
        // Reuses an existing Container if there is one. Either way, foodRoot is replaced by a
        // fresh "food" child, which Food reads back.
        Container c = go.GetComponent<Container>() ?? go.AddComponent<Container>();
        c.foodRoot = Child(go, "food");
        return c;
    }

    static Transform Food(GameObject go)
    {
        return go.GetComponent<Container>().foodRoot.transform;
    }

    static GameObject Bar(object parent)
    {
        // Starts inactive. The bake test counts the children of m_check to see that a check mark
        // was added.
        GameObject go = Child(parent, "Progress");
        go.SetActive(false);
        Progress p = go.AddComponent<Progress>();
        p.m_bar = Child(go, "bar", typeof(RectTransform));
        p.m_check = Child(go, "check");
        go.AddComponent<UIEffect>();
        return go;
    }

    static void Pour(GameObject go, GameObject target, bool stays = false)
    {
        PourIngredient p = go.GetComponent<PourIngredient>() ?? go.AddComponent<PourIngredient>();
        p.target = target;
        p.pourTime = 0.5f;
        // Both flags are true unless stays is set. The flour spoon passes stays because it is
        // dropped on the sieve three times.
        p.disAppearAffterEffect = p.destoryAffterDisppear = !stays;
    }

    static ScribbleCheckData Check(params float[] at)
    {
        ScribbleCheckData data = ScriptableObject.CreateInstance<ScribbleCheckData>();
        // Makes every (x, y) pair from the values. Check(0.2f, 0.5f, 0.8f) gives 9 points from
        // (0.2, 0.2) to (0.8, 0.8), and Check(0.5f) gives the single point (0.5, 0.5).
        data.points = at.SelectMany(x => at.Select(y => new Vector2(x, y))).ToArray();
        return data;
    }

    // A scroll list (ScrollViewController or TypeScrollViewController) of cells for a catalogue key.
    static T List<T>(object parent, string decType) where T : MonoBehaviour
    {
        // The list object starts inactive, so the cell prefab made under it is inactive too.
        GameObject go = Child(parent, typeof(T).Name, typeof(RectTransform), typeof(ScrollRect), typeof(UIEffect));
        go.SetActive(false);
        ItemCell cell = Child(go, "Cell", typeof(RectTransform), typeof(ItemCell)).GetComponent<ItemCell>();
        cell.m_Bg = Child(cell, "Bg", typeof(Image), typeof(DynamicAsset));
        cell.m_Btn = Child(cell, "Btn", typeof(Image), typeof(DynamicAsset));
        cell.m_Bg_h = Child(cell, "High", typeof(Image), typeof(DynamicAsset));
        T c = go.AddComponent<T>();
        // Reflection lets one helper fill either controller type. Each named field must be a
        // public instance field of T, or GetField returns null and SetValue throws.
        typeof(T).GetField("m_content").SetValue(c, Child(go, "Content", typeof(RectTransform), typeof(GridLayoutGroup)));
        typeof(T).GetField("m_itemPrefab").SetValue(c, cell.gameObject);
        typeof(T).GetField("m_decType").SetValue(c, decType);
        return c;
    }

    static RecipeLayer Recipe(object parent)
    {
        GameObject go = Child(parent, "Recipe", typeof(RectTransform));
        go.SetActive(false);
        // autoShow off keeps the card from showing itself when activated.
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

    static Vector3 Px(Vector3 world)
    {
        // Host's pointer calls take screen coordinates, so a camera from MainCamera must exist
        // first.
        return Camera.main.WorldToScreenPoint(world);
    }

    static void Drop(GameObject go, GameObject on)
    {
        // Drags from the tool's world position to the target's, over 5 steps.
        Host.Drag(go.transform.position, on.transform.position, 5);
    }

    // Drags a tool onto at, holds it there some frames, moves it by the offsets (x, y pairs) a frame each, lets go.
    static void Rub(GameObject go, Vector3 at, int frames, params float[] path)
    {
        Host.PointerDown(Px(go.transform.position));
        Host.Step();
        Host.PointerMove(Px(at));
        Host.Step(frames);
        // Offsets are read in pairs, so path needs an even length; an odd length throws at path[i
        // + 1].
        for (int i = 0; i < path.Length; i += 2)
        {
            Host.PointerMove(Px(at + new Vector3(path[i], path[i + 1])));
            Host.Step();
        }
        Host.PointerUp();
        Host.Step();
    }

    // Waits for an object to show and its slide-in (1 s) to end.
    static void Shown(GameObject go, float within)
    {
        Assert.True(Host.RunUntil(() => go.activeInHierarchy, within));
        Host.Run(1.1f);
    }

    static void Poured()
    {
        // isPouring is static, so only one pour at a time can be told apart. The flag must rise
        // within 1 s and fall within 10 s.
        Assert.True(Host.RunUntil(() => PourIngredient.isPouring, 1) && Host.RunUntil(() => !PourIngredient.isPouring, 10));
    }

    static string Url(object o)
    {
        return Tr(o).GetComponent<DynamicAsset>().url;
    }

    // ---- 1. Dough ----

    PizzaPage.MixFlourLayer Dough()
    {
        // Builds the mix-flour step's objects and returns the layer opened with only the bowl and
        // the three pourable ingredients in view.
        PizzaPage.MixFlourLayer l = Scene<PizzaPage.MixFlourLayer>();
        GameObject bowl = l.m_bowl = Go("Bowl", new Vector3(0, -2), l, true);
        Box(bowl);
        l.m_Ingredients = Child(l, "Ingredients");
        string[] names = { "Salt", "Sugar", "Water" };
        for (int i = 0; i < 3; i++)
        {
            // i == 2 ? 3 : i gives Salt, Sugar and Water the tags 0, 1 and 3, leaving 2 for the
            // powder spoon.
            Pour(Tool(names[i], new Vector3(-6 + 2 * i, 3), l.m_Ingredients, i == 2 ? 3 : i, bowl), bowl);
        }
        l.m_powder = Go("Powder", new Vector3(4, 3), l, true, typeof(UIEffect));
        l.m_powderSpoon = Tool("PowderSpoon", new Vector3(6, 3), l.m_Ingredients, 2, l.m_powder);
        Pour(l.m_powderSpoon, bowl);
        l.m_flour = Go("Flour", new Vector3(4, 0), l, false, typeof(UIEffect));
        // The sieve's SpriteTouch calls OnSieveClick on the layer when it is pressed; it is also a
        // container so flour can be poured into it.
        GameObject sieve = l.m_sieve = Go("Sieve", new Vector3(0, 1.5f), l, true, typeof(SpriteTouch), typeof(FlourFall), typeof(UIEffect));
        Box(sieve);
        sieve.GetComponent<FlourFall>().m_fall = Child(sieve, "fall");
        sieve.GetComponent<SpriteTouch>().m_target = l.gameObject;
        sieve.GetComponent<SpriteTouch>().m_downMethod = "OnSieveClick";
        l.m_flourSpoon = Tool("FlourSpoon", new Vector3(6, 0), l.m_Ingredients, 4, sieve, typeof(UIEffect));
        Box(l.m_flourSpoon);
        Pour(l.m_flourSpoon, sieve, true);
        l.m_mixToolNormalIcon = Tool("NormalIcon", new Vector3(-6, 0), l, 5, bowl, typeof(UIEffect));
        l.m_mixToolElectricIcon = Tool("ElectricIcon", new Vector3(-4, 0), l, 6, bowl, typeof(UIEffect));
        // The mixers target this collider at the bowl's position rather than the bowl itself,
        // whose colliders the icons and ingredients use.
        l.m_mixCollider = Go("MixCollider", bowl.transform.position, l, true);
        l.m_mixToolNormal = Tool("Mixer", new Vector3(1, -1), l, 5, l.m_mixCollider, typeof(UIEffect));
        l.m_mixToolElectric = Tool("Electric", new Vector3(1, 1), l, 6, l.m_mixCollider, typeof(UIEffect));
        l.m_progress = Bar(l);
        Open(l, l.m_powder, l.m_powderSpoon, l.m_flour, l.m_flourSpoon, sieve, l.m_mixToolNormalIcon, l.m_mixToolElectricIcon, l.m_mixCollider, l.m_mixToolNormal, l.m_mixToolElectric);
        return l;
    }

    // Salt, sugar and water poured, the powder scooped and poured, three flour spoons into the sieve.
    static void FillSieve(PizzaPage.MixFlourLayer l)
    {
        // Take(3) leaves out the powder spoon, which is the fourth child of m_Ingredients and is
        // dropped separately. ToArray fixes the list before any drag happens.
        foreach (Transform t in l.m_Ingredients.transform.Cast<Transform>().Take(3).ToArray())
        {
            Drop(t.gameObject, l.m_bowl);
            Poured();
        }
        Drop(l.m_powderSpoon, l.m_powder);
        // Gives the powder scoop time to finish before the spoon is carried to the bowl.
        Host.Run(1.5f);
        Drop(l.m_powderSpoon, l.m_bowl);
        Shown(l.m_flourSpoon, 10);
        for (int i = 0; i < 3; i++)
        {
            Drop(l.m_flourSpoon, l.m_sieve);
            Poured();
            Host.Run(1f);
        }
        Assert.Equal(4, Food(l.m_sieve).childCount);
    }

    [Fact]
    public void DoughIsMixedFromIngredientsSiftedFlourAndAMixer()
    {
        PizzaPage.MixFlourLayer l = Dough();
        FillSieve(l);
        // Each tap on the sieve is followed by 2.2 s so one sift can end before the next begins;
        // after three, the last bowl layer is sieve_flour4.
        for (int i = 0; i < 3; i++)
        {
            Host.Tap(l.m_sieve.transform.position);
            Host.Run(2.2f);
        }
        Assert.Equal("Ingredient/inbowl/sieve_flour4.png", Url(Food(l.m_bowl).Cast<Transform>().Last()));
        Shown(l.m_mixToolNormalIcon, 3);
        Assert.False(l.m_sieve.activeSelf);
        Drop(l.m_mixToolNormalIcon, l.m_bowl);
        Assert.True(l.m_mixToolNormal.activeSelf);
        Host.Run(1.1f);
        // Holds the mixer over the bowl for 810 frames, long enough for the mixture to reach stir4
        // and the step to pass on.
        Rub(l.m_mixToolNormal, l.m_bowl.transform.position, 810);
        Assert.Equal("pizza/batter/stir4.png", Url(Food(l.m_bowl).Find("mixture")));
        Host.Run(1.2f);
        Assert.True(m_next.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FortyTiltSwingsSiftOnceAndALockedMixerIsNotTaken()
    {
        PizzaPage.MixFlourLayer l = Dough();
        GameObject electric = l.m_mixToolElectricIcon;
        // A video-locked icon on the electric mixer, with a RewardManager on the layer to handle
        // it.
        LockIcon lockIcon = Child(electric, "rewardIcon", typeof(LockIcon)).GetComponent<LockIcon>();
        lockIcon.isLocked = true;
        lockIcon.unlockType = UnlockManager.UnLockType.UnLockVideo;
        lockIcon.id = "pizza_mixer";
        l.gameObject.AddComponent<RewardManager>();
        FillSieve(l);
        int layers = Food(l.m_bowl).childCount;
        for (int sift = 1; sift <= 3; sift++)
        {
            for (int swing = 1; swing <= 40; swing++)
            {
                // Acceleration alternates -0.5 and +0.5 in x each frame. The check expects the
                // bowl to stay at layers + sift - 1 children for swings 1 to 39 and gain one on
                // swing 40. Over three rounds that adds 3 children.
                Host.Acceleration = new Vector3(swing % 2 == 0 ? 0.5f : -0.5f, 0);
                Host.Step();
                Assert.Equal(layers + sift - (swing < 40 ? 1 : 0), Food(l.m_bowl).childCount);
            }
            Host.Run(2.2f);
        }
        Shown(electric, 3);
        Vector3 place = electric.transform.position;
        Drop(electric, l.m_bowl);
        Host.Run(0.6f);
        Assert.False(l.m_mixToolElectric.activeSelf);
        // A locked icon dropped on the bowl is put back where it started and does not bring out
        // the electric mixer.
        Assert.Equal(place, electric.transform.position);
        Assert.Empty(Host.Exceptions);
    }

    // ---- 2. Shape and roll ----

    [Fact]
    public void ATappedShapeIsRolledOutOfTheDough()
    {
        // Shape 0 at load, so the assert that follows shows the tap changed it to 2.
        RollBatterLayer l = Scene<RollBatterLayer>(0);
        l.m_shapeScrollView = List<ScrollViewController>(l, "pizza_shape");
        GameObject root = Child(l, "DoughRoot");
        l.m_dough = Go("Dough", new Vector3(0, -1), root, true, typeof(DynamicAsset));
        l.m_flour = Go("Flour", new Vector3(0, -1), l, false);
        l.m_flourSpoon = Go("FlourSpoon", new Vector3(3, 2), l, false, typeof(UIEffect));
        l.m_bowl = Go("Bowl", new Vector3(-3, 2), l, false, typeof(UIEffect));
        foreach (GameObject go in new[] { l.m_flourSpoon, l.m_bowl })
        {
            Box(go);
            Pour(go, l.m_dough);
        }
        l.m_tool = Tool("Pin", new Vector3(4, -3), l, 0, l.m_dough, typeof(SortLayerManager), typeof(UIEffect));
        Open(l, l.m_flourSpoon, l.m_bowl, l.m_tool);

        Host.Click(l.m_shapeScrollView.ItemsList[2]);
        Assert.Equal(2, GameDatas.Instance.m_shapeIndex);
        Shown(l.m_tool, 15);
        Assert.False(l.m_shapeScrollView.gameObject.activeSelf);
        Rub(l.m_tool, l.m_dough.transform.position, 810);
        Assert.Equal("pizza/roll/tortilla3.png", Url(l.m_dough));
        // After rolling, the dough's parent is scaled up by 1.1 while the dough's sprite changes
        // to tortilla3.
        Assert.Equal(Vector3.one * 1.1f, root.transform.localScale);
        Host.Run(2.2f);
        Assert.True(m_next.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // ---- 3 to 6. Toppings, bake, cut and eat: one pizza through the last four steps ----

    static readonly float[] Square = { -0.3f, -0.3f, 0.3f, -0.3f, 0.3f, 0.3f, -0.3f, 0.3f, -0.3f, -0.3f };
    /// <summary>
    /// The pizza's centre in world space. The pan, both painters, the shape colliders and the
    /// decorations holder all sit here.
    /// </summary>
    static readonly Vector3 On = new Vector3(0, -1);

    PizzaPage.DecorateLayer m_decorate;
    PizzaPage.BakeLayer m_bake;
    SlicePizzaLayer m_cut;
    PizzaPage.EatLayer m_eat;
    RecipeLayer m_recipe;

    // The scene hands the toppings' holder and the cheese on to the bake step, and the bake step's picture (a sprite
    // with a ScreenCaptureRect) to the cut and eat steps as their decoration.
    void Pizza()
    {
        // The four layers are passed in step order, and the test relies on each becoming active
        // after the one before.
        Load(1, () => new[] { (m_decorate = Layer<PizzaPage.DecorateLayer>()).gameObject, (m_bake = Layer<PizzaPage.BakeLayer>()).gameObject,
            (m_cut = Layer<SlicePizzaLayer>()).gameObject, (m_eat = Layer<PizzaPage.EatLayer>()).gameObject });
        m_recipe = Recipe(GameObject.Find("/Canvas"));

        PizzaPage.DecorateLayer l = m_decorate;
        TypeScrollViewController types = List<TypeScrollViewController>(l, "pizza");
        types.m_autoLoad = true;
        l.m_typeScrollView = types.gameObject;
        l.m_decorateionScrollView = List<ScrollViewController>(l, "vegetable").gameObject;
        l.m_banner = Go("Banner", Vector3.zero, l, false, typeof(UIEffect));
        Box(l.m_pan = Go("Pan", On, l, true));
        Type[] painter = { typeof(RenderTexturePainter), typeof(PaintCompleteChecker) };
        l.m_oilRender = Go("Oil", On, l, false, painter).GetComponent<RenderTexturePainter>();
        l.m_sauceRender = Go("Sauce", On, l, false, painter).GetComponent<RenderTexturePainter>();
        l.m_cheeseSlices = Go("CheeseSlices", On, l, false, typeof(SpriteMask2));
        // Repeat stores the same check-data instance four times.
        l.checkData = Enumerable.Repeat(Check(0.2f, 0.5f, 0.8f), 4).ToArray();
        l.m_shapeCol = Enumerable.Range(0, 4).Select(i => Go("Shape" + i, On, l, true)).ToArray();
        l.m_decorations = Child(l, "Decorations").transform;
        l.m_decorations.position = On;
        Type[] tool = { typeof(UIEffect), typeof(SortLayerManager) };
        l.m_oilPlate = Go("OilPlate", new Vector3(-5, 2), l, true, typeof(UIEffect));
        l.m_oilBrush = Tipped(Tool("Brush", new Vector3(-3, 2), l, 0, l.m_oilPlate, tool));
        l.m_saucePlate = Go("SaucePlate", new Vector3(5, 2), l, true, typeof(UIEffect));
        l.m_sauceSpoon = Tipped(Tool("Spoon", new Vector3(3, 2), l, 0, l.m_saucePlate, tool));
        l.m_grater = Tipped(Tool("Grater", new Vector3(-5, -3), l, 0, l.m_pan, tool));
        l.m_cheesePlate = Go("CheesePlate", new Vector3(5, -3), l, false, typeof(UIEffect));
        l.m_cheese = Tipped(Tool("Cheese", new Vector3(3, -3), l, 0, l.m_pan, tool));

        PizzaPage.BakeLayer b = m_bake;
        b.m_bg = Go("Oven", new Vector3(3, 1), b, true);
        Tipped(b.m_tool = Tool("Peel", new Vector3(-6, -2), b, 0, b.m_bg)).GetComponent<SpriteDrag>().triggerPos.localPosition = new Vector3(1, 0);
        Box(b.m_pan = Child(b.m_tool.GetComponent<SpriteDrag>().triggerPos, "Pan"));
        // The bake layer takes the decorate layer's cheese slices and decorations holder, so the
        // topping placed earlier is what gets baked.
        b.m_cheese = l.m_cheeseSlices;
        b.m_decoration = l.m_decorations.gameObject;
        b.m_light = Go("Light", new Vector3(3, 1), b, false);
        b.m_progress = Bar(b);
        b.m_capture = Child(b, "Picture", typeof(SpriteRenderer), typeof(ScreenCaptureRect)).GetComponent<ScreenCaptureRect>();

        SlicePizzaLayer c = m_cut;
        // Cut and eat both use the bake layer's picture object as their decoration, so the
        // captured image is what appears on the slices.
        c.m_decoration = m_eat.m_decoration = b.m_capture.gameObject;
        c.m_pizza = Go("Pizza", Vector3.zero, c, true, typeof(UIEffect));
        c.m_pizza.GetComponent<BoxCollider2D>().size = new Vector2(4, 3.8f);
        Child(c.m_pizza, "Pieces");
        for (int i = 0; i < 3; i++)
        {
            Go("Line" + i, Vector3.zero, c.m_pizza, false, typeof(RenderTexturePainter), typeof(PaintCompleteChecker));
        }
        c.m_pizzaCenter = Child(c.m_pizza, "Center").transform;
        c.m_knife = Tool("Knife", new Vector3(3, 3), c, 0, c.m_pizza, typeof(UIEffect), typeof(SortLayerManager));
        // Triggle1 is the knife's first trigger point; after two cuts the test expects Triggle3.
        c.m_knife.GetComponent<SpriteDrag>().triggerPos = Child(c.m_knife, "Triggle1").transform;
        Child(c.m_knife, "Triggle2");
        Child(c.m_knife, "Triggle3");
        // Twelve references to one single-point check set.
        c.checkData = Enumerable.Repeat(Check(0.5f), 12).ToArray();
        c.m_recipy = m_recipe.gameObject;

        m_eat.m_pizza = Child(m_eat, "Pizza");
        m_eat.m_tapEat = Go("TapEat", new Vector3(0, 3), m_eat, false, typeof(UIEffect));
        m_eat.m_recipy = m_recipe.gameObject;
    }

    // The bake step's picture of one topping on the pizza: the topping opaque in the middle, the strip below it clear.
    static void AssertToppingSeen(Texture2D picture)
    {
        Assert.Equal(new Vector2(100, 120), new Vector2(picture.width, picture.height));
        // Alpha at (50, 70) must be 1 and at (50, 5) must be 0, on a 100 by 120 texture.
        Assert.Equal(new Vector2(1, 0), new Vector2(picture.GetPixel(50, 70).a, picture.GetPixel(50, 5).a));
    }

    static Texture2D Picture(GameObject go)
    {
        return go.GetComponent<SpriteRenderer>().sprite.texture;
    }

    // Drags the knife from its place along a guide line y = a x + b across the pizza.
    static void Cut(GameObject knife, float a, float b)
    {
        // Starts at x = -1.6 on the line and then moves 14 steps of 0.2 in x. For a = -0.8 and b =
        // -0.2 it runs from (-1.6, 1.08) to (1.2, -1.16), both on the line.
        Rub(knife, new Vector3(-1.6f, -1.6f * a + b), 1, Enumerable.Range(1, 14).SelectMany(k => new[] { 0.2f * k, 0.2f * k * a }).ToArray());
    }

    static float Left(Transform slice)
    {
        // Sums alpha over every painter sprite under the slice, inactive ones included; eating
        // lowers this total.
        return slice.GetComponentsInChildren<RenderTexturePainter>(true).Sum(r => r.GetComponent<SpriteRenderer>().sprite.texture.GetPixels().Sum(c => c.a));
    }

    // Each slice dragged from the middle of the pizza and let go is eaten in three bites.
    static void EatAll(Transform pizza, Transform[] slices)
    {
        for (int i = 0; i < 6; i++)
        {
            // Every drag starts at the pizza root's position and goes one unit down, then waits 1
            // s.
            Host.Drag(pizza.position, pizza.position + Vector3.down, 3);
            Host.Run(1f);
        }
        Assert.All(slices, t => Assert.False(t.gameObject.activeSelf));
    }

    [Fact]
    public void ThePlayersToppingIsBakedOnThePizzaShownOnTheCutSlicesAndEatenWithThem()
    {
        Pizza();
        PizzaPage.DecorateLayer l = m_decorate;
        TypeScrollViewController types = l.m_typeScrollView.GetComponent<TypeScrollViewController>();
        ScrollViewController items = l.m_decorateionScrollView.GetComponent<ScrollViewController>();
        Transform decorations = l.m_decorations;
        // Everything but the oil plate and brush is hidden, so oil comes first.
        Open(l, types.gameObject, items.gameObject, l.m_banner, decorations.gameObject, l.m_saucePlate, l.m_sauceSpoon, l.m_grater, l.m_cheesePlate, l.m_cheese);
        Host.Run(1.1f);
        Assert.Equal("pizza/ingredient/tortilla2.png", Url(Food(l.m_pan).GetChild(0)));
        Drop(l.m_oilBrush, l.m_oilPlate);
        Host.Run(1f);
        Assert.Equal("pizza/tool/brush2.png", Url(l.m_oilBrush));
        Rub(l.m_oilBrush, On, 1, Square);
        // The square rub must cover at least 95% of the oil painter.
        Assert.True(l.m_oilRender.GetComponent<PaintCompleteChecker>().Progress >= 0.95f);
        Shown(l.m_sauceSpoon, 1);
        Drop(l.m_sauceSpoon, l.m_saucePlate);
        Host.Run(1f);
        Rub(l.m_sauceSpoon, On, 1, Square);
        Shown(l.m_grater, 1);
        Drop(l.m_grater, l.m_pan);
        Shown(l.m_cheese, 1);
        Rub(l.m_cheese, On, 260);
        // 260 held frames with the cheese must leave 125 mask renderers on the cheese slices.
        Assert.Equal(125, l.m_cheeseSlices.GetComponent<SpriteMask2>().maskRenderer.Count);
        // The type list fills itself because m_autoLoad is set; three type cells are expected.
        Assert.True(Host.RunUntil(() => types.m_content.transform.childCount == 3, 2));

        // A tap before a topping is chosen places nothing; off the pizza a topping falls away; Reset clears them.
        Host.Tap(On);
        Assert.Equal(0, decorations.childCount);
        Host.Click(types.m_content.transform.GetChild(0).gameObject);
        Host.Click(items.ItemsList[2]);
        Host.Tap(On);
        Host.Tap(new Vector3(6, 0));
        // Single confirms that only the tap on the pizza left a topping in the holder.
        BakeUtil topping = decorations.Cast<Transform>().Single().GetComponent<BakeUtil>();
        Assert.Equal("pizza/bake/before/vegetable/3.png", Url(topping));
        Assert.Equal("pizza/bake/after/vegetable/3.png", topping.m_pathPre + topping.m_backedName);
        // The off-pizza topping sits directly under the layer, not under the holder.
        GameObject falling = l.GetComponentsInChildren<BakeUtil>().Single(u => u.transform.parent == l.transform).gameObject;
        Host.Run(2.1f);
        // Compared with == null because Unity's equality reports a destroyed object as null.
        Assert.True(falling == null);
        Host.Click(GameObject.Find("Btn_Reset"));
        Host.Step();
        Assert.Equal(0, decorations.childCount);
        Host.Tap(On);
        topping = decorations.Cast<Transform>().Single().GetComponent<BakeUtil>();
        Host.Run(0.6f);
        Host.Click(GameObject.Find("Btn_Next"));
        Host.Run(1.6f);

        // The peel carries the pizza into the oven, the topping bakes, and the pizza comes out for its picture.
        PizzaPage.BakeLayer b = m_bake;
        Assert.True(b.gameObject.activeSelf);
        Transform tip = b.m_tool.GetComponent<SpriteDrag>().triggerPos;
        Assert.Equal(new[] { "pizza/ingredient/tortilla2.png", "pizza/ingredient/oil2.png", "pizza/ingredient/sauce2.png" },
            Food(b.m_pan).Cast<Transform>().Select(Url));
        Host.Run(2.1f);
        // Moves the peel by the oven's position minus the tip's, so the tip ends on the oven.
        Host.Drag(b.m_tool.transform.position, b.m_tool.transform.position + b.m_bg.transform.position - tip.position, 5);
        Assert.Same(b.m_bg.transform, b.m_pan.transform.parent);
        Assert.True(Host.RunUntil(() => Url(topping) != "pizza/bake/before/vegetable/3.png", 8));
        Assert.Equal("pizza/bake/after/vegetable/3.png", Url(topping));
        Assert.Equal(1, b.m_progress.GetComponent<Progress>().m_check.transform.childCount);
        Assert.Equal("pizza/bake/tortilla2.png", Url(Food(b.m_pan).Cast<Transform>().Last()));
        Assert.True(Host.RunUntil(() => b.m_tool.GetComponent<SpriteDrag>().canDrag, 10));
        Host.Run(0.2f);
        // The same drag once the peel can move again takes the pan back out of the oven onto the
        // peel.
        Host.Drag(b.m_tool.transform.position, b.m_tool.transform.position + b.m_bg.transform.position - tip.position, 5);
        Assert.Same(b.m_tool.transform, b.m_pan.transform.parent);
        Host.Run(2.1f);
        Assert.Equal(Vector3.one, b.m_bg.transform.localScale);
        Assert.Equal(new Vector3(0, -1), b.m_pan.transform.position);
        // The capture must show the baked topping on the pizza.
        AssertToppingSeen(b.m_capture.texture);
        Assert.Equal(new[] { "pizza/bake/tortilla2.png" }, Food(b.m_pan).Cast<Transform>().Select(Url));
        Host.Run(1.1f);

        // Three cuts part six slices, each showing the picture.
        SlicePizzaLayer c = m_cut;
        Assert.True(c.gameObject.activeSelf);
        Host.Run(1.1f);
        Cut(c.m_knife, -0.8f, -0.2f);
        Assert.False(c.m_knife.GetComponent<SpriteDrag>().enabled);
        Host.Run(1.1f);
        Assert.Equal("pizza/tool/knife2.png", Url(c.m_knife));
        Cut(c.m_knife, 0.8f, -0.1f);
        Host.Run(1.1f);
        // The knife's trigger has moved from Triggle1 to Triggle3 after two cuts.
        Assert.Equal("Triggle3", c.m_knife.GetComponent<SpriteDrag>().triggerPos.name);
        Cut(c.m_knife, 0, -0.1f);
        Host.Run(1.3f);
        Transform pieces = c.m_pizza.transform.Find("Pieces");
        Assert.Equal(Enumerable.Range(1, 6).Select(i => "pizza/cut/pizza2/" + i + ".png"), pieces.Cast<Transform>().Select(Url));
        float d = 0.08f;
        // With d = 0.08, the top and bottom slices move 3d up or down. The four side slices move
        // 2d sideways and d up or down.
        Vector3[] parted = { new Vector3(0, 3 * d), new Vector3(2 * d, d), new Vector3(2 * d, -d), new Vector3(-2 * d, d), new Vector3(-2 * d, -d), new Vector3(0, -3 * d) };
        Assert.Equal(parted, pieces.Cast<Transform>().Select(t => t.localPosition));
        AssertToppingSeen(Picture(pieces.GetChild(0).Find("dec").gameObject));
        Assert.Equal("recipe/recipe_cupcake.png", Url(m_recipe.m_foodFrame));
        Assert.NotNull(m_recipe.m_food.GetComponent<Image>().sprite);
        Host.Run(1f);

        // The slices are eaten with the topping on them, twice, then the recipe card leads back to the food choice.
        PizzaPage.EatLayer e = m_eat;
        Assert.True(e.gameObject.activeSelf);
        Host.Run(0.6f);
        Transform[] slices = e.m_pizza.transform.Cast<Transform>().ToArray();
        Assert.Equal(6, slices.Length);
        // The first slice in the eat layer is piece 6, and its Render1 child carries the picture.
        Assert.Equal("pizza/cut/pizza2/6.png", Url(slices[0]));
        AssertToppingSeen(Picture(slices[0].Find("Render1").gameObject));
        float whole = Left(slices[0]);
        EatAll(e.m_pizza.transform, slices);
        // After eating, at most 90% of the slice's alpha remains.
        Assert.InRange(Left(slices[0]), 0, whole * 0.9f);
        GameObject again = GameObject.Find("Btn_EatAgain");
        Assert.True(GameObject.Find("Btn_Next") != null && again != null);
        Host.Run(0.3f);
        Host.Click(again);
        Host.Run(0.6f);
        Assert.All(slices, t => Assert.True(t.gameObject.activeSelf));
        // Eat Again must restore exactly the alpha measured before eating.
        Assert.Equal(whole, Left(slices[0]));
        EatAll(e.m_pizza.transform, slices);
        Host.Run(0.6f);
        Host.Click(GameObject.Find("Btn_Next"));
        Host.Run(1.2f);
        LeaveThroughRecipeCard(m_recipe);
        Assert.Empty(Host.Exceptions);
    }
}
