using System.Collections;
using UnityEngine;

/// <summary>
/// Loads an image into a GameObject's SpriteRenderer; run through StartCoroutine.
/// </summary>
public static class SpriteLoader
{
    public enum ResourceType
    {
        Resources,
        StreamingAssets
    }

    /// <summary>
    /// path is a Resources path, or a StreamingAssets file path with its extension. The target may
    /// be null (a preload only) and may be destroyed while the file loads.
    /// </summary>
    public static IEnumerator LoadTexture(ResourceType from, string path, GameObject target, System.Action<Sprite> done = null)
    {
        Sprite sprite;
        if (from == ResourceType.Resources)
        {
            sprite = Resources.Load<Sprite>(path);
        }
        else
        {
            WWW www = new WWW(FileUtil.streamingAssetPath + path);
            yield return www;
            Texture2D t = www.texture;
            sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f);
            www.Dispose();
        }

        if (target != null)
        {
            target.GetComponent<SpriteRenderer>().sprite = sprite;
        }
        if (done != null)
        {
            done(sprite);
        }
    }
}
