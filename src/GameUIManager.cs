/*
 * Wires the named child buttons of this object to one click handler and carries out the home
 * screen's actions: starting play, opening the shop, rating, the privacy page, and returning home
 * or to the map. Start looks up each listed name with GetButton and subscribes OnClickCallback
 * through EventTriggerListener; names with no matching child are skipped. Each click must pass two
 * gates, m_btnEnable and a half-second debounce. It then goes to the onClick delegate, plays the
 * click sound and runs the action for that name. ShowButton and ShowUILayer reveal or hide
 * buttons, animating them through UIEffect when the button has one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class GameUIManager : MonoBehaviour
{
	public const string sHomeStart = "Btn_Start";
	public const string sHomeShop = "Btn_Shop";
	public const string sHomeRate = "Btn_Rateus";
	public const string sHomePolicy = "Btn_Policy";
	public const string sNext = "Btn_Next";
	public const string sBack = "Btn_Back";
	public const string sReset = "Btn_Reset";
	public const string sHome = "Btn_Home";
	public const string sPhoto = "Btn_Photo";
	public const string sShareHome = "Btn_Share_Home";

	public const string sEatAgain = "Btn_EatAgain";
	public const string sDrinkAgain = "Btn_DrinkAgain";

	public const string sMore = "MoreGameButton";

	/// <summary>
	/// Invoked with the clicked button before the built-in switch runs. Subscribers therefore see
	/// every click that passes the gates, including names the switch does nothing for.
	/// </summary>
	public System.Action<GameObject> onClick;

	/// <summary>
	/// Master gate for all buttons. Pressing Start sets it false, and nothing in this class sets it
	/// true again.
	/// </summary>
	public bool m_btnEnable = true;

	/// <summary>
	/// Chooses where the Home button leads: true loads ChooseScene, false loads HomeScene.
	/// </summary>
	public bool m_btnHomeMap = true;

	public enum GameUIType
	{
		HomeUI,
		NormalUI,
		ShareUI
	}

	/// <summary>
	/// Debounce flag, true for 0.5 s after an accepted click.
	/// </summary>
	bool m_btnClick = false;

	/// <summary>
	/// Only names in this list get a listener.
	/// </summary>
	void Start()
	{
		List<string> btnNames = new List<string> ();
		btnNames.Add (sHomeStart);
		btnNames.Add (sHomeShop);
		btnNames.Add (sHomeRate);
		btnNames.Add (sHomePolicy);
		btnNames.Add (sNext);
		btnNames.Add (sBack);
		btnNames.Add (sReset);
		btnNames.Add (sHome);
		btnNames.Add (sPhoto);
		btnNames.Add (sShareHome);
		btnNames.Add (sEatAgain);
		btnNames.Add (sDrinkAgain);
		btnNames.Add (sMore);

		foreach (var item in btnNames)
		{
			var btn = GetButton (item);

			if (btn) 
			{
			
				EventTriggerListener.Get (btn).OnClick += OnClickCallback;
			}
		}
	}

	void Update()
	{
	
	}

	void OnClickCallback(GameObject go, PointerEventData eventData)
	{

		if (!m_btnEnable) {
			return;
		}

		if (m_btnClick) {
			return;
		}
		// Two clicks 0.2 s apart: the first sets the flag and schedules its reset at 0.5 s, and
		// the second returns at the check above.
		m_btnClick = true;
		DOTween.Sequence ().AppendInterval (0.5f).AppendCallback (() => {
			m_btnClick = false;
		});
		if (onClick != null) 
		{
			Debug.Log ("=============" + go.name);

			onClick.Invoke (go);
		}

		AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_click_button,0,1);

		switch (go.name) 
		{
		case sHomeStart:
			// Turning the gate off means no button of this manager reacts while the ad and the
			// scene change are running.
			m_btnEnable = false;
			// The Win particle prefab is parented to the button with worldPositionStays false,
			// then reset to unit scale and zero local position. It therefore plays centred on the
			// button, in the UI sorting layer at order 5.
			GameObject winEffect = GameObject.Instantiate (Resources.Load ("Prefab/Win") as GameObject);
			winEffect.transform.SetParent (go.transform, false);
			winEffect.GetComponent<Particle2DSystem> ().sortingLayerName = "UI";
			winEffect.GetComponent<Particle2DSystem> ().sortingOrder = 5;
			winEffect.GetComponent<Particle2DSystem> ().Play ();
			winEffect.GetComponent<Particle2DSystem> ().transform.localScale = Vector3.one;
			winEffect.GetComponent<Particle2DSystem> ().transform.localPosition = Vector3.zero;

			// The scene switch happens inside the ad callback, so ChooseScene loads only once
			// ShowVideoCross invokes it.
			MySceneManager.Instance.ShowVideoCross ("open_ads_showed", (AdType adType) => {
				MySceneManager.Instance.removeAdsAction ();
				MySceneManager.Instance.RegisterNewAdsResumeLogic("mainapp_resume_ads_showed");
				MySceneManager.Instance.ReplaceScene ("ChooseScene", 0, false);
			});
			MySceneManager.Instance.sendEventWithParams("lets_start",null);
			break;
		case sHomeShop:
			GameObject shopLayer = GameObject.Instantiate (Resources.Load ("Prefab/ShopLayer") as GameObject);
			// The shop is placed beside this manager under the same parent, not inside it.
			shopLayer.transform.SetParent (transform.parent, false);
			break;
		case sHomeRate:
			RateUsPopUp.CreateAlert ();
			break;
		case sHomePolicy:
			Application.OpenURL ("https://www.welvato.example/privacy/");
			break;
		case sNext:
			break;
		case sBack:
			break;
		case sReset:
			break;
		case sHome:
			if (m_btnHomeMap) {
				MySceneManager.Instance.ReplaceScene ("ChooseScene", 0.3f, false);
			} 
			else 
			{
				MySceneManager.Instance.ReplaceScene ("HomeScene", 0.3f, false);
			}
			break;
		case sPhoto:
			break;
		case sShareHome:
			break;
		case sEatAgain:
			break;
		case sMore:
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Expects name to match an existing child, because the result of GetButton is passed on
	/// without a null check.
	/// </summary>
	public void SetButtonTouchEnable(string name,bool enable = true)
	{
		GameObject btn = GetButton (name);
		EventTriggerListener.Get (btn).enabled = enable;
	}

	public GameObject GetButton(string name)
	{
		// Transform.Find matches direct children by name, or follows a slash-separated path, so a
		// deeper button needs a path such as "Panel/Btn_Start".
		Transform tempTrans = this.transform.Find (name);
		if (tempTrans != null) {
			return tempTrans.gameObject;
		}
		return null;
	}

	public void ShowButton(string name,bool show = true)
	{
		GameObject btnObj = GetButton (name);

		if (btnObj) {
			UIEffect uiEffect = btnObj.GetComponent<UIEffect> ();
			if (uiEffect) 
			{
				if (show) {
					// A hide still sliding out must not switch the button off when it ends.
					DOTween.Kill (btnObj.transform);
					btnObj.SetActive (show);
					uiEffect.delayShow (0.3f);
				} else {
					uiEffect.disAppear (true);
					// The handler removes itself, so hides do not stack handlers.
					System.Action hide = null;
					hide = () => 
					{
						uiEffect.OnDisAppearEnd -= hide;
						btnObj.SetActive (show);
					};
					uiEffect.OnDisAppearEnd += hide;
				}



			} 
			else 
			{
				btnObj.SetActive (show);
			}

			// Touch is switched at once on both paths, so a hiding button stops taking clicks
			// while it is still sliding out.
			EventTriggerListener.Get (btnObj).enabled = show;
		}
	
	}

	/// <summary>
	/// Only HomeUI reveals anything; the other two cases leave the buttons as they are.
	/// </summary>
	public void ShowUILayer(GameUIType type)
	{
		switch (type) 
		{
		case GameUIType.HomeUI:
			ShowButton (sHomeRate);
			ShowButton (sHomePolicy);
			ShowButton (sHomeStart);
			break;
		case GameUIType.NormalUI:
			break;
		case GameUIType.ShareUI:
			break;
		}
	}
}
