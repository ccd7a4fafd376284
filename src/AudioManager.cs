using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sounds from Resources: one background music, looping sounds keyed by their path,
/// and one-shot effects. It lives across scene loads.
/// </summary>
public class AudioManager : MonoBehaviour
{
    static AudioManager m_instance;

    AudioSource m_bgSource;
    float m_bgVolume = 1;
    readonly Dictionary<string, AudioSource> m_music = new Dictionary<string, AudioSource>();
    readonly List<AudioSource> m_effects = new List<AudioSource>();

    public static AudioManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new GameObject("[AudioManager]").AddComponent<AudioManager>();
                DontDestroyOnLoad(m_instance.gameObject);
            }
            return m_instance;
        }
    }

    public float bgMusicVolume
    {
        get
        {
            return m_bgVolume;
        }
        set
        {
            m_bgVolume = value;
            if (m_bgSource != null)
            {
                m_bgSource.volume = value;
            }
        }
    }

    AudioSource NewSource(string path, AudioClip clip, float volume, bool loop)
    {
        GameObject go = new GameObject(path);
        go.transform.SetParent(transform);
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.loop = loop;
        return source;
    }

    /// <summary>
    /// Plays a one-shot effect after delay seconds.
    /// </summary>
    public void PlaySoundEffect(string path, float delay = 0, float volume = 1)
    {
        // Effects that have ended are gone; only the ones still to stop are kept.
        m_effects.RemoveAll(s => s == null);
        AudioSource source = NewSource(path, Resources.Load<AudioClip>(path), volume, false);
        m_effects.Add(source);
        source.PlayDelayed(delay);
        Destroy(source.gameObject, delay + source.clip.length);
    }

    public void StopAllEffect()
    {
        foreach (AudioSource source in m_effects)
        {
            if (source)
            {
                Destroy(source.gameObject);
            }
        }
        m_effects.Clear();
    }

    /// <summary>
    /// Starts a sound kept under its path. A sound that is already playing is left as it is, so
    /// callers may call this every frame. The game always passes false for flag, which changes nothing.
    /// </summary>
    public void PlayMusic(string path, float volume = 1, bool loop = true, bool flag = false)
    {
        AudioSource source;
        if (m_music.TryGetValue(path, out source) && source)
        {
            if (source.isPlaying)
            {
                return;
            }
            source.volume = volume;
            source.loop = loop;
        }
        else
        {
            source = NewSource(path, Resources.Load<AudioClip>(path), volume, loop);
            m_music[path] = source;
        }
        source.Play();
    }

    public void StopMusicByPath(string path)
    {
        AudioSource source;
        if (m_music.TryGetValue(path, out source) && source)
        {
            source.Stop();
        }
    }

    public void StopAllMusic()
    {
        foreach (AudioSource source in m_music.Values)
        {
            if (source)
            {
                source.Stop();
            }
        }
    }

    public void PlayBgMusic(string path, bool loop)
    {
        PlayBgMusic(Resources.Load<AudioClip>(path), loop);
    }

    /// <summary>
    /// The same clip keeps playing; another one replaces it.
    /// </summary>
    public void PlayBgMusic(AudioClip clip, bool loop = true)
    {
        if (m_bgSource == null)
        {
            m_bgSource = NewSource("BgMusic", clip, m_bgVolume, loop);
        }
        else if (m_bgSource.clip == clip && m_bgSource.isPlaying)
        {
            return;
        }
        m_bgSource.clip = clip;
        m_bgSource.loop = loop;
        m_bgSource.Play();
    }
}
