using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clips the listed renderers to maskSize, a rectangle in this object's local space. Nothing is drawn here, so a
/// renderer is clipped whole: hidden while its bounds lie entirely outside the rectangle, shown while they touch it.
/// </summary>
public class SpriteMask2 : MonoBehaviour
{
    public List<Renderer> maskRenderer;
    public Rect maskSize;

    void LateUpdate()
    {
        Vector3 min = transform.TransformPoint(maskSize.min), max = transform.TransformPoint(maskSize.max);
        Rect area = new Rect(min, max - min);
        foreach (Renderer r in maskRenderer)
        {
            // Pieces destroyed by a reset stay in the list.
            if (r == null)
            {
                continue;
            }
            Bounds b = r.bounds;
            r.enabled = area.Overlaps(new Rect(b.min, b.size));
        }
    }
}
