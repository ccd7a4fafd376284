/*
 * Builds the burger shown on screen from a bottom bun, a top bun, a meat sprite and a stack of
 * decoration sprites, and then closes it. UpdateBurger picks the bun art from a flavor index,
 * except index 7, which builds three masked layers per bun from GameDatas choices. AddDecoration
 * and CoverBurger share m_addCount: the first uses it to stack each item higher, and the second
 * uses it, capped at maxCount, to set the lid's height. ResetDecoration zeroes the counter and
 * destroys the stacked children.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Options;

public class Burger : MonoBehaviour {

    public GameObject m_down;
    public GameObject m_up;
    public GameObject m_meat;
    public GameObject m_decoration;
    int m_burgerType;
    /// <summary>
    /// Decorations added since the last reset. It sets both each item's height and its draw order.
    /// </summary>
    private int m_addCount;
    private int maxCount = 15;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


    /// <summary>
    /// 显示面包
    /// </summary>
    public void UpdateBurger(int index)
    {
        m_burgerType = index;
        if (index == 7)
        {
            // Each pass adds one bottom layer and one top layer. m_flavorsIndex[0..2] feeds the
            // bottom bun and [3..5] the top, so the array needs at least six entries.
            for (int i = 0; i < 3; i++)
            {
                // Each layer gets its own instantiated copy of the mask material.
                Material material1 = Instantiate(Resources.Load("Material/RiceDownMask" + i) as Material) as Material;
                Material material2 = Instantiate(Resources.Load("Material/RiceUpMask" + i) as Material) as Material;
                m_down.GetComponent<Container>().AddFood("burger/make/finish/rice_down" + (GameDatas.Instance.m_flavorsIndex[i] + 1) + ".png", material1, false, 0, new Vector3(0f, -0.33f, 0f));
                m_down.transform.localPosition = new Vector3(0, 0.2f, 0);
                Debug.LogError("=========burger/make/finish/rice_up" + (GameDatas.Instance.m_flavorsIndex[i + 3] + 1) + ".png");
                m_up.GetComponent<Container>().AddFood("burger/make/finish/rice_up" + (GameDatas.Instance.m_flavorsIndex[i + 3] + 1) + ".png", material2, false, 3);
                // After the third top layer, one extra sprite is laid on the top bun.
                if (i == 2)
                {
                    m_up.GetComponent<Container>().AddFood("burger/make/ingredient/sesame0.png", null, true, 2, new Vector3(0, 0.5f, 0));
                }
            }
            // Returning here keeps the single-sprite DynamicAsset urls below from replacing the
            // layers.
            return;
        }
        // File numbers are one-based: index 0 loads down1.png and up1.png.
        m_down.GetComponent<DynamicAsset>().url = "burger/bread/down" + (index + 1) + ".png";
        m_up.GetComponent<DynamicAsset>().url = "burger/bread/up" + (index + 1) + ".png";
    }

    /// <summary>
    /// 展示肉
    /// </summary>
    public void ShowMeat(int index)
    {
        m_meat.GetComponent<DynamicAsset>().url = "burger/roast/" + (index + 1) + "/4.png";
    }

    public void AddDecoration(string path)
    {
        ++m_addCount;
        // m_meat acts as the template, so every decoration starts with its DynamicAsset and
        // SpriteRenderer.
        GameObject go = Instantiate(m_meat) as GameObject;
        go.GetComponent<DynamicAsset>().url = path;
        go.transform.SetParent(m_decoration.transform, false);
        // The first item sits at y=0.6 and the tenth at y=2.4.
        float y = 0.2f * m_addCount + 0.4f;
        go.transform.localPosition = new Vector3(0f, y);
        go.GetComponent<SpriteRenderer>().sortingOrder = m_addCount;
        // After maxCount (15) items, new ones all sit at y=3.4, but their sortingOrder keeps
        // rising.
        if (m_addCount > maxCount)
        {
            go.transform.localPosition = new Vector3(0f, 0.2f * maxCount + 0.4f);
        }
    }

    public void ResetDecoration()
    {
        m_addCount = 0;
        foreach (Transform t in m_decoration.transform)
        {
            DestroyObject(t.gameObject);
        }
    }

    //盖上盖子
    public void CoverBurger(bool animate = true)
    {
        // The lid sits 0.6 above the top item. With 5 items it goes to y=2.0; with 20, the count
        // is capped at 15, giving y=4.0.
        float temp = Mathf.Min(m_addCount, maxCount);
        m_up.SetActive(true);
        if (animate)
        {
            //up down
            Sequence seq = DOTween.Sequence();
            // The three tweens run one after another: the lid drops in over 0.5 s, then the whole
            // burger squashes and recovers, for 1.1 s in total.
            seq.Append(m_up.transform.DOLocalMove(new Vector3(0f, 0.2f * temp + 1f), 0.5f));
            seq.Append(this.transform.DOScaleY(0.9f, 0.3f));
            seq.Append(this.transform.DOScaleY(1f, 0.3f));
        }
        else
        {
            m_up.transform.localPosition = new Vector3(0f, 0.2f * temp + 1f);
        }
    }
}
