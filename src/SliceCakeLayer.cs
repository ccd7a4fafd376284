/*
 * Drives a three-cut cake slicing step with a draggable knife. m_cutCount (0 to 2, and 3 when
 * done) picks the guide image, the knife material, the cake's Line child to paint and the rule
 * that keeps the knife on that cut's path. Hovering over the cake paints along the line while a
 * PaintCompleteChecker measures coverage. At 80% the cut completes, the knife is parked above the
 * cake and the next guide appears, and after the third cut the layer advances. The knife's
 * BaseObject.flag is 1 while a line is set up and 0 otherwise.
 */
using DG.Tweening;
using UnityEngine;

[XLua.LuaCallCSharp]
public class SliceCakeLayer : BaseLayer
{
    public GameObject m_stand;
    public GameObject m_cake;
    public Transform m_cakeCenter;
    public GameObject m_knife;
    /// <summary>
    /// Indices 0 to 2 are the knife materials for each cut and index 3 is the one restored between
    /// cuts, so the array needs at least four entries.
    /// </summary>
    public Material[] m_cakeMat;

    /// <summary>
    /// Line being cut now. It is null between cuts, which keeps hover from painting until the next
    /// setup.
    /// </summary>
    public GameObject m_curCutLine;
    /// <summary>
    /// Cuts finished so far, 0 to 3, which is also the index of the next cut.
    /// </summary>
    private int m_cutCount = 0;

    protected override void Start()
    {
        base.Start();
        Debug.Log("=========7=========");

        CollisionSpriteTool tool = m_knife.GetComponent<CollisionSpriteTool>();
        tool.m_onHoverCollisions += OnToolHoverCollision;
        tool.m_onHoverOutCollisions += OnToolHoverOutCollision;
        m_knife.GetComponent<SpriteDrag>().OnBeginDragAction += OnDragBegin;
        m_knife.GetComponent<SpriteDrag>().OnEndDragAction += OnDragEnd;


        // Preloads the three guide images so that ShowGuideDisplay can later show them by the same
        // paths.
        for (int i = 0; i < 3; i++)
        {
            GuideManager.Instance.LoadTexute("cake/cut/dotline_" + i, SpriteLoader.ResourceType.StreamingAssets);
        }

        // The first guide appears only after the cake's show effect ends. Later guides are shown
        // from the cut-complete sequences.
        m_cake.GetComponent<UIEffect>().OnShowEnd += () =>
        {
            GuideManager.Instance.ShowGuideDisplay("cake/cut/dotline_" + m_cutCount, m_cake.transform.position);
        };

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
        // Releasing the knife only silences the rubbing loop. Line and flag state are kept for the
        // next drag.
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rubbing);
    }
    public void OnToolHoverCollision(Collider2D col, SpriteDrag drag)
    {
        var go = drag.gameObject;

        if (go == m_knife)
        {
            // On the first hover since a reset, the knife takes this cut's material and the
            // matching Line child gets its mask. The cake must have children Line0 to Line2.
            if (go.GetComponent<BaseObject>().flag == 0)
            {
                go.GetComponent<BaseObject>().flag = 1;
                go.GetComponent<SpriteRenderer>().material = m_cakeMat[m_cutCount];
                m_curCutLine = m_cake.transform.Find("Line" + m_cutCount).gameObject;
                // The texture loads asynchronously, so until Init runs the isInited check below
                // skips painting and percent stays 0.
                ResManager.Instance.LoadAsset(new ResManager.Asset("cake/cut/cut_line" + m_cutCount + ".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), (ResManager.Asset asset) =>
                {
                    m_curCutLine.GetComponent<RenderTexturePainter>().sourceTexture = asset.sprite.texture;
                    m_curCutLine.GetComponent<RenderTexturePainter>().Init();
                });
            }
            if (m_curCutLine)
            {
                // pos is the trigger point relative to the cake centre. Once pos is corrected, the
                // knife is placed at the centre plus pos minus the trigger's local position.
                var pos = m_knife.GetComponent<SpriteDrag>().triggerPos.transform.position - m_cakeCenter.position;
                var pos2 = m_knife.GetComponent<SpriteDrag>().triggerPos.transform.localPosition;
                AudioManager.Instance.PlayMusic(SoundConifgs.Sound_rubbing, 1, true);
                //调整刀的位置
                if (m_cutCount == 0)
                {
                    // Cut 0 keeps pos.y within a band 0.5 tall just under the line y = -0.4x,
                    // snapping to 0.1 below that line when outside. For example, pos (1, 0) lies
                    // above -0.4, so y becomes -0.5.
                    if (pos.y > -pos.x * 0.4f || pos.y < -pos.x * 0.4f - 0.5f)
                    {
                        pos.y = -pos.x * 0.4f - 0.1f;
                    }
                    m_knife.transform.position = m_cakeCenter.position + pos - pos2;
                }
                if (m_cutCount == 1)
                {
                    // Cut 1 mirrors cut 0 with slope +0.4. For pos (1, 0), 0 is neither above 0.4
                    // nor below -0.1, so y stays 0.
                    if (pos.y > pos.x * 0.4f || pos.y < pos.x * 0.4f - 0.5f)
                    {
                        pos.y = pos.x * 0.4f - 0.1f;
                    }
                    m_knife.transform.position = m_cakeCenter.position + pos - pos2;
                }
                if (m_cutCount == 2)
                {
                    // Cut 2 runs vertically: x is kept between -0.7 and -0.4, otherwise set to
                    // -0.6, and z is zeroed only in this case.
                    if (pos.x > -0.4f || pos.x < -0.7f)
                    {
                        pos.x = -0.6f;
                    }
                    var knifePos = m_cakeCenter.position + pos - pos2;
                    knifePos.z = 0;
                    m_knife.transform.position = knifePos;
                }

                var screenPos = Camera.main.WorldToScreenPoint(go.GetComponent<SpriteDrag>().triggerPos.transform.position);
                float percent = 0;
                if (m_curCutLine.GetComponent<RenderTexturePainter>().isInited)
                {
                    m_curCutLine.GetComponent<RenderTexturePainter>().Drawing(screenPos);
                    m_curCutLine.GetComponent<PaintCompleteChecker>().Drawing(screenPos);
                    percent = m_curCutLine.GetComponent<PaintCompleteChecker>().Progress * 100;
                }
                // Completing a cut disables dragging, advances m_cutCount and clears m_curCutLine,
                // so further hover does nothing until the sequence re-enables the drag.
                if (percent >= 80)
                {
                    drag.enabled = false;
                    m_cutCount++;
                    AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_rubbing);
                    GuideManager.Instance.RemoveAllGuides();
                    go.GetComponent<BaseObject>().flag = 0;
                    m_curCutLine.GetComponent<RenderTexturePainter>().ShowScribbleComplete();
                    m_curCutLine = null;
                    if (m_cutCount == 1)
                    {
                        // After half a second the knife gets the neutral material and the next
                        // cut's guide appears. The knife then glides 2 units above the cake before
                        // dragging is allowed again.
                        Sequence s = DOTween.Sequence();
                        s.AppendInterval(0.5f);
                        s.AppendCallback(() =>
                        {
                            go.GetComponent<SpriteRenderer>().material = m_cakeMat[3];
                            GuideManager.Instance.ShowGuideDisplay("cake/cut/dotline_" + m_cutCount, m_cake.transform.position);
                        });
                        s.Append(go.transform.DOMove(m_cake.transform.position + new Vector3(0, 2.0f, 0), 0.5f));
                        s.AppendCallback(() =>
                        {
                            go.GetComponent<BaseObject>().flag = 0;
                            drag.enabled = true;
                        });
                    }
                    else if (m_cutCount == 2)
                    {
                        Sequence s = DOTween.Sequence();
                        s.AppendInterval(0.5f);
                        s.AppendCallback(() =>
                        {
                            go.GetComponent<SpriteRenderer>().material = m_cakeMat[3];
                            GuideManager.Instance.ShowGuideDisplay("cake/cut/dotline_" + m_cutCount, m_cake.transform.position);
                        });
                        s.Append(go.transform.DOMove(m_cake.transform.position + new Vector3(0, 2.0f, 0), 0.5f));
                        // For the vertical third cut the knife is also rotated to (0, -60, 0)
                        // while it moves.
                        s.Join(go.transform.DOLocalRotate(new Vector3(0, -60, 0), 0.5f));
                        s.AppendCallback(() =>
                        {
                            go.GetComponent<BaseObject>().flag = 0;
                            drag.enabled = true;
                        });
                    }
                    else if (m_cutCount == 3)
                    {
                        // After the last cut the knife disappears and OnNextStep(1) follows, with
                        // no move back above the cake.
                        Sequence s = DOTween.Sequence();
                        s.AppendInterval(0.5f);
                        s.AppendCallback(() =>
                        {
                            go.GetComponent<SpriteRenderer>().material = m_cakeMat[3];
                            drag.gameObject.GetComponent<UIEffect>().disAppear();
                        });
                        s.AppendCallback(() =>
                        {
                            OnNextStep(1);
                        });
                    }
                }
            }
        }
    }
    public void OnToolHoverOutCollision(Collider2D col, SpriteDrag drag)
    {
        var go = drag.gameObject;
        if (go == m_knife)
        {
            // Leaving the cake mid-cut resets the knife to 0 and the neutral material, so the next
            // hover repeats the setup and reloads the line's texture.
            if (go.GetComponent<BaseObject>().flag == 1)
            {
                go.GetComponent<BaseObject>().flag = 0;
                go.GetComponent<SpriteRenderer>().material = m_cakeMat[3];
            }
            // Ending the stroke needs an initialised painter, since nothing was drawn without the
            // texture.
            if (m_curCutLine && m_curCutLine.GetComponent<RenderTexturePainter>().isInited)
            {
                m_curCutLine.GetComponent<RenderTexturePainter>().EndDraw();
                m_curCutLine.GetComponent<PaintCompleteChecker>().EndDraw();
            }
        }
    }


}
