using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Captures a world rectangle at 100 pixels per unit. The picture is composed from the pixels of the visible
/// SpriteRenderers under the capture roots (painters show their canvas through theirs), in sorting order, tinted by
/// their colour and clipped by a SpriteMask2 above them that lists them; the rest is transparent.
/// </summary>
public class ScreenCaptureRect : MonoBehaviour
{
    public Transform[] m_captureList;
    public Vector3 m_leftTop;
    public Vector3 m_rightBottom;

    // Captures kept by name until GameDatas.ClearCaptureDic.
    static readonly Dictionary<string, Texture2D> m_captures = new Dictionary<string, Texture2D>();

    public Texture2D texture { get; private set; }

    public static void ClearCaptures()
    {
        m_captures.Clear();
    }

    public void SetCaptureList(params Transform[] roots)
    {
        m_captureList = roots;
    }

    public void SetLefTopPosition(Vector3 world)
    {
        m_leftTop = world;
    }

    public void SetRightBottomPosition(Vector3 world)
    {
        m_rightBottom = world;
    }

    /// <summary>Takes the picture and shows it on this object's SpriteRenderer, if it has one; keep also stores it under this object's name.</summary>
    public void Capture(bool keep = false)
    {
        texture = Compose(false);
        SpriteRenderer shown = GetComponent<SpriteRenderer>();
        if (shown != null)
        {
            shown.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
        }
        if (keep)
        {
            m_captures[gameObject.name] = texture;
        }
    }

    // Share of the food left (1 = whole) vs the capture under key, stored untouched first (eat layers pass their name).
    public float CaculateTransparentPercent(string key)
    {
        if (!m_captures.ContainsKey(key))
        {
            m_captures[key] = Compose(true);
        }
        float before = Opaque(m_captures[key]);
        return before > 0 ? Opaque(Compose(false)) / before : 0;
    }

    static float Opaque(Texture2D picture)
    {
        return picture.GetPixels().Sum(c => c.a);
    }

    Texture2D Compose(bool untouched)
    {
        float left = Mathf.Min(m_leftTop.x, m_rightBottom.x), bottom = Mathf.Min(m_leftTop.y, m_rightBottom.y);
        int w = Mathf.RoundToInt(Mathf.Abs(m_rightBottom.x - m_leftTop.x) * 100);
        int h = Mathf.RoundToInt(Mathf.Abs(m_leftTop.y - m_rightBottom.y) * 100);
        Color[] pixels = new Color[w * h];
        IEnumerable<SpriteRenderer> renderers = m_captureList.Where(root => root != null)
            .SelectMany(root => root.GetComponentsInChildren<SpriteRenderer>())
            .Where(r => r.enabled && r.sprite != null)
            .OrderBy(r => r.sortingLayerID).ThenBy(r => r.sortingOrder);
        foreach (SpriteRenderer r in renderers)
        {
            Sprite sprite = r.sprite;
            RenderTexturePainter painter = r.GetComponent<RenderTexturePainter>();
            bool asReset = untouched && painter != null && painter.isInited;
            Color[] source = asReset ? painter.untouched : sprite.texture.GetPixels();
            int stride = sprite.texture.width;
            SpriteMask2 mask = r.GetComponentInParent<SpriteMask2>();
            bool clipped = mask != null && mask.maskRenderer.Contains(r);
            // Sprite pixel under the centre of capture pixel (i, j) is origin + i * dx + j * dy.
            Vector3 origin = ToSprite(r, new Vector3(left + 0.005f, bottom + 0.005f));
            Vector3 dx = ToSprite(r, new Vector3(left + 0.015f, bottom + 0.005f)) - origin;
            Vector3 dy = ToSprite(r, new Vector3(left + 0.005f, bottom + 0.015f)) - origin;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    Vector3 s = origin + dx * i + dy * j;
                    if (s.x < 0 || s.y < 0 || s.x >= sprite.rect.width || s.y >= sprite.rect.height)
                    {
                        continue;
                    }
                    if (clipped && !mask.Inside(new Vector3(left + 0.005f + i * 0.01f, bottom + 0.005f + j * 0.01f)))
                    {
                        continue;
                    }
                    int k = ((int)s.y + (int)sprite.rect.y) * stride + (int)s.x + (int)sprite.rect.x;
                    Color c = source[k] * r.color;
                    pixels[j * w + i] = RenderTexturePainter.Over(c, pixels[j * w + i]);
                }
            }
        }
        Texture2D picture = new Texture2D(w, h, TextureFormat.RGBA32, false);
        picture.SetPixels(pixels);
        picture.Apply();
        return picture;
    }

    static Vector3 ToSprite(SpriteRenderer r, Vector3 world)
    {
        Vector3 local = r.transform.InverseTransformPoint(world);
        float ppu = r.sprite.pixelsPerUnit;
        return new Vector3(local.x * ppu + r.sprite.pivot.x, local.y * ppu + r.sprite.pivot.y, 0);
    }
}
