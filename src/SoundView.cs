using UnityEngine;

/// <summary>
/// Base of pop-up views that play a sound when they close.
/// </summary>
public class SoundView : MonoBehaviour
{
    public void onClose()
    {
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
    }
}
