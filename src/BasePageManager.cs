/*
 * Drives one scene made of step layers. It keeps an index into m_nextStepLayer, shows the next
 * layer after a finish sound and particle effect, and loads m_nextScene once the index passes the
 * last layer. Start resolves the UI and game layer objects and either shows the home button or
 * moves the more-game button. It then starts background music, preloads the listed assets into
 * static caches and listens for UI clicks. OnDestroy clears the caches and the touch callbacks.
 * Update handles Escape with a quit confirmation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class BasePageManager : MonoBehaviour {

    /// <summary>
    /// These dictionaries are static, so sprites and textures keyed by asset path outlive this
    /// instance until DestroyCached destroys and clears them.
    /// </summary>
    public static Dictionary<string, Sprite> cacheSprite = new Dictionary<string, Sprite>();
    public static Dictionary<string, Texture2D> cacheTexture2D = new Dictionary<string, Texture2D>();

    public static Dictionary<string, System.Object> sharedData = new Dictionary<string, System.Object>();
    public bool m_showHomeBtn = true;

    public string m_nextScene;
    public GameObject[] m_nextStepLayer;
    /// <summary>
    /// Index of the layer shown at the start; Start copies it into the previous and current
    /// indices.
    /// </summary>
    public int m_stepIndex = 0;

    /// <summary>
    /// Previous and current layer indices: GoBack swaps them, and NextPage moves them forward.
    /// </summary>
    protected int m_preStepIndex;
    protected int m_curStepIndex;

    #region EventName

    public const string EVENT_FINISH = "event_finish";
    public const string EVENT_BACK = "event_back";

    #endregion


    public AudioClip bgMusic;

    public GameObject m_gameUI;
    public GameObject m_gameLayer;

    public enum AssetPath
    {
        StreamingAssets,
        Resources
    }

    public enum AssetType
    {
        Sprite,
        Texture2D,
        Audio,
        Text,
        Sprites
    }

    [System.Serializable]
    public class Asset
    {
        public string path;
        public AssetPath folder;
        public AssetType type;
        public string description;
        public SpriteMeshType meshType = SpriteMeshType.Tight;
    }

    public Asset[] preLoadTextures;
    private int m_loadIndex = 0;
    private int m_loadTotal;

    // Use this for initialization
    protected virtual void Start()
    {
        m_preStepIndex = m_stepIndex;
        m_curStepIndex = m_stepIndex;
        if (m_gameUI == null)
        {
            Transform canvas = GameObject.Find("/Canvas").transform;
            m_gameUI = canvas.Find("GameUILayer").gameObject;
        }

        if (m_gameLayer == null)
        {
            m_gameLayer = GameObject.Find("/GameLayer");
        }

        if (m_showHomeBtn)
        {
            if (m_gameUI)
            {
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Home", true);
            }
        }
        else
        {
            // Without a home button, the MoreGameButton is moved after 0.1 seconds to 0.1 world
            // units below the shop button, keeping its own x.
            StartCoroutine(SetShopPos());
        }
        StartPreLoad();

        // In this class, the click handler only hides Btn_Next.
        m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
    }

    private IEnumerator SetShopPos()
    {
        yield return new WaitForSeconds(0.1f);
        GameObject moregame = GameObject.Find("/MoreGameButton");
        if (moregame)
        {
            Vector3 vec = m_gameUI.GetComponent<GameUIManager>().GetButton("Btn_Shop").transform.position;
            vec.y -= 0.1f;
            vec.x = moregame.transform.position.x;
            moregame.transform.position = vec;
        }
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    protected virtual void OnGameUIClick(GameObject go)
    {
        string name = go.name;
        if (name == "Btn_Next")
        {
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);
        }
    }

    public virtual void GoBack()
    {
        // Going back is refused when the previous index is 0 or less, so layer 0 is never returned
        // to.
        if (m_preStepIndex < 1)
        {
            return;
        }
        Debug.LogWarning("==============GoBack=== " + m_preStepIndex);
        // Swaps previous and current. From previous 2 and current 3, it shows layer 2, hides layer
        // 3 and leaves previous 3 and current 2, so a second GoBack returns to layer 3.
        int temp = m_preStepIndex;
        m_nextStepLayer[m_preStepIndex].SetActive(true);
        m_nextStepLayer[m_curStepIndex].SetActive(false);
        m_stepIndex = temp;
        m_preStepIndex = m_curStepIndex;
        m_curStepIndex = temp;
    }

    public virtual void FinishByStep(float delay = 0, int step = -1)
    {
        Debug.LogWarning("==============FinishByStep==="+name+"==="+step);
        if (step >= 0)
        {
            // The step is stored one less because NextPage increments the index before showing a
            // layer: step 4 stores 3 and then shows layer 4.
            m_stepIndex = step - 1;
        }
        StartCoroutine(NextPage(delay));
    }

    private IEnumerator NextPage(float dt)
    {
        // 播放完成音乐,及粒子特效
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_magic_effect);

        // The finish particle is reused if it is already under the game layer. Otherwise it is
        // created from Prefab/Finish and named, so the next call finds it.
        Transform trans = m_gameLayer.transform.Find("FinishParticle");
        GameObject obj;
        if (trans)
        {
            obj = trans.gameObject;
        }
        else
        {
            obj = GameObject.Instantiate(Resources.Load("Prefab/Finish") as GameObject);
            obj.transform.SetParent(m_gameLayer.transform);
            obj.name = "FinishParticle";
        }
        obj.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
        obj.GetComponent<Particle2DSystem>().Play();

        yield return new WaitForSeconds(dt);

        // With 3 layers and index 2, the index becomes 3, which is past the end, so the next scene
        // is loaded while the current layer is still hidden below.
        m_stepIndex++;
        Debug.LogWarning("==============m_stepIndex=== " + m_stepIndex);
        if (m_stepIndex < m_nextStepLayer.Length)
        {
            m_nextStepLayer[m_stepIndex].SetActive(true);
        }
        else if (m_stepIndex >= m_nextStepLayer.Length)
        {
            // 切换场景
            MySceneManager.Instance.ReplaceScene(m_nextScene);
        }

        // The old layer is hidden only after the new one is shown, and only for a non-negative
        // index that refers to a layer.
        if (m_curStepIndex >= 0 && m_nextStepLayer[m_curStepIndex])
        {
            m_nextStepLayer[m_curStepIndex].SetActive(false);
        }
        // Previous becomes the layer just left and current the layer just shown; GoBack relies on
        // this pair.
        m_preStepIndex = m_curStepIndex;
        m_curStepIndex = m_stepIndex;
    }

    public void StartPreLoad()
    {
        if (bgMusic)
        {
            AudioManager.Instance.PlayBgMusic(bgMusic);
        }
        if (preLoadTextures != null && preLoadTextures.Length > 0)
        {
            // Each asset loads in its own coroutine that increments m_loadIndex when done. The
            // coroutine whose increment reaches m_loadTotal calls PreLoadComplete.
            m_loadTotal = preLoadTextures.Length;
            foreach (Asset asset in preLoadTextures)
            {
                StartCoroutine(LoadAsset(asset));
            }
        }
        else
        {
            // With nothing to preload, completion runs at once, and PreLoadComplete calls
            // PlayBgMusic again with the same clip.
            PreLoadComplete();
        }
    }

    private IEnumerator LoadAsset(Asset asset)
    {
        if (asset.folder == AssetPath.Resources)
        {
            // Only Sprite and Texture2D assets are loaded; other types only count toward the
            // total.
            switch (asset.type)
            {
                case AssetType.Sprite:
                case AssetType.Texture2D:
                    ResourceRequest req = Resources.LoadAsync<Texture2D>(asset.path);
                    yield return req;
                    Texture2D t = (Texture2D)req.asset;
                    cacheTexture2D[asset.path] = t;
                    if (asset.type == AssetType.Sprite)
                    {
                        // Sprites from Resources use a full-rect mesh; an asset's meshType applies
                        // only to sprites from StreamingAssets.
                        cacheSprite[asset.path] = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
                    }
                    break;
            }
            m_loadIndex++;
        }
        else
        {
            // StreamingAssets files are read through WWW from FileUtil.streamingAssetPath plus the
            // asset path.
            WWW www = new WWW(FileUtil.streamingAssetPath + asset.path);
            yield return www;
            switch (asset.type)
            {
                case AssetType.Texture2D:
                case AssetType.Sprite:
                    // textureNonReadable gives a texture whose pixels cannot be read back from
                    // script.
                    Texture2D t = www.textureNonReadable;
                    cacheTexture2D[asset.path] = t;
                    if (asset.type == AssetType.Sprite)
                    {
                        cacheSprite[asset.path] = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f, 100, 0, asset.meshType);
                    }
                    break;
            }
            www.Dispose();
            m_loadIndex++;
        }

        // There is no yield between the increment and this check, so only the coroutine whose
        // increment reaches the total sees equality.
        if (m_loadIndex == m_loadTotal)
        {
            yield return new WaitForSeconds(0.1f);
            PreLoadComplete();
        }
    }

    protected virtual void PreLoadComplete()
    {
        Debug.Log("=> PreLoadComplete");
        if (bgMusic)
        {
            AudioManager.Instance.PlayBgMusic(bgMusic);
        }
    }

    protected virtual void displayPreLoadTextures() { }

    protected virtual void OnDestroy()
    {
        // Touch callbacks on the singleton are nulled, so handlers set for this scene are not
        // called after it is destroyed.
        AudioManager.Instance.StopAllMusic();

        TouchManager.Instance.onFirstTouchBegan = null;
        TouchManager.Instance.onFirstTouchMoved = null;
        TouchManager.Instance.onFirstTouchEnded = null;
        TouchManager.Instance.onTwoTouchMoved  = null;

        DestroyCached();
    }

    /// <summary>
    /// DestroyImmediate frees the sprite and texture objects themselves, not only the cache
    /// entries, and it destroys a sprite's texture as well when both are cached.
    /// </summary>
    public void DestroyCached()
    {
        foreach (Sprite s in cacheSprite.Values)
        {
            DestroyImmediate(s);
        }
        foreach (Texture2D t in cacheTexture2D.Values)
        {
            DestroyImmediate(t);
        }
        cacheSprite.Clear();
        cacheTexture2D.Clear();
    }

    protected virtual void Update()
    {
        // Escape is ignored while a Loading screen is current and on pages that show the home
        // button.
        if (Loading.current == null)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (!m_showHomeBtn)
                {
                    // A second Escape while the dialog is open closes that dialog instead of
                    // opening another.
                    if (ConfirmPopUpController.Instance.curDialog == null)
                    {
                        PopupLayer dialog = ConfirmPopUpController.Instance.CreateAlert();
                        dialog.UpdateTexte("Are you sure you want to quit this game?");
                        dialog.UpdateSize(new Vector2(500, 500));
                        // The game quits only when the dialog reports true.
                        dialog.OnCallBack += (bool obj) =>
                        {
                            if (obj)
                            {
                                Application.Quit();
                            }
                        };
                    }
                    else
                    {
                        ConfirmPopUpController.Instance.curDialog.Disapear();
                    }
                }
            }
        }
    }
}
