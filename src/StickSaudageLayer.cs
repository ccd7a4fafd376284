/*
 * Lets the player drop a sausage onto a stick, then animates the sausage sliding onto the stick
 * and the stick straightening before the flow moves on.
 */
using UnityEngine;
using DG.Tweening;

public class StickSaudageLayer : BaseLayer
{

    public GameObject m_plate;
    public GameObject m_stick;
    public GameObject m_sausage;


    public StickSaudageLayer()
    {
    }

    protected override void Start()
    {
        base.Start();


        //注册事件
        m_sausage.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTrigger;
        m_sausage.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
        m_sausage.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;

        // m_strawIndex counts from zero while the stick images start at 1, so index 0 loads
        // stick1.png.
        int index = GameDatas.Instance.m_strawIndex;
        m_stick.GetComponent<DynamicAsset>().url = "corndog/stick/stick" + (index + 1) + ".png";
    }

    void Update()
    {

    }

    public void OnDragBegin(SpriteDrag go)
    {
        go.GetComponent<SortLayerManager>().SetSortLayer("Tool");
    }

    public void OnDragEnd(SpriteDrag go)
    {
        
    }



    /// <summary>
    /// Steps run in order and Join steps run alongside the one before: the sausage rises to y 4.3
    /// and straightens over 0.5 s, the impact sound plays, it slides down to the stick origin over
    /// 0.5 s, then a pause, the stick rotates and centres over 0.5 s, another pause, and OnNextStep
    /// runs, about 2.5 s in all.
    /// </summary>
    void OnDragActionTrigger(SpriteDrag dragSprite, CollisionSpriteTool tool)
    {
        GameObject sausageGO = dragSprite.gameObject;

        sausageGO.GetComponent<DynamicAsset>().url = "corndog/stick/sausage1.png";
        // Reparenting comes first, so the local moves below are relative to the stick.
        sausageGO.transform.SetParent(m_stick.transform);
        UIEffect effect = m_plate.GetComponent<UIEffect>();
        effect.disAppear(true);

        Sequence s = DOTween.Sequence();
        s.Append(sausageGO.transform.DOLocalMove(new Vector3(0, 4.3f), 0.5f));
        s.Join(sausageGO.transform.DOLocalRotate(Vector3.zero, 0.5f));
        s.AppendCallback(() =>
        {
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_liquid_hit, 0, 1);
        });
        s.Append(sausageGO.transform.DOLocalMove(new Vector3(0, 0), 0.5f));
        s.AppendInterval(0.5f);
        s.Append(m_stick.transform.DORotate(Vector3.zero, 0.5f));
        s.Join(m_stick.transform.DOLocalMove(new Vector3(0, 0), 0.5f));
        s.AppendInterval(0.5f);
        s.AppendCallback(() =>
        {
            OnNextStep(1f, -1);

        });
    }

}
