/*
 * Shows one interstitial ad through the ads plugin as soon as the component starts, then removes
 * itself. The plugin's show event mutes the music and marks the ad as shown. Its remove or failure
 * event raises this component's OnReward or OnFailed, then restores the volume saved in OnEnable
 * and destroys the GameObject. In the editor no ad is requested and a placeholder reward is raised
 * at once.
 */
using UnityEngine;

public class InterstitialAds : MonoBehaviour
{
    public event System.Action<string, int, bool> OnReward;
    public event System.Action<AdType> OnFailed;

    /// <summary>
    /// Set only when the plugin reports the ad on screen, so a close event for an ad that never
    /// appeared grants nothing.
    /// </summary>
    private bool m_adsShowed = false;
    /// <summary>
    /// Read in OnEnable, which Unity runs before Start, so it holds the volume from before the ad
    /// muted the music.
    /// </summary>
    private float m_volume = 1f;

    void Start()
    {
        showAds();
    }

    void showAds()
    {
        //In the editor, grant the reward directly
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
            OnAdsRewardHandler("itemName", 1, false);
            removeAdsView();
            return;
        }

        m_adsShowed = false;
        // A false return means nothing could be shown: the user is told a connection is needed and
        // the view is removed without a reward.
        bool ret = PluginManager.Instance.adsPlugin.ShowAd(2722);
        if (ret) {
        } else {
            PluginManager.Instance.internalSDk.popAlertDialog("Unlocking requires an internet connection yet it seems like you are not connected to the internet. Please check your settings or try again later.");
            removeAdsView();
        }
    }

    void OnEnable()
    {
        m_volume = AudioManager.Instance.bgMusicVolume;
        PluginManager.Instance.OnAdsShowHandler += OnAdsShowHander;
        // The plugin event passes an AdType, so this binds the AdType overload, not the
        // parameterless one.
        PluginManager.Instance.OnAdsRemoveHandler += removeAdsView;
        PluginManager.Instance.OnAdsFailedHandler += OnAdsFailedHandler;

    }

    void OnDisable()
    {
        PluginManager.Instance.OnAdsShowHandler -= OnAdsShowHander;
        PluginManager.Instance.OnAdsRemoveHandler -= removeAdsView;
        PluginManager.Instance.OnAdsFailedHandler -= OnAdsFailedHandler;
    }

    void OnAdsRewardHandler(string itemName, int amount, bool isSkipped)
    {
        if (OnReward != null) {
            OnReward(itemName, amount, isSkipped);
        }
        removeAdsView();
    }

    void OnAdsShowHander(AdType adType)
    {
        // Music is muted while the ad plays; removeAdsView sets it back to the earlier volume.
        AudioManager.Instance.bgMusicVolume = 0f;

        m_adsShowed = true;
    }

    void OnAdsFailedHandler(AdType adType)
    {
        // Failures of other ad types are ignored so they do not end this view.
        if (adType == AdType.AdTypeInterstitialAds) {
            if (OnFailed != null) {
                OnFailed(adType);
            }
            removeAdsView();
        }
    }

    void removeAdsView(AdType adType)
    {
        if (adType == AdType.AdTypeInterstitialAds) {
            if (OnReward != null && m_adsShowed) {
                OnReward(string.Empty, 1, false);
            }
            removeAdsView();
        }
    }

    void removeAdsView()
    {
        AudioManager.Instance.bgMusicVolume = m_volume;
        Destroy(this.gameObject);
    }
}
