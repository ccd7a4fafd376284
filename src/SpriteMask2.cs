using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clips the listed renderers (children of this object) to maskSize, a rectangle in this object's local space: they
/// draw only inside it, so a piece that crosses the edge shows only its inner part. ScreenCaptureRect asks Inside for
/// each pixel it draws of them.
/// </summary>
public class SpriteMask2 : MonoBehaviour
{
    public List<Renderer> maskRenderer;
    public Rect maskSize;

    public bool Inside(Vector3 world)
    {
        return maskSize.Contains(transform.InverseTransformPoint(world));
    }
}
