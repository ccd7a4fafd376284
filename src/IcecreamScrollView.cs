/*
 * Fills a ScrollRect's content object with IceBox prefab cells, one for each item counted in the
 * DecorationConfig entry named by m_decType, and sizes that content for horizontal or vertical
 * scrolling. Each cell gets a BaseObject whose tag is its index, which later identifies the cell
 * to an optional RewardManager on this same object. Box clicks and cream drag ends are checked
 * with that RewardManager first; a locked result stops the event, otherwise it goes out through
 * this view's delegates. Drag begin is forwarded without a check. Start runs LoadItem only when
 * m_autoLoadItem is set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class IcecreamScrollView : MonoBehaviour
{
    /// <summary>
    /// Overwritten by LoadItem with the config entry's totalCount.
    /// </summary>
    public int m_cellCount;
    /// <summary>
    /// Number of rows in a horizontal view, or of columns in a vertical one.
    /// </summary>
    public int m_col_row = 1;
    public GameObject m_content;
    public Vector2 m_cellSize = Vector2.zero;
    public Vector2 m_spacing = Vector2.zero;
    public string m_decType;
    public string m_pathPre;
    public string m_pathSuf;
    public bool m_autoLoadItem;
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onEmptyBoxClick;
    public VoidDelegate onIcecreamDragEnd;
    public VoidDelegate onIcecreamDragBegin;

    private GameObject m_curItem;
    /// <summary>
    /// Boxes in creation order, so a box's list index equals its BaseObject tag.
    /// </summary>
    private List<GameObject> m_list = new List<GameObject>();
    private bool m_scrollEnable = true;

    public bool scrollEnable {
        set {
            m_scrollEnable = value;
            // Needs a ScrollRect on this object and a UGUIDrag on every direct child of m_content;
            // a missing one gives a null reference here.
            ScrollRect sr = gameObject.GetComponent<ScrollRect>();
            sr.enabled = value;

            foreach (Transform child in m_content.transform) {
                GameObject go = child.gameObject;
                UGUIDrag dragComponent = go.GetComponent<UGUIDrag>();
                dragComponent.enabled = value;
            }
        }
        get { return m_scrollEnable; }
    }

    // Use this for initialization
    void Start()
    {
        if (m_autoLoadItem) { 
            LoadItem();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Throws if m_decType is not a key in the config's Decorations.
    /// </summary>
    public void LoadItem() {
        m_list.Clear();
        Dictionary<string, DecorationUtil> decorations = DecorationConfig.Instance.Decorations;
        Debug.Log("=======m_decType==== ==" +m_decType);
        DecorationUtil decUtil = decorations[m_decType];
        Debug.Log("===========x,y,z ==" + decUtil.beginIndex+","+decUtil.totalCount+ ","+decUtil.freeCount);
        m_cellCount = decUtil.totalCount;
        // Destroy takes effect at the end of the frame, so childCount does not shrink during this
        // loop and every old child is reached; the old boxes stay under m_content until then.
        for (int i = 0; i < m_content.transform.childCount;i++ ) {
            GameObject go = m_content.transform.GetChild(i).gameObject;
            Destroy(go);
        }
        ScrollRect sr = gameObject.GetComponent<ScrollRect>();
        if (sr.horizontal){
            int m_rows = m_col_row;
            // The count is rounded up to whole columns; with 5 cells, 2 rows and 100 per cell,
            // (5+1)/2*100 = 300 wide.
            float width = (m_cellCount + m_rows - 1) / m_rows * (m_cellSize.x + m_spacing.x);
            // Room for m_col_row rows, each one cell plus spacing.
            float height = (m_cellSize.y + m_spacing.y) * m_rows;
            m_content.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            m_content.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }else if (sr.vertical){
            int m_rows = m_col_row;
            // Same rounding as the horizontal case, applied to columns: 5 cells in 2 columns with
            // 100 per cell give 300 high.
            float height = (m_cellCount + m_rows - 1) / m_rows * (m_cellSize.y + m_spacing.y);
            float width = (m_cellSize.x + m_spacing.x) * m_rows;
            m_content.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            m_content.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
        for (int i = 0; i < m_cellCount;i++ ) {
            // The prefab loaded from Resources/Prefab/IceBox must carry an IcecreamBox and a
            // RectTransform.
            GameObject go = Instantiate(Resources.Load("Prefab/IceBox") as GameObject);
            go.AddComponent<BaseObject>();
            go.transform.SetParent(m_content.transform, false);
            go.GetComponent<BaseObject>().tag = i;
            IcecreamBox ib = go.GetComponent<IcecreamBox>();
            ib.UpdateFlavor(i);
            ib.onEmptyBoxClick = OnBoxClick;
            ib.onIcecreamDragEnd = OnCreamDragEnd;
            ib.onIcecreamDragBegin = OnCreamDragBegin;
            // Indices 0 to 3 start filled and the rest start empty; with 6 cells, boxes 4 and 5
            // show the gray placeholder.
            if (i > 3) {
                ib.Empty = true;
            }else {
                ib.Empty = false;
            }

            if (sr.horizontal){
                RectTransform rt = go.GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(0, 0.5f);
                rt.anchorMax = new Vector2(0, 0.5f);
               
                // Anchored at the left middle; with 100-wide cells and spacing 10, box 0 sits at x
                // = 10 + 100*1 = 110 and box 1 at 210.
                rt.localPosition = new Vector2(m_spacing.x + m_cellSize.x * (i+1),0);
            }else if (sr.vertical){
                RectTransform rt = go.GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(0, 1);
                rt.anchorMax = new Vector2(0, 1);
                // Anchored top-left; with 100-high cells and spacing 10, box 0 lands at y = -10 -
                // 50 - (10 + 0) = -70 and box 1 at -10 - 50 - (10 + 100) = -170.
                rt.localPosition = new Vector3(m_cellSize.x/2,-m_spacing.y-m_cellSize.y/2-(m_spacing.y+m_cellSize.y*i),0);
                
                Debug.Log("==================="+rt.localPosition);

               
            }
            m_list.Add(go);
        }
        //加锁的装饰物
        RewardManager rm = gameObject.GetComponent<RewardManager>();
        // Runs after the loop, so the RewardManager is given the full box list together with the
        // lock key.
        if (rm != null) {
            rm.m_utils = m_list;
            rm.m_lockKey = m_decType;
            rm.AddLock();
        }
    }

    /// <summary>
    /// Sets the box at index to non-empty, which shows its cream and hides its gray image.
    /// </summary>
    public void SetBoxEmpty(int index) {
        GameObject go = m_list[index];
        go.GetComponent<IcecreamBox>().Empty = false;
    }

    public int GetBoxCount() {
        return m_list.Count;
    }

    public GameObject GetBox(int index){
        Debug.Log("=======count "+m_list.Count);
        Debug.Log("=======GetBox "+index);
        if (index >= m_list.Count || index < 0) {
            Debug.LogError("=======out of range "+index);
        }
        return m_list[index];
    }

    /// <summary>
    /// go is the box root passed on by IcecreamBox; its BaseObject tag is the index sent to the
    /// RewardManager, and a true result from Requeset ends the event here.
    /// </summary>
    private void OnBoxClick(GameObject go) {
        RewardManager rm = gameObject.GetComponent<RewardManager>();
        if (rm != null) { 
            bool isLocked = rm.Requeset(go.gameObject,go.GetComponent<BaseObject>().tag);
            Debug.Log("======request==="+isLocked);
            if (isLocked) {
                return;
            }
        }

        if (onEmptyBoxClick!= null) {
            onEmptyBoxClick(go);
        }
    }

    /// <summary>
    /// Same lock check as OnBoxClick, so a cream dropped from a locked box is not forwarded.
    /// </summary>
    private void OnCreamDragEnd(GameObject go) {
        RewardManager rm = gameObject.GetComponent<RewardManager>();
        if (rm != null) { 
            bool isLocked = rm.Requeset(go.gameObject,go.GetComponent<BaseObject>().tag);
            Debug.Log("======request==="+isLocked);
            if (isLocked) {
                return;
            }
        }
        
        if (onIcecreamDragEnd != null) {
            onIcecreamDragEnd(go);
        }
    }

    private void OnCreamDragBegin(GameObject go) {
        if (onIcecreamDragBegin != null) {
            onIcecreamDragBegin(go);
        }
    }
}
