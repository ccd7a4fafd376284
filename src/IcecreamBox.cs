/*
 * Drives one ice-cream box cell, which shows either a filled box or a gray empty placeholder,
 * loads sprites for its flavor and holds a draggable cream image. Clicks on the gray box and the
 * start and end of a cream drag are forwarded through the VoidDelegate fields, always passing this
 * box's root GameObject so an owner can tell cells apart. The cream copy stays transparent until a
 * drag moves it, and it turns transparent again when the drag ends. The root collider takes the
 * size of the box sprite once UpdateFlavor's load callback runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class IcecreamBox : MonoBehaviour
{
    public string m_boxPathPre = "icecream/box/box_icon/";
    public string m_creamPathPre = "icecream/dec/cream/";
    public GameObject m_box;
    public GameObject m_boxGray;
    public GameObject m_cream;
    public GameObject m_decoration;
    public GameObject m_sticker;
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onEmptyBoxClick;
    public VoidDelegate onIcecreamDragEnd;
    public VoidDelegate onIcecreamDragBegin;
    /// <summary>
    /// Set only through Empty, which also switches which images are shown.
    /// </summary>
    private bool m_empty;
    /// <summary>
    /// -1 matches no real flavor, so the first UpdateFlavor call with any index from 0 upward
    /// always loads.
    /// </summary>
    private int m_flavorIndex = -1;


	// Use this for initialization
	void Start () {
        // Shifts the cream 2 world units along -z, relative to its place in the box.
        m_cream.transform.position += new Vector3(0, 0, -2);
        m_boxGray.GetComponent<PointerClickListener>().onClick = OnBoxClick;
        m_cream.GetComponent<UGUIDrag>().OnEndDragAction += OnCreamDragEnd;
        m_cream.GetComponent<UGUIDrag>().OnBeginDragAction += OnCreamDragBegin;
        m_cream.GetComponent<UGUIDrag>().OnDragAction += OnCreamDrag;
        // The cream starts invisible; OnCreamDrag turns it white and OnCreamDragEnd clears it
        // again.
        m_cream.GetComponent<Image>().color = Color.clear;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    private void OnBoxClick(GameObject go) {
        if (onEmptyBoxClick != null) {
            onEmptyBoxClick(gameObject);
        }
    }

    private void OnCreamDragBegin(UGUIDrag go, PointerEventData dta) {
        if (onIcecreamDragBegin != null) {
            onIcecreamDragBegin(gameObject);
        }
    }

    private void OnCreamDrag(UGUIDrag go, PointerEventData dta) {
        // Drag events fire on every move, so the color is written only when it is not already
        // white.
        if (m_cream.GetComponent<Image>().color != Color.white) { 
            m_cream.GetComponent<Image>().color = Color.white;
        }
    }

    private void OnCreamDragEnd(UGUIDrag go, PointerEventData dta) {
        m_cream.GetComponent<Image>().color = Color.clear;
        if (onIcecreamDragEnd != null) {
            onIcecreamDragEnd(gameObject);
        }
    }

    public void ShowDecoration(bool show = true){
        if (m_decoration) { 
            m_decoration.SetActive (show);
        }
    }

    /// <summary>
    /// True hides the cream and shows the gray image; false enables the cream and the box and hides
    /// the gray image. Emptying leaves the box image enabled if it already was.
    /// </summary>
    public bool Empty { 
        get { return m_empty; }
        set { 
            m_empty = value;
            if (m_empty) {
                m_cream.GetComponent<Image>().enabled = false;
                m_boxGray.GetComponent<Image>().enabled = true;
            } else {
                m_cream.GetComponent<Image>().enabled = true;
                m_box.GetComponent<Image>().enabled = true;
                m_boxGray.GetComponent<Image>().enabled = false;
            }
        }
    }

    /// <summary>
    /// File names count from flavor+1, so flavor 0 loads box_icon/cream1.png, cream/1.png and
    /// tag1.png. Each callback reads m_flavorIndex when its load finishes, so a second call with
    /// another flavor before that makes every pending callback use the newer number.
    /// </summary>
    public void UpdateFlavor(int flavor){
        if (m_flavorIndex == flavor) {
            return;
        }
        m_flavorIndex = flavor;
        ResManager.Instance.LoadAsset(new ResManager.Asset(m_boxPathPre+"cream"+(m_flavorIndex+1)+".png",ResManager.AssetType.Sprite,ResManager.AssetPath.StreamingAssets),(ResManager.Asset asset)=>{
            m_box.GetComponent<DynamicAsset>().url = m_boxPathPre + "cream" + (m_flavorIndex+1) + ".png";
            m_box.GetComponent<Image>().SetNativeSize();
            // Sizes the root collider to the box sprite's native size, so hit testing matches the
            // loaded image.
            GetComponent<BoxCollider2D>().size = m_box.GetComponent<RectTransform>().sizeDelta;
        });

        // The gray placeholder uses the same ui.png for every flavor.
        ResManager.Instance.LoadAsset(new ResManager.Asset(m_boxPathPre + "ui.png" ,ResManager.AssetType.Sprite,ResManager.AssetPath.StreamingAssets),(ResManager.Asset asset)=>{
            m_boxGray.GetComponent<DynamicAsset>().url = m_boxPathPre + "ui.png";
            m_boxGray.GetComponent<Image>().SetNativeSize();
        });

        ResManager.Instance.LoadAsset(new ResManager.Asset(m_creamPathPre + (m_flavorIndex+1) + ".png",ResManager.AssetType.Sprite,ResManager.AssetPath.StreamingAssets),(ResManager.Asset asset)=>{
            m_cream.GetComponent<DynamicAsset>().url = m_creamPathPre + (m_flavorIndex+1) + ".png";
            m_cream.GetComponent<Image>().SetNativeSize();
        });
        // The sticker is optional; without it no tag sprite is requested.
        if (m_sticker) {
            ResManager.Instance.LoadAsset(new ResManager.Asset(m_boxPathPre + "tag" +(m_flavorIndex+1)+ ".png",ResManager.AssetType.Sprite,ResManager.AssetPath.StreamingAssets),(ResManager.Asset asset)=>{
                m_sticker.GetComponent<DynamicAsset>().url = m_boxPathPre + "tag" + (m_flavorIndex+1) + ".png";
                m_sticker.GetComponent<Image>().SetNativeSize();
            });
        }
    }



    public Vector3 GetCreamWorldPos(){
        return m_cream.transform.position;
    }
}
