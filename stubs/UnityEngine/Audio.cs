// Engine stand-in: audio clips and sources that keep play state against the simulated clock; no sound is made.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length = 1;

        /// <summary>The placeholder for a clip that has no file: one second of silence.</summary>
        internal static AudioClip Blank(string name) { return new AudioClip { name = name }; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        float m_end;
        bool m_playing;

        public bool isPlaying { get { return m_playing && (loop || Time.time < m_end); } }

        public void Play() { PlayDelayed(0); }
        public void PlayDelayed(float delay)
        {
            m_playing = clip != null;
            m_end = Time.time + delay + (clip != null ? clip.length : 0);
        }
        public void Stop() { m_playing = false; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1;
    }
}
