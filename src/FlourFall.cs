using UnityEngine;

/// <summary>
/// Flour falling from a sieve: shows m_fall (a sprite or a particle object under the sieve) while the
/// sieve shakes.
/// </summary>
public class FlourFall : MonoBehaviour
{
    public GameObject m_fall;

    public void ShowAnimation()
    {
        m_fall.SetActive(true);
    }

    public void StopAnimation()
    {
        m_fall.SetActive(false);
    }
}
