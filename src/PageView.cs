using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// A ScrollRect that pages: page i of the content sits one view width further right, and a drag
/// ends by snapping to the nearest page.
/// </summary>
public class PageView : ScrollRect
{
    public int currentPage { get; private set; }

    float PageWidth
    {
        get { return ((RectTransform)transform).rect.width; }
    }

    public void GotoPage(int page, bool animated)
    {
        currentPage = page;
        float x = -page * PageWidth;
        if (animated)
        {
            content.DOLocalMoveX(x, 0.3f);
        }
        else
        {
            content.localPosition = new Vector3(x, content.localPosition.y, content.localPosition.z);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        int page = Mathf.RoundToInt(-content.localPosition.x / PageWidth);
        GotoPage(Mathf.Clamp(page, 0, content.childCount - 1), true);
    }
}
