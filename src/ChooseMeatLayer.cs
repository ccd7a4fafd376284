/*
 * Meat selection screen. Each tap stores the index in GameDatas.m_meatIndex, moves the m_ok marker
 * onto the tapped item and shows Btn_Next, so the choice can change until Next is pressed. Next
 * then disables item clicks, hides the list and advances. The decorating step reads m_meatIndex
 * later. OnStart and OnEnd pair the subscription and unsubscription of the click handler.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ChooseMeatLayer : BaseLayer {

    public ScrollViewController m_scrollview;

    public GameObject m_ok;

    /// <summary>
    /// It is cleared and set again within one call, so it guards only against re-entry during that
    /// call.
    /// </summary>
    private bool canTouch = true;

	// Use this for initialization
    protected override void Start()
    {
        base.Start();
        m_scrollview.onItemSelected = OnItemSelected;
    }
	
	// Update is called once per frame
    void Update()
    {

    }

    protected override void OnStart()
    {
        m_scrollview.gameObject.SetActive(true);
        m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_slide_sight);

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_choose_meat_grill, 0.5f);
    }

    protected override void OnEnd()
    {
        m_scrollview.gameObject.SetActive(false);
        m_ok.SetActive(false);
        m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
    }

    private void OnGameUIClick(GameObject go)
    {
        if (go.name == "Btn_Next")
        {
            m_scrollview.GetComponent<ScrollViewController>().SetItemClickedEnable(false);
            m_scrollview.GetComponent<ScrollRect>().viewport.GetComponent<Mask>().enabled = true;
            m_scrollview.GetComponent<UIEffect>().disAppear(true);
            OnNextStep();
        }
    }

    private void OnItemSelected(int index,DecorationUtil util)
    {
        if (!canTouch)
        {
            return;
        }
        canTouch = false;
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice(), 0.5f);
        m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
        m_ok.SetActive(true);
        // Reparenting with worldPositionStays false keeps the marker's local values. The next line
        // then places it at (10, -50) relative to the tapped item.
        m_ok.transform.SetParent(m_scrollview.GetComponent<ScrollViewController>().curItem.transform, false);
        m_ok.transform.localPosition = new Vector3(10f, -50f, 0f);
        GameDatas.Instance.m_meatIndex = index;

        canTouch = true;
    }

}
