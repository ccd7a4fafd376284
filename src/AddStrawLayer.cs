/*
 * Runs the lid and straw step: the player drags the cap onto the drink, which closes the lid and
 * reveals five straws, then drags a straw to pick it. The chosen straw index is stored in
 * GameDatas, and reopening the layer redraws it and shows Next right away.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AddStrawLayer : BaseLayer
{
    public Drink m_drink;
    public GameObject m_cap;
    public GameObject m_straws;

    /// <summary>
    /// Guide-shown flags; index 0 makes the first straw drop clear the guides once, and Reset
    /// clears all flags.
    /// </summary>
    bool[] m_guidesShow = new bool[6];


    protected override void Start()
    {
        base.Start();
        // Straws are found by the names straw1 to straw5, and each loads the matching sprite, e.g.
        // straw3 loads soda/straw/3.png.
        for (int i = 0; i < 5; i++)
        {
            Transform t = m_straws.transform.Find("straw" + (i + 1));
            // Each straw's trigger callback is assigned, replacing any earlier one, while the cap
            // adds to its event.
            t.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTriggerEvent;
            t.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
            // A straw hidden on drop is shown again when its tween back ends.
            t.GetComponent<SpriteDrag>().OnTweenBackAction += (SpriteDrag go) =>
            {
                go.gameObject.SetActive(true);
            };
            t.GetComponent<DynamicAsset>().url = "soda/straw/" + (i + 1) + ".png";
        }
        m_cap.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent += OnDragActionTriggerEvent;
        m_drink.UpdateCup(GameDatas.Instance.m_cupIndex);

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_tool_slide);
        m_cap.GetComponent<UIEffect>().OnShowEnd += () =>
        {
            GuideManager.Instance.ShowGuideMove(m_cap.transform.position, m_drink.transform.position);
        };
        m_straws.GetComponent<UIEffect>().OnShowEnd += () =>
        {
            GuideManager.Instance.ShowGuideMove(m_straws.transform.position + new Vector3(0, 1, 0), m_drink.transform.position);
        };
    }

    protected void Update()
    {

    }

    protected override void OnStart()
    {
        m_gameUI.GetComponent<GameUIManager>().onClick += OnUIButtonClick;
        // A negative index means no straw has been chosen yet.
        if (GameDatas.Instance.m_strawIndex >= 0)
        {
            m_drink.UpdateStraw(GameDatas.Instance.m_strawIndex, false);
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
        }

        m_drink.transform.DOMove(new Vector3(-1.23f,-0.92f,0),0.5f);
    }
    protected override void OnEnd()
    {
        m_gameUI.GetComponent<GameUIManager>().onClick -= OnUIButtonClick;
    }

    void OnUIButtonClick(GameObject go)
    {
        if (go.name == "Btn_Next")
        {
            m_gameUI.ShowButton("Btn_Back", true);
            m_gameUI.ShowButton("Btn_Next", false);
            OnNextStep(1f, -1);
        }
        else if (go.name == "Btn_Reset")
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_reset);
            m_guidesShow = new bool[6];
            GuideManager.Instance.RemoveAllGuides();
        }
    }

    void OnDragActionTriggerEvent(SpriteDrag drag, CollisionSpriteTool tool)
    {
        // Dropping the cap closes the lid and brings in the straw rack; any other dragged object
        // is a straw whose tag is its index.
        if (m_cap == drag.gameObject)
        {
            GuideManager.Instance.RemoveAllGuides();
            drag.gameObject.SetActive(false);
            m_drink.m_cup.CoverLid(true);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_slushy_cup);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great);
            m_straws.GetComponent<UIEffect>().show();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_choose_straw, 0.5f);

        }
        else
        {
            int index = drag.GetComponent<BaseObject>().tag;
            drag.gameObject.SetActive(false);
            // The straw returns to its start while hidden; the tween-back handler shows it again.
            drag.BackPosition();
            m_drink.UpdateStraw(index, true);
            GameDatas.Instance.m_strawIndex = index;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great, 1f);
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
            if (!m_guidesShow[0])
            {
                m_guidesShow[0] = true;
                GuideManager.Instance.RemoveAllGuides();
            }
        }

    }

    void OnDragBegin(SpriteDrag go)
    {
        BaseObject ba = go.GetComponent<BaseObject>();
        if (ba.flag == 0)
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_drag_corn);
        }
        // Tilts the dragged item by -20 degrees at full scale on the UI layer.
        go.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -20));
        go.transform.localScale = new Vector3(1, 1, 1);
        go.GetComponent<SpriteRenderer>().sortingLayerName = "UI";

    }

    private void m_onDragEnd(SpriteDrag go)
    {
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rubbing);
    }

}
