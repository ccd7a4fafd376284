/*
 * Runs the launch screen: it sets the frame rate and touch mode, fills UnlockManager's purchase
 * ids and restores audio settings, then waits for the network-check callback. That callback fills
 * the progress bar to 80 and schedules Next for ten seconds later. Next loads HomeScene with
 * activation held back while the bar climbs from 80 to 100. The bar's state lives in
 * currentProgress and targetProgress, which both progress coroutines share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LaunchPageManager : MonoBehaviour {
	public Slider _progress;

	private int currentProgress;
	private int targetProgress;

	[Header("ios iap id")]
	public string ios_full_version = string.Empty;
	public string ios_all_content = string.Empty;
	public string ios_all_level = string.Empty;
	public string ios_no_ads = string.Empty;

	[Header("google play iap id")]
	public string gp_full_version = string.Empty;
	public string gp_all_content = string.Empty;
	public string gp_all_level = string.Empty;
	public string gp_no_ads = string.Empty;

	[Header("amazon iap id")]
	public string amazon_full_version = string.Empty;
	public string amazon_all_content = string.Empty;
	public string amazon_all_level = string.Empty;
	public string amazon_no_ads = string.Empty;

	[Header("Other")]
	[Range(0.1f, 1.0f)]
	public float bgVolume = 1.0f;

	 IEnumerator Start () {
		Application.targetFrameRate = 60;
		Input.multiTouchEnabled = false;

		// Init runs with the iOS ids; on Android the Google Play ids overwrite them afterwards.
		UnlockManager.full_version = ios_full_version.Trim();
		UnlockManager.all_content = ios_all_content.Trim();
		UnlockManager.all_level = ios_all_level.Trim();
		UnlockManager.no_ads = ios_no_ads.Trim();
		UnlockManager.instance.Init();
		if (Application.platform == RuntimePlatform.Android) {
		UnlockManager.full_version = gp_full_version.Trim();
		UnlockManager.all_content = gp_all_content.Trim();
		UnlockManager.all_level = gp_all_level.Trim();
		UnlockManager.no_ads = gp_no_ads.Trim();
		}

		yield return new WaitForSeconds (0.12f);

		// The setting is stored as an int, so the listener volume is full (1, the default) or
		// muted (0) unless another value was saved.
		AudioListener.volume = PlayerPrefs.GetInt ("audio", 1);
		AudioManager.Instance.bgMusicVolume = bgVolume;

        PluginManager.Instance.AddNetworkCheckCallBack((string msg) =>
        {
			StartCoroutine(UpdateProgressPart1());

			// Ten seconds is longer than the roughly eight seconds that part one needs to reach 80
			// at one step per 0.1 s.
			Invoke("Next", 10);

			Debug.Log("=============launch========");
        });
	}

	void Next () {
		StartCoroutine(Load());
	}

	/// <summary>
	/// Raises currentProgress by one each frame until it meets targetProgress. It does nothing
	/// without a slider, or when current is already at or above the target.
	/// </summary>
	IEnumerator<WaitForEndOfFrame> UpdateProgress() {
		if (_progress != null) {
			while (currentProgress < targetProgress) {
				currentProgress += 1;
				_progress.value = currentProgress /100.0f;
				yield return new WaitForEndOfFrame ();
			}
		}
	}

	IEnumerator UpdateProgressPart1() {
		if (_progress != null)
		{
			while (currentProgress < 80)
			{
				currentProgress += 1;
				_progress.value = currentProgress /100.0f;
				yield return new WaitForSeconds(0.1f);
			}
		}
	}

	IEnumerator Load () {
		AsyncOperation async = SceneManager.LoadSceneAsync("HomeScene", LoadSceneMode.Single);
		async.allowSceneActivation = false;

		// Unity reports progress only up to 0.9 while activation is held back, so the loop stops
		// there; at 0.45 the target is 89.
		while (async.progress < 0.9f) {
			// Maps load progress 0 to 1 onto the bar's last part, 80 to 100.
			targetProgress = (int)(async.progress * 20 +80);
			yield return UpdateProgress();
		}

		targetProgress = 100;
		yield return UpdateProgress ();
		// Activation is allowed only after the bar has reached 100.
		async.allowSceneActivation = true;

		MySceneManager.Instance.ChangeSceneName ("HomeScene");
	}
}
