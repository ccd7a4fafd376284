using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads sprites from StreamingAssets (through WWW, ready a frame later) and keeps them by url; a
/// url already loaded calls back at once.
/// </summary>
public class ResManager : MonoBehaviour
{
    public enum AssetType
    {
        Sprite
    }

    public enum AssetPath
    {
        StreamingAssets
    }

    public class Asset
    {
        public string url;
        public Sprite sprite;

        public Asset(string url, AssetType type = AssetType.Sprite, AssetPath path = AssetPath.StreamingAssets, bool flag = false)
        {
            this.url = url;
        }
    }

    private static ResManager m_instance;
    private readonly Dictionary<string, Sprite> m_cache = new Dictionary<string, Sprite>();

    public static ResManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                GameObject go = new GameObject("[ResManager]");
                DontDestroyOnLoad(go);
                m_instance = go.AddComponent<ResManager>();
            }
            return m_instance;
        }
    }

    public void LoadAsset(Asset asset, Action<Asset> done)
    {
        Sprite sprite;
        if (m_cache.TryGetValue(asset.url, out sprite))
        {
            asset.sprite = sprite;
            done(asset);
        }
        else
        {
            StartCoroutine(LoadStreamingAsset(asset, done));
        }
    }

    private IEnumerator LoadStreamingAsset(Asset asset, Action<Asset> done)
    {
        WWW www = new WWW(FileUtil.streamingAssetPath + asset.url);
        yield return www;
        // Readable, because painters read the pixels of the sprites they get.
        Texture2D t = www.texture;
        www.Dispose();
        asset.sprite = m_cache[asset.url] = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f);
        done(asset);
    }
}
