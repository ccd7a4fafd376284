// SDK stand-in: the publisher's plugin bridge (ads, analytics, billing, share, alerts, network check). No ad is ever available and billing answers unpaid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public enum AdType { AdTypeBannerAds, AdTypeInterstitialAds, AdTypeRewardedAds, AdTypeCrossPromoAds }

public enum SkuType { Managed }

public class AdsPlugin
{
    /// <summary>There is no ad network here, so no ad can be shown.</summary>
    public bool ShowAd(int adId)
    {
        StandIn.Host.Print("[ads] no ad available for " + adId);
        return false;
    }
}

public class AnalyticsPlugin
{
    public readonly List<string> Events = new List<string>();
    public readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();

    public void SetUserProperty(string name, string value)
    {
        UserProperties[name] = value;
        StandIn.Host.Print("[analytics] " + name + " = " + value);
    }

    public void SendEvent(string eventName, Dictionary<string, string> parameters)
    {
        Events.Add(eventName);
        StandIn.Host.Print("[analytics] event " + eventName + (parameters != null && parameters.Count > 0 ? " " + string.Join(",", parameters) : ""));
    }
}

public class InternalSdk
{
    public readonly List<string> Alerts = new List<string>();

    public void popAlertDialog(string message)
    {
        Alerts.Add(message);
        StandIn.Host.Print("[alert] " + message);
    }
}

/// <summary>Saves photos to a folder under persistentDataPath; sharing needs a social account, which is not here.</summary>
public class SharePlugin
{
    readonly PluginManager m_owner;
    public readonly List<string> SavedImages = new List<string>();
    internal SharePlugin(PluginManager owner) { m_owner = owner; }

    public void SaveImage(string title, byte[] data, int length)
    {
        string dir = Path.Combine(Application.persistentDataPath, "Photos");
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, title + "_" + SavedImages.Count + ".jpg");
        File.WriteAllBytes(file, data.Length == length ? data : data[..length]);
        SavedImages.Add(file);
        m_owner.Later(() => m_owner.OnImageSaveSuccessed?.Invoke());
    }

    public void ShareToFacebook(string text, string path) { Share("facebook"); }
    public void ShareToTwitter(string text, string path) { Share("twitter"); }
    public void ShareToEmail(string subject, string body, string path) { Share("email"); }

    void Share(string to)
    {
        StandIn.Host.Print("[share] no " + to + " account on this machine");
        m_owner.Later(() => m_owner.OnShareDidFailed?.Invoke());
    }
}

public class PluginManager : MonoBehaviour
{
    static PluginManager m_instance;

    public static PluginManager Instance
    {
        get
        {
            if (m_instance == null) m_instance = new GameObject("[PluginManager]").AddComponent<PluginManager>();
            return m_instance;
        }
    }

    /// <summary>Follows the machine's reachability.</summary>
    public static bool netAvailable { get { return Application.internetReachability != NetworkReachability.NotReachable; } }

    public readonly AdsPlugin adsPlugin = new AdsPlugin();
    public readonly AnalyticsPlugin analyticsPlugin = new AnalyticsPlugin();
    public readonly InternalSdk internalSDk = new InternalSdk();
    public SharePlugin sharePlugin;
    public int showBannerSceneIdx;
    public bool IsAdRemovedByIAP { get; set; }
    public bool isIap;
    /// <summary>What the player answers when asked for photo access.</summary>
    public bool permissionGranted = true;

    // Ad events.
    public Action<AdType> OnAdsShowHandler, OnAdsRemoveHandler, OnAdsShowTimeoutHandler, OnAdsFailedHandler;
    public Action<AdType, string> OnAdsShowWithAdIdHandler;
    public Action<string, int, bool> OnAdsRewardHandler;

    // Store events.
    public Action<string> OnPurchaseSuccessEvent, OnPurchaseFailedEvent, OnPurchaseCancelledEvent, OnRestoreSuccessEvent, OnRestoreFailedEvent, OnRestoreCancelledEvent;
    public Action<string[]> OnRestoreQuerySuccessEvent;
    public Action OnStartIapEvent, OnEndIapEvent, OnNoRestoreEvent, OnProductsNotReadyEvent;

    // Photo and share events.
    public Action<bool, string> OnPermissionAction;
    public Action OnImageSaveFailed, OnImageSaveSuccessed, OnShareDidFailed, OnShareDidSuccessed;

    void Awake()
    {
        m_instance = this;
        sharePlugin = new SharePlugin(this);
        DontDestroyOnLoad(gameObject);
    }

    internal void Later(Action a, float delay = 0)
    {
        StartCoroutine(DoLater(a, delay));
    }

    IEnumerator DoLater(Action a, float delay)
    {
        if (delay > 0) yield return new WaitForSeconds(delay);
        else yield return null;
        a();
    }

    /// <summary>Reports the network state on the next frame.</summary>
    public void AddNetworkCheckCallBack(Action<string> callback)
    {
        Later(() => callback(netAvailable ? "reachable" : "not reachable"));
    }

    public bool ShowRewardAdOrShowCrossIfRewardNotReady(object placement)
    {
        StandIn.Host.Print("[ads] no rewarded ad available");
        return false;
    }

    /// <summary>The store has no record of any payment: after a second the request ends unpaid.</summary>
    public void PurchaseById(string iapId, SkuType type)
    {
        StandIn.Host.Print("[store] purchase " + iapId);
        isIap = true;
        OnStartIapEvent?.Invoke();
        Later(() =>
        {
            isIap = false;
            OnPurchaseFailedEvent?.Invoke(iapId);
            OnEndIapEvent?.Invoke();
        }, 1);
    }

    /// <summary>Restores what the store holds for this player, which is nothing.</summary>
    public void RestoreAllPurchases()
    {
        StandIn.Host.Print("[store] restore");
        isIap = true;
        OnStartIapEvent?.Invoke();
        Later(() =>
        {
            isIap = false;
            OnRestoreQuerySuccessEvent?.Invoke(new string[0]);
            OnEndIapEvent?.Invoke();
        }, 1);
    }

    public void RequestPermission()
    {
        Later(() => OnPermissionAction?.Invoke(permissionGranted, permissionGranted ? "granted" : "denied"));
    }
}
