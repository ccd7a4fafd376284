/*
 * Keeps one scene-changing object alive across loads and drives cross-promotion ads. Scenes are
 * either added on top (PushScene), replaced directly or through "TransitionScene", or replaced
 * behind a LoadingScene prefab. Each path records the requested name in _currentScene, which
 * isMapSceneActive reads to decide whether an app resume may show a cross ad. ShowVideoCross gates
 * ads on scene index and purchase state and keeps one caller callback on the plugin's remove and
 * timeout events. Once an ad shows, it sends the stored event name with the ad id to analytics.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class MySceneManager : MonoBehaviour {

    public const string HomeScene = "HomeScene";
    public const string ChooseScene = "ChooseScene";
    public const string StoryScene = "StoryScene";
    public const string LoadingPage = "LoadingPage";

    public const string CakeMakeScene = "CakeMakeScene";
    public const string BurgerMakeScene = "BurgerMakeScene";
    public const string CorndogMakeScene = "CorndogMakeScene";
    public const string PizzaMakeScene = "PizzaMakeScene";
    public const string SodaMakeScene = "SodaMakeScene";
    public const string MakeJuiceScene = "MakeJuiceScene";

    /// <summary>
    /// Dispatched by doReplaceScene before the loading prefab is created, so listeners react before
    /// the swap begins.
    /// </summary>
    public const string EVENT_REPLACE_SCENE = "event_replace_scene";

    //singleton
    static MySceneManager m_instance = null;

    /// <summary>
    /// The single caller callback currently attached to the plugin's remove and timeout events;
    /// removeAdsAction detaches it.
    /// </summary>
    private System.Action<AdType> OnAdsRemove;

    /// <summary>
    /// Holds the last requested scene name, which can differ from the scene Unity has finished
    /// loading.
    /// </summary>
    private string _currentScene = string.Empty;

    public static MySceneManager Instance {
        get {
            // AddComponent runs Awake at once on the new active object, which stores m_instance,
            // so the returned component becomes the singleton.
            if(m_instance == null) {
                var go = new GameObject("[MySceneManager]");
                return go.AddComponent<MySceneManager>();
            }
            return m_instance;
        }
    }

    void Awake() {
        // A second copy destroys its own GameObject and leaves the first one in charge.
        if(m_instance != null) {
            GameObject.Destroy(gameObject);
            return;
        }
        m_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void UnloadScene(string nextScene) {
        SceneManager.UnloadSceneAsync(nextScene);
    }

    public void PushScene(string nextScene, float delay = 0) {
        if(delay > 0) {
            StartCoroutine(delayPushScene(nextScene, delay));
        } else {
            _currentScene = nextScene;
            // Additive loading keeps the current scene; it stays until UnloadScene is called with
            // its name.
            SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Additive);
        }
    }

    IEnumerator delayPushScene(string nextScene, float delay) {
        yield return new WaitForSeconds(delay);
        _currentScene = nextScene;
        SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Additive);
    }

    public void ChangeSceneName(string nextScene) {
        _currentScene = nextScene;
    }

    public void ReplaceScene(string nextScene, float delay = 0, bool transition = false) {
        // Guides are cleared immediately, even when the load itself is delayed.
        GuideManager.Instance.RemoveAllGuides();
        if(delay > 0) {
            StartCoroutine(delayReplaceScene(nextScene, delay, transition));
        } else {
            if(transition) {
                TransitionSceneManager.m_nextScene = nextScene;
                _currentScene = nextScene;
                // TransitionScene is loaded in its place and reads m_nextScene to know where to
                // continue; this branch sets no analytics property.
                SceneManager.LoadSceneAsync("TransitionScene", LoadSceneMode.Single);
            } else {
                _currentScene = nextScene;
                SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Single);
                //change analytics user property level, in lower case
                if(!string.IsNullOrEmpty(nextScene)) {
                    // The user property stores the scene in lower case, e.g. "PizzaMakeScene"
                    // becomes "pizzamakescene".
                    PluginManager.Instance.analyticsPlugin.SetUserProperty("level", nextScene.ToLower());
                }
            }
        }
    }

    IEnumerator delayReplaceScene(string nextScene, float delay, bool transition = true) {
        yield return new WaitForSeconds(delay);
        if(transition) {
            TransitionSceneManager.m_nextScene = nextScene;
            _currentScene = nextScene;
            SceneManager.LoadSceneAsync("TransitionScene", LoadSceneMode.Single);
        } else {
            SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Single);
            _currentScene = nextScene;
            if(!string.IsNullOrEmpty(nextScene)) {
                PluginManager.Instance.analyticsPlugin.SetUserProperty("level", nextScene.ToLower());
            }
        }
    }

    public void replaceSceneNoAds(string nextScene, bool showLoading = true, float delay = 0) {
        Effect.DisAppearUI();
        if(delay > 0) {
            // The argument types (string, bool, float) select the loading-screen overload of
            // delayReplaceScene, not the transition one.
            StartCoroutine(delayReplaceScene(nextScene, showLoading, delay));
        } else {
            doReplaceScene(nextScene, showLoading);
        }
    }

    /// <summary>
    /// The scene event is sent once, when the loading screen is removed, as without a delay.
    /// </summary>
    IEnumerator delayReplaceScene(string nextScene, bool showLoading, float delay) {
        yield return new WaitForSeconds(delay);
        _currentScene = nextScene;
        doReplaceScene(nextScene, showLoading);
    }

    void doReplaceScene(string nextScene, bool showLoading) {
        // Each call instantiates a fresh LoadingScene prefab from Resources and hands it the
        // target scene, a 0.5 second delay and the loading flag. Its coroutine runs on that
        // prefab's own object.
        Messenger.DispatchEvent(EVENT_REPLACE_SCENE);

        GameObject prefab = GameObject.Instantiate(Resources.Load<GameObject>("LoadingScene"));
        LoadingScene loadingScene = prefab.GetComponent<LoadingScene>();
        loadingScene.delay = 0.5f;
        loadingScene.isAutoLoad = true;
        loadingScene.IsShowLoading = showLoading;
        loadingScene.nextScene = nextScene;

        loadingScene.StartCoroutine(loadingScene.ShowLoading());

        // Without a delay, _currentScene only changes when the loading screen is removed, so
        // map-scene checks see the old name until then.
        loadingScene.OnRemoved += delegate {
            EventHelper.sendEventByScene(nextScene);
            _currentScene = nextScene;
        };
    }
    
    private bool isMapSceneActive() {
        return _currentScene == ChooseScene || _currentScene == HomeScene;
    }

    private bool isFoodSceneActive() {
        return _currentScene == CakeMakeScene || _currentScene == BurgerMakeScene || _currentScene == CorndogMakeScene ||
        _currentScene == PizzaMakeScene || _currentScene == SodaMakeScene || _currentScene == MakeJuiceScene;
    }

    public void RegisterNewAdsResumeLogic(string eventName) {
        Debug.Log("++++++RegisterNewAdsResumeLogic");
        if(GlobalManager.Instance.onAppResume != null) {
            GlobalManager.Instance.onAppResume.RemoveAllListeners();
            // The scene check runs at registration, not at resume; clearing the listeners first
            // keeps at most one resume action.
            if(isMapSceneActive()) {
                GlobalManager.Instance.onAppResume.AddListener(delegate {
                    ShowVideoCross(eventName);
                });
            }
        } 
    }

    public void UnregisterNewAdsResumeLogic() {
        Debug.Log("-----UnregisterNewAdsResumeLogic");
        if(GlobalManager.Instance.onAppResume != null) {
            GlobalManager.Instance.onAppResume.RemoveAllListeners();
        }
    }


    string _eventName = string.Empty;
    private void ShowCrossAdsHandler(AdType adtype, string adid) {
        // Detaches itself first so only the next ad-id report is handled for this request.
        PluginManager.Instance.OnAdsShowWithAdIdHandler -= ShowCrossAdsHandler;
        if(!string.IsNullOrEmpty(_eventName)) {
            if(string.IsNullOrEmpty(adid)) {
                adid = string.Empty;
            }
            var eventParms = new Dictionary<string, string>();
            eventParms.Add("ads_id", adid);
            sendEventWithParams(_eventName, eventParms);
            // Clearing the name stops a later ad-id report from sending the event a second time.
            _eventName = string.Empty;
        }
    }

    private bool CanShowAds() {
        // The build index must be at least showBannerSceneIdx; with a value of 2, scenes 0 and 1
        // never show ads.
        if (SceneManager.GetActiveScene().buildIndex > PluginManager.Instance.showBannerSceneIdx - 1 && !PluginManager.Instance.IsAdRemovedByIAP) {
            return true;
        }
        return false;
    }

    public void ShowVideoCross(string eventName, System.Action<AdType> callback = null) {
        
        if(!CanShowAds()) {
            Debug.Log("Can not show Ads");
            // The callback still runs so the caller can carry on as if the ad had closed.
            if (callback != null) {
                callback(AdType.AdTypeCrossPromoAds);
            }
            return;
        }

        if (callback != null) {
            // Only the latest callback is kept; an earlier one is taken off the plugin events first.
            removeAdsAction();
            OnAdsRemove = callback;
            PluginManager.Instance.OnAdsRemoveHandler += OnAdsRemove;
            PluginManager.Instance.OnAdsShowTimeoutHandler += OnAdsRemove;
        }
        bool haveCrossAds = PluginManager.Instance.adsPlugin.ShowAd(2723);
        // On success the callback stays attached until the plugin reports removal or timeout.
        if (haveCrossAds) {
            _eventName = eventName;
            PluginManager.Instance.OnAdsShowWithAdIdHandler += ShowCrossAdsHandler;
        } else if (callback != null) {
            // With no ad shown, the callback is detached and called at once.
            removeAdsAction();
            callback(AdType.AdTypeCrossPromoAds);
        }
    }

    public void removeAdsAction() {
        if (OnAdsRemove != null) {
            PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemove;
            PluginManager.Instance.OnAdsShowTimeoutHandler -= OnAdsRemove;
        }
    }

    //触发事件
    public void sendEventWithParams(string eventName, Dictionary<string, string> eventParms = null) {
        // A null dictionary is replaced so the plugin always receives one.
        if (eventParms == null) {
            eventParms = new Dictionary<string, string>();
        }
        PluginManager.Instance.analyticsPlugin.SendEvent(eventName, eventParms);
    }
}
