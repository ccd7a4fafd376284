// Renderer stand-in: the 2D particle emitter component; it keeps play state and the settings the game sets, and draws nothing.
using System;
using UnityEngine;

public class Particle2DSystem : MonoBehaviour
{
    [Serializable]
    public class ConfigValues
    {
        public Texture texture;
    }

    public ConfigValues configValues = new ConfigValues();
    public string sortingLayerName = "Default";
    public int sortingOrder;
    public bool playOnAwake = true;
    public bool isPlaying { get; private set; }

    void OnEnable()
    {
        if (playOnAwake) isPlaying = true;
    }

    public void Play() { isPlaying = true; }
    public void Stop() { Stop(true); }

    /// <summary>Stops emitting; unless kept, the object goes when its particles would have died out.</summary>
    public void Stop(bool destroy)
    {
        isPlaying = false;
        if (destroy) Destroy(gameObject, 1);
    }
}
