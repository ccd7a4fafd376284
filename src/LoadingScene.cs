/*
 * Runs a persistent loading panel. Start cycles dots under points; ShowLoading fades the group in
 * after delay and fires OnLoadStart; LoadScene loads nextScene and unloads unused assets;
 * RemoveLoading fades the panel out and destroys it. With isAutoLoad set, each step starts the
 * next one; otherwise the caller runs LoadScene and RemoveLoading itself.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.SceneManagement;
using System;

public class LoadingScene : MonoBehaviour {

	public CanvasGroup group;
	public float tweenTime = 0.5f;
	public float delay;
	public string nextScene;
	public bool isAutoLoad;
	public bool IsShowLoading = true;
	public Transform points;

	private AsyncOperation m_ao = null;
	/// <summary>
	/// Starts above 3, so the first pass of showPoints hides all the dots before turning them on.
	/// </summary>
	private int childIndex = 4;

    public event Action OnLoading;
    public event Action OnLoadStart;
    public event Action OnLoadEnd;
    public event Action OnRemoved;

    public AsyncOperation asyncOperation {
        get {
            return m_ao;
        }
    }

	void Awake()
	{
        DontDestroyOnLoad(gameObject);
	}

	void Start () 
	{
		StartCoroutine (showPoints ());

	}

	IEnumerator showPoints()
	{
		while (true) {

			// Needs four children under points: indices 0 to 3 turn on one per 0.1 s, then all of
			// them hide, making a 0.5 s cycle.
			if (childIndex > 3) {
				foreach (Transform _loadingPoint in points) {
					_loadingPoint.gameObject.SetActive(false);
				}
				childIndex = 0;
			} else {
				points.GetChild (childIndex).gameObject.SetActive (true);
				childIndex++;
			}
		
			yield return new WaitForSeconds (0.1f);
		}
	}

	public IEnumerator ShowLoading()
	{
		group.alpha = 0;
		yield return new WaitForSeconds (delay);

		if (IsShowLoading)
			yield return group.DOFade (1, tweenTime).WaitForCompletion ();

        if (OnLoadStart != null) {
            OnLoadStart();
        }

		if (isAutoLoad) {
			StartCoroutine (LoadScene ());
		}
	}

	public IEnumerator LoadScene()
	{
		if (OnLoading != null) {
			OnLoading ();
		}

		m_ao = SceneManager.LoadSceneAsync(nextScene);

		while(!m_ao.isDone) {
			yield return 0;
		}

		m_ao = null;
		

		Resources.UnloadUnusedAssets ();

		if (OnLoadEnd != null) {
			OnLoadEnd ();
		}

		if (isAutoLoad) {
			StartCoroutine (RemoveLoading ());
		}
	}

	public IEnumerator RemoveLoading()
	{
		yield return group.DOFade (0, tweenTime).SetDelay(0.2f).WaitForCompletion();
		doRemoveLoading ();
	}

	public void doRemoveLoading () {
		Destroy (gameObject);
		
		if (OnRemoved != null) {
			OnRemoved ();
		}
	}

	void Update () {
		if(m_ao != null)
		{
			print("Loading scene ..." + m_ao.progress);
			return;
		}

		// When no load is running, a panel that has a nextScene is destroyed once the plugin
		// reports isIap.
		if (!string.IsNullOrEmpty (nextScene) && PluginManager.Instance.isIap) {
			Destroy(gameObject);
		}
	}
}
