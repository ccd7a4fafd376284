using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Persistent tutorial hints: a hand that drags or taps, and guide images. Each hint is a
/// SpriteRenderer on the "UI" sorting layer under this object, animated by a sequence with the id
/// "guide". A looping hint stays until RemoveAllGuides; a single one removes itself when it ends.
/// </summary>
public class GuideManager : MonoBehaviour
{
    private const string GuideId = "guide";

    /// <summary>Resources folder of the hand and of the guide images keyed by a plain name.</summary>
    private const string ResourcesFolder = "Guide/";

    static GuideManager m_instance = null;

    private Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();

    public static GuideManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                var go = new GameObject("[GuideManager]");
                return go.AddComponent<GuideManager>();
            }
            return m_instance;
        }
    }

    void Awake()
    {
        if (m_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        m_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Preloads a guide image: a Resources key is a name under Guide/, a StreamingAssets key a
    /// path without ".png".
    /// </summary>
    public void LoadTexute(string key, SpriteLoader.ResourceType from = SpriteLoader.ResourceType.StreamingAssets)
    {
        if (!m_sprites.ContainsKey(key))
        {
            StartCoroutine(SpriteLoader.LoadTexture(from, GetPath(key, from), null, sprite => m_sprites[key] = sprite));
        }
    }

    /// <summary>The hand moves from → to, then starts again at from.</summary>
    public void ShowGuideMove(Vector3 from, Vector3 to, bool loop = true, float delay = 0)
    {
        GameObject hand = CreateGuide("hand", from);
        hand.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(ResourcesFolder + "hand");
        Sequence seq = DOTween.Sequence();
        seq.Append(hand.transform.DOMove(to, 1.2f));
        seq.AppendInterval(0.5f);
        Play(hand, seq, loop, delay);
    }

    /// <summary>The hand presses at pos; Vector3.zero means "tap anywhere" and uses the centre of the view.</summary>
    public void ShowGuideTouch(Vector3 pos = default(Vector3), bool loop = true, float delay = 0)
    {
        if (pos == Vector3.zero)
        {
            pos = Camera.main.transform.position;
            pos.z = 0;
        }
        GameObject hand = CreateGuide("touch", pos);
        hand.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(ResourcesFolder + "hand");
        Sequence seq = DOTween.Sequence();
        seq.Append(hand.transform.DOScale(0.8f, 0.3f));
        seq.Append(hand.transform.DOScale(1f, 0.3f));
        seq.AppendInterval(0.4f);
        Play(hand, seq, loop, delay);
    }

    /// <summary>
    /// Shows a guide image that blinks in place. A key with a folder ("cake/cut/dotline_0") is a
    /// StreamingAssets image, a plain name ("shake", "line") a Resources one, unless LoadTexute
    /// already has it.
    /// </summary>
    public void ShowGuideDisplay(string key, Vector3 pos, bool loop = true, float delay = 0, Vector2 offset = default(Vector2), Vector3 euler = default(Vector3))
    {
        GameObject guide = CreateGuide(key, pos + (Vector3)offset);
        guide.transform.rotation = Quaternion.Euler(euler);
        SpriteRenderer render = guide.GetComponent<SpriteRenderer>();
        Sprite sprite;
        if (m_sprites.TryGetValue(key, out sprite))
        {
            render.sprite = sprite;
        }
        else
        {
            var from = key.Contains("/") ? SpriteLoader.ResourceType.StreamingAssets : SpriteLoader.ResourceType.Resources;
            StartCoroutine(SpriteLoader.LoadTexture(from, GetPath(key, from), guide, s => m_sprites[key] = s));
        }
        Sequence seq = DOTween.Sequence();
        seq.Append(render.DOFade(0.3f, 0.6f));
        seq.Append(render.DOFade(1f, 0.6f));
        Play(guide, seq, loop, delay);
    }

    public void RemoveAllGuides()
    {
        DOTween.Kill(GuideId);
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    private string GetPath(string key, SpriteLoader.ResourceType from)
    {
        return from == SpriteLoader.ResourceType.Resources ? ResourcesFolder + key : key + ".png";
    }

    private GameObject CreateGuide(string name, Vector3 pos)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(transform, false);
        go.transform.position = pos;
        SpriteRenderer render = go.AddComponent<SpriteRenderer>();
        render.sortingLayerName = "UI";
        render.sortingOrder = 100;
        return go;
    }

    /// <summary>The guide stays hidden for delay, then shows and runs seq once or forever.</summary>
    private void Play(GameObject guide, Sequence seq, bool loop, float delay)
    {
        guide.SetActive(false);
        seq.InsertCallback(0, () => guide.SetActive(true));
        seq.SetId(GuideId).SetDelay(delay).SetLoops(loop ? -1 : 1);
        if (!loop)
        {
            seq.OnComplete(() => Destroy(guide));
        }
    }
}
