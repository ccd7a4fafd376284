using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    GameUIManager m_ui;

    GameObject Button(string name) { return m_ui.GetButton(name); }

    static bool Playing(string sound)
    {
        return GameObject.Find("[AudioManager]").GetComponentsInChildren<AudioSource>().Any(s => s.name == sound);
    }

    static GameObject Inactive(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(false);
        return go;
    }

    static int Painted(RenderTexturePainter painter)
    {
        return painter.GetComponent<SpriteRenderer>().sprite.texture.GetPixels().Count(c => c.a > 0);
    }

    HomeSceneController BuildHome(params GameObject[] logos)
    {
        MainCamera();
        m_ui = Ui("Btn_Start", "Btn_Rateus", "Btn_Policy");
        new GameObject("GameLayer");
        RenderTexturePainter painter = new GameObject("StartPainter").AddComponent<RenderTexturePainter>();
        painter.sourceTexture = Resources.Load<Texture2D>("home/sparkle");
        HomeSceneController home = Controller<HomeSceneController>();
        home.m_logoItems = logos;
        home.m_startPainter = painter;
        Settle();
        return home;
    }

    [Fact]
    public void HomeShowsLogosThenButtonsAndSparkleAndStartGoesToChooseScene()
    {
        GameObject[] logos = { Inactive("Logo0"), Inactive("Logo1") };
        HomeSceneController home = BuildHome(logos);
        GameObject start = Button("Btn_Start");
        Assert.True(Playing(SoundConifgs.Vo_home_them));

        Host.Run(0.55f);
        Assert.True(logos[0].activeSelf);
        Assert.False(logos[1].activeSelf);
        Host.Run(0.5f);
        Assert.True(logos[1].activeSelf);
        Assert.False(start.activeSelf);
        Host.Run(0.5f);
        Assert.True(start.activeSelf && Button("Btn_Rateus").activeSelf && Button("Btn_Policy").activeSelf);
        Assert.Same(start.transform, home.m_startPainter.transform.parent);
        Assert.Equal(0, Painted(home.m_startPainter));
        Host.Run(1.1f);
        Assert.True(Painted(home.m_startPainter) > 0);

        Host.Click(start);
        Assert.True(start.transform.Find("Win(Clone)").GetComponent<Particle2DSystem>().isPlaying);
        Host.Step(2);
        Assert.Equal("ChooseScene", ActiveScene);
        Assert.Contains("lets_start", PluginManager.Instance.analyticsPlugin.Events);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void HomeRateAndPolicyButtonsOpenThePopUpAndTheAddressHalfASecondApart()
    {
        BuildHome();
        Host.Run(1.5f);
        Host.Click(Button("Btn_Rateus"));
        Assert.NotNull(GameObject.Find("/Canvas/RateUsPopUp(Clone)"));
        Host.Click(Button("Btn_Policy"));
        Assert.Empty(Host.OpenedUrls);
        Host.Run(0.5f);
        Host.Click(Button("Btn_Policy"));
        Assert.Equal(new[] { "https://www.welvato.example/privacy/" }, Host.OpenedUrls);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EscapeOnHomeOpensTheQuitDialogASecondClosesItAndOkQuits()
    {
        BuildHome();
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        PopupLayer dialog = ConfirmPopUpController.Instance.curDialog;
        Assert.Equal("Are you sure you want to quit this game?", dialog.m_text.text);
        Assert.Same(GameObject.Find("/Canvas").transform, dialog.transform.parent);
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(dialog == null);
        Assert.False(Host.QuitRequested);

        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Host.Click(ConfirmPopUpController.Instance.curDialog.m_btnOk);
        Assert.True(Host.QuitRequested);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EscapeIsIgnoredWhileTheLoadingOverlayIsUp()
    {
        BuildHome();
        Loading.Create("");
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(ConfirmPopUpController.Instance.curDialog == null);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StoryPansOutAndBackLoopsStudentsThenNextGoesToChooseScene()
    {
        // The controller is the first root, so its OnDestroy still sees the canvas and the students.
        StorySceneController story = Controller<StorySceneController>();
        MainCamera();
        m_ui = Ui("Btn_Next");
        new GameObject("GameLayer");
        GameObject content = new GameObject("Content", typeof(RectTransform));
        GameObject[] students = new GameObject[2];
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

        Assert.True(Playing(SoundConifgs.Vo_story1) && Playing(SoundConifgs.Vo_story2) && Playing(SoundConifgs.Vo_story3));
        Assert.Matches("^story/[123]\\.png$", students[0].GetComponent<DynamicAsset>().url);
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

        Host.Click(Button("Btn_Next"));
        Host.Step(2);
        Assert.False(Playing(SoundConifgs.Vo_story3));
        Assert.Equal("ChooseScene", ActiveScene);
        Host.Run(10);
        Assert.Equal(0, DG.Tweening.DOTween.Kill("student0") + DG.Tweening.DOTween.Kill("student1"));
        Assert.Empty(Host.Exceptions);
    }

    List<GameObject> m_items;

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
        GameDatas.Instance.m_strawIndex = 2;
        BuildChoose();
        Settle();
        Assert.Equal(-1, GameDatas.Instance.m_strawIndex);
        Host.Run(0.1f);
        GameObject content = m_items[0].transform.parent.gameObject;
        Assert.True(content.activeInHierarchy);
        Host.Run(2f);
        Assert.True(content.transform.localPosition.x < -500);
        Host.Click(m_items[1]);
        Host.Run(2.6f);
        Assert.Equal(0f, content.transform.localPosition.x, 1);
        Assert.Equal("", ActiveScene);

        Host.Click(m_items[1]);
        Assert.Equal(1, GameDatas.Instance.m_packageIndex);
        Assert.All(m_items, go => Assert.False(go.GetComponent<PointerClickListener>().enabled));
        Particle2DSystem win = GameObject.Find("/GameLayer/Win(Clone)").GetComponent<Particle2DSystem>();
        Assert.True(win.isPlaying);
        Assert.Equal(m_items[1].transform.position + Vector3.up, win.transform.position);
        Host.Run(0.45f);
        Assert.Equal("", ActiveScene);
        Host.Run(0.1f);
        Assert.Equal("BurgerMakeScene", ActiveScene);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ReturnsToChooseRunTheRateUsCheckCountedInFromSonApp()
    {
        Host.Scenes["ChooseScene"] = BuildChoose;
        System.Func<bool> crossAd = () => Host.Log.Remove("[ads] no ad available for 2723");
        System.Action enter = () =>
        {
            SceneManager.LoadScene("ChooseScene");
            Settle();
        };

        enter();
        Assert.Equal(0, PlayerPrefs.GetInt("FromSonApp", 0));
        Assert.True(ConfirmPopUpController.Instance.curDialog == null);

        enter();
        Assert.Equal(1, PlayerPrefs.GetInt("FromSonApp"));
        Assert.Equal("Do you enjoy this game? Please rate us!", ConfirmPopUpController.Instance.curDialog.m_text.text);

        GameDatas.Instance.m_backMapWithCompleted = true;
        enter();
        Assert.NotNull(GameObject.Find("/Canvas/RateUsPopUp(Clone)"));
        Assert.False(GameDatas.Instance.m_backMapWithCompleted);
        Assert.False(crossAd());

        enter();
        Assert.Null(GameObject.Find("/Canvas/RateUsPopUp(Clone)"));
        Assert.True(crossAd());

        UnlockManager.instance.SetRateused();
        GameDatas.Instance.m_backMapWithCompleted = true;
        enter();
        Assert.True(crossAd());
        Assert.Null(GameObject.Find("/Canvas/RateUsPopUp(Clone)"));
        Assert.Equal(4, PlayerPrefs.GetInt("FromSonApp"));
        Assert.Empty(Host.Exceptions);
    }
}
