/*
 * Builds a horizontal row of decoration category icons from DecorationConfig's type list for
 * m_decType and reports the chosen entry through onItemSelected. Start records which ScrollRect
 * axes were enabled, so allowScroll can later switch only those, then loads the cells if
 * m_autoLoad is set. OnClick first offers the click to an optional RewardManager, then updates the
 * highlight and an optional raise or zoom on the chosen and previous cells. m_curItem and
 * m_curIndex carry the selection from one click to the next.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class TypeScrollViewController : MonoBehaviour
{
	/// <summary>
	/// Effect on a newly selected cell when m_allowFade is off: none, a 20-unit raise, or a zoom to
	/// 1.1.
	/// </summary>
	public enum ItemAnimationType
	{
		None,
		Up,
		Zoom
	}
	public delegate void VoideDelegate(int index, DecorationTypeUtil unit);

	public GameObject m_content;

	public string m_decType;

	public GameObject m_itemPrefab;

	public string m_pathPre = "decoration/icon/";

    /// <summary>
    /// Suffix appended to an icon name to form its highlight sprite path; empty turns highlighting
    /// off.
    /// </summary>
    public string m_hightLight = string.Empty;

	public bool m_autoLoad;

	public float m_scale = 1f;

	public ItemAnimationType m_animationType;

	private int m_curIndex = -1;

	private GameObject m_curItem;

	private int m_cellCount;

	/// <summary>
	/// Axes enabled on the ScrollRect at Start; allowScroll changes only these.
	/// </summary>
	private bool m_horizontal;

	private bool m_vertical;

	public bool m_allowScroll = true;

	/// <summary>
	/// Lets a second click on the selected cell deselect it.
	/// </summary>
	public bool m_allowFade = false;

	public VoideDelegate onItemSelected;

	private List<DecorationTypeUtil> m_decList = new List<DecorationTypeUtil>();

	private List<GameObject> m_itemsList = new List<GameObject>();

	/// <summary>
	/// Resting local y of a cell for the Up animation, set by LoadItem to minus half the cell
	/// height.
	/// </summary>
	private float m_posY;

	private bool m_bItemEnable = true;
	
	public GameObject curItem
	{
		get
		{
			return m_curItem;
		}
	}

	/// <summary>
	/// Write-only; before Start both axis flags are false, so setting it then only stores the
	/// value.
	/// </summary>
	public bool allowScroll
	{
		set
		{
			m_allowScroll = value;
			if (m_horizontal)
			{
				gameObject.GetComponent<ScrollRect>().horizontal = m_allowScroll;
			}

			if (m_vertical)
			{
				gameObject.GetComponent<ScrollRect>().vertical = m_allowScroll;
			}
		}
	}

	public void SetItemClickedEnable(bool enable = true)
	{
		m_bItemEnable = enable;
	}
	// Use this for initialization
	void Start()
	{
		Debug.Log("=====m_allowScroll====="+m_allowScroll);

		// The original axes are read here; a value set before Start is applied to them now.
		m_horizontal = gameObject.GetComponent<ScrollRect>().horizontal;
		m_vertical = gameObject.GetComponent<ScrollRect>().vertical;
		allowScroll = m_allowScroll;

		if (m_autoLoad)
		{
			LoadItem();
		}
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void LoadItem()
	{
		var record = DecorationConfig.Instance.DecorationTypes;
		m_decList = record[m_decType];
		m_cellCount = m_decList.Count;
		for (int i = 0; i < m_content.transform.childCount; i++)
		{
			GameObject child = m_content.transform.GetChild(i).gameObject;
			GameObject.Destroy(child);
		}

		m_itemsList.Clear();
		for (int i = 0; i < m_cellCount; i++)
		{
			var itemUtil = m_decList[i];
			GameObject newItem = GameObject.Instantiate(m_itemPrefab);
			newItem.AddComponent<BaseObject>().tag= i;
			newItem.name = i.ToString();
			newItem.transform.SetParent(m_content.transform, false);
			newItem.transform.localScale = Vector3.one * m_scale;

			var cell = newItem.GetComponent<ItemCell>();
			// Type cells show only their background image, so the button is hidden.
			cell.m_Btn.SetActive(false);

			m_itemsList.Add(newItem);

			// Example: iconName chair gives decoration/icon/chair.png, and with the suffix _h the
			// highlight path becomes decoration/icon/chair_h.png.
			var pathBg = m_pathPre + itemUtil.iconName + ".png";

			var image2 = cell.m_Bg.GetComponent<Image>();
			image2.SetNativeSize();
            // The url is assigned at once, with no load callback.
            cell.m_Bg.GetComponent<DynamicAsset>().url = pathBg;

            if (!string.IsNullOrEmpty(m_hightLight))
            {
                var pathHilight = m_pathPre + itemUtil.iconName + m_hightLight + ".png";
                var image3 = cell.m_Bg_h.GetComponent<Image>();
                cell.m_Bg_h.GetComponent<DynamicAsset>().url = pathHilight;

                image3.SetNativeSize();
            }
			
			PointerClickListener.Get(newItem).onClick = OnClick;
		}

		GridLayoutGroup grid = m_content.GetComponent<GridLayoutGroup>();
		// The width fits all cells in one row: 5 cells of width 100 with spacing 10 and padding 0
		// give 5*110 + 10 = 560. The height is 1.2 times the cell width.
		var x = m_cellCount * (grid.cellSize.x + grid.spacing.x) + grid.spacing.x + grid.padding.left;
		var y = 1.2f * grid.cellSize.x;
		grid.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
		grid.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);

		m_posY = -grid.cellSize.y / 2;

		var iManager = gameObject.GetComponent<RewardManager>();
		if (iManager != null)
		{
			iManager.m_utils = m_itemsList;
			iManager.m_lockKey = m_decType;
			// RewardManager gets a begin and end index of 2 for this list.
			iManager.m_beginIndex = 2;
			iManager.m_endIndex = 2;

			iManager.AddLock();
		}
	}

	void OnClick(GameObject go)
	{
		if(!m_bItemEnable)
		{
			return;
		}
		Debug.Log("======OnClickCallback");
		var iRecord = gameObject.GetComponent<RewardManager>();
		if(iRecord != null)
		{
			bool b = iRecord.Requeset(go.gameObject, go.GetComponent<BaseObject>().tag);
            Debug.Log("======request===" + b);
			if(b)
			{
				return;
			}
		}

		var iName = go.name;
		// The same index selects the m_decList entry passed to the listener.
		var index = int.Parse(iName);

		var cell = go.GetComponent<ItemCell>();
		// With fading on, clicking the selected item again reports -1 with the first entry and
		// clears m_curItem, so a further click selects it again.
		if (m_allowFade)
		{
			if (go == m_curItem)
			{
				if(onItemSelected != null)
				{
					onItemSelected(-1, m_decList[0]);
				}

				if(!string.IsNullOrEmpty(m_hightLight))
				{
					cell.SetItemHighlight(false);
				}
				m_curItem = null;
			}
			else
			{
				if (!string.IsNullOrEmpty(m_hightLight))
				{
					cell.SetItemHighlight(true);
					if (m_curItem != null)
					{
						m_curItem.GetComponent<ItemCell>().SetItemHighlight(false);
					}
				}

				m_curItem = go;
				m_curIndex = index;
				if (onItemSelected != null)
				{
					onItemSelected(m_curIndex, m_decList[m_curIndex]);
				}
			}
		}
		else
		{
			// Without fading, clicking the current cell does nothing.
			if (go == m_curItem)
			{
				return;
			}

			if (!string.IsNullOrEmpty(m_hightLight))
			{
				cell.SetItemHighlight(true);
				if (m_curItem != null)
				{
					m_curItem.GetComponent<ItemCell>().SetItemHighlight(false);
				}
			}

			if (m_animationType == ItemAnimationType.Up)
			{
				if (m_curItem != null)
				{
					// The previous cell drops back to m_posY while the new one rises 20 units
					// above it, both over 0.3 s.
					var posq = m_curItem.transform.localPosition;
					posq.y = m_posY;
					m_curItem.transform.DOLocalMove(posq, 0.3f);
				}

				var posn = go.transform.localPosition;
				posn.y = m_posY + 20;
				go.transform.DOLocalMove(posn, 0.3f);
			}
			else if (m_animationType == ItemAnimationType.Zoom)
			{
				if (m_curItem != null)
				{
					// Zoom resets to the cells' own scale.
					m_curItem.transform.DOScale(m_scale, 0.3f);
				}

				// Selected cells zoom to 1.1 whatever m_scale is.
				go.transform.DOScale(1.1f, 0.3f);
			}
			m_curItem = go;
			m_curIndex = index;
			Debug.Log("======onItemSelected" + onItemSelected);
			if (onItemSelected != null)
			{
				Debug.Log("======onItemSelected" + onItemSelected);
				onItemSelected(m_curIndex, m_decList[m_curIndex]);
			}
		}
	}
}
