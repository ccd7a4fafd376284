/*
 * Works like InterstitialAds but for a rewarded ad: Start calls the plugin's
 * ShowRewardAdOrShowCrossIfRewardNotReady. The plugin's own reward event is forwarded to OnReward,
 * then the music volume is restored and the GameObject destroyed. If nothing can be shown the view
 * is removed with no alert. In the editor a placeholder reward is raised at once.
 */
using UnityEngine;

public class RewardAds : MonoBehaviour
{
    public event System.Action<string, int, bool> OnReward;
    public event System.Action<AdType> OnFailed;

    /// <summary>
    /// Captured in OnEnable, which runs before Start, so it is the volume from before the mute.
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

        bool ret = PluginManager.Instance.ShowRewardAdOrShowCrossIfRewardNotReady(null);
        if (ret) {
        } else {
            removeAdsView();
        }
    }

    void OnEnable()
    {
        m_volume = AudioManager.Instance.bgMusicVolume;
        // Rewards come straight from the plugin's reward event.
        PluginManager.Instance.OnAdsRewardHandler += OnAdsRewardHandler;
        PluginManager.Instance.OnAdsShowHandler += OnAdsShowHander;
        PluginManager.Instance.OnAdsFailedHandler += OnAdsFailedHandler;
    }

    void OnDisable()
    {
        PluginManager.Instance.OnAdsRewardHandler -= OnAdsRewardHandler;
        PluginManager.Instance.OnAdsShowHandler -= OnAdsShowHander;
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
        // Music is muted while the ad plays; removeAdsView sets it back.
        AudioManager.Instance.bgMusicVolume = 0f;
    }

    void OnAdsFailedHandler(AdType adType)
    {
        // Failures of any ad type are forwarded, but only a rewarded-ad failure removes this view.
        if (OnFailed != null) {
            OnFailed(adType);
        }
        if (adType == AdType.AdTypeRewardedAds) {
            removeAdsView();
        }
    }

    void removeAdsView()
    {
        AudioManager.Instance.bgMusicVolume = m_volume;
        Destroy(this.gameObject);
    }
}
