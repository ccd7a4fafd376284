using UnityEngine;

/// <summary>
/// The home screen's shop window (Resources "Prefab/ShopLayer"): its buttons buy the food pack, the
/// decorations, no ads or everything, or restore the purchases. Close, or a purchase that went through,
/// removes it.
/// </summary>
public class ShopLayer : PurchaseController
{
    public GameObject m_btnFood;
    public GameObject m_btnDecoration;
    public GameObject m_btnAds;
    public GameObject m_btnAll;
    public GameObject m_btnRestore;
    public GameObject m_btnClose;

    void Awake()
    {
        EventTriggerListener.Get(m_btnFood).OnClick += (go, data) => BuyFoods();
        EventTriggerListener.Get(m_btnDecoration).OnClick += (go, data) => BuyDecoration();
        EventTriggerListener.Get(m_btnAds).OnClick += (go, data) => BuyAds();
        EventTriggerListener.Get(m_btnAll).OnClick += (go, data) => BuyAll();
        EventTriggerListener.Get(m_btnRestore).OnClick += (go, data) => Restore();
        EventTriggerListener.Get(m_btnClose).OnClick += (go, data) =>
        {
            onClose();
            Destroy(gameObject);
        };
    }

    /// <summary>
    /// PurchaseController calls this after a purchase went through.
    /// </summary>
    protected override void OnClickClose()
    {
        Destroy(gameObject);
    }
}
