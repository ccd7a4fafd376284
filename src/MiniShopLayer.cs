using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pop-up that sells the decorations or the food pack for a locked item (Resources
/// "Prefab/MiniShopLayer"). unlockAction is raised only when the bought pack covers that item.
/// </summary>
public class MiniShopLayer : PurchaseController
{
    public Text m_info;
    public GameObject m_btnBuy;
    public GameObject m_btnClose;

    public event System.Action<bool> unlockAction;

    bool m_isDec;
    bool m_bought;

    public bool IsDec
    {
        set
        {
            m_isDec = value;
            m_info.text = value ? "Unlock all decorations" : "Unlock all foods";
        }
    }

    void Awake()
    {
        EventTriggerListener.Get(m_btnBuy).OnClick += (go, data) =>
        {
            if (m_isDec)
            {
                BuyDecoration();
            }
            else
            {
                BuyFoods();
            }
        };
        EventTriggerListener.Get(m_btnClose).OnClick += (go, data) =>
        {
            onClose();
            Destroy(gameObject);
        };
        Messenger.AddListener<int>("event_unlock_decoration", OnUnlock);
        Messenger.AddListener<int>("event_unlock_food", OnUnlock);
        Messenger.AddListener<int>("event_unlock_all", OnUnlock);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<int>("event_unlock_decoration", OnUnlock);
        Messenger.RemoveListener<int>("event_unlock_food", OnUnlock);
        Messenger.RemoveListener<int>("event_unlock_all", OnUnlock);
    }

    // Payloads from PurchaseController.CheckIapId: 0 all, 1 decorations, 2 food.
    void OnUnlock(int content)
    {
        m_bought |= content == 0 || content == (m_isDec ? 1 : 2);
    }

    /// <summary>
    /// PurchaseController calls this after a purchase went through.
    /// </summary>
    protected override void OnClickClose()
    {
        if (m_bought && unlockAction != null)
        {
            unlockAction(true);
        }
        Destroy(gameObject);
    }
}
