using System;
using DG.Tweening;
using UnityEngine;

namespace CookBurgerClass
{
    /// <summary>
    /// Cake oven. When touch is on, a tap on the oven's own collider opens or shuts the door
    /// (m_doorOpen / m_doorClose art); ShowFrame shows m_frame, then onFrameOK; DoBake calls onBakeOK
    /// when its time is up.
    /// </summary>
    public class Oven : MonoBehaviour
    {
        public GameObject m_doorOpen;
        public GameObject m_doorClose;
        public GameObject m_frame;
        public float m_frameTime = 0.5f;

        public Action<bool> onDoorState;
        public Action onFrameOK;
        public Action onBakeOK;

        private bool m_touchEnable;

        void Update()
        {
            if (m_touchEnable && SpriteTouch.Pressed(gameObject))
            {
                bool open = !m_doorOpen.activeSelf;
                OpenDoor(open);
                if (onDoorState != null)
                {
                    onDoorState(open);
                }
            }
        }

        public void SetOvenTouchEnable(bool enable)
        {
            m_touchEnable = enable;
        }

        public void OpenDoor(bool open)
        {
            m_doorOpen.SetActive(open);
            m_doorClose.SetActive(!open);
        }

        public void ShowFrame(bool show)
        {
            m_frame.SetActive(show);
            if (show)
            {
                DOTween.Sequence().AppendInterval(m_frameTime).AppendCallback(() =>
                {
                    if (onFrameOK != null)
                    {
                        onFrameOK();
                    }
                });
            }
        }

        /// <summary>The door stays shut while baking: touch is off until turned on again.</summary>
        public void DoBake(float seconds)
        {
            m_touchEnable = false;
            DOTween.Sequence().AppendInterval(seconds).AppendCallback(() =>
            {
                if (onBakeOK != null)
                {
                    onBakeOK();
                }
            });
        }
    }
}
