/*
 * Tests that build each cake-making step's layer in code and play it through the Host's simulated
 * pointer, taps, drags, clicks and device acceleration, advancing single frames with Step and
 * seconds with Run. The build methods create sprites, draggable tools, food holders and progress
 * bars from the small static helpers, store the parts in instance fields, and hand the layer to
 * Go, which makes it the first page of a page manager. An inactive NextLayer page follows it.
 * Facts then check states and asset urls along the way. They end by expecting NextLayer to be
 * active, or the card to close, and Host.Exceptions to be empty.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>CakeMakeScene's steps, each driven through the pointer and the buttons as a player would.</summary>
public class CakeTests : GameTest
{
    /// <summary>
    /// Inactive page that Go registers after the layer under test; it becoming active is how the
    /// facts see that the layer finished.
    /// </summary>
    GameObject m_next;

    /// <summary>
    /// Relies on Camera.main, so it is only reached after Begin or MainCamera has run.
    /// </summary>
    static Vector2 Scr(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    /// <summary>Presses at the first point, moves through the others (steps frames each), holds, releases.</summary>
    static void Path(int steps, int hold, params Vector3[] points)
    {
        // The press is stepped alone so it is handled before the first move arrives.
        Host.PointerDown(Scr(points[0]));
        Host.Step();
        for (int p = 1; p < points.Length; p++)
        {
            // i runs from 1 to steps, so the segment's start is not sent twice and the last move
            // lands exactly on points[p]. With steps 10 from x −0.4 to 0.4, the moves go to −0.32,
            // −0.24 … 0.4. With steps 0 the body never runs, so no move is sent and the division
            // is never reached.
            for (int i = 1; i <= steps; i++)
            {
                Host.PointerMove(Scr(Vector3.Lerp(points[p - 1], points[p], (float)i / steps)));
                Host.Step();
            }
        }
        // Keeps the pointer down for hold frames; the mixing facts pass 800 and 400 so the mixer
        // works while held over the bowl.
        Host.Step(hold);
        Host.PointerUp();
        // One frame after release so the up is handled before the caller goes on.
        Host.Step();
    }

    static void Drop(GameObject go, GameObject on)
    {
        // The drop lands on the target's transform position, so it hits the target's centre rather
        // than an edge.
        Host.Drag(go.transform.position, on.transform.position);
    }

    static GameObject Off(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// worldPositionStays false keeps the local transform, so the new object sits at its parent's
    /// origin; a null parent leaves it at the scene root, as the list cell template uses.
    /// </summary>
    static GameObject Obj(string name, Transform parent, params System.Type[] types)
    {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Facts read what a holder received through the children of foodRoot, by index in the order
    /// they were added.
    /// </summary>
    static Container Holder(GameObject go)
    {
        Container c = go.AddComponent<Container>();
        c.foodRoot = Obj("foodRoot", go.transform);
        return c;
    }

    static string Url(GameObject go) { return go.GetComponent<DynamicAsset>().url; }

    /// <summary>
    /// Index i is the i-th child of the holder's foodRoot, so Food(pan, 1) is the second item the
    /// pan received.
    /// </summary>
    static string Food(GameObject holder, int i)
    {
        return Url(holder.GetComponent<Container>().foodRoot.transform.GetChild(i).gameObject);
    }

    /// <summary>A draggable sprite whose drop targets are the colliders under target.</summary>
    static GameObject Tool(string name, Vector3 pos, Transform parent, GameObject target, int tag = 0)
    {
        // The tag defaults to 0; BuildMix gives each ingredient its own tag, and the two icons
        // share tags 7 and 8 with their mixers.
        GameObject go = Sprite(name, pos, parent, true);
        go.AddComponent<BaseObject>().tag = tag;
        go.AddComponent<DynamicAsset>();
        go.AddComponent<SpriteDrag>();
        go.AddComponent<CollisionSpriteTool>().collidersContainer = target.transform;
        return go;
    }

    /// <summary>
    /// Returns the tip through the assignment, so the caller gets the same transform that
    /// SpriteDrag now uses as its trigger point; for the knife it sits 0.5 below the sprite.
    /// </summary>
    static Transform Tip(GameObject tool, Vector3 local)
    {
        Transform tip = Obj("tip", tool.transform).transform;
        tip.localPosition = local;
        return tool.GetComponent<SpriteDrag>().triggerPos = tip;
    }

    /// <summary>
    /// leave sets both the disappear-after-effect and destroy-after-disappear flags. The flour
    /// spoon passes false because it is dropped on the sieve three times, while poured ingredients
    /// are expected to be destroyed, which the salt fact checks.
    /// </summary>
    static void Pour(GameObject go, GameObject target, bool leave = true)
    {
        PourIngredient p = go.AddComponent<PourIngredient>();
        p.target = target;
        p.pourTime = 0.5f;
        p.disAppearAffterEffect = p.destoryAffterDisppear = leave;
    }

    /// <summary>
    /// The bar starts inactive, so the facts can use its activeSelf to tell when the layer shows
    /// it; bar and check are the children Progress draws with.
    /// </summary>
    static Progress Bar(Transform parent)
    {
        GameObject go = Off(Obj("Progress", parent, typeof(RectTransform), typeof(UIEffect)));
        Progress p = go.AddComponent<Progress>();
        p.m_bar = Obj("bar", go.transform, typeof(RectTransform));
        p.m_check = Obj("check", go.transform, typeof(RectTransform));
        return p;
    }

    /// <summary>
    /// Creates the camera and the Home, Next and Reset buttons before the layer; DecorateTheCake
    /// clicks Btn_Reset and Btn_Next through GameUILayer.
    /// </summary>
    static T Begin<T>() where T : BaseLayer
    {
        MainCamera();
        Ui("Btn_Home", "Btn_Next", "Btn_Reset");
        return Layer<T>();
    }

    /// <summary>Shows the layer as the scene's first step, with an empty step after it.</summary>
    void Go(BaseLayer layer, float wait = 0)
    {
        // A fresh NextLayer is made per build and kept in m_next, so each fact checks only its own
        // layer's hand-off.
        m_next = Off(new GameObject("NextLayer"));
        Controller<BasePageManager>(layer.gameObject, m_next);
        layer.gameObject.SetActive(true);
        Settle();
        // wait lets the layer's opening time pass before the fact sends input; BuildPourBatter
        // passes 1.2 and BuildSlice 1.1, the rest 0.
        Host.Run(wait);
    }

    MixFlourLayer m_mix;
    GameObject m_bowl, m_sieve, m_flourSpoon, m_sprinkle;
    /// <summary>
    /// m_pours are dropped first; m_later holds the three eggs, the sugar spoon and the butter that
    /// appear after them; in m_icons and m_mixers index 0 is the normal tool and 1 the electric
    /// one.
    /// </summary>
    GameObject[] m_pours = new GameObject[3], m_later = new GameObject[5], m_icons = new GameObject[2], m_mixers = new GameObject[2];

    void BuildMix()
    {
        MixFlourLayer l = m_mix = Begin<MixFlourLayer>();
        Transform lt = l.transform, ing = Obj("Ingredients", lt).transform;
        m_bowl = l.m_bowl = Sprite("bowl", new Vector3(0, -2), lt, true);
        Holder(m_bowl);
        // The sieve starts hidden; a press on it calls OnSieveClick on the layer, and FlourFall's
        // hidden fall child is what the tap and shake checks watch.
        m_sieve = l.m_sieve = Off(Sprite("sieve", new Vector3(0, 1.5f), lt, true));
        Holder(m_sieve);
        SpriteTouch touch = m_sieve.AddComponent<SpriteTouch>();
        touch.m_target = l.gameObject;
        touch.m_downMethod = "OnSieveClick";
        m_sieve.AddComponent<FlourFall>().m_fall = Off(Obj("fall", m_sieve.transform));
        m_sieve.AddComponent<UIEffect>();
        // Pour tools stand at x −6, −4, −2 with tags 0 to 2. Eggs stand at x −6, −4.5, −3 with tag
        // 3 and crack at bowl offsets (−1, 0.5), (0, 0.5), (1, 0.5), side by side.
        for (int i = 0; i < 3; i++)
        {
            Pour(m_pours[i] = Tool("pour" + i, new Vector3(-6 + 2 * i, 3), ing, m_bowl, i), m_bowl);
            m_later[i] = Off(Tool("egg" + i, new Vector3(-6 + 1.5f * i, 1), ing, m_bowl, 3));
            CrackEgg egg = m_later[i].AddComponent<CrackEgg>();
            egg.target = m_bowl;
            egg.targetOffset = new Vector3(i - 1, 0.5f);
        }
        l.m_egg0 = m_later[0];
        l.m_egg1 = m_later[1];
        l.m_egg2 = m_later[2];
        // Sugar spoon tag 4 and butter tag 5 pour into the bowl; the butter is also a holder.
        Pour(l.m_sugarSpoon = m_later[3] = Off(Tool("sugarSpoon", new Vector3(3, 1), ing, m_bowl, 4)), m_bowl);
        Pour(l.m_butter = m_later[4] = Off(Tool("butter", new Vector3(5, 1), ing, m_bowl, 5)), m_bowl);
        Holder(m_later[4]);
        // The flour spoon, tag 6, targets the sieve, not the bowl, and stays after each pour.
        m_flourSpoon = l.m_flourSpoon = Off(Tool("flourSpoon", new Vector3(5, 3), ing, m_sieve, 6));
        Pour(m_flourSpoon, m_sieve, false);
        Holder(m_flourSpoon);
        m_flourSpoon.AddComponent<UIEffect>();
        Pour(m_sprinkle = l.m_sprinkleBottle = Off(Tool("sprinkle", new Vector3(6, -2), ing, m_bowl, 9)), m_bowl);
        l.m_sugar = Off(Obj("sugar", lt, typeof(SpriteRenderer), typeof(DynamicAsset), typeof(UIEffect)));
        l.m_flour = Off(Obj("flour", lt, typeof(UIEffect)));
        // Mixers collide with this hidden sprite placed at the bowl's position, not with the bowl,
        // while the icons are dropped on the bowl itself.
        l.m_mixCollider = Off(Sprite("mixCollider", new Vector3(0, -2), lt, true));
        for (int i = 0; i < 2; i++)
        {
            Off(m_icons[i] = Tool("icon" + i, new Vector3(-3 + 6 * i, -4), lt, m_bowl, 7 + i)).AddComponent<UIEffect>();
            Off(m_mixers[i] = Tool("mixer" + i, Vector3.zero, lt, l.m_mixCollider, 7 + i)).AddComponent<UIEffect>();
            Agitator ag = m_mixers[i].AddComponent<Agitator>();
            // The cast maps index 0 and 1 onto the first two agitator types, matching the normal
            // and electric fields assigned below.
            ag.m_type = (Agitator.AgitatorType)i;
            ag.m_stick = Obj("stick", m_mixers[i].transform, typeof(SpriteRenderer), typeof(DynamicAsset), typeof(AnimationHelp));
        }
        l.m_Ingredients = ing.gameObject;
        l.m_mixToolNormalIcon = m_icons[0];
        l.m_mixToolElectricIcon = m_icons[1];
        l.m_mixTool = l.m_mixToolNormal = m_mixers[0];
        l.m_mixToolElectric = m_mixers[1];
        l.m_capture = new GameObject("capture").AddComponent<ScreenCaptureRect>();
        l.m_progress = Bar(lt).gameObject;
        Go(l);
    }

    [Fact]
    public void MixTheBatter()
    {
        BuildMix();
        // Each drop gets 4 seconds, enough for a 0.5 second pour to finish before the next tool is
        // dragged.
        foreach (GameObject go in m_pours)
        {
            Drop(go, m_bowl);
            Host.Run(4);
        }
        Assert.True(m_later.All(e => e.activeSelf));
        Host.Run(2);
        foreach (GameObject go in m_later)
        {
            Drop(go, m_bowl);
            Host.Run(4);
        }
        Assert.True(m_flourSpoon.activeSelf && m_sieve.activeSelf && m_mix.m_flour.activeSelf);
        // The three cracked eggs leave three objects in the bowl with the same egg url.
        Assert.Equal(3, m_bowl.GetComponentsInChildren<DynamicAsset>().Count(d => d.url == "Ingredient/inbowl/egg1.png"));
        Host.Run(2);
        for (int i = 0; i < 3; i++)
        {
            Drop(m_flourSpoon, m_sieve);
            Host.Run(4);
        }
        // After three spoonfuls the sieve's first four food children carry flour images numbered
        // 5, 4, 2, 1 in that order.
        Assert.Equal(new[] { 5, 4, 2, 1 }.Select(n => "Ingredient/inbowl/sieve_flour" + n + ".png"),
            Enumerable.Range(0, 4).Select(i => Food(m_sieve, i)));
        Assert.False(m_flourSpoon.activeSelf);

        // Two sifts by tapping the sieve, the third by shaking the device.
        GameObject fall = m_sieve.GetComponent<FlourFall>().m_fall;
        for (int i = 0; i < 2; i++)
        {
            Host.Tap(m_sieve.transform.position);
            Assert.True(fall.activeSelf);
            Host.Run(2.5f);
        }
        // Forty frames of acceleration alternating between +0.5 and −0.5 on x shake the device to
        // trigger the third sift.
        for (int i = 0; i < 40; i++)
        {
            Host.Acceleration = new Vector3(i % 2 == 0 ? 0.5f : -0.5f, 0);
            Host.Step();
        }
        Assert.True(fall.activeSelf);
        Host.Run(3.5f);
        // After the three sifts only one food child is left in the sieve, and the sieve itself is
        // hidden.
        Assert.Equal("Ingredient/inbowl/sieve_flour5.png", Assert.Single(m_sieve.GetComponent<Container>().foodRoot.transform.Cast<Transform>()).GetComponent<DynamicAsset>().url);
        Assert.False(m_sieve.activeSelf);

        Host.Run(1);
        Drop(m_icons[0], m_bowl);
        Assert.True(m_mixers[0].activeSelf);
        Host.Run(1.5f);
        Assert.False(m_icons[1].activeSelf);
        // One step carries the normal mixer onto the bowl, and the 800 held frames do the mixing.
        Path(1, 800, m_mixers[0].transform.position, m_bowl.transform.position);
        Assert.Equal("cake/batter/batter1_4.png", Url(m_bowl.transform.Find("foodRoot/mixture").gameObject));
        Assert.True(m_sprinkle.activeSelf);
        Host.Run(1.5f);
        Assert.False(m_mixers[0].activeSelf);

        Drop(m_sprinkle, m_bowl);
        Host.Run(2);
        // The sprinkle drop spawns seven particle clones under Ingredients, each given a texture;
        // after 3 more seconds the bowl holds 50 food children.
        Assert.Equal(7, m_mix.transform.Find("Ingredients").Cast<Transform>().Count(t => t.name == "Sprinkle(Clone)" && t.GetComponent<Particle2DSystem>().configValues.texture != null));
        Host.Run(3);
        Assert.Equal(50, m_bowl.transform.Find("foodRoot").Cast<Transform>().Count(t => t.name == "food"));
        Host.Run(1);
        Drop(m_icons[1], m_bowl);
        Host.Run(1.5f);
        // The electric mixer needs only 400 held frames; its end fills the capture texture before
        // the layer hands over to NextLayer.
        Path(1, 400, m_mixers[1].transform.position, m_bowl.transform.position);
        Assert.NotNull(m_mix.m_capture.texture);
        Host.Run(1.5f);
        Assert.True(m_next.activeSelf);
        Assert.False(m_mix.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnIngredientDroppedWhileAnotherPoursGoesBackAndCanBeDroppedAgain()
    {
        BuildMix();
        // m_pours[1] is dropped 3 frames after m_pours[0], while that pour is still running.
        GameObject salt = m_pours[1];
        Vector3 home = salt.transform.position;
        Drop(m_pours[0], m_bowl);
        Host.Step(3);
        Drop(salt, m_bowl);
        Host.Run(0.6f);
        // Within 0.6 seconds the refused tool is back at its start position.
        Assert.Equal(home, salt.transform.position);
        Host.Run(4);
        Drop(salt, m_bowl);
        Host.Run(4);
        // Unity's overloaded == reports a destroyed object as null, so this proves the second drop
        // poured and removed the tool; its food is the bowl's second child.
        Assert.True(salt == null);
        Assert.Equal("Ingredient/inbowl/salt1.png", Food(m_bowl, 1));
        Assert.Empty(Host.Exceptions);
    }

    PourBatterLayer m_pour;
    GameObject m_butter, m_spray, m_plate, m_pan;

    void BuildPourBatter()
    {
        PourBatterLayer l = m_pour = Begin<PourBatterLayer>();
        Transform lt = l.transform;
        // The pan's butterPan child carries the painter and the checker whose Progress measures
        // greasing.
        Holder(m_pan = l.m_pan = Sprite("pan", new Vector3(0, -1), lt, true));
        l.m_butterPan = Obj("butterPan", m_pan.transform, typeof(RenderTexturePainter), typeof(PaintCompleteChecker));
        m_plate = l.m_ButterPlate = Sprite("plate", new Vector3(-5, 2), lt);
        m_plate.AddComponent<UIEffect>();
        // The butter starts at the plate's position as its child, so hiding the plate takes the
        // butter with it.
        m_butter = l.m_Butter = Tool("butter", new Vector3(-5, 2), m_plate.transform, m_pan);
        m_spray = l.m_butterSpray = Tool("butterSpray", new Vector3(5, 2), lt, m_pan);
        // The spray's child named Spray is what the spray fact looks up to see whether spraying is
        // on.
        Obj("Spray", m_spray.transform);
        foreach (GameObject go in new[] { m_butter, m_spray })
        {
            // Tips sit at each tool's origin, so the painted point is where the tool is dragged.
            Tip(go, Vector3.zero);
            go.AddComponent<SortLayerManager>();
            go.AddComponent<UIEffect>();
        }
        // The batter bowl starts hidden and pours into the pan once dropped.
        GameObject bowl = l.m_bowl = Off(Tool("bowl", new Vector3(4, -3), lt, m_pan));
        Holder(bowl);
        Pour(bowl, m_pan);
        bowl.AddComponent<SortLayerManager>();
        bowl.AddComponent<UIEffect>();
        l.m_sprinkle = new GameObject("sprinkle");
        Go(l, 1.2f);
    }

    [Fact]
    public void GreaseThePanAndPourTheBatter()
    {
        BuildPourBatter();
        Vector3 left = new Vector3(-0.4f, -1), right = new Vector3(0.4f, -1);
        // Ten steps per segment rub from the butter to the left point, right point and back, over
        // the pan's centre at (0, −1); that must cover more than 80% of the butterPan.
        Path(10, 0, m_butter.transform.position, left, right, left);
        Assert.True(m_pour.m_butterPan.GetComponent<PaintCompleteChecker>().Progress > 0.8f);
        Assert.True(m_pour.m_bowl.activeSelf);
        Host.Run(1.5f);
        Assert.False(m_spray.activeSelf || m_plate.activeSelf);
        // Greasing done, the sprinkle object is expected to be moved under the bowl's foodRoot.
        Assert.Same(m_pour.m_bowl.transform.Find("foodRoot"), m_pour.m_sprinkle.transform.parent);

        Drop(m_pour.m_bowl, m_pan);
        Host.Run(2.5f);
        Assert.Equal("cake/mod/mod_batter.png", Food(m_pan, 0));
        Host.Run(2);
        Assert.True(m_next.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheSprayTakesOverThePanOnItsFirstTouchAndStopsSprayingOffIt()
    {
        BuildPourBatter();
        GameObject spray = m_spray.transform.Find("Spray").gameObject;
        Host.PointerDown(Scr(m_spray.transform.position));
        Host.Step();
        Host.PointerMove(Scr(new Vector3(-0.4f, -1)));
        // Three frames over the pan turn spraying on and disable the butter's drag, so only one
        // greasing tool can be used.
        Host.Step(3);
        Assert.True(spray.activeSelf);
        Assert.False(m_butter.GetComponent<SpriteDrag>().enabled);
        // Moving to (0, 3), off the pan, turns the Spray child off at once.
        Host.PointerMove(Scr(new Vector3(0, 3)));
        Host.Step();
        Assert.False(spray.activeSelf);
        Assert.Equal("Ingredient/butter_spray1.png", Url(m_spray));
        Host.PointerUp();
        Host.Run(1.5f);
        // After release the spray still counts as the chosen tool: the plate is hidden and the
        // batter bowl does not appear.
        Assert.False(m_plate.activeSelf || m_pour.m_bowl.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BakeTheCake()
    {
        BakeLayer l = Begin<BakeLayer>();
        GameObject oven = l.m_oven = Sprite("oven", new Vector3(3, 0), l.transform, true);
        CookBurgerClass.Oven o = oven.AddComponent<CookBurgerClass.Oven>();
        o.m_doorOpen = Obj("open", oven.transform);
        // The oven starts with its door open and the closed door and frame hidden.
        o.m_doorClose = Off(Obj("close", oven.transform));
        o.m_frame = Off(Obj("frame", oven.transform));
        GameObject pan = l.m_pan = Tool("pan", new Vector3(-4, -2), l.transform, oven);
        Holder(pan);
        pan.AddComponent<UIEffect>();
        l.m_bg = new GameObject("bg");
        l.m_progress = Bar(l.transform).gameObject;
        Go(l);

        // The door takes no taps until the pan is in.
        Host.Tap(oven.transform.position);
        Assert.True(o.m_doorOpen.activeSelf);
        Host.Run(1);
        Drop(pan, oven);
        // 0.6 seconds lets the pan settle into the oven before the door is tapped.
        Host.Run(0.6f);
        Host.Tap(oven.transform.position);
        Assert.True(o.m_doorClose.activeSelf && o.m_frame.activeSelf);
        Host.Run(1);
        Assert.True(l.m_progress.activeSelf);
        // Baking puts the cake image as the pan's second food child, after the batter.
        Assert.Equal("cake/mod/cake1.png", Food(pan, 1));
        // At 10.5 seconds the door is still shut; it opens within the following second, and 6
        // seconds later the pan has moved to local (0, 3).
        Host.Run(10.5f);
        Assert.False(o.m_doorOpen.activeSelf);
        Host.Run(1);
        Assert.True(o.m_doorOpen.activeSelf);
        Host.Run(6);
        Assert.Equal(new Vector3(0, 3), pan.transform.localPosition);
        Assert.True(m_next.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FreezeTooLateRetriesThenStopsInTheOkWindow()
    {
        FreezeCakeLayer l = Begin<FreezeCakeLayer>();
        GameObject freezer = l.m_freezer = Sprite("freezer", new Vector3(0, 1), l.transform, true);
        Freezer f = freezer.AddComponent<Freezer>();
        f.m_doorOpen = Obj("open", freezer.transform);
        f.m_doorClose = Obj("close", freezer.transform);
        f.m_switch = Sprite("switch", new Vector3(3, 1), freezer.transform, true);
        freezer.AddComponent<UIEffect>();
        GameObject pan = l.m_pan = Sprite("pan", new Vector3(0, -3), l.transform);
        Holder(pan);
        pan.AddComponent<UIEffect>();
        Progress bar = Bar(l.transform);
        // The ok window starts at 70%, and the 40 by 30 ok texture sets the size of the check's ok
        // child, as checked after 5.1 seconds.
        bar.m_okPercent = 70;
        bar.m_okTexture = new Texture2D(40, 30);
        l.m_progress = bar.gameObject;
        Go(l);
        // Showing the layer adds a PlasticBack child to the pan.
        Assert.NotNull(pan.transform.Find("PlasticBack"));
        Assert.False(f.m_doorClose.activeSelf);

        // Round 0 lets the bar run past the window and spoils the cake; round 1 stops inside it.
        // The switch only starts the bar once the door has been closed by tapping the freezer.
        for (int round = 0; round < 2; round++)
        {
            Host.Run(1.1f);
            Host.Tap(f.m_switch.transform.position);
            Assert.False(bar.gameObject.activeSelf);
            Host.Tap(freezer.transform.position);
            Assert.True(f.m_doorClose.activeSelf);
            Host.Tap(f.m_switch.transform.position);
            Assert.True(bar.gameObject.activeSelf);
            // The new cream goes in at index round: in round 1 the spoiled ice cream from round 0
            // is still child 0, so it lands at index 1.
            Assert.Equal("cake/cut/cakecream0.png", Food(pan, round));
            Host.Run(5.1f);
            Assert.Equal(new Vector2(40, 30), ((RectTransform)bar.m_check.transform.Find("ok")).sizeDelta);
            if (round == 1)
            {
                break;
            }
            // Past the ok window the switch is off, and the cake spoils.
            Host.Run(3.1f);
            // The switch is tapped 8.2 seconds after starting; 4.2 seconds later the bar is gone,
            // the door open, and the pan keeps only the spoiled cream.
            Host.Tap(f.m_switch.transform.position);
            Host.Run(4.2f);
            Assert.False(bar.gameObject.activeSelf);
            Assert.True(freezer.activeSelf && pan.activeSelf && f.m_doorOpen.activeSelf);
            Assert.Equal("cake/cream/icecream2_3.png", Food(pan, 0));
            Assert.Equal(1, pan.transform.Find("foodRoot").childCount);
        }
        // Tapped inside the ok window; 2 seconds later the door is open and the pan sits at local
        // (0, −3.2).
        Host.Tap(f.m_switch.transform.position);
        Host.Run(2);
        Assert.True(f.m_doorOpen.activeSelf);
        Assert.Equal(new Vector3(0, -3.2f), pan.transform.localPosition);
        Host.Run(2.1f);
        Assert.True(m_next.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    static GameObject Panel(string name, Transform parent, bool active = true)
    {
        // Every panel has a RectTransform and an Image, so any one can stand as a clickable UI
        // cell or button.
        GameObject go = Obj(name, parent, typeof(RectTransform), typeof(Image));
        go.SetActive(active);
        return go;
    }

    /// <summary>The recipe card under /Canvas, hidden until shown.</summary>
    static RecipeLayer Recipe()
    {
        // Found by path, so /Canvas must exist already; each caller creates the UI before this.
        GameObject go = Off(Panel("Recipe", GameObject.Find("/Canvas").transform));
        // With autoShow off, activating the card does not show it; the recipe fact calls show()
        // itself.
        go.AddComponent<UIEffect>().autoShow = false;
        RecipeLayer r = go.AddComponent<RecipeLayer>();
        r.m_btnNext = Panel("Next", go.transform);
        r.m_btnPhoto = Panel("Photo", go.transform);
        r.m_mask = Panel("Mask", go.transform);
        r.m_food = Panel("Food", r.m_mask.transform);
        r.m_foodFrame = Panel("Frame", go.transform);
        r.m_foodFrame.AddComponent<DynamicAsset>();
        // The flash starts hidden; after saving a photo it is expected to be hidden again.
        r.m_photoMask = Panel("Flash", go.transform, false).GetComponent<Image>();
        return r;
    }

    /// <summary>A hidden scroll list: ScrollRect, content with a grid, and a cell template (scene data).</summary>
    static T List<T>(string name, out Transform content) where T : MonoBehaviour
    {
        GameObject go = Off(Panel(name, GameObject.Find("/Canvas").transform));
        go.AddComponent<ScrollRect>().horizontal = true;
        go.AddComponent<UIEffect>();
        content = Panel("Content", go.transform).transform;
        content.gameObject.AddComponent<GridLayoutGroup>();
        // The template is created with no parent, at the scene root, and stays active; the
        // controller builds its cells from it.
        GameObject cell = Panel("Cell", null);
        ItemCell ic = cell.AddComponent<ItemCell>();
        ic.m_Bg = Panel("Bg", cell.transform);
        ic.m_Btn = Panel("Btn", cell.transform);
        ic.m_Bg_h = Panel("Bg_h", cell.transform, false);
        // Bg, Btn and Bg_h each get a DynamicAsset, so the controller can set their urls, which
        // the facts read through Url.
        foreach (Transform t in cell.transform)
        {
            t.gameObject.AddComponent<DynamicAsset>();
        }
        T list = go.AddComponent<T>();
        // The fields are set by reflection because the two controller types share no shown base;
        // GetField finds public fields only, so both types need public m_content and m_itemPrefab.
        typeof(T).GetField("m_content").SetValue(list, content.gameObject);
        typeof(T).GetField("m_itemPrefab").SetValue(list, cell);
        return list;
    }

    CakePage.DecorateLayer m_dec;
    Transform m_types, m_items;

    void BuildDecorate()
    {
        CakePage.DecorateLayer l = m_dec = Begin<CakePage.DecorateLayer>();
        TypeScrollViewController types = List<TypeScrollViewController>("Types", out m_types);
        types.m_decType = "cake";
        types.m_autoLoad = true;
        // The items list does not load by itself; it is filled when a type is picked.
        List<ScrollViewController>("Items", out m_items).m_autoLoad = false;
        // The scroll views are the list roots, the parents of the content transforms.
        l.m_typeScrollView = m_types.parent.gameObject;
        l.m_decorateionScrollView = m_items.parent.gameObject;
        l.m_foodShapCol = Obj("shape", l.transform);
        // The cake shape is scaled by 3 around (0, −1); taps inside it place decorations and taps
        // outside do not.
        Sprite("cake", new Vector3(0, -1), l.m_foodShapCol.transform, true).transform.localScale = Vector3.one * 3;
        l.m_banner = Off(new GameObject("banner", typeof(UIEffect)));
        l.m_decorations = Obj("decorations", l.transform).transform;
        l.m_capture = new GameObject("CakeCapture").AddComponent<ScreenCaptureRect>();
        l.m_capture.SetCaptureList(l.m_foodShapCol.transform, l.m_decorations);
        l.m_capture.SetLefTopPosition(new Vector3(-2, 1));
        // The capture rect spans world (−2, 1) to (2, −3) and covers the shape and the
        // decorations.
        l.m_capture.SetRightBottomPosition(new Vector3(2, -3));
        l.m_recipy = Recipe().gameObject;
        Go(l);
    }

    void Pick(Transform list, int i)
    {
        Host.Click(list.GetChild(i).gameObject);
        // Two frames let the click's selection and list refresh be handled.
        Host.Step(2);
    }

    [Fact]
    public void AFadingTypeListDeselectsTheChosenTypeOnASecondClickAndSelectsItOnAThird()
    {
        Begin<CakePage.DecorateLayer>();
        TypeScrollViewController types = List<TypeScrollViewController>("Types", out m_types);
        types.m_decType = "cake";
        // With fading allowed, clicking the chosen type again deselects it, and the callback
        // reports −1.
        types.m_autoLoad = types.m_allowFade = true;
        types.m_hightLight = "h";
        List<int> picks = new List<int>();
        types.onItemSelected = (index, type) => picks.Add(index);
        types.gameObject.SetActive(true);
        Settle();
        for (int i = 0; i < 3; i++)
        {
            Pick(m_types, 2);
        }
        // Three clicks on cell 2 report 2, −1, 2 and leave its highlight on.
        Assert.Equal(new[] { 2, -1, 2 }, picks);
        Assert.True(m_types.GetChild(2).GetComponent<ItemCell>().m_Bg_h.activeSelf);
    }

    [Fact]
    public void DecorateTheCake()
    {
        BuildDecorate();
        GameUIManager ui = GameObject.Find("/Canvas/GameUILayer").GetComponent<GameUIManager>();
        // The recipe card is already active once the layer is shown.
        Assert.True(m_dec.m_recipy.activeSelf);
        Assert.Equal("decoration/icon/type_fruit.png", Url(m_types.GetChild(2).GetComponent<ItemCell>().m_Bg));

        Pick(m_types, 2);
        Assert.True(m_items.gameObject.activeInHierarchy && m_dec.m_banner.activeSelf);
        // Picking type 2 fills the item list with 10 cells; cell 3 shows icon 4, so file numbers
        // run one above the cell index.
        Assert.Equal(10, m_items.childCount);
        Assert.Equal("decoration/icon/fruit/4.png", Url(m_items.GetChild(3).GetComponent<ItemCell>().m_Btn));
        Pick(m_items, 3);
        Host.Tap(new Vector3(0.5f, -1));
        // This tap is off the cake, so only the first tap places a decoration.
        Host.Tap(new Vector3(6, 3));
        GameObject placed = Assert.Single(m_dec.m_decorations.Cast<Transform>()).gameObject;
        Assert.Equal("decoration/fruit/4.png", Url(placed));
        Assert.Equal(new Vector3(0.5f, -1), placed.transform.position);
        // Placed decorations of this type get sorting order 12; the sprinkle type in the next fact
        // gets 10.
        Assert.Equal(12, placed.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.Contains(m_dec.transform.Cast<Transform>(), t => t.name == "BakeUtil(Clone)");
        Host.Run(2.1f);
        Assert.DoesNotContain(m_dec.transform.Cast<Transform>(), t => t.name == "BakeUtil(Clone)");

        Host.Click(ui.GetButton("Btn_Reset"));
        Host.Step();
        Assert.Equal(0, m_dec.m_decorations.childCount);
        // Something is placed after the reset, so Next works with a decorated cake.
        Host.Tap(new Vector3(-0.5f, -1.5f));
        Host.Run(0.6f);
        Host.Click(ui.GetButton("Btn_Next"));
        Host.Run(1.3f);
        Assert.False(m_items.gameObject.activeInHierarchy || m_types.gameObject.activeInHierarchy);
        Assert.Equal("recipe/recipe_cupcake.png", Url(m_dec.m_recipy.GetComponent<RecipeLayer>().m_foodFrame));
        Assert.NotNull(m_dec.m_recipy.GetComponent<RecipeLayer>().m_food.GetComponent<Image>().sprite);
        // The capture must contain at least one pixel with alpha above zero, not an empty texture.
        Assert.Contains(m_dec.m_capture.texture.GetPixels(), c => c.a > 0);
        Host.Run(1.6f);
        Assert.True(m_next.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TapsPlaceNothingUntilAnItemOfTheChosenTypeIsPicked()
    {
        BuildDecorate();
        // Taps before any type is picked, after a type with no item, and after switching type
        // after an item was picked all place nothing.
        Host.Tap(new Vector3(0, -1));
        Pick(m_types, 0);
        Host.Tap(new Vector3(0, -1));
        Pick(m_items, 1);
        Pick(m_types, 1);
        Host.Tap(new Vector3(0, -1));
        Assert.Equal(0, m_dec.m_decorations.childCount);
        Pick(m_items, 2);
        Host.Tap(new Vector3(0, -1));
        Assert.Equal("decoration/sprinkle/3.png", Url(m_dec.m_decorations.GetChild(0).gameObject));
        Assert.Equal(10, m_dec.m_decorations.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder);
        Assert.Empty(Host.Exceptions);
    }

    SliceCakeLayer m_slice;

    void BuildSlice()
    {
        SliceCakeLayer l = m_slice = Begin<SliceCakeLayer>();
        GameObject cake = l.m_cake = Sprite("cake", new Vector3(0, -1), l.transform);
        cake.AddComponent<BoxCollider2D>().size = new Vector2(4, 4);
        cake.AddComponent<UIEffect>();
        Vector3[] lines = { new Vector3(0, -0.25f), new Vector3(0, -0.25f), new Vector3(-0.55f, 0) };
        for (int i = 0; i < 3; i++)
        {
            Obj("Line" + i, cake.transform, typeof(RenderTexturePainter), typeof(PaintCompleteChecker)).transform.localPosition = lines[i];
        }
        l.m_knife = Tool("knife", new Vector3(0, 3), l.transform, cake);
        // The tip is 0.5 below the knife sprite, which Cut and the hold fact depend on.
        Tip(l.m_knife, new Vector3(0, -0.5f));
        l.m_knife.AddComponent<SortLayerManager>();
        l.m_knife.AddComponent<UIEffect>();
        l.m_cakeCenter = cake.transform;
        // Four separate Material instances, so facts can tell by reference which one the knife is
        // using.
        l.m_cakeMat = Enumerable.Range(0, 4).Select(i => new Material((Shader)null)).ToArray();
        Go(l, 1.1f);
    }

    /// <summary>Drags the knife so that its tip runs from a to b and back (cake-centre coordinates).</summary>
    void Cut(Vector3 a, Vector3 b)
    {
        // The 0.5 lift matches the 0.5 the tip sits below the knife, so with the knife at up + a
        // its tip is at centre + a.
        Vector3 up = m_slice.m_cakeCenter.position + new Vector3(0, 0.5f);
        // Twenty steps per segment; the path goes a to b and back to a, crossing the line twice.
        Path(20, 0, m_slice.m_knife.transform.position, up + a, up + b, up + a);
    }

    float Checked(int line) { return m_slice.m_cake.transform.Find("Line" + line).GetComponent<PaintCompleteChecker>().Progress; }

    [Fact]
    public void CutTheCakeAlongTheThreeLines()
    {
        BuildSlice();
        // The first cut runs diagonally from (−1, 0.15) to (1, −0.65); after it the knife uses the
        // fourth material.
        Cut(new Vector3(-1, 0.15f), new Vector3(1, -0.65f));
        Assert.True(Checked(0) >= 0.8f);
        Host.Run(1.1f);
        Assert.Same(m_slice.m_cakeMat[3], m_slice.m_knife.GetComponent<SpriteRenderer>().material);
        Cut(new Vector3(-1, -0.65f), new Vector3(1, 0.15f));
        Assert.True(Checked(1) >= 0.8f);
        Host.Run(1.1f);
        Cut(new Vector3(-0.55f, 1), new Vector3(-0.55f, -1));
        Assert.True(Checked(2) >= 0.8f);
        Host.Run(2.5f);
        Assert.False(m_slice.m_knife.activeSelf);
        Assert.True(m_next.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheKnifeIsHeldToTheBandOfItsCut()
    {
        BuildSlice();
        Transform tip = m_slice.m_knife.GetComponent<SpriteDrag>().triggerPos;
        Vector3 c = m_slice.m_cakeCenter.position;
        Host.PointerDown(Scr(m_slice.m_knife.transform.position));
        Host.Step();
        // Pointer 1.5, then 1.3, then 0.3 above the centre put the tip at −0.5, −0.7 and −0.58,
        // compared to 3 decimals, so the tip is not following the pointer freely.
        Host.PointerMove(Scr(c + new Vector3(1, 1.5f)));
        Host.Step(2);
        Assert.Same(m_slice.m_cakeMat[0], m_slice.m_knife.GetComponent<SpriteRenderer>().material);
        Assert.Equal(-0.5f, tip.position.y - c.y, 3);
        Host.PointerMove(Scr(c + new Vector3(1.2f, 1.3f)));
        Host.Step();
        Assert.Equal(-0.7f, tip.position.y - c.y, 3);
        Host.PointerMove(Scr(c + new Vector3(1.2f, 0.3f)));
        Host.Step();
        Assert.Equal(-0.58f, tip.position.y - c.y, 3);
        Host.PointerUp();
        Host.Step();
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheRecipeCardCapturesSavesThePhotoAndLeavesOnNext()
    {
        MainCamera();
        // Only Btn_Home is created; the card's own buttons take the place of Next.
        Ui("Btn_Home");
        RecipeLayer recipe = Recipe();
        recipe.gameObject.SetActive(true);
        Settle();
        int gone = 0;
        recipe.onRecipyDisappear = () => gone++;
        string shared = Application.persistentDataPath + "/screenshot.png";
        // Deleting first means a non-empty file after showing can only be this run's capture;
        // File.Delete does nothing if the file is absent.
        System.IO.File.Delete(shared);
        recipe.GetComponent<UIEffect>().show();
        Host.Run(1.1f);
        Assert.True(recipe.m_btnNext.activeSelf);
        Assert.True(GameObject.Find("/Canvas/GameUILayer").activeSelf);
        // The share buttons send the capture's file.
        Assert.True(new System.IO.FileInfo(shared).Length > 0);

        // Denied once: nothing is saved, and the button works again.
        PluginManager.Instance.permissionGranted = false;
        Host.Click(recipe.m_btnPhoto);
        Host.Run(0.4f);
        Assert.Empty(PluginManager.Instance.sharePlugin.SavedImages);
        PluginManager.Instance.permissionGranted = true;
        Host.Click(recipe.m_btnPhoto);
        // Two frames are enough for the granted save to be recorded once.
        Host.Step(2);
        string saved = Assert.Single(PluginManager.Instance.sharePlugin.SavedImages);
        Assert.True(new System.IO.FileInfo(saved).Length > 0);
        Host.Run(0.4f);
        Assert.False(recipe.m_photoMask.gameObject.activeSelf);

        Host.Click(recipe.m_btnNext);
        // Next hides the button at once; the disappear callback fires only after the card's hide
        // time.
        Assert.False(recipe.m_btnNext.activeSelf);
        Host.Run(1.1f);
        Assert.Equal(1, gone);
        Assert.False(recipe.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }
}
