using UnityEngine;

/// <summary>
/// What the player has unlocked, kept in PlayerPrefs: bought content packs and single items unlocked by
/// video, interstitial or the mini shop.
/// </summary>
public class UnlockManager
{
    public enum UnLockType
    {
        UnLockCoin,
        UnLockVideo,
        UnLockInterstitial,
        UnLockIap,
        UnLockMiniShop
    }

    public enum UnLockTime
    {
        UnLockInTime
    }

    public enum UnlockContent
    {
        None,
        UnlockDecoration = 1,
        UnlockFood = 2
    }

    // Store product ids, set at launch.
    public static string full_version;
    public static string all_content;
    public static string all_level;
    public static string no_ads;

    const string KEY_DECORATION = "iap_decoration";
    const string KEY_FOOD = "iap_food";
    const string KEY_ALL = "iap_all";
    const string KEY_ADS = "iap_ads";
    const string KEY_ITEM = "unlock_";
    const string KEY_LEVELS = "lv_complete_count";
    const string KEY_RATED = "rate_used";

    static UnlockManager m_instance;

    public static UnlockManager instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new UnlockManager();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Ads removed by an earlier purchase stay removed.
    /// </summary>
    public void Init()
    {
        if (IsSet(KEY_ALL) || IsSet(KEY_ADS))
        {
            PluginManager.Instance.IsAdRemovedByIAP = true;
        }
    }

    /// <summary>
    /// Everything is open once all content is bought, and a pack once it is bought. Otherwise a
    /// purchase-only lock stays shut, and any other lock opens once that item has been unlocked.
    /// </summary>
    public bool Islocked(UnlockContent content, UnLockType type, UnLockTime time, string id)
    {
        if (IsSet(KEY_ALL))
        {
            return false;
        }
        if ((content == UnlockContent.UnlockDecoration && IsSet(KEY_DECORATION)) || (content == UnlockContent.UnlockFood && IsSet(KEY_FOOD)))
        {
            return false;
        }
        if (type == UnLockType.UnLockIap)
        {
            return true;
        }
        return !IsSet(KEY_ITEM + id);
    }

    public void SaveToolUnlock(UnLockType type, UnLockTime time, string id)
    {
        Set(KEY_ITEM + id, true);
    }

    public void SaveLvCompleteCount()
    {
        PlayerPrefs.SetInt(KEY_LEVELS, PlayerPrefs.GetInt(KEY_LEVELS, 0) + 1);
        PlayerPrefs.Save();
    }

    public bool GetRateused()
    {
        return IsSet(KEY_RATED);
    }

    public void SetRateused()
    {
        Set(KEY_RATED, true);
    }

    public void setDecorationUnlocked(bool unlocked)
    {
        Set(KEY_DECORATION, unlocked);
    }

    public void setFoodUnlocked(bool unlocked)
    {
        Set(KEY_FOOD, unlocked);
    }

    public void setAllUnlocked(bool unlocked)
    {
        Set(KEY_ALL, unlocked);
    }

    public void setAdsUnlocked(bool unlocked)
    {
        Set(KEY_ADS, unlocked);
    }

    static bool IsSet(string key)
    {
        return PlayerPrefs.GetInt(key, 0) == 1;
    }

    static void Set(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        PlayerPrefs.Save();
    }
}
