/*
 * Drives the home, story, choose, loading, step-layer and popup code through a simulated host from
 * the GameTest base. The host loads scenes from builder callbacks, advances game time with Run and
 * frames with Step, and records clicks, log lines, opened addresses, exceptions and quit requests.
 * Each test builds a small scene by hand: a main camera, a UI manager with named buttons, a
 * "GameLayer" root, and the controller under test with its fields assigned directly. It then calls
 * Settle before asserting. Timed checks bracket each expected change with one run just before it
 * and one just after it.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Set by BuildHome, BuildChoose, BuildSteps and the story test, and read by Button, so one of
    /// these must run before Button is called.
    /// </summary>
    GameUIManager m_ui;

    GameObject Button(string name) { return m_ui.GetButton(name); }

    /// <summary>
    /// A sound counts as playing when "[AudioManager]" has a child AudioSource whose object name
    /// equals the sound name.
    /// </summary>
    static bool Playing(string sound)
    {
        return GameObject.Find("[AudioManager]").GetComponentsInChildren<AudioSource>().Any(s => s.name == sound);
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the local values, and a null parent leaves the
    /// object at the scene root. The object starts inactive, so any activation seen later comes
    /// from the code under test.
    /// </summary>
    static GameObject Inactive(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Counts the pixels with alpha above zero in the painter's sprite texture, so zero means
    /// nothing has been drawn yet.
    /// </summary>
    static int Painted(RenderTexturePainter painter)
    {
        return painter.GetComponent<SpriteRenderer>().sprite.texture.GetPixels().Count(c => c.a > 0);
    }

    /// <summary>
    /// The objects are built inside the LoadScene callback so they belong to HomeScene. The
    /// controller is captured through the closure and is ready only after Settle. Each logo name
    /// becomes an inactive root object.
    /// </summary>
    HomeSceneController BuildHome(params string[] logos)
    {
        HomeSceneController home = null;
        Host.LoadScene("HomeScene", () =>
        {
            MainCamera();
            m_ui = Ui("Btn_Start", "Btn_Rateus", "Btn_Policy");
            new GameObject("GameLayer");
            RenderTexturePainter painter = new GameObject("StartPainter").AddComponent<RenderTexturePainter>();
            painter.sourceTexture = Resources.Load<Texture2D>("home/sparkle");
            home = Controller<HomeSceneController>();
            home.m_logoItems = logos.Select(name => Inactive(name)).ToArray();
            home.m_startPainter = painter;
        });
        Settle();
        return home;
    }

    [Fact]
    public void HomeShowsLogosThenButtonsAndSparkleAndStartGoesToChooseScene()
    {
        HomeSceneController home = BuildHome("Logo0", "Logo1");
        GameObject[] logos = home.m_logoItems;
        GameObject start = Button("Btn_Start");
        // The theme voice must already be playing right after the scene settles.
        Assert.True(Playing(SoundConifgs.Vo_home_them));

        // Timeline with two logos: the first logo shows by 0.55 s, the second by 1.05 s, and the
        // three buttons by 1.55 s.
        Host.Run(0.55f);
        Assert.True(logos[0].activeSelf);
        Assert.False(logos[1].activeSelf);
        Host.Run(0.5f);
        Assert.True(logos[1].activeSelf);
        Assert.False(start.activeSelf);
        Host.Run(0.5f);
        Assert.True(start.activeSelf && Button("Btn_Rateus").activeSelf && Button("Btn_Policy").activeSelf);
        // Once the buttons appear, the painter has been moved under the start button but has not
        // drawn yet. After another 1.1 s it has drawn at least one visible pixel.
        Assert.Same(start.transform, home.m_startPainter.transform.parent);
        Assert.Equal(0, Painted(home.m_startPainter));
        Host.Run(1.1f);
        Assert.True(Painted(home.m_startPainter) > 0);

        // The click spawns a "Win" particle under the button on the "UI" sorting layer and logs
        // the missing-ad line. Two frames later ChooseScene is active and the "lets_start" event
        // has been recorded.
        Host.Click(start);
        Assert.Equal("UI", start.transform.Find("Win(Clone)").GetComponent<Particle2DSystem>().sortingLayerName);
        Assert.Contains("[ads] no ad available for 2723", Host.Log);
        Host.Step(2);
        Assert.Equal("ChooseScene", ActiveScene);
        Assert.Contains("lets_start", PluginManager.Instance.analyticsPlugin.Events);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void WithNoCrossAdTheCallbackRunsOnceAndLaterAdRemovalsDoNotRunItAgain()
    {
        // With no cross ad to show, the callback runs at once.
        Host.LoadScene("ChooseScene", () => MainCamera());
        int calls = 0;
        MySceneManager.Instance.ShowVideoCross("subapp_back_ads_showed", t => calls++);
        Assert.Equal(1, calls);
        // The null-conditional calls make these handler invocations no-ops when nothing is
        // subscribed. When handlers are subscribed, they still must not run the callback a second
        // time.
        PluginManager.Instance.OnAdsRemoveHandler?.Invoke(AdType.AdTypeInterstitialAds);
        PluginManager.Instance.OnAdsShowTimeoutHandler?.Invoke(AdType.AdTypeCrossPromoAds);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void HomeRateAndPolicyButtonsOpenThePopUpAndTheAddressHalfASecondApart()
    {
        // With no logos, 1.5 s is enough for the buttons to be shown before they are clicked.
        BuildHome();
        Host.Run(1.5f);
        Host.Click(Button("Btn_Rateus"));
        Assert.NotNull(GameObject.Find("/Canvas/RateUsPopUp(Clone)"));
        // A policy click that comes within half a second of the rate click opens nothing. The same
        // click half a second later opens exactly one address.
        Host.Click(Button("Btn_Policy"));
        Assert.Empty(Host.OpenedUrls);
        Host.Run(0.5f);
        Host.Click(Button("Btn_Policy"));
        Assert.Equal(new[] { "https://www.welvato.example/privacy/" }, Host.OpenedUrls);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EscapeOnHomeIsIgnoredWhileLoadingThenOpensTheQuitDialogASecondClosesItAndOkQuits()
    {
        BuildHome();
        // While a loading overlay exists, Escape must open no quit dialog.
        Loading loading = Loading.Create("");
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(ConfirmPopUpController.Instance.curDialog == null);
        loading.Remove();
        // The overlay's removal needs about 0.25 s to finish (see the loading overlay test), so
        // 0.3 s leaves it fully gone.
        Host.Run(0.3f);
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        PopupLayer dialog = ConfirmPopUpController.Instance.curDialog;
        Assert.Equal("Are you sure you want to quit this game?", dialog.m_text.text);
        Assert.Same(GameObject.Find("/Canvas").transform, dialog.transform.parent);
        // A second Escape closes the dialog. The == null check uses Unity's overload, which is
        // true for a destroyed object.
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(dialog == null);
        Assert.False(Host.QuitRequested);

        // A third Escape opens a fresh dialog, and its OK button is what requests the quit.
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Host.Click(ConfirmPopUpController.Instance.curDialog.m_btnOk);
        Assert.True(Host.QuitRequested);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StoryPansOutAndBackLoopsStudentsThenNextGoesToChooseScene()
    {
        // The controller is the first root, so its OnDestroy still sees the canvas and the students.
        StorySceneController story = Controller<StorySceneController>();
        // The student sprites sit at x = 0 and x = 1 under one content object.
        MainCamera();
        m_ui = Ui("Btn_Next");
        new GameObject("GameLayer");
        GameObject content = new GameObject("Content", typeof(RectTransform));
        GameObject[] students = new GameObject[2];
        // Each student gets a DynamicAsset for its picture and a BaseObject whose tag is its
        // index. It starts fully transparent, so any fade-in has to come from the controller.
        for (int i = 0; i < 2; i++)
        {
            students[i] = Sprite("Student" + i, new Vector3(i, 0, 0), content.transform);
            students[i].AddComponent<DynamicAsset>();
            students[i].AddComponent<BaseObject>().tag = i;
            students[i].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        }
        story.m_content = content;
        story.m_students = students;
        Settle();

        // All three story voices start together, and each student's picture address is one of
        // three numbered story images.
        Assert.True(Playing(SoundConifgs.Vo_story1) && Playing(SoundConifgs.Vo_story2) && Playing(SoundConifgs.Vo_story3));
        Assert.Matches("^story/[123]\\.png$", students[0].GetComponent<DynamicAsset>().url);
        // Timeline: student 1 has faded in by 1.1 s, and the content has panned out to between -23
        // and -20 by 4.3 s. Next is still hidden at 8.1 s. By 8.4 s the content is back at 0 and
        // Next is shown.
        Host.Run(1.1f);
        Assert.Equal(1f, students[1].GetComponent<SpriteRenderer>().color.a, 2);
        Host.Run(3.2f);
        Assert.InRange(content.transform.localPosition.x, -23, -20);
        Host.Run(3.8f);
        Assert.False(Button("Btn_Next").activeSelf);
        Host.Run(0.3f);
        Assert.Equal(0f, content.transform.localPosition.x, 1);
        Assert.True(Button("Btn_Next").activeSelf);
        Host.Run(0.5f);

        // Next stops the story voices and loads ChooseScene.
        Host.Click(Button("Btn_Next"));
        Host.Step(2);
        Assert.False(Playing(SoundConifgs.Vo_story3));
        Assert.Equal("ChooseScene", ActiveScene);
        Host.Run(10);
        // DOTween.Kill returns how many tweens it killed, so a sum of zero means no tween tagged
        // with a student id survived into the next scene.
        Assert.Equal(0, DG.Tweening.DOTween.Kill("student0") + DG.Tweening.DOTween.Kill("student1"));
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Filled by BuildChoose with the five food items, in order.
    /// </summary>
    List<GameObject> m_items;

    /// <summary>
    /// Works either as a direct builder or as a registered scene builder, so every reload of
    /// ChooseScene rebuilds the same layout. The scroll view starts inactive under the UI manager's
    /// parent. It holds a 3000 by 600 content area with five Image items.
    /// </summary>
    void BuildChoose()
    {
        MainCamera();
        m_ui = Ui();
        new GameObject("GameLayer");
        GameObject scroll = Inactive("ScrollView", m_ui.transform.parent);
        GameObject content = new GameObject("Content", typeof(RectTransform));
        content.transform.SetParent(scroll.transform, false);
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(3000, 600);
        m_items = Enumerable.Range(0, 5).Select(i => new GameObject("Food" + i, typeof(Image))).ToList();
        m_items.ForEach(go => go.transform.SetParent(content.transform, false));
        ChooseSceneController choose = Controller<ChooseSceneController>();
        choose.m_scrollView = scroll;
        choose.m_content = content;
        choose.m_chooseList = m_items;
    }

    [Fact]
    public void ChooseScrollsTheFoodsInThenATapStoresTheFoodAndLoadsItsMaker()
    {
        // A nonzero value set beforehand shows that entering the scene resets the straw index to
        // -1.
        GameDatas.Instance.m_strawIndex = 2;
        BuildChoose();
        Settle();
        Assert.Equal(-1, GameDatas.Instance.m_strawIndex);
        // The scroll view shows after 0.1 s. By 2.1 s the foods have scrolled in far enough that
        // the content sits left of -500.
        Host.Run(0.1f);
        GameObject content = m_items[0].transform.parent.gameObject;
        Assert.True(content.activeInHierarchy);
        Host.Run(2f);
        Assert.True(content.transform.localPosition.x < -500);
        // A tap during this scroll scrolls the content back to 0 within 2.6 s and loads no scene.
        Host.Click(m_items[1]);
        Host.Run(2.6f);
        Assert.Equal(0f, content.transform.localPosition.x, 1);
        Assert.Equal("", ActiveScene);

        // The second tap stores index 1 and disables every item's click listener, so no second
        // choice is possible. It places the "Win" particle one unit above the tapped item. The
        // maker scene loads between 0.45 and 0.55 s later.
        Host.Click(m_items[1]);
        Assert.Equal(1, GameDatas.Instance.m_packageIndex);
        Assert.All(m_items, go => Assert.False(go.GetComponent<PointerClickListener>().enabled));
        Assert.Equal(m_items[1].transform.position + Vector3.up, GameObject.Find("/GameLayer/Win(Clone)").transform.position);
        Host.Run(0.45f);
        Assert.Equal("", ActiveScene);
        Host.Run(0.1f);
        Assert.Equal("BurgerMakeScene", ActiveScene);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ReturnsToChooseRunTheRateUsCheckCountedInFromSonApp()
    {
        // Registering BuildChoose makes SceneManager.LoadScene rebuild the choose scene each time.
        Host.Scenes["ChooseScene"] = BuildChoose;
        // Returns whether the missing-ad log line was present and removes it, so each entry is
        // checked on its own.
        System.Func<bool> crossAd = () => Host.Log.Remove("[ads] no ad available for 2723");
        System.Action enter = () =>
        {
            SceneManager.LoadScene("ChooseScene");
            Settle();
        };

        // Entry 1 leaves the counter at 0 and shows no dialog. Entry 2 counts 1 and shows the rate
        // question.
        enter();
        Assert.Equal(0, PlayerPrefs.GetInt("FromSonApp", 0));
        Assert.True(ConfirmPopUpController.Instance.curDialog == null);

        enter();
        Assert.Equal(1, PlayerPrefs.GetInt("FromSonApp"));
        Assert.Equal("Do you enjoy this game? Please rate us!", ConfirmPopUpController.Instance.curDialog.m_text.text);

        // Entry 3, with the completed flag set, shows the rate popup, clears the flag and tries no
        // cross ad. Entry 4 shows no popup and does try the ad.
        GameDatas.Instance.m_backMapWithCompleted = true;
        enter();
        Assert.NotNull(GameObject.Find("/Canvas/RateUsPopUp(Clone)"));
        Assert.False(GameDatas.Instance.m_backMapWithCompleted);
        Assert.False(crossAd());

        enter();
        Assert.Null(GameObject.Find("/Canvas/RateUsPopUp(Clone)"));
        Assert.True(crossAd());

        // Once rating is recorded, the completed flag no longer brings the popup back. After five
        // entries, four have been counted.
        UnlockManager.instance.SetRateused();
        GameDatas.Instance.m_backMapWithCompleted = true;
        enter();
        Assert.True(crossAd());
        Assert.Null(GameObject.Find("/Canvas/RateUsPopUp(Clone)"));
        Assert.Equal(4, PlayerPrefs.GetInt("FromSonApp"));
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Registers a builder that makes only a main camera, for scenes whose content does not matter
    /// here.
    /// </summary>
    static void CameraScene(string name)
    {
        Host.Scenes[name] = () => MainCamera();
    }

    [Fact]
    public void ReplaceSceneNoAdsFadesTheLoadingSceneOverlayInLoadsAndFadesItOut()
    {
        Host.LoadScene("HomeScene", () => MainCamera());
        // Timeline: at 0.45 s the overlay is transparent and four of its points are active. At
        // 0.95 s the old scene remains and the overlay is nearly opaque. At 1.05 s ChooseScene is
        // active under a fully opaque overlay.
        MySceneManager.Instance.replaceSceneNoAds("ChooseScene");
        LoadingScene overlay = GameObject.Find("/LoadingScene(Clone)").GetComponent<LoadingScene>();
        Host.Run(0.45f);
        Assert.Equal(0f, overlay.group.alpha);
        Assert.Equal(4, overlay.points.Cast<Transform>().Count(p => p.gameObject.activeSelf));
        Host.Run(0.5f);
        Assert.Equal("HomeScene", ActiveScene);
        Assert.InRange(overlay.group.alpha, 0.9f, 1f);
        Host.Run(0.1f);
        Assert.Equal("ChooseScene", ActiveScene);
        Assert.Equal(1f, overlay.group.alpha);
        Assert.DoesNotContain("scene_choosescene", PluginManager.Instance.analyticsPlugin.Events);
        // The scene analytics event is recorded only after the overlay has faded out and been
        // destroyed.
        Host.Run(0.75f);
        Assert.True(overlay == null);
        Assert.Contains("scene_choosescene", PluginManager.Instance.analyticsPlugin.Events);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void WhileBuyingTheLoadingSceneOverlayDropsAnIdleLoad()
    {
        Host.LoadScene("HomeScene", () => MainCamera());
        // While a purchase is flagged, the overlay removes itself and the pending load never
        // happens.
        PluginManager.Instance.isIap = true;
        MySceneManager.Instance.replaceSceneNoAds("ChooseScene");
        Host.Run(2);
        Assert.Null(GameObject.Find("/LoadingScene(Clone)"));
        Assert.Equal("HomeScene", ActiveScene);
    }

    [Fact]
    public void PushSceneLoadsOnTopAndAnUndelayedTransitionGoesThroughTransitionScene()
    {
        // Records every scene load with its mode. ChooseScene was loaded before the subscription,
        // so it is not listed.
        List<string> loads = new List<string>();
        Host.LoadScene("ChooseScene", () => MainCamera());
        Host.Scenes["TransitionScene"] = () => new GameObject("TransitionSceneManager").AddComponent<TransitionSceneManager>();
        SceneManager.sceneLoaded += (scene, mode) => loads.Add(scene.name + " " + mode);

        // A push with a 0.2 s delay loads nothing at 0.15 s. By 0.25 s it has loaded
        // MakeJuiceScene additively on top of ChooseScene.
        MySceneManager.Instance.PushScene("MakeJuiceScene", 0.2f);
        Host.Run(0.15f);
        Assert.Empty(loads);
        Host.Run(0.1f);
        Assert.Equal(new[] { "ChooseScene", "MakeJuiceScene" }, Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));

        // An undelayed replace with the third argument true loads TransitionScene in single mode,
        // whose manager then loads the target. One scene remains.
        MySceneManager.Instance.ReplaceScene("SodaMakeScene", 0, true);
        Host.Run(0.1f);
        Assert.Equal(new[] { "MakeJuiceScene Additive", "TransitionScene Single", "SodaMakeScene Single" }, loads);
        Assert.Equal(1, SceneManager.sceneCount);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheLoadingOverlayShowsLoadingPageThenTheNextSceneAndRemoveFadesIt()
    {
        Host.LoadScene("HomeScene", () => MainCamera());
        CameraScene("LoadingPage");
        CameraScene("ChooseScene");
        // The overlay marks input as on UI for as long as it lives.
        Loading loading = Loading.Create("ChooseScene", 0.5f);
        Assert.True(InputUtil.isOnUI);
        List<string> events = new List<string>();
        loading.OnLoadEnd += l => events.Add("end");
        loading.OnRemoved += l => events.Add("removed");
        GameObject anim = loading.studioAnim;

        // The studio animation is still hidden at 0.45 s. At 0.55 s it plays animation 1, and two
        // frames later LoadingPage is active.
        Host.Run(0.45f);
        Assert.False(anim.activeSelf);
        Host.Run(0.1f);
        Assert.Equal(1, anim.GetComponent<Bone2D.Armature>().animIndex);
        Host.Step(2);
        Assert.Equal("LoadingPage", ActiveScene);
        // ChooseScene takes over between 3.45 s and 3.65 s of total time, and OnLoadEnd has fired
        // exactly once.
        Host.Run(2.9f);
        Assert.Equal("LoadingPage", ActiveScene);
        Host.Run(0.2f);
        Assert.Equal("ChooseScene", ActiveScene);
        Assert.Equal(new[] { "end" }, events);

        // Removal first drops the content while Loading.current stays set. By 0.25 s the overlay
        // is destroyed, current is cleared and UI input is released. OnRemoved fires after
        // OnLoadEnd.
        loading.Remove();
        Host.Run(0.15f);
        Assert.True(loading.content == null);
        Assert.True(Loading.current != null);
        Host.Run(0.1f);
        Assert.True(loading == null);
        Assert.True(Loading.current == null);
        Assert.False(InputUtil.isOnUI);
        Assert.Equal(new[] { "end", "removed" }, events);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Exposes BaseLayer's protected step calls to the tests and counts how often OnStart runs.
    /// </summary>
    class StepLayer : BaseLayer
    {
        public int starts;
        protected override void OnStart() { starts++; }
        public void Next(float delay, int step = -1) { OnNextStep(delay, step); }
        public void Back() { GoBack(); }
    }

    /// <summary>
    /// The manager receives the layers' objects, HomeScene as the scene after the last layer, and
    /// the preload list. Only the first layer is activated by hand.
    /// </summary>
    StepLayer[] BuildSteps(int count, params BasePageManager.Asset[] preload)
    {
        MainCamera();
        m_ui = Ui("Btn_Next", "Btn_Home");
        StepLayer[] layers = Enumerable.Range(0, count).Select(i => Layer<StepLayer>("Step" + i)).ToArray();
        BasePageManager manager = Controller<BasePageManager>(layers.Select(l => l.gameObject).ToArray());
        manager.m_nextScene = "HomeScene";
        manager.preLoadTextures = preload;
        layers[0].gameObject.SetActive(true);
        Settle();
        return layers;
    }

    static BasePageManager.Asset Asset(string path, BasePageManager.AssetPath folder, BasePageManager.AssetType type)
    {
        return new BasePageManager.Asset { path = path, folder = folder, type = type };
    }

    [Fact]
    public void StepsAdvanceJumpGoBackAndPastTheLastLayerLoadTheNextScene()
    {
        // Four layers show the Home button. Escape on a step scene opens no quit dialog.
        StepLayer[] layers = BuildSteps(4);
        Assert.True(Button("Btn_Home").activeSelf);
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(ConfirmPopUpController.Instance.curDialog == null);

        // A one-second step plays the finish particle on the "UI" layer with the magic sound. The
        // next layer appears between 0.95 s and 1.05 s and starts once.
        layers[0].Next(1);
        Assert.Equal("UI", GameObject.Find("/GameLayer/FinishParticle").GetComponent<Particle2DSystem>().sortingLayerName);
        Assert.True(Playing(SoundConifgs.Sound_magic_effect));
        Host.Run(0.95f);
        Assert.False(layers[1].gameObject.activeSelf);
        Host.Run(0.1f);
        Assert.Equal(new[] { false, true, false, false }, layers.Select(l => l.gameObject.activeSelf));
        Assert.Equal(1, layers[1].starts);

        // A step with an explicit index jumps from layer 1 straight to layer 3 one frame later.
        layers[1].Next(0, 3);
        Host.Step();
        Assert.Equal(new[] { false, false, false, true }, layers.Select(l => l.gameObject.activeSelf));
        // Going back from layer 3 returns at once to layer 1, the layer it came from, and starts
        // it again. Only one finish particle remains under GameLayer.
        layers[3].Back();
        Assert.Equal(new[] { false, true, false, false }, layers.Select(l => l.gameObject.activeSelf));
        Assert.Equal(2, layers[1].starts);
        Assert.Single(GameObject.Find("/GameLayer").GetComponentsInChildren<Particle2DSystem>());

        layers[1].Next(0);
        Host.Step();
        Assert.True(layers[2].gameObject.activeSelf);
        layers[2].Next(0);
        Host.Step();
        // Stepping past the last layer loads the manager's next scene two frames later.
        layers[3].Next(0);
        Host.Step(2);
        Assert.Equal("HomeScene", ActiveScene);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PreloadFillsTheCachesFromResourcesAndStreamingAssetsAndTheSceneEndClearsThem()
    {
        // Two assets are sprites, one is a Texture2D and one is audio. The Resources paths have no
        // extension and the StreamingAssets paths do.
        BuildSteps(1,
            Asset("Texture/bg", BasePageManager.AssetPath.Resources, BasePageManager.AssetType.Sprite),
            Asset("cake/plate.png", BasePageManager.AssetPath.StreamingAssets, BasePageManager.AssetType.Sprite),
            Asset("cake/mask.png", BasePageManager.AssetPath.StreamingAssets, BasePageManager.AssetType.Texture2D),
            Asset("Sounds/x", BasePageManager.AssetPath.Resources, BasePageManager.AssetType.Audio));
        // Preloading completes after the build but within 0.15 s.
        Assert.DoesNotContain("=> PreLoadComplete", Host.Log);
        Host.Run(0.15f);
        Assert.Contains("=> PreLoadComplete", Host.Log);
        // The sprite cache is keyed by exactly the two sprite paths. The texture cache is expected
        // to hold three entries, even though only one asset is typed Texture2D.
        Assert.Equal(new[] { "Texture/bg", "cake/plate.png" }, BasePageManager.cacheSprite.Keys.OrderByDescending(k => k));
        Assert.Equal(3, BasePageManager.cacheTexture2D.Count);

        // Leaving the scene empties both static caches.
        MySceneManager.Instance.ReplaceScene("HomeScene");
        Host.Step(2);
        Assert.Empty(BasePageManager.cacheSprite);
        Assert.Empty(BasePageManager.cacheTexture2D);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BtnNextHidesItselfAndShowingItAgainSoonAfterKeepsItUp()
    {
        BuildSteps(1);
        // The button is shown, then clicked after 1.5 s. The click disables its listener
        // immediately, and the button is hidden within 1.1 s.
        m_ui.ShowButton("Btn_Next");
        Host.Run(1.5f);
        GameObject next = Button("Btn_Next");
        Host.Click(next);
        Assert.False(next.GetComponent<EventTriggerListener>().enabled);
        Host.Run(1.1f);
        Assert.False(next.activeSelf);

        // Shown again and clicked again 0.5 s later. A further ShowButton 0.5 s after that click
        // keeps the button visible with its listener enabled, even 2 s on.
        Host.Run(0.5f);
        m_ui.ShowButton("Btn_Next");
        Host.Run(0.5f);
        Host.Click(next);
        Host.Run(0.5f);
        m_ui.ShowButton("Btn_Next");
        Host.Run(2f);
        Assert.True(next.activeSelf);
        Assert.True(next.GetComponent<EventTriggerListener>().enabled);
        Assert.Empty(Host.Exceptions);
    }

    static int ClickSounds()
    {
        // Counts click-sound sources under "[AudioManager]", so repeated clicks show up as a
        // count.
        return GameObject.Find("[AudioManager]").GetComponentsInChildren<AudioSource>().Count(a => a.name == SoundConifgs.Sound_click_button);
    }

    [Fact]
    public void AnAlertOpensUnderTheLastScenesCanvasAndItsCloseButtonRemovesItOnce()
    {
        // The alert is parented to the canvas of the last loaded scene, here the additive "Popups"
        // scene.
        Host.LoadScene("HomeScene", () => { MainCamera(); Ui(); });
        GameObject canvas = null;
        Host.LoadScene("Popups", () => canvas = new GameObject("Canvas", typeof(Canvas)), LoadSceneMode.Additive);
        AlertPopUp alert = AlertPopUp.CreateAlert();
        alert.Show("No network");
        Assert.Same(canvas.transform, alert.transform.parent);
        Assert.Equal("No network", alert.txtInfo.text);
        Image mask = alert.GetComponent<ViewEffect>().mask;
        // The background mask has faded to half alpha by 0.5 s.
        Host.Run(0.5f);
        Assert.Equal(0.5f, mask.color.a, 2);

        GameObject close = alert.transform.Find("Content/ButtonClose").gameObject;
        // Two pointer-downs 0.1 s apart play one click sound. The alert is destroyed within a
        // further 0.25 s, and the mask alpha is back to 0.
        Host.UIPointerDown(close);
        Host.Run(0.1f);
        Host.UIPointerDown(close);
        Assert.Equal(1, ClickSounds());
        Host.Run(0.25f);
        Assert.True(alert == null);
        Assert.Equal(0f, mask.color.a);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BlockLayerShowsAndIsRemovedAfterTheDelay()
    {
        // A delayed removal keeps the layer at 0.45 s and removes it by 0.55 s. Show followed by
        // an immediate Remove leaves nothing one frame later.
        BlockLayer.Show();
        Host.Step();
        BlockLayer.Remove(0.5f);
        Host.Run(0.45f);
        Assert.NotNull(GameObject.Find("/BlockLayer(Clone)"));
        Host.Run(0.1f);
        Assert.Null(GameObject.Find("/BlockLayer(Clone)"));
        BlockLayer.Show();
        BlockLayer.Remove();
        Host.Step();
        Assert.Null(GameObject.Find("/BlockLayer(Clone)"));

        // A Show while an older layer's delayed removal waits: the old one goes, the new one stays.
        BlockLayer.Show();
        // Captures the first layer before the competing Show.
        Host.Step();
        GameObject old = GameObject.Find("/BlockLayer(Clone)");
        BlockLayer.Remove(0.5f);
        BlockLayer.Show();
        Host.Run(0.6f);
        Assert.True(old == null);
        Assert.NotNull(GameObject.Find("/BlockLayer(Clone)"));
        BlockLayer.Remove();
        Host.Step();
        Assert.Null(GameObject.Find("/BlockLayer(Clone)"));
    }

    [Fact]
    public void APanelUnderAScaledCanvasSlidesBackToWhereItStood()
    {
        // With the canvas scaled by 0.01, content at local (100, 50) stands at world (1, 0.5).
        // After show, it must slide back to that world point within 1 s.
        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        canvas.transform.localScale = Vector3.one * 0.01f;
        GameObject panel = new GameObject("Panel");
        panel.SetActive(false);
        panel.transform.SetParent(canvas.transform, false);
        GameObject content = new GameObject("Content");
        content.transform.SetParent(panel.transform, false);
        content.transform.localPosition = new Vector3(100, 50);
        ViewEffect effect = panel.AddComponent<ViewEffect>();
        effect.effectTarget = content.transform;
        panel.SetActive(true);
        Host.Step();
        effect.show();
        Host.Run(1);
        Assert.True(Vector3.Distance(new Vector3(1, 0.5f), content.transform.position) < 0.01f);
    }

    [Fact]
    public void CheckDestoryKeepsAnObjectOnTheScreenAndDestroysItOnceItLeaves()
    {
        // The object survives two frames at the origin and is destroyed within two frames of
        // moving to y = -20. The == null check uses Unity's overload for destroyed objects.
        MainCamera();
        GameObject go = new GameObject("Falling");
        go.AddComponent<CheckDestory>().m_checkTransform = new GameObject("Screen");
        Host.Step(2);
        Assert.True(go != null);
        go.transform.position = new Vector3(0, -20);
        Host.Step(2);
        Assert.True(go == null);
    }

    [Fact]
    public void PopUpManagerCountsItsViewsAndReportsAddsAndRemoves()
    {
        List<string> events = new List<string>();
        System.Action<Transform> added = t => events.Add("+" + t.name), removed = t => events.Add("-" + t.name);
        PopUpManager popUps = PopUpManager.Instance;
        // Clears the singleton first so the counts start at zero whatever earlier tests added.
        popUps.removeAll();
        popUps.OnAdded += added;
        popUps.OnRemoved += removed;
        Transform a = new GameObject("A").transform, b = new GameObject("B").transform;
        popUps.addView(a);
        popUps.addView(b);
        Assert.Equal(2, popUps.getViewCount());
        // Removing a view that is already gone changes neither the count nor the events.
        popUps.removeView(a);
        popUps.removeView(a);
        Assert.Equal(1, popUps.getViewCount());
        // Handlers are still attached here, yet the expected events hold no "-B", so removeAll
        // raises no OnRemoved.
        popUps.removeAll();
        popUps.OnAdded -= added;
        popUps.OnRemoved -= removed;
        Assert.Equal(0, popUps.getViewCount());
        Assert.Equal(new[] { "+A", "+B", "-A" }, events);
    }
}
