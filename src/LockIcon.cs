/*
 * Marks one item as locked and turns a tap on it into the unlock flow chosen by unlockType: a
 * reward-ad popup, an interstitial ad or a mini shop. Start asks UnlockManager whether the item is
 * still locked and destroys this object if it is not. Otherwise Start draws a lock image when
 * isLocked is already set. Each completed unlock ends in SetUnlocked, which saves the unlock,
 * removes the lock image and raises UnlockedAction. While enabled, the icon also listens on the
 * Messenger for the unlock events that purchase handling dispatches, so a bought bundle clears
 * matching icons that are on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LockIcon : MonoBehaviour
{
	[Header("Unlock Settting")]
	public string id;
	public Sprite lockSprite;
	public UnlockManager.UnLockType unlockType;
	public UnlockManager.UnLockTime unlockTime;
	public UnlockManager.UnlockContent unlockContent;
	public Vector2 lockImgPos;
	protected GameObject m_lockImg;
	public bool isLocked = false;
	public float lockImgScale = 1f;
	public int unlockCoins = 200;

	public event System.Action<LockIcon> UnlockedAction;

	public GameObject lockImg
	{
		get {
			return m_lockImg;
		}
		set {
			m_lockImg = value;
		}
	}

	/// <summary>
	/// Listeners are added on enable and removed on disable, so a disabled or destroyed icon is no
	/// longer called by the Messenger.
	/// </summary>
	void OnEnable()
	{
		Messenger.AddListener<int>("event_unlock_decoration", UnlockDecoration);
		Messenger.AddListener<int>("event_unlock_food", UnlockFood);
		Messenger.AddListener<int>("event_unlock_all", UnlockAll);
	}

	void OnDisable()
	{
		Messenger.RemoveListener<int>("event_unlock_decoration", UnlockDecoration);
		Messenger.RemoveListener<int>("event_unlock_food", UnlockFood);
		Messenger.RemoveListener<int>("event_unlock_all", UnlockAll);
	}

	void Start()
	{
	
		// An icon that is still locked but has isLocked false stays without an image until someone
		// calls SetLocked, as RewardManager does after configuring it.
		if (UnlockManager.instance.Islocked(unlockContent, unlockType, unlockTime, id)) {
			if (isLocked) {
				SetLocked ();
			}

		} else {
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// Returns true as soon as a branch for unlockType runs, not when the unlock completes;
	/// completion arrives later through callbacks. Returns false when the icon is not locked or
	/// unlockType matches no branch.
	/// </summary>
	public bool Requeset()
	{
		if (isLocked) {

			if (unlockType == UnlockManager.UnLockType.UnLockCoin) {
				clickUnlockByCoin ();
				return true;
			} else if (unlockType == UnlockManager.UnLockType.UnLockVideo) {
				unlockByVideo ();
				return true;
			} else if (unlockType == UnlockManager.UnLockType.UnLockInterstitial) {
				unlockByInterstitial ();
				return true;
			} else if (unlockType == UnlockManager.UnLockType.UnLockIap) {
				unlockByIap ();
				return true;
			} else if (unlockType == UnlockManager.UnLockType.UnLockMiniShop) {
				MiniShopPop ();
				return true;
			}
		}
		return false;
	}

	void MiniShopPop()
	{
		RectTransform miniShop = Resources.Load<RectTransform> ("Prefab/MiniShopLayer");
		if (miniShop) {

			// Looks for a root object named Canvas in the scene at the end of SceneManager's list
			// first, then in any active object with that name.
			int sceneCount = SceneManager.sceneCount;
			Scene scene = SceneManager.GetSceneAt (sceneCount-1);
			GameObject canvasObj = null;
			foreach (var obj in scene.GetRootGameObjects()) {
				if (obj.name == "Canvas") {
					canvasObj = obj;
					break;
				}
			}

			if (canvasObj == null) {
				canvasObj = GameObject.Find ("Canvas");
			}

			Transform miniShopRoot = GameObject.Instantiate (miniShop);
			miniShopRoot.SetParent (canvasObj.transform, false);
			MiniShopLayer miniShopLayer = miniShopRoot.GetComponent<MiniShopLayer> ();
			miniShopLayer.unlockAction += unlockCallBack;
			// True only for decoration content; this tells the shop which bundle to offer.
			miniShopLayer.IsDec = unlockContent==UnlockManager.UnlockContent.UnlockDecoration?true:false;
		}
	}



	void unlockCallBack(bool success)
	{
		GameObject goodEffect = GameObject.Instantiate (Resources.Load<GameObject> ("Prefab/Good"));
		// Requires a root object named GameLayer. The effect is moved to this icon's world
		// position after it is parented.
		goodEffect.transform.SetParent (GameObject.Find("/GameLayer").transform, false);
		goodEffect.transform.position = transform.position;
		AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_bling,0,1);
		SetUnlocked ();
	}

	void clickUnlockByCoin()
	{
	}

	void unlockByCoin()
	{
	}

	void showCoinsNotEnough(int coins)
	{
	}

	void unlockByVideo()
	{
		Debug.Log ("unlock by video---------->");
		// The network check comes before the prefab is loaded, so no popup appears while offline.
		if (!PluginManager.netAvailable) {
			PluginManager.Instance.internalSDk.popAlertDialog (AppConfigs.Net_NotAvailable2);
			return;
		}

		RectTransform rewardAds = Resources.Load<RectTransform> ("Prefab/RewardAds");
		if (rewardAds) {

		
			Transform rewardAdsRoot = GameObject.Instantiate (rewardAds);
			RewardAds reward = rewardAdsRoot.GetComponent<RewardAds> ();
			// The reward handler is attached before the popup is shown, and it ignores skipped
			// views.
			reward.OnReward += OnAdsRewardHandler;
			rewardAdsRoot.SetParent (GameObject.Find ("/Canvas").transform, false);
		}

	}

	void unlockByInterstitial()
	{
		Debug.Log ("unlock by Interstitial---------->");

		// In the editor the ad is skipped: the unlock runs at once and this icon object is
		// destroyed.
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) 
		{
			AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_Unlock, 1, 0.1f);
			unlockCallBack (true);
			Destroy (gameObject);
			return;
		}

		if (!PluginManager.netAvailable) {
			PluginManager.Instance.internalSDk.popAlertDialog (AppConfigs.Net_NotAvailable2);
			return;
		}

		RectTransform interstitialAds = Resources.Load<RectTransform> ("Prefab/InterstitialAds");
		if (interstitialAds) {


			Transform interstitialAdsRoot = GameObject.Instantiate (interstitialAds);
			InterstitialAds interstitial = interstitialAdsRoot.GetComponent<InterstitialAds> ();
			interstitial.OnReward += OnAdsRewardHandler;
			// On failure only an alert is shown, and the item stays locked.
			interstitial.OnFailed += OnAdsFailedHandler;
			interstitialAdsRoot.SetParent (GameObject.Find ("/Canvas").transform, false);
		}

	}

	void unlockByIap()
	{
		Debug.Log ("unlock by iap---------->");
	}

	void OnAdsRewardHandler(string itemName, int amount, bool isSkipped)
	{

		// Only a completed view unlocks; when isSkipped is true, the lock stays in place.
		if (!isSkipped) {
			SetUnlocked ();
			AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_Unlock,0,1);
		}

	}

	void OnAdsFailedHandler(AdType adType)
	{
		if (adType == AdType.AdTypeInterstitialAds) {
			PluginManager.Instance.internalSDk.popAlertDialog (AppConfigs.Net_NotAvailable2);

		}
	}



	public  void UnlockDecoration(int type)
	{
		Debug.Log ("==========UnlockDecoration====="+type);
		Debug.Log ("==========unlockType====="+unlockType);
		// Compares the int payload with unlockContent's numeric value. Purchase handling sends 1
		// for decoration and 2 for food, so each event unlocks icons whose content value equals
		// that number.
		if (type == (int) unlockContent) {
			SetUnlocked ();
		}



	}

	public void UnlockFood(int type)
	{
		if (type == (int)unlockContent) {
			SetUnlocked ();
		}
	}

	public void UnlockAll(int type)
	{
		// Ignores the payload: any event_unlock_all clears every enabled icon.
		SetUnlocked ();
	}

	public void SetUnlocked()
	{
		// Has no guard for an icon that is already unlocked, so a repeated event saves again and
		// raises UnlockedAction again.
		UnlockManager.instance.SaveToolUnlock (unlockType, unlockTime, id);
		if (m_lockImg) {
			Destroy (m_lockImg.gameObject);
			m_lockImg = null;
		}

		isLocked = false;
        
		if (UnlockedAction != null) {
			UnlockedAction (this);
		}
	}

	public void SetLocked()
	{
		isLocked = true;
		// Creates the image only once, so a second call keeps the existing one. Without a
		// lockSprite, only the flag is set.
		if (m_lockImg == null && lockSprite!=null) {
			var lockIcon = new GameObject ("lockImg");
			m_lockImg = lockIcon;

			// Uses a UI Image when the parent has a RectTransform, and otherwise a SpriteRenderer
			// on the UI layer. transform.parent must not be null.
			if (transform.parent.GetComponent<RectTransform> () != null) {
				var image = lockIcon.AddComponent<Image> ();
				image.raycastTarget = false;
				image.sprite = lockSprite;
				image.rectTransform.SetParent (transform, false);
				image.transform.localPosition = lockImgPos;
				image.transform.localScale = Vector3.one * lockImgScale;
				image.SetNativeSize ();
			} else {
				SpriteRenderer sp = lockIcon.AddComponent<SpriteRenderer>();
				sp.sprite = lockSprite;
				sp.transform.SetParent(transform,false);
				sp.transform.localPosition = lockImgPos;
				sp.transform.localScale = Vector3.one * lockImgScale;
				sp.sortingLayerName = "UI";
				lockIcon.layer = LayerMask.NameToLayer("UI");
			}


		}



	}

}
