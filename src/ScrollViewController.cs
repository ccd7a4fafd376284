/*
 * Builds a grid of clickable decoration icons for the category named by m_decType, sizes the grid
 * content to fit, and reports selections through onItemSelected. LoadItem runs from Start when
 * m_autoLoad is set, or can be called later; it rebuilds the cells from DecorationConfig and hands
 * them to an optional RewardManager on the same object. OnClick lets that RewardManager take the
 * click first, then moves the highlight and passes the cell index and the category's
 * DecorationUtil to the listener.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ScrollViewController : MonoBehaviour
{
	public delegate void VoideDelegate(int index, DecorationUtil util);

	public GameObject m_content;

	public string m_decType;

	/// <summary>
	/// Sprite path for every cell's highlight background; empty skips loading it.
	/// </summary>
	public string m_highlightPath = string.Empty;

	public GameObject m_itemPrefab;

	public bool m_autoLoad = true;

	public string m_pathPre = "decoration/icon/";

	public string m_pathSuf = string.Empty;

	/// <summary>
	/// Cells per row for vertical scrolling, or per column for horizontal scrolling.
	/// </summary>
	public int m_col_row = 1;

	public bool m_showHighlight = true;

	public float m_scale = 1f;

	public bool m_animation = true;

	public bool m_showBg = false;

	protected int m_curIndex = -1;

	protected int m_cellCount;

	protected GameObject m_curItem;

	public VoideDelegate onItemSelected;

	protected List<GameObject> m_itemsList = new List<GameObject>();

	protected DecorationUtil m_decUtil;

	/// <summary>
	/// Limits the content slide animation to the first load of this instance.
	/// </summary>
	private bool showAnimation;

	protected bool m_bItemEnable = true;
	
	public GameObject curItem
	{
		get
		{
			return m_curItem;
		}
	}


	public void SetItemClickedEnable(bool enable = true)
	{
		m_bItemEnable = enable;	
	}

	public List<GameObject> ItemsList
	{
		get
		{
			return m_itemsList;
		}
	}

	// Use this for initialization
	protected virtual void Start()
	{
		if (m_autoLoad)
		{
			LoadItem();
		}
	}

	// Update is called once per frame
	void Update()
	{

	}

	public virtual void LoadItem()
	{
		Debug.Log ("========loadItem==="+m_decType);
		var record = DecorationConfig.Instance.Decorations;
		var util = record[m_decType];

		m_decUtil = util;

		Debug.Log("===========x,y,z ==" + util.beginIndex + "," + util.totalCount + "," + util.freeCount);
		m_cellCount = util.totalCount;
		// Destroy takes effect at the end of the frame, so childCount stays fixed while this loop
		// walks the children.
		for (int i = 0; i < m_content.transform.childCount; i++)
		{
			GameObject child = m_content.transform.GetChild(i).gameObject;
			GameObject.Destroy(child);
		}

		m_itemsList.Clear();
		for (int i = 0; i < m_cellCount; i++)
		{
			GameObject newItem = GameObject.Instantiate(m_itemPrefab);
			// The index is stored both as tag and as the name; OnClick parses the name back into
			// the index.
			newItem.AddComponent<BaseObject>().tag = i;
			newItem.name = i.ToString();
			newItem.transform.SetParent(m_content.transform, false);

			var cell = newItem.GetComponent<ItemCell>();
			cell.m_Bg.SetActive(m_showBg);

			m_itemsList.Add(newItem);

			// Icons are numbered from beginIndex: typePath hat, beginIndex 3 and i 0 give
			// decoration/icon/hat/3.png with the default prefix and an empty suffix.
			var imagePath = m_pathPre + util.typePath + "/" + (util.beginIndex + i) + m_pathSuf + ".png";


            Debug.Log("====imagePath======" + imagePath);

            var image = cell.m_Btn.GetComponent<Image>();
			image.SetNativeSize();
            // The load is asynchronous; the url and native size are set only when the callback
            // runs.
            ResManager.Instance.LoadAsset(new ResManager.Asset(imagePath, ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), delegate (ResManager.Asset asset)
            {
                cell.m_Btn.GetComponent<DynamicAsset>().url = imagePath;
                cell.m_Btn.GetComponent<Image>().SetNativeSize();
            });


			if (!string.IsNullOrEmpty(m_highlightPath))
			{
				ResManager.Instance.LoadAsset(new ResManager.Asset(m_highlightPath, ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), delegate (ResManager.Asset asset)
				{
					cell.m_Bg_h.GetComponent<DynamicAsset>().url = m_highlightPath;
					cell.m_Bg_h.GetComponent<Image>().SetNativeSize();
				});
			}
			// Cells start at zero scale and grow to m_scale over 0.3 s after a 0.2 s delay.
			newItem.transform.localScale = Vector3.zero;
			newItem.transform.DOScale(Vector3.one * m_scale, 0.3f).SetDelay(0.2f);

			PointerClickListener.Get(newItem).onClick = OnClick;
		}

		GridLayoutGroup grid = m_content.GetComponent<GridLayoutGroup>();
		if (gameObject.GetComponent<ScrollRect>().vertical)
		{
			// The row count is the ceiling of cells over m_col_row by integer division: 7 cells at
			// 3 per row give 3 rows, so the height is 3 row pitches plus one spacing and the top
			// padding. Here x holds the height and y the width.
			var x = (m_cellCount + m_col_row - 1) / m_col_row * (grid.cellSize.y + grid.spacing.y) + grid.spacing.y + grid.padding.top;
			var y = 1.2f * (grid.cellSize.x + grid.spacing.x) * m_col_row;
			grid.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, y);
			grid.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, x);
		}
		else if (gameObject.GetComponent<ScrollRect>().horizontal)
		{
			// Same sizing along the horizontal axis, counting columns and adding the left padding.
			var x = (m_cellCount + m_col_row - 1) / m_col_row * (grid.cellSize.x + grid.spacing.x) + grid.spacing.x + grid.padding.left;
			var y = 1.2f * (grid.cellSize.y + grid.spacing.y) * m_col_row;
			grid.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
			grid.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
		}


		if (m_animation)
		{
			var size = UnityHelp.GetMainCameraSize();
			if (!showAnimation)
			{
				var seq = DOTween.Sequence();
				// Slides the content toward the middle and then to -size.x/2, 3 s each; later
				// loads jump straight to that end point.
				seq.Append(m_content.transform.DOMove(new Vector3(size.x / 2 - m_content.GetComponent<RectTransform>().sizeDelta.x * 0.8f * 0.01f, m_content.transform.position.y, m_content.transform.position.z), 3f));
				seq.Append(m_content.transform.DOMove(new Vector3(-size.x / 2, m_content.transform.position.y, m_content.transform.position.z), 3f));

				showAnimation = true;

			}
			else
			{
				m_content.transform.position = new Vector3(-size.x / 2, m_content.transform.position.y, m_content.transform.position.z);
			}
		}

		var iManager = gameObject.GetComponent<RewardManager>();
		if (iManager != null)
		{
			iManager.m_utils = m_itemsList;
			// RewardManager receives the cells and the category key as its lock key before AddLock
			// runs.
			iManager.m_endIndex = -1;
			iManager.m_lockKey = m_decType;

			iManager.AddLock();
		}
	}

	void OnClick(GameObject go)
	{
		Debug.Log("======OnClickCallback====m_bItemEnable==" + m_bItemEnable);
		if (!m_bItemEnable)
		{
			return;
		}

		var iRecord = gameObject.GetComponent<RewardManager>();
		if(iRecord != null)
		{
			// A true result means RewardManager handled the click, so no selection happens.
			bool b = iRecord.Requeset(go.gameObject, go.GetComponent<BaseObject>().tag);
			Debug.Log("======request===" + b);
			if(b)
			{
				return;
			}
		}

		var iName = go.name;
		var index = int.Parse(iName);
		var cell = go.GetComponent<ItemCell>();
		if (m_showHighlight)
		{
			cell.SetItemHighlight(true);
		}

		// The previous cell loses its highlight only when a different cell is clicked; clicking
		// the same cell keeps it highlighted and reports it again.
		if (m_curItem != null && m_curItem != go && m_showHighlight)
		{
			m_curItem.GetComponent<ItemCell>().SetItemHighlight(false);
		}

		m_curItem = go;
		m_curIndex = index;
		if (onItemSelected != null)
		{
			onItemSelected(m_curIndex, m_decUtil);
		}
	}
}
