/*
 * Runs a recipe result popup that captures the screen for saving and sharing. When the UIEffect
 * finishes showing, the buttons are enabled and the screen, with GameUILayer hidden, is written as
 * JPG to m_tempPath. The photo button saves those bytes after a permission request and the share
 * buttons send the file. The next button plays the disappear effect, whose end raises
 * onRecipyDisappear. UpdateRecipe instead turns a capture into the food sprite.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;
using System.IO;
using System;

public class RecipeLayer : MonoBehaviour
{
    public GameObject m_btnNext;
    public GameObject m_btnPhoto;
    public GameObject m_food;
    public GameObject m_foodFrame;
    public GameObject m_mask;
    public GameObject m_capture;
    public Texture2D[] m_foodFrames;
    public GameObject m_frame;
    public Image m_photoMask;

    public Action onRecipyDisappear;

    public string[] m_contentName = new string[] {
        "recipe_cupcake",
        "recipe_icecream",
        "recipe_cottoncandy",
        "recipe_milkshake",
    };

    /// <summary>
    /// False until the show effect ends, and again while a close or save is in progress, so extra
    /// taps are ignored.
    /// </summary>
    private bool m_btnEnable;
    private Texture2D m_texture;
    private byte[] m_bytes;
    private string m_tempPath;

    void Start()
    {
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
            // The editor dataPath ends in "Assets"; cutting those 6 characters puts the file in
            // the project folder, e.g. "/Work/Game/Assets" gives "/Work/Game/" plus
            // "/screenshot.png".
            m_tempPath = Application.dataPath.Substring(0, Application.dataPath.Length - 6) + "/screenshot.png";
        } else {
            m_tempPath = Application.persistentDataPath + "/screenshot.png";
        }

        Messenger.DispatchEvent("event_popup");

        m_btnNext.SetActive(false);
        // The first capture waits for the show effect, so the popup's final layout is in the
        // picture and m_bytes is filled before either button works.
        gameObject.GetComponent<UIEffect>().OnShowEnd += delegate {
            m_btnEnable = true;
            StartCoroutine(UploadPNG());
        };

        gameObject.GetComponent<UIEffect>().OnDisAppearEnd += delegate {
            if(onRecipyDisappear != null){
                onRecipyDisappear();
            }
        };	

        EventTriggerListener.Get(m_btnNext).OnClick += delegate(GameObject go, PointerEventData eventData) {
            if(!m_btnEnable) {
                return;
            }
            // Cleared before closing so taps during the disappear effect do nothing.
            m_btnEnable = false;
            m_btnNext.SetActive(false);
            OnClickClose();
        };

        EventTriggerListener.Get(m_btnPhoto).OnClick += delegate(GameObject go, PointerEventData eventData) {
            if(!m_btnEnable) {
                return;
            }
            m_btnEnable = false;
            m_photoMask.gameObject.SetActive(true);

            Sequence seq = DOTween.Sequence();
            seq.Append(m_photoMask.DOFade(1f, 0.2f));
            seq.Append(m_photoMask.DOFade(0f, 0.1f));
            seq.AppendCallback(()=>{
                m_photoMask.gameObject.SetActive(false);
            });

            // m_btnEnable stays false until the permission callback in SavePhoto sets it back.
            SavePhoto();
        };
    }

    /// <summary>
    /// With an action, the texture is handed over and not destroyed, so the receiver owns it;
    /// otherwise it is stored as JPG bytes and written to m_tempPath for the share buttons.
    /// </summary>
    IEnumerator UploadPNG(Action<Texture2D> action = null)
    {
        m_btnNext.SetActive(false);
        var canvas = GameObject.FindGameObjectWithTag("Canvas");
        Transform trans = null;
        if(canvas != null){
            trans = canvas.transform.Find("GameUILayer");
        }

        if(trans != null){
            // Hidden for the capture and reactivated at the end, so the game UI is left out of the
            // photo.
            trans.gameObject.SetActive(false);
        }
        // ReadPixels reads the rendered screen, which is only complete at the end of the frame.
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        // Full screen size in RGB24 without mipmaps, so no alpha channel is kept.
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        if (action != null) {
            action(tex);
        } else {
            m_bytes = tex.EncodeToJPG();
            File.WriteAllBytes(m_tempPath, m_bytes);
            Destroy(tex);
            // The next button appears only after the file is written, so the file exists before
            // the player can move on.
            m_btnNext.SetActive(true);
        }

        if (trans != null) {
            trans.gameObject.SetActive(true);
        }
    }

    void Update()
    {
        
    }

    void OnEnable(){
        // Share and save results are subscribed only on iPhone and tvOS; OnDisable uses the same
        // check so each add has a matching remove.
        if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.tvOS) {
            PluginManager.Instance.OnImageSaveFailed += OnImageSaveFailed;
            PluginManager.Instance.OnShareDidFailed += OnShareDidFailed;
            PluginManager.Instance.OnShareDidSuccessed += OnShareDidSuccessed;
            PluginManager.Instance.OnImageSaveSuccessed += OnImageSaveSuccessed;
        }
    }
    
    void OnDisable(){
        if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.tvOS) {
            PluginManager.Instance.OnImageSaveFailed -= OnImageSaveFailed;
            PluginManager.Instance.OnShareDidFailed -= OnShareDidFailed;
            PluginManager.Instance.OnImageSaveSuccessed -= OnImageSaveSuccessed;
            PluginManager.Instance.OnShareDidSuccessed -= OnShareDidSuccessed;
        }
    }

    void OnShareDidSuccessed() {
        PluginManager.Instance.internalSDk.popAlertDialog("Successefully shared.");
    }

    void OnShareDidFailed() {
        PluginManager.Instance.internalSDk.popAlertDialog("Fail to share. Please check your setting.");
    }

    void OnImageSaveFailed() {
        PluginManager.Instance.internalSDk.popAlertDialog("Fail to save. This app does not have the access to your photos or videos.");
    }

    void OnImageSaveSuccessed() {
        PluginManager.Instance.internalSDk.popAlertDialog("Saved succesfully.");
    }

    public void OnClickClose()
    {
        if(enabled){
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_ClickBtn, 0);
            m_btnNext.SetActive(false);
            gameObject.GetComponent<UIEffect>().disAppear();
        }
    }

    public static string downloadLink = string.Empty;

    public void UpdateRecipe(int index)
    {        
        // index must be 0 to 3 for the four names; 1 gives "recipe/recipe_icecream.png".
        m_foodFrame.GetComponent<DynamicAsset>().url = "recipe/" + m_contentName[index] + ".png";

        //Update Image
        StartCoroutine(UploadPNG((Texture2D txt)=>{
            Image m_foodImg = m_food.GetComponent<Image>();
            //Destroy old sprite memory
            if (m_foodImg.sprite && m_foodImg.sprite.texture) {
                // Each capture creates a new texture, so the previous sprite and its texture are
                // destroyed here instead of piling up in memory.
                DestroyImmediate(m_foodImg.sprite.texture, false);
                DestroyImmediate(m_foodImg.sprite, false);
            }
            m_foodImg.sprite = Sprite.Create(txt, new Rect(0, 0, txt.width, txt.height), Vector2.one * 0.5f);

            RectTransform m_foodRectTrans = m_food.GetComponent<RectTransform>();
            m_foodRectTrans.sizeDelta = m_foodImg.sprite.rect.size;

            // The larger ratio makes the image cover the mask: a 600x400 mask and a 1200x1600
            // capture give max(0.5, 0.25) = 0.5, so 600x800, overflowing vertically.
            float ratio = Mathf.Max(m_mask.GetComponent<RectTransform>().rect.size.x / m_foodImg.sprite.rect.size.x, 
                                    m_mask.GetComponent<RectTransform>().rect.size.y / m_foodImg.sprite.rect.size.y);
            m_food.transform.localScale = new Vector3(ratio, ratio, ratio);
        }));
    }

    public void SavePhoto()
    {
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_Camera, 0);
        
        // Assigning replaces any earlier permission handler; the save uses m_bytes from the
        // show-end capture.
        PluginManager.Instance.OnPermissionAction = (bool value, string code) => {
            if(value) {
                PluginManager.Instance.sharePlugin.SaveImage("Rainbow Unicorn Ice Cream", m_bytes, m_bytes.Length);
            } else {
                // On a refusal, only tvOS shows the failure alert from here.
                if(Application.platform == RuntimePlatform.tvOS) {
                    OnImageSaveFailed();
                }
            }
            // Buttons are re-enabled whether or not permission was granted.
            m_btnEnable = true;
        };
        PluginManager.Instance.RequestPermission();
    }

    public void OnClickFB()
    {
        if(enabled)
        {
            if (string.IsNullOrEmpty(m_tempPath)) {
                return;
            }
            PluginManager.Instance.sharePlugin.ShareToFacebook(string.Empty, m_tempPath);
        }
    }

    public void OnClickTwitter()
    {
        if(enabled)
        {
            if (string.IsNullOrEmpty(m_tempPath)) {
                return;
            }

            var link = string.Empty;
            if(!string.IsNullOrEmpty(downloadLink)) {
                // Prefixing string.Empty leaves the link as it is; nothing is appended when
                // downloadLink is empty.
                link = string.Empty + downloadLink;
            }
            PluginManager.Instance.sharePlugin.ShareToTwitter("Neon Party Food is soooo cool~~~ " + link, m_tempPath);
        }
    }

    public void OnClickEmail()
    {
        if(enabled)
        {
            if (string.IsNullOrEmpty(m_tempPath)) {
                return;
            }
            var link = string.Empty;
            if(!string.IsNullOrEmpty(downloadLink)) {
                link = string.Empty + downloadLink;
            }
            PluginManager.Instance.sharePlugin.ShareToEmail("Neon Party Food", "The 1920s Face Paint Party is soooo cool~~~ " + link, m_tempPath);
        }
    }

    void OnDestroy(){
        // Drops the reference to the captured image bytes.
        m_bytes = null;
    }
}
