using UnityEngine;

/// <summary>
/// Measures the share of its check area that the strokes have covered, from the same screen points and pen as the
/// RenderTexturePainter next to it. The area is checkData's points, or without checkData every pixel of the painter's
/// image that is not transparent.
/// </summary>
[RequireComponent(typeof(RenderTexturePainter))]
public class PaintCompleteChecker : MonoBehaviour
{
    public ScribbleCheckData checkData;

    private Texture2D m_canvas;
    private bool[] m_area;
    private bool[] m_covered;
    private int m_areaCount;
    private int m_coveredCount;
    private Vector2? m_last;

    public float Progress
    {
        get { return m_areaCount > 0 ? (float)m_coveredCount / m_areaCount : 0; }
    }

    public void Drawing(Vector3 screenPos, Camera cam = null)
    {
        RenderTexturePainter painter = GetComponent<RenderTexturePainter>();
        if (!painter.isInited)
        {
            return;
        }
        // The area is built for the painter's current canvas, again after Reset or a new Init.
        if (m_canvas != painter.canvas)
        {
            Build(painter);
        }
        Vector2 p = painter.CanvasPoint(screenPos, cam);
        painter.Stroke(m_last, p, painter.penTex, 1, (x, y, pen) =>
        {
            int i = y * m_canvas.width + x;
            if (!m_covered[i])
            {
                m_covered[i] = true;
                m_coveredCount += m_area[i] ? 1 : 0;
            }
        });
        m_last = p;
    }

    public void EndDraw()
    {
        m_last = null;
    }

    public void Reset()
    {
        m_canvas = null;
        m_areaCount = 0;
        m_coveredCount = 0;
        m_last = null;
    }

    void Build(RenderTexturePainter painter)
    {
        m_canvas = painter.canvas;
        int w = m_canvas.width, h = m_canvas.height;
        m_area = new bool[w * h];
        m_covered = new bool[w * h];
        m_areaCount = 0;
        m_coveredCount = 0;
        m_last = null;
        if (checkData != null)
        {
            foreach (Vector2 p in checkData.points)
            {
                m_area[Mathf.Clamp((int)(p.y * h), 0, h - 1) * w + Mathf.Clamp((int)(p.x * w), 0, w - 1)] = true;
            }
        }
        else
        {
            for (int i = 0; i < m_area.Length; i++)
            {
                m_area[i] = painter.full[i].a > 0;
            }
        }
        foreach (bool inArea in m_area)
        {
            m_areaCount += inArea ? 1 : 0;
        }
    }
}
