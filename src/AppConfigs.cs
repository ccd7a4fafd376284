/*
 * Holds the fixed user-facing message strings and the per-store in-app purchase product
 * identifiers, and decides which store's identifiers the game uses. Each Iapid_ property calls
 * getPlatformCode on every read and maps its result to the matching ios_, gp_ or amazon_ field.
 * Purchase handling compares incoming product ids against these properties, so only the ids of the
 * store that getPlatformCode names are recognised.
 */
using UnityEngine;
using DG.Tweening;

public class AppConfigs  {

	public const string Privacy_Url = "http://www.ellanix.example/privacy-policy/";//App Based Privacy

	public const string Video_NotAvailable = " Sorry! There is no video clip available.";
	public const string Net_NotAvailable = "Sorry! There is problem with internet connection, please try it later.";
	/// <summary>
	/// Shown when an ad unlock is tried without a network, and when an interstitial ad reports
	/// failure.
	/// </summary>
	public const string Net_NotAvailable2 = "Unlocking requires an internet connection yet it seems like you are not connected to the internet. Please check your settings or try again later.";
	public const string Coins_NotEnough = "Sorry, you don't have enough coins!Keep playing to earn more coins.";
	public const string GoMap_tips = "Are you sure you want to return to the map?";
	public const string SkipLevel_tips = "You have not used all of the tools! Are you sure you want to skip current level? ";
	public const string UnlockDayByVideo = "You didn't finish the previous level.Do you want to watch the video to unlock this level?";

	/// <summary>
	/// Values start at zero in declaration order, and the Iapid_ properties branch on them.
	/// </summary>
	public enum PlatFormType
	{
		Unity_IOS = 0,
		Unity_GOOGLEPLAY,
		Unity_AMAZON,
	}

	/// <summary>
	/// Returns Unity_GOOGLEPLAY in the editor and on every other platform alike. As a result, every
	/// Iapid_ property currently resolves to a gp_ identifier.
	/// </summary>
	public static PlatFormType getPlatformCode()
	{
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) 
		{
			return PlatFormType.Unity_GOOGLEPLAY;
		}

		return PlatFormType.Unity_GOOGLEPLAY;
	}

	/// <summary>
	/// These identifiers are public static and writable, so assigning one at runtime changes what
	/// the matching Iapid_ property returns on its next read.
	/// </summary>
	public static string ios_full_version = "com.ixdato.schoollunchmaker.unlockall";
	public static string ios_all_food = "com.ixdato.schoollunchmaker.food";
	public static string ios_all_decoration = "com.ixdato.schoollunchmaker.decorations";
	public static string ios_no_ads = "com.ixdato.schoollunchmaker.noads";


	public static string gp_full_version = "com.welvato.school_lunch_maker.unlockall";
	public static string gp_all_food = "com.welvato.school_lunch_maker.food";
	public static string gp_all_decoration = "com.welvato.school_lunch_maker.decorations";
	public static string gp_no_ads = "com.welvato.school_lunch_maker.noads";

	public static string amazon_full_version = "com.welvato.school_lunchmaker.unlockall";
	public static string amazon_all_food = "com.welvato.school_lunchmaker.food";
	public static string amazon_all_decoration = "com.welvato.school_lunchmaker.deocrations";
	public static string amazon_no_ads = "com.welvato.school_lunchmaker.noads";


	/// <summary>
	/// Reaches the final iOS fallback only for a value outside the three enum members. For example,
	/// Unity_AMAZON gives amazon_all_food, while (PlatFormType)5 gives ios_all_food.
	/// </summary>
	public static string Iapid_food {get{


			PlatFormType type = getPlatformCode();
			if (type == PlatFormType.Unity_IOS) {
				return ios_all_food;
			} else if (type == PlatFormType.Unity_GOOGLEPLAY) {
				return gp_all_food;
			}else if (type == PlatFormType.Unity_AMAZON) {
				return amazon_all_food;
			}
			return ios_all_food;
		}

	}

	/// <summary>
	/// Uses the same store mapping and iOS fallback as Iapid_food.
	/// </summary>
	public static  string Iapid_decoration {get{

			PlatFormType type = getPlatformCode();
			if (type == PlatFormType.Unity_IOS) {
				return ios_all_decoration;
			} else if (type == PlatFormType.Unity_GOOGLEPLAY) {
				return gp_all_decoration;
			}else if (type == PlatFormType.Unity_AMAZON) {
				return amazon_all_decoration;
			}

			return ios_all_decoration;
		}
	}

	/// <summary>
	/// Purchase results are matched against this with ordinary string equality, so the store's
	/// product id must match it exactly, case included.
	/// </summary>
	public static string Iapid_ads { get{
			PlatFormType type = getPlatformCode();
			if (type == PlatFormType.Unity_IOS) {
				return ios_no_ads;
			} else if (type == PlatFormType.Unity_GOOGLEPLAY) {
				return gp_no_ads;
			}else if (type == PlatFormType.Unity_AMAZON) {
				return amazon_no_ads;
			}
			return ios_no_ads;
		}
	}

	/// <summary>
	/// Uses the same store mapping as Iapid_food; a purchase of this id also switches off ads.
	/// </summary>
	public static string Iapid_unlockall { get{

			PlatFormType type = getPlatformCode();
			if (type == PlatFormType.Unity_IOS) {
				return ios_full_version;
			} else if (type == PlatFormType.Unity_GOOGLEPLAY) {
				return gp_full_version;
			}else if (type == PlatFormType.Unity_AMAZON) {
				return amazon_full_version;
			}
			return ios_full_version;
		}
	}
}
