/*
 * Checks the shop window, the mini shop, and how scroll lists with a RewardManager lock items and
 * unlock them through purchases and ads. The store's and ad network's answers are played by
 * calling PluginManager's event delegates directly. Alerts and Host.Log show what the player was
 * told and what was asked of the store. List builds a catalogue list with cells and a
 * RewardManager under the canvas. Locks reads which items show a lock image, and Pick taps an item
 * and reports whether onItemSelected fired for it. Locked asks UnlockManager whether content or an
 * id is still locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Content = UnlockManager.UnlockContent;
using LockType = UnlockManager.UnLockType;

public class ShopTests : GameTest
{
    /// <summary>
    /// Set by the list's onItemSelected. Pick resets it to -1 so that a tap which selects nothing
    /// can be seen.
    /// </summary>
    int m_picked = -1;

    static PluginManager Sdk { get { return PluginManager.Instance; } }
    /// <summary>
    /// The messages shown to the player, in order; tests check both counts and positions.
    /// </summary>
    static List<string> Alerts { get { return PluginManager.Instance.internalSDk.Alerts; } }

    static bool Locked(Content content, string id = "x", LockType type = LockType.UnLockIap)
    {
        // Always asks with UnLockInTime. The id defaults to "x" for checks that only concern a
        // content pack.
        return UnlockManager.instance.Islocked(content, type, UnlockManager.UnLockTime.UnLockInTime, id);
    }

    /// <summary>Taps the home screen's Btn_Shop (made on first use) and returns the window it opens.</summary>
    static ShopLayer OpenShop()
    {
        GameObject button = GameObject.Find("Btn_Shop");
        // The home button is made by Ui only when the scene has none, and it is activated so it
        // can be clicked.
        if (button == null)
        {
            button = Ui("Btn_Shop").GetButton("Btn_Shop");
            button.SetActive(true);
        }
        // Waits 0.6 s before clicking the button.
        Host.Run(0.6f);
        Host.Click(button);
        // Returns the first ShopLayer in the scene, or null if the click opened none.
        return UnityEngine.Object.FindObjectOfType<ShopLayer>();
    }

    static Transform Canvas()
    {
        // Reuses the root-level Canvas or makes one; tests assert that opened windows are parented
        // to it.
        GameObject canvas = GameObject.Find("/Canvas") ?? new GameObject("Canvas", typeof(Canvas));
        return canvas.transform;
    }

    static GameObject Child(string name, GameObject parent, params Type[] types)
    {
        // RectTransform is appended after the caller's types.
        GameObject go = new GameObject(name, types.Append(typeof(RectTransform)).ToArray());
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>A decoration list of the catalogue type with a RewardManager; a cell lock type puts a "rewardIcon" in the cell prefab.</summary>
    ScrollViewController List(string type, Content content, RewardManager.AdsType ads = RewardManager.AdsType.RewardAds, LockType? cellLock = null)
    {
        GameObject cell = new GameObject("Cell", typeof(RectTransform), typeof(ItemCell));
        ItemCell c = cell.GetComponent<ItemCell>();
        c.m_Bg = Child("Bg", cell, typeof(Image));
        c.m_Btn = Child("Btn", cell, typeof(Image), typeof(DynamicAsset));
        c.m_Bg_h = Child("Bg_h", cell, typeof(Image), typeof(DynamicAsset));
        if (cellLock != null)
        {
            LockIcon icon = Child("rewardIcon", cell, typeof(LockIcon)).GetComponent<LockIcon>();
            icon.unlockType = cellLock.Value;
            icon.lockSprite = Resources.Load<Sprite>("Texture/lock");
        }
        GameObject go = new GameObject(type, typeof(RectTransform), typeof(ScrollRect));
        go.transform.SetParent(Canvas(), false);
        ScrollViewController list = go.AddComponent<ScrollViewController>();
        list.m_content = Child("Content", go, typeof(GridLayoutGroup));
        list.m_itemPrefab = cell;
        list.m_decType = type;
        // Records the picked index for Pick to compare.
        list.onItemSelected = (i, util) => m_picked = i;
        RewardManager rewards = go.AddComponent<RewardManager>();
        // The pack whose purchase unlocks this list, and the kind of ad a locked tap asks for.
        rewards.m_lockContent = content;
        rewards.m_adsType = ads;
        return list;
    }

    /// <summary>The items that show a lock image.</summary>
    static int[] Locks(ScrollViewController list)
    {
        // Cell names must parse as integers (the item index). Only items whose rewardIcon has a
        // "lockImg" child count as locked.
        return list.ItemsList.Where(i => i.transform.Find("rewardIcon/lockImg") != null).Select(i => int.Parse(i.name)).ToArray();
    }

    /// <summary>Taps an item and tells whether the list took it as a pick.</summary>
    bool Pick(ScrollViewController list, int i)
    {
        m_picked = -1;
        Host.Click(list.ItemsList[i]);
        return m_picked == i;
    }

    static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    [Fact]
    public void TheHomeShopButtonOpensTheShopWhereAnUnpaidBuyUnlocksNothingAndAPaidOneUnlocksTheFoodAndCloses()
    {
        MainCamera();
        ShopLayer shop = OpenShop();
        Assert.Same(Canvas(), shop.transform.parent);

        Host.Click(shop.m_btnFood);
        // The store request is visible in Host.Log as soon as the button is clicked.
        Assert.Contains("[store] purchase " + AppConfigs.Iapid_food, Host.Log);
        // A BlockLayer covers the screen while the purchase is pending. It stays after the failure
        // alert at 1.1 s and is gone after a further 2 s.
        Assert.NotNull(Find<BlockLayer>());
        Host.Run(1.1f);
        Assert.Equal(new[] { "Purchase failed." }, Alerts);
        Assert.True(Locked(Content.UnlockFood));
        Assert.NotNull(Find<BlockLayer>());
        Host.Run(2);
        Assert.Null(Find<BlockLayer>());
        Assert.Same(shop, Find<ShopLayer>());

        Host.Click(shop.m_btnFood);
        // A success answer for the food id unlocks food only, leaves ads on, and closes the shop
        // one frame later.
        Sdk.OnPurchaseSuccessEvent(AppConfigs.Iapid_food);
        Assert.False(Locked(Content.UnlockFood));
        Assert.True(Locked(Content.UnlockDecoration));
        Assert.Equal("Thank you for your purchase.", Alerts.Last());
        Assert.False(Sdk.IsAdRemovedByIAP);
        Host.Step();
        Assert.Null(Find<ShopLayer>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheOtherBuysAskForTheirOwnIdsAndTheirSuccessUnlocksTheirContentRemovesAdsWhereDueAndBroadcasts()
    {
        List<string> heard = new List<string>();
        foreach (string e in new[] { "decoration", "food", "all", "ads" })
        {
            // Each listener records the event name followed by its int argument, as in
            // "decoration1".
            Messenger.AddListener<int>("event_unlock_" + e, p => heard.Add(e + p));
        }
        // Each row gives the shop button, the product id it should request, the broadcast
        // expected, whether ads end up removed, and a check of the unlock state afterwards.
        var buys = new (Func<ShopLayer, GameObject> button, string id, string heard, bool adsOff, Func<bool> state)[]
        {
            (s => s.m_btnDecoration, AppConfigs.Iapid_decoration, "decoration1", false, () => !Locked(Content.UnlockDecoration) && Locked(Content.UnlockFood)),
            (s => s.m_btnAds, AppConfigs.Iapid_ads, "ads0", true, () => Locked(Content.None, "x", LockType.UnLockVideo)),
            (s => s.m_btnAll, AppConfigs.Iapid_unlockall, "all0", true, () => !Locked(Content.None, "x", LockType.UnLockVideo)),
        };
        foreach (var b in buys)
        {
            // Cleared before each purchase so the adsOff check reflects that purchase alone.
            Sdk.IsAdRemovedByIAP = false;
            Host.Click(b.button(OpenShop()));
            Assert.Equal("[store] purchase " + b.id, Host.Log.Last());
            Sdk.OnPurchaseSuccessEvent(b.id);
            Assert.Equal(b.heard, heard.Last());
            Assert.Equal(b.adsOff, Sdk.IsAdRemovedByIAP);
            Assert.True(b.state());
        }
        // Three broadcasts for three purchases; nothing is heard on event_unlock_food.
        Assert.Equal(3, heard.Count);
        // Removing ads is also saved as the iap_ads preference.
        Assert.Equal(1, PlayerPrefs.GetInt("iap_ads"));
    }

    [Fact]
    public void RestoreAndTheStoresFailuresAreReportedToThePlayer()
    {
        ShopLayer shop = OpenShop();
        Host.Click(shop.m_btnRestore);
        Assert.Contains("[store] restore", Host.Log);
        Host.Run(1.1f);
        Assert.Equal(new[] { "No purchase record has been found." }, Alerts);

        // An unknown id in the restore list is skipped, and the decoration id is restored.
        Sdk.OnRestoreQuerySuccessEvent(new[] { "unknown", AppConfigs.Iapid_decoration });
        Assert.Equal("Your content has been restored!", Alerts.Last());
        Assert.False(Locked(Content.UnlockDecoration));
        Assert.True(Locked(Content.UnlockFood));

        Sdk.OnPurchaseCancelledEvent("x");
        Sdk.OnRestoreFailedEvent("x");
        Sdk.OnRestoreCancelledEvent("x");
        Sdk.OnNoRestoreEvent();
        Sdk.OnProductsNotReadyEvent();
        // Offline, the buy-all click reports the missing connection instead of reaching the store.
        Host.Reachability = NetworkReachability.NotReachable;
        Host.Click(shop.m_btnAll);
        Host.Run(1.1f);
        string[] told = { "Your purchase was canceled", "We have detected a problem restoring", "Sorry, restore transaction failed",
            "Sorry! It looks like you haven't purchased", "Purchase not ready.", "Please connect to internet" };
        // The first two alerts are the no-record and restored messages; the six failure messages
        // follow in that order.
        Assert.Equal(told.Length, Alerts.Count - 2);
        for (int i = 0; i < told.Length; i++)
        {
            Assert.StartsWith(told[i], Alerts[i + 2]);
        }
        Assert.True(Locked(Content.UnlockFood));
        Assert.False(Sdk.IsAdRemovedByIAP);

        // Close removes the window, and a closed shop hears no more store answers.
        Host.Click(shop.m_btnClose);
        Host.Step();
        Assert.Null(Find<ShopLayer>());
        // ?.Invoke because the delegate may be null once the shop has closed. The unlock state
        // shows that no closed shop acted on the answer.
        Sdk.OnPurchaseSuccessEvent?.Invoke(AppConfigs.Iapid_unlockall);
        Assert.True(Locked(Content.UnlockFood));
    }

    [Fact]
    public void AListWithARewardManagerLocksEveryOtherItemAndATapOnALockedOneStartsItsUnlock()
    {
        MainCamera();
        ScrollViewController list = List("candy", Content.UnlockDecoration);
        Settle();
        // With default settings, every odd index of the ten items is locked.
        Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Locks(list));

        // A locked tap is not a pick; it opens a RewardAds view under the canvas.
        Assert.False(Pick(list, 3));
        Assert.Same(Canvas(), Find<RewardAds>().transform.parent);
        Assert.True(Pick(list, 2));
        Assert.True(Pick(list, 0));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BoughtPacksAndSavedItemsHaveNoLock()
    {
        UnlockManager.instance.setFoodUnlocked(true);
        // candy3 is saved as unlocked by video before the lists are made.
        UnlockManager.instance.SaveToolUnlock(LockType.UnLockVideo, UnlockManager.UnLockTime.UnLockInTime, "candy3");
        MainCamera();
        ScrollViewController food = List("fruit", Content.UnlockFood);
        ScrollViewController decorations = List("candy", Content.UnlockDecoration);
        decorations.GetComponent<RewardManager>().m_lockType = RewardManager.LockType.Order;
        // Order locking from index 2 locks items 2 to 9 except the saved item 3, giving {2, 4, 5,
        // 6, 7, 8, 9}.
        decorations.GetComponent<RewardManager>().m_beginIndex = 2;
        Settle();
        Assert.Empty(Locks(food));
        Assert.True(Pick(food, 1));
        Assert.Equal(new[] { 2, 4, 5, 6, 7, 8, 9 }, Locks(decorations));
        Assert.True(Pick(decorations, 3));
        // Picking an unlocked item opens no ad view.
        Assert.Null(Find<RewardAds>());
    }

    [Fact]
    public void AVideoUnlockNeedsTheNetworkAndAnAdAndTheRewardSavesTheItemAndRemovesItsLock()
    {
        MainCamera();
        ScrollViewController list = List("candy", Content.UnlockDecoration);
        Settle();
        Host.Reachability = NetworkReachability.NotReachable;
        Assert.False(Pick(list, 1));
        // Offline, the locked tap only alerts Net_NotAvailable2 and opens no ad view.
        Assert.Equal(new[] { AppConfigs.Net_NotAvailable2 }, Alerts);
        Assert.Null(Find<RewardAds>());

        Host.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.False(Pick(list, 1));
        Assert.NotNull(Find<RewardAds>());
        // Online with no ad to show, the view logs the request and removes itself, and the locks
        // stay.
        Settle();
        Assert.Contains("[ads] no rewarded ad available", Host.Log);
        Assert.Null(Find<RewardAds>());
        Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Locks(list));

        Assert.False(Pick(list, 1));
        // A reward answer with true as its third argument closes the view but unlocks nothing.
        Sdk.OnAdsRewardHandler("candy", 1, true);
        Host.Step();
        Assert.Null(Find<RewardAds>());
        Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Locks(list));

        // The music is muted while the ad shows and back when its view goes.
        AudioManager.Instance.PlayBgMusic(SoundConifgs.Bgm_home, true);
        AudioSource music = GameObject.Find("[AudioManager]/BgMusic").GetComponent<AudioSource>();
        Assert.False(Pick(list, 1));
        Sdk.OnAdsShowHandler(AdType.AdTypeRewardedAds);
        Assert.Equal(0f, music.volume);
        // The reward answer with false saves candy1 and removes its lock; only items 3, 5, 7 and 9
        // stay locked.
        Sdk.OnAdsRewardHandler("candy", 1, false);
        Host.Step();
        Assert.Null(Find<RewardAds>());
        Assert.Equal(1f, music.volume);
        Assert.Equal(new[] { 3, 5, 7, 9 }, Locks(list));
        Assert.False(Locked(Content.None, "candy1", LockType.UnLockVideo));
        Assert.True(Pick(list, 1));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnInterstitialUnlockAsksForAd2722AndUnlocksWhenTheShownAdCloses()
    {
        MainCamera();
        ScrollViewController list = List("candy", Content.UnlockDecoration, RewardManager.AdsType.InterstitialAds);
        Settle();
        Host.Reachability = NetworkReachability.NotReachable;
        Assert.False(Pick(list, 1));
        Assert.Equal(new[] { AppConfigs.Net_NotAvailable2 }, Alerts);
        Assert.Null(Find<InterstitialAds>());

        Host.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.False(Pick(list, 1));
        Assert.Same(Canvas(), Find<InterstitialAds>().transform.parent);
        Settle();
        // With no ad available, the interstitial view logs the failed request and removes itself.
        Assert.Contains("[ads] no ad available for 2722", Host.Log);
        Assert.Equal(2, Alerts.Count);
        Assert.Null(Find<InterstitialAds>());

        // An ad that closes without having been shown grants nothing.
        Assert.False(Pick(list, 1));
        // A close without a show closes the view and leaves every lock in place.
        Sdk.OnAdsRemoveHandler(AdType.AdTypeInterstitialAds);
        Host.Step();
        Assert.Null(Find<InterstitialAds>());
        Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Locks(list));

        // The music goes back to the volume it had before the ad.
        AudioManager.Instance.PlayBgMusic(SoundConifgs.Bgm_home, true);
        AudioManager.Instance.bgMusicVolume = 0.5f;
        Assert.False(Pick(list, 1));
        Sdk.OnAdsShowHandler(AdType.AdTypeInterstitialAds);
        Sdk.OnAdsRemoveHandler(AdType.AdTypeInterstitialAds);
        Host.Step();
        // The volume set before the ad (0.5) is restored after a show followed by a close.
        Assert.Equal(0.5f, GameObject.Find("[AudioManager]/BgMusic").GetComponent<AudioSource>().volume);
        Assert.Equal(new[] { 3, 5, 7, 9 }, Locks(list));
        Assert.False(Locked(Content.None, "candy1", LockType.UnLockInterstitial));
        // The successful unlock adds no alert.
        Assert.Equal(2, Alerts.Count);
        Assert.True(Pick(list, 1));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AFailedAdIsHeardByBothAdViews()
    {
        MainCamera();
        ScrollViewController interstitial = List("candy", Content.UnlockDecoration, RewardManager.AdsType.InterstitialAds);
        ScrollViewController video = List("fruit", Content.UnlockFood);
        Settle();
        Pick(interstitial, 1);
        // The interstitial failure alerts the player once.
        Sdk.OnAdsFailedHandler(AdType.AdTypeInterstitialAds);
        Assert.Equal(new[] { AppConfigs.Net_NotAvailable2 }, Alerts);

        Pick(video, 1);
        AdType failed = AdType.AdTypeBannerAds;
        // The reward view's own OnFailed must be raised with the failed ad type; both views are
        // gone a frame later.
        Find<RewardAds>().OnFailed += t => failed = t;
        Sdk.OnAdsFailedHandler(AdType.AdTypeRewardedAds);
        Assert.Equal(AdType.AdTypeRewardedAds, failed);
        Host.Step();
        Assert.Null(Find<RewardAds>());
        Assert.Null(Find<InterstitialAds>());
        Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Locks(video));
    }

    [Fact]
    public void ALockedMiniShopItemOpensTheMiniShopWhosePurchaseUnlocksIt()
    {
        MainCamera();
        // A plain GameLayer object, which receives a particle effect after the purchase.
        GameObject gameLayer = new GameObject("GameLayer");
        ScrollViewController list = List("candy", Content.UnlockDecoration, RewardManager.AdsType.RewardAds, LockType.UnLockMiniShop);
        Settle();
        // Item 2 is unlocked, so picking it opens no mini shop.
        Assert.True(Pick(list, 2));
        Assert.Null(Find<MiniShopLayer>());

        Assert.False(Pick(list, 1));
        MiniShopLayer shop = Find<MiniShopLayer>();
        Assert.Same(Canvas(), shop.transform.parent);
        // For a decoration list, the mini shop's text offers all decorations.
        Assert.Equal("Unlock all decorations", shop.m_info.text);
        Host.Click(shop.m_btnBuy);
        Assert.Equal("[store] purchase " + AppConfigs.Iapid_decoration, Host.Log.Last());
        Host.Run(1.1f);
        Assert.Equal(new[] { "Purchase failed." }, Alerts);
        Assert.NotNull(Find<MiniShopLayer>());
        Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Locks(list));

        Host.Click(shop.m_btnBuy);
        Sdk.OnPurchaseSuccessEvent(AppConfigs.Iapid_decoration);
        Host.Step();
        Assert.Null(Find<MiniShopLayer>());
        Assert.Empty(Locks(list));
        // The purchase adds one child to GameLayer, carrying a Particle2DSystem.
        Assert.Equal(1, gameLayer.transform.childCount);
        Assert.NotNull(gameLayer.transform.GetChild(0).GetComponent<Particle2DSystem>());
        Assert.True(Pick(list, 1));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ShopPurchasesUnlockTheMatchingLiveLockIcons()
    {
        MainCamera();
        ScrollViewController decorations = List("candy", Content.UnlockDecoration);
        ScrollViewController food = List("fruit", Content.UnlockFood);
        OpenShop();
        Sdk.OnPurchaseSuccessEvent(AppConfigs.Iapid_food);
        Host.Step();
        // Lists already on screen update: buying food clears the food list's locks but not the
        // decorations'.
        Assert.Empty(Locks(food));
        Assert.True(Pick(food, 1));
        Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Locks(decorations));

        OpenShop();
        Sdk.OnPurchaseSuccessEvent(AppConfigs.Iapid_ads);
        Host.Step();
        // Buying ad removal alone leaves the decoration locks in place.
        Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Locks(decorations));

        OpenShop();
        Sdk.OnPurchaseSuccessEvent(AppConfigs.Iapid_unlockall);
        Host.Step();
        Assert.Empty(Locks(decorations));
        Assert.True(Pick(decorations, 1));
        Assert.Empty(Host.Exceptions);
    }

    static LockIcon Overlay(string id)
    {
        // A video-locked overlay that is already locked before RewardLockLayer is added.
        GameObject go = new GameObject("RewardLockLayer", typeof(Image));
        go.transform.SetParent(Canvas(), false);
        LockIcon icon = go.AddComponent<LockIcon>();
        icon.id = id;
        icon.unlockType = LockType.UnLockVideo;
        icon.lockSprite = Resources.Load<Sprite>("Texture/lock");
        icon.isLocked = true;
        go.AddComponent<RewardLockLayer>();
        return icon;
    }

    [Fact]
    public void TheLockOverlayRetriesOnEveryTapAndGoesOnceUnlocked()
    {
        MainCamera();
        LockIcon overlay = Overlay("level2");
        Func<int> asked = () => Host.Log.Count(l => l == "[ads] no rewarded ad available");
        Settle();
        // The overlay asks for an ad once on its own as it starts.
        Assert.Equal(1, asked());
        Host.Click(overlay.gameObject);
        Host.Click(overlay.gameObject);
        Host.Step();
        // Each tap asks again, so two taps bring the count to 3, and the overlay stays.
        Assert.Equal(3, asked());
        Assert.True(overlay != null);

        Host.Click(overlay.gameObject);
        Sdk.OnAdsRewardHandler("level2", 1, false);
        Host.Step();
        // A reward for the overlay's id destroys it and saves the id as unlocked.
        Assert.True(overlay == null);
        Assert.False(Locked(Content.None, "level2", LockType.UnLockVideo));

        int before = asked();
        LockIcon again = Overlay("level2");
        Settle();
        // An overlay for an id already unlocked removes itself without asking for an ad.
        Assert.True(again == null);
        Assert.Equal(before, asked());
        Assert.Empty(Host.Exceptions);
    }
}
