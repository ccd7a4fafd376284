using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SodaTests : GameTest
{
    GameUIManager m_ui;
    GameObject m_after;

    /// <summary>Camera, UI buttons, /SceneController with the layers and an empty placeholder after them; the first layer is shown.</summary>
    SlushyMakeSceneController Scene(params GameObject[] layers)
    {
        m_after = new GameObject("After");
        m_after.SetActive(false);
        SlushyMakeSceneController c = Controller<SlushyMakeSceneController>(layers.Concat(new[] { m_after }).ToArray());
        layers[0].SetActive(true);
        Settle();
        return c;
    }

    void Begin()
    {
        MainCamera();
        m_ui = Ui("Btn_Next", "Btn_Back", "Btn_Reset", "Btn_DrinkAgain", "Btn_Home");
    }

    GameObject Btn(string name) { return m_ui.transform.Find(name).gameObject; }

    void Click(string button)
    {
        Host.Run(0.6f);
        Assert.True(Btn(button).activeSelf, button + " shown");
        Host.Click(Btn(button));
    }

    static T With<T>(GameObject go) where T : Component { return go.GetComponent<T>() ?? go.AddComponent<T>(); }

    static GameObject Rect(string name, Transform parent = null, params System.Type[] types)
    {
        GameObject go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    SlushyPage.ChooseCupLayer ChooseCup(out Transform cells, bool rewards = false)
    {
        Begin();
        SlushyPage.ChooseCupLayer layer = Layer<SlushyPage.ChooseCupLayer>();
        if (rewards) layer.gameObject.AddComponent<RewardManager>();
        layer.m_ok = new GameObject("ok", typeof(ScaleEffect));
        layer.m_ok.SetActive(false);
        GameObject list = Rect("cups", layer.transform, typeof(UIEffect), typeof(CupScrollView));
        cells = (list.GetComponent<CupScrollView>().m_content = Rect("content", list.transform)).transform;
        layer.m_scrollview = list.GetComponent<CupScrollView>();
        Scene(layer.gameObject);
        return layer;
    }

    [Fact]
    public void ChoosingACupMovesTheTickSlidesThePreviewInAndStoresTheCup()
    {
        Transform cells;
        SlushyPage.ChooseCupLayer layer = ChooseCup(out cells);

        Host.Click(cells.Find("cup2").gameObject);
        Assert.Equal(2, GameDatas.Instance.m_cupIndex);
        Assert.Same(cells.Find("cup2"), layer.m_ok.transform.parent);
        UICup cup = layer.GetComponentInChildren<UICup>();
        Assert.Equal("soda/cup/3.png", cup.GetComponent<DynamicAsset>().url);
        Assert.True(cup.m_lid.activeSelf);
        Host.Run(0.6f);
        Assert.Equal(0f, cup.transform.position.x, 2);

        Click("Btn_Next");
        Host.Run(1.2f);
        Assert.True(m_after.activeSelf);
        Assert.True(layer == null);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ALockedCupSwallowsTheTapAndAnotherCupCanStillBeChosen()
    {
        Transform cells;
        SlushyPage.ChooseCupLayer layer = ChooseCup(out cells, true);
        LockIcon lockIcon = new GameObject("rewardIcon").AddComponent<LockIcon>();
        lockIcon.transform.SetParent(cells.Find("cup1"), false);
        lockIcon.isLocked = true;
        lockIcon.unlockType = UnlockManager.UnLockType.UnLockCoin;
        lockIcon.id = "cup1";
        Settle();

        GameDatas.Instance.m_cupIndex = -1;
        Host.Click(cells.Find("cup1").gameObject);
        Assert.Equal(-1, GameDatas.Instance.m_cupIndex);
        Assert.Null(layer.GetComponentInChildren<UICup>());

        Host.Click(cells.Find("cup3").gameObject);
        Assert.Equal(3, GameDatas.Instance.m_cupIndex);
        Assert.NotNull(layer.GetComponentInChildren<UICup>());
    }
}
