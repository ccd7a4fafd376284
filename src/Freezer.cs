using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Cake freezer. A tap on its own collider opens or shuts the door (m_doorOpen / m_doorClose art);
/// a tap on m_switch with the door shut starts freezing (FreezeStart, then FreezeOk after
/// m_freezeDuration), and a switch tap while freezing stops it (FreezeStop). DoFreezeBad raises
/// FreezeBad after the OK and bad windows unless StopFreeze or Reset comes first.
/// </summary>
public class Freezer : MonoBehaviour
{
    public enum FreezeState
    {
        FreezeStart,
        FreezeOk,
        FreezeStop,
        FreezeBad
    }

    public GameObject m_doorOpen;
    public GameObject m_doorClose;
    public GameObject m_switch;
    public float m_freezeDuration = 5;
    public float m_freezeOKDuration = 3;
    public float m_freezeBadDuration = 3;

    public Action<bool> onDoorState;
    public Action<FreezeState> onFreezeState;

    private bool m_doorEnable = true;
    private bool m_switchEnable;
    private bool m_freezing;

    void Update()
    {
        if (SpriteTouch.Pressed(m_switch))
        {
            if (m_switchEnable)
            {
                OnSwitch();
            }
        }
        else if (m_doorEnable && SpriteTouch.Pressed(gameObject))
        {
            bool open = !m_doorOpen.activeSelf;
            OpenDoor(open, true);
            if (onDoorState != null)
            {
                onDoorState(open);
            }
        }
    }

    void OnSwitch()
    {
        if (m_freezing)
        {
            m_freezing = false;
            Raise(FreezeState.FreezeStop);
        }
        else if (!m_doorOpen.activeSelf)
        {
            // Door and switch stay locked until the freeze is OK; the switch is then turned on by
            // the caller.
            m_freezing = true;
            m_switchEnable = false;
            m_doorEnable = false;
            Raise(FreezeState.FreezeStart);
            Later(m_freezeDuration, FreezeState.FreezeOk);
        }
    }

    /// <summary>The door art swaps at once; animate has nothing more to play.</summary>
    public void OpenDoor(bool open, bool animate)
    {
        m_doorOpen.SetActive(open);
        m_doorClose.SetActive(!open);
    }

    public void SetDoorEnable(bool enable)
    {
        m_doorEnable = enable;
    }

    public void SetSwitchEnable(bool enable)
    {
        m_switchEnable = enable;
    }

    public void DoFreezeBad()
    {
        Later(m_freezeOKDuration + m_freezeBadDuration, FreezeState.FreezeBad);
    }

    /// <summary>Cancels the pending OK or bad state.</summary>
    public void StopFreeze()
    {
        DOTween.Kill(this);
        m_freezing = false;
    }

    /// <summary>Back to idle for a retry; the callbacks stay.</summary>
    public void Reset()
    {
        StopFreeze();
        m_switchEnable = false;
    }

    void Later(float seconds, FreezeState state)
    {
        DOTween.Sequence().AppendInterval(seconds).AppendCallback(() =>
        {
            if (state == FreezeState.FreezeBad)
            {
                m_freezing = false;
            }
            Raise(state);
        }).SetId(this);
    }

    void Raise(FreezeState state)
    {
        if (onFreezeState != null)
        {
            onFreezeState(state);
        }
    }
}
