/*
 * Provides a single persistent loading overlay, built from the Prefab/Loading2 resource through
 * Instance or Create and kept in the static current. On start it positions itself against the main
 * camera, plays three loading sounds, schedules decoration music two seconds in, waits delay and
 * fires OnLoadStart. If nextScene is set and auto-go is on, it loads LoadingPage, waits for any
 * animation and nextDelay, then loads nextScene, firing OnLoading and OnLoadEnd. Remove fades the
 * block in, destroys content, fades the block out, clears current, fires OnRemoved and destroys
 * the overlay.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class Loading : MonoBehaviour {

	public static 	Loading current;
	public			Canvas canvas;
	public 			Image block;
	public 			GameObject content;
	public 			float 	delay;
	public 			float 	nextDelay;
	public 			string 	nextScene;
	public 			bool 	isLaunchLoading;
	public float 	tweenTime = 0.1f;

	public bool   bAutoGoNextSence = true;

    private AsyncOperation m_ao = null;
	private Image m_canvasBlock;
	public GameObject studioAnim;
	public Image bgImage;

	public static string prevSceneName = string.Empty;

    public event Action<Loading> OnLoadStart;
    public event Action<Loading> OnLoading;
    public event Action<Loading> OnLoadEnd;
    public event Action<Loading> OnRemoved;

	/// <summary>
	/// Unlike Create, this sets neither nextScene nor delay; the new object's Awake assigns
	/// current.
	/// </summary>
	public static Loading Instance {
		get {
			if (current == null) {
				GameObject o = Instantiate(Resources.Load("Prefab/Loading2")) as GameObject;
                o.name = "[Loading]";
                return o.GetComponent<Loading>();
			}
			else {
				return current;
			}
		}
	}

	void Awake () {

		// A second copy destroys itself, so only the first stays as current.
		if (current != null) {
			Destroy(gameObject);
			return;
		}

		current = this;
		
		current = this;
		InputUtil.isOnUI = true;

		Vector3 pos = transform.position;
		pos.z = Camera.main.transform.position.z + Camera.main.nearClipPlane - 100;
		transform.position = pos;

		// Kept across scene loads, because LoadNextScene replaces scenes while this object is
		// still running the coroutine.
		DontDestroyOnLoad (gameObject);

		Debug.Log ("===========Awake==========0");
	}

	IEnumerator Start () {
		Debug.Log ("===========Start==========0");

		canvas.worldCamera = Camera.main;
		// Places the overlay one unit past the near clip plane, measured from the camera's z; this
		// replaces the position set in Awake.
		transform.position = new Vector3 (0, 0, Camera.main.nearClipPlane + 1 + Camera.main.transform.position.z);

        // The block starts transparent; RemoveAnim later fades it to opaque and back.
        block.color = new Color(0, 0, 0, 0);

		AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_loading_1, 0.5f);
		AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_loading_2, 1.0f);
		AudioManager.Instance.PlaySoundEffect (SoundConifgs.Sound_loading_3, 1.5f);

		Sequence seq = DOTween.Sequence ();
		seq.AppendInterval (2f);
		seq.AppendCallback (() => {
			AudioManager.Instance.PlayMusic (SoundConifgs.Sound_loading_decoration, 1f, true, false);
		});

		yield return new WaitForSeconds (delay);

		// studioAnim is optional; without one the loading goes on.
		if (studioAnim) {
			studioAnim.SetActive (true);

			studioAnim.GetComponent<Bone2D.Armature> ().animIndex = 1;
		}

		Debug.Log ("==============1");

		if (bgImage != null) {
			bgImage.DOFade(1, 0.3f);
		}

		if (OnLoadStart != null) {
            OnLoadStart(this);
        }

		// With no nextScene, or with auto-go off, the overlay waits for goNextSence or Remove.
		if(!string.IsNullOrEmpty(nextScene) && bAutoGoNextSence)
		{
        	StartCoroutine(LoadNextScene());
		}
	}

	/// <summary>
	/// Sets the extra wait that LoadNextScene uses, then starts it whatever bAutoGoNextSence holds.
	/// </summary>
	public void goNextSence (float delay) {
		nextDelay = delay;
		StartCoroutine(LoadNextScene());
	}

    void CheckAdShow()
    {
        if (string.IsNullOrEmpty(nextScene))
        {
            Remove();
        } else
        {
          StartCoroutine(LoadNextScene());
        }
    }

    IEnumerator LoadNextScene()
    {
		prevSceneName = SceneManager.GetActiveScene ().name;

		Messenger.Cleanup ();

		// Loads the intermediate LoadingPage scene in single mode first and waits frame by frame
		// until it is done.
		m_ao = SceneManager.LoadSceneAsync ("LoadingPage");

		while (!m_ao.isDone) {

			yield return 0;
		}

		// Reads Camera.main again after the scene change, so the canvas follows the new scene's
		// camera.
		canvas.worldCamera = Camera.main;
		yield return new WaitForEndOfFrame ();

		if (studioAnim) {
			
			studioAnim.GetComponent<Bone2D.Armature> ().animIndex = 1;
		}

		if (studioAnim) {

			studioAnim.SetActive(true);

			Debug.Log ("==============2");

			Resources.UnloadUnusedAssets ();

			// With an animation the wait is at least three seconds, plus nextDelay when that is
			// positive.
			yield return new WaitForSeconds (3);
		} 
        
		if(nextDelay > 0)
		{
			yield return new WaitForSeconds (nextDelay);
		}


        if (OnLoading != null) {
            OnLoading(this);
        }

        m_ao = SceneManager.LoadSceneAsync(nextScene);

        while (!m_ao.isDone) {
            yield return 0;
        }

        canvas.worldCamera = Camera.main;
        transform.position = new Vector3(0, 0, Camera.main.nearClipPlane + 1 + Camera.main.transform.position.z);

        yield return new WaitForEndOfFrame();

        m_ao = null;

        if (OnLoadEnd != null) {
            OnLoadEnd(this);
        }
    }

    public void Remove()
	{
		Debug.Log ("=============Remove========0");
        StartCoroutine(RemoveAnim());
    }

    IEnumerator RemoveAnim()
	{
		Debug.Log ("=============RemoveAnim========0");

		// The opaque block hides the moment when content is destroyed.
		yield return block.DOFade (1, tweenTime).WaitForCompletion ();
		Destroy (content);

		yield return block.DOFade (0, tweenTime).WaitForCompletion ();
	
		// Cleared before destruction, so a later Instance or Create builds a fresh overlay.
		current = null;

		if (OnRemoved != null) {
			OnRemoved(this);
		}

        Destroy (gameObject);
		InputUtil.isOnUI = false;

		if (m_canvasBlock) {
			Destroy(m_canvasBlock.gameObject);
		}
    }

	void AddCanvasBlock ()
	{
		Debug.Log ("=============AddCanvasBlock========0");

		GameObject _go = new GameObject ("___block");
		m_canvasBlock = _go.AddComponent<Image> ();
		m_canvasBlock.color = new Color(0, 0, 0, 0);
		m_canvasBlock.rectTransform.sizeDelta = new Vector2 (2048, 2048);
		
		_go.transform.SetParent (GameObject.FindGameObjectWithTag("Canvas").transform, false);
		_go.transform.localScale = Vector3.one;
		_go.transform.localPosition = Vector3.zero;
	}

	public static Loading Create(string nextScene, float delay = 0f)
	{
		Debug.Log ("=====================0");

		if (current == null) {
			Debug.Log ("=====================1");

			GameObject o = Instantiate(Resources.Load("Prefab/Loading2")) as GameObject;
			o.name = "[Loading]";
			Loading loading = o.GetComponent<Loading>();
			loading.nextScene = nextScene;
			loading.delay = delay;
			return loading;
		}
		else {
			return current;
		}
	}
}
