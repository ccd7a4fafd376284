/*
 * Starts store purchases and restores for four products and applies their results to the unlock
 * state. In the editor, each Buy method skips the store and feeds the product id straight into
 * OnRestoreQuerySuccess, which grants it as if it had been restored; on a device it asks
 * PluginManager to buy. While enabled, the controller subscribes its handlers to PluginManager's
 * purchase events. Successful purchases and restores go through CheckIapId, which matches the id
 * against AppConfigs, records the unlock in UnlockManager and broadcasts a Messenger event that
 * enabled LockIcons react to.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchaseController : SoundView {

	public void BuyDecoration()
	{
		Debug.LogError ("======BuyDecoration==="); 
		Debug.LogError ("======platform==="+Application.platform);
		// The editor path shows the restore confirmation dialog rather than the purchase
		// thank-you, because it reuses the restore handler.
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) 
		{
			string[] iapIds = { AppConfigs.Iapid_decoration};
			OnRestoreQuerySuccess (iapIds);
			OnClickClose ();
			return;

		}
		PluginManager.Instance.PurchaseById (AppConfigs.Iapid_decoration, SkuType.Managed);
	}


	public void BuyAds()
	{
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) 
		{
			string[] iapIds = { AppConfigs.Iapid_ads};
			OnRestoreQuerySuccess (iapIds);
			OnClickClose ();
			return;

		}
		PluginManager.Instance.PurchaseById (AppConfigs.Iapid_ads, SkuType.Managed);
	}

	public void BuyFoods()
	{
		Debug.LogError ("======BuyFoods==="); 
		Debug.LogError ("======platform==="+Application.platform);
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
			Debug.LogError ("======Iapid_food==="+AppConfigs.Iapid_food);

			string[] iapIds = { AppConfigs.Iapid_food};
			OnRestoreQuerySuccess (iapIds);
			OnClickClose ();
			return;
		}
		PluginManager.Instance.PurchaseById (AppConfigs.Iapid_food, SkuType.Managed);
	}
		

	public void BuyAll()
	{
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
			string[] iapIds = { AppConfigs.Iapid_unlockall};
			OnRestoreQuerySuccess (iapIds);
			OnClickClose ();
			return;
		}
		PluginManager.Instance.PurchaseById (AppConfigs.Iapid_unlockall, SkuType.Managed);
	}

	public void Restore()
	{
		PluginManager.Instance.RestoreAllPurchases ();
	}

	/// <summary>
	/// Handlers are added here and removed in OnDisable in matching pairs, so a disabled controller
	/// applies no store results.
	/// </summary>
	void OnEnable()
	{
		PluginManager.Instance.OnPurchaseSuccessEvent += OnPurchaseSuccess;
		PluginManager.Instance.OnRestoreQuerySuccessEvent += OnRestoreQuerySuccess;
		PluginManager.Instance.OnRestoreSuccessEvent += OnRestoreSuccess;
		PluginManager.Instance.OnStartIapEvent += OnProductRequestBegin;
		PluginManager.Instance.OnEndIapEvent += OnProductRequestEnd;
		PluginManager.Instance.OnPurchaseFailedEvent += OnPurchaseFailed;
		PluginManager.Instance.OnPurchaseCancelledEvent += OnPurchaseCancelled;
		PluginManager.Instance.OnRestoreFailedEvent += OnRestoreFailed;
		PluginManager.Instance.OnRestoreCancelledEvent += OnRestoreCancelled;
		PluginManager.Instance.OnNoRestoreEvent += OnNoRestore;
		PluginManager.Instance.OnProductsNotReadyEvent += OnProductsNotReady;
	}

	void OnDisable()
	{
		PluginManager.Instance.OnPurchaseSuccessEvent -= OnPurchaseSuccess;
		PluginManager.Instance.OnRestoreQuerySuccessEvent -= OnRestoreQuerySuccess;
		PluginManager.Instance.OnRestoreSuccessEvent -= OnRestoreSuccess;
		PluginManager.Instance.OnStartIapEvent -= OnProductRequestBegin;
		PluginManager.Instance.OnEndIapEvent -= OnProductRequestEnd;
		PluginManager.Instance.OnPurchaseFailedEvent -= OnPurchaseFailed;
		PluginManager.Instance.OnPurchaseCancelledEvent -= OnPurchaseCancelled;
		PluginManager.Instance.OnRestoreFailedEvent -= OnRestoreFailed;
		PluginManager.Instance.OnRestoreCancelledEvent -= OnRestoreCancelled;
		PluginManager.Instance.OnNoRestoreEvent -= OnNoRestore;
		PluginManager.Instance.OnProductsNotReadyEvent -= OnProductsNotReady;
	}

	/// <summary>
	/// Grants the product first, then thanks the buyer, closes the view and plays the unlock sound.
	/// </summary>
	void OnPurchaseSuccess(string iapId)
	{
		//购买成功
		CheckIapId (iapId);
		string message = string.Format ("Thank you for your purchase.");
		PluginManager.Instance.internalSDk.popAlertDialog (message);
		OnClickClose ();
		AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_Unlock,1,0.2f);
	}

	void OnPurchaseFailed(string iapId)
	{
		// Reachability only chooses the message; a failure while offline and any other failure
		// both leave state unchanged.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			PluginManager.Instance.internalSDk.popAlertDialog ("Please connect to internet and try again!");
		} else {
			PluginManager.Instance.internalSDk.popAlertDialog ("Purchase failed.");
		}
	}

	void OnPurchaseCancelled(string iapId)
	{
		PluginManager.Instance.internalSDk.popAlertDialog ("Your purchase was canceled. No purchase was made and your account was not charged.");
	}

	void OnRestoreFailed(string iapId)
	{
		PluginManager.Instance.internalSDk.popAlertDialog ("We have detected a problem restoring your purchases. No purchases were restored. Please check your device settings and storage and try again later..");
	}

	/// <summary>
	/// A null or empty array means there is nothing to restore. Each id is granted in turn. An id
	/// that matches no product is ignored by CheckIapId but still leads to the restored message;
	/// for example, [food id, unknown id] grants food and reports success.
	/// </summary>
	void OnRestoreQuerySuccess(string[] iapIds)
	{
		Debug.LogError ("======OnRestoreQuerySuccess==="+iapIds); 
		if (iapIds != null && iapIds.Length > 0)
			Debug.LogError ("======OnRestoreQuerySuccess==="+iapIds[0]); 
		if (iapIds != null && iapIds.Length > 0) {
			for (int i = 0; i < iapIds.Length; i++) {
				string iapId = iapIds[i];
				CheckIapId (iapId);
			}

			PluginManager.Instance.internalSDk.popAlertDialog ("Your content has been restored!");
		} else {
			PluginManager.Instance.internalSDk.popAlertDialog ("No purchase record has been found.");
		}
	}

	void OnRestoreSuccess(string iapId)
	{
	}

	void OnRestoreCancelled(string iapId)
	{
		PluginManager.Instance.internalSDk.popAlertDialog ("Sorry, restore transaction failed !");
	}

	void OnNoRestore()
	{
		PluginManager.Instance.internalSDk.popAlertDialog ("Sorry! It looks like you haven't purchased anything yet.");
	}

	void OnProductRequestBegin()
	{
		//屏蔽界面
		BlockLayer.Show();
	}

	void OnProductRequestEnd()
	{
		//撤销屏蔽
		BlockLayer.Remove (2);
	}

	void OnProductsNotReady()
	{
		PluginManager.Instance.internalSDk.popAlertDialog ("Purchase not ready.");
	}


	/// <summary>
	/// The AppConfigs properties are resolved again through getPlatformCode at each comparison, and
	/// an id that matches none does nothing. LockIcon compares the payloads 1 and 2 with its
	/// unlockContent, and it ignores the payload of the unlock-all event.
	/// </summary>
	void CheckIapId(string iapId)
	{
		Debug.LogError ("======CheckIapId==="+iapId); 
		if (iapId == AppConfigs.Iapid_decoration) {

			UnlockManager.instance.setDecorationUnlocked (true);
			Messenger.DispatchEvent ("event_unlock_decoration", 1);
			
		} else if (iapId == AppConfigs.Iapid_food) {

			UnlockManager.instance.setFoodUnlocked (true);
			Messenger.DispatchEvent ("event_unlock_food", 2);
			
		} else if (iapId == AppConfigs.Iapid_unlockall) {

			// Unlocking everything also removes ads, the same as buying the ads product.
			PluginManager.Instance.IsAdRemovedByIAP = true;
			UnlockManager.instance.setAllUnlocked (true);
			Messenger.DispatchEvent ("event_unlock_all", 0);
		} else if (iapId == AppConfigs.Iapid_ads) {
			PluginManager.Instance.IsAdRemovedByIAP = true;
			UnlockManager.instance.setAdsUnlocked (true);
			Messenger.DispatchEvent ("event_unlock_ads", 0);
		}
	}

	/// <summary>
	/// Empty and virtual. It is called after each editor grant and after each successful purchase,
	/// so an override can close the view there.
	/// </summary>
	protected virtual void OnClickClose()
	{

	}
}
