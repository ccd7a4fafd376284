/*
 * A freezing step driven by the freezer's door and freeze-state callbacks, which move guides, a
 * progress bar and the pan's contents along. Closing the door enables the switch, and starting the
 * freeze fills the bar to 70 and adds the cake image. Reaching the ready state fills the bar
 * toward 100 and leaves the switch usable only for the ready window. Stopping in time opens the
 * door, moves the pan and advances. A bad freeze fades everything out, and the freezer's fade-end
 * handler resets the pan and freezer and shows them again, so the step can be retried.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class FreezeCakeLayer : BaseLayer
{

    public GameObject m_freezer;

    public GameObject m_pan;

    public GameObject m_progress;

    protected override void Start()
    {
        base.Start();
        m_pan.GetComponent<Container>().AddOther("cake/tool/plasticwrap2_0.png", "PlasticBack", 2);
        m_pan.GetComponent<Container>().AddOther("cake/tool/plasticwrap2_1.png", "PlasticFront", 101);
        Freezer freezer = m_freezer.GetComponent<Freezer>();
        freezer.OpenDoor(true, false);
        // Only the closing of the door matters here: it moves the guide to the switch and enables
        // the switch so freezing can start.
        freezer.onDoorState = delegate(bool open)
        {
            if (open)
            {
                
            }
            else
            {
                GuideManager.Instance.RemoveAllGuides();
                GuideManager.Instance.ShowGuideTouch(freezer.m_switch.transform.position, true, 0);
                freezer.SetSwitchEnable(true);
            }
            return;
        };
        // Once the freezer finishes appearing, a guide 2 units above it prompts the player to
        // close the door.
        m_freezer.GetComponent<UIEffect>().OnShowEnd += delegate
        {
            GuideManager.Instance.ShowGuideTouch(m_freezer.transform.position + new Vector3(0f, 2f, 0f), true, 0f);
            return;
        };
        // Retry path after a bad freeze: the pan's food is reset to the starting image, and the
        // freezer is reset and reopened. Both are then shown again.
        m_freezer.GetComponent<UIEffect>().OnDisAppearEnd += delegate
        {
            Container container = m_pan.GetComponent<Container>();
            container.ResetFood();
            m_pan.GetComponent<Container>().AddFood("cake/cream/icecream2_3.png", null, false, 3f);
            m_freezer.GetComponent<Freezer>().Reset();
            m_freezer.GetComponent<Freezer>().OpenDoor(true, false);
            m_freezer.GetComponent<Freezer>().SetDoorEnable(true);
            m_freezer.GetComponent<UIEffect>().show();
            m_pan.GetComponent<UIEffect>().show();
            return;
        };
        m_progress.GetComponent<Progress>().Reset();
        m_progress.GetComponent<Progress>().m_type = Progress.ProgressType.BadTime;
        // The bar resets whenever it fades out, so a retry or a later show starts from empty.
        m_progress.GetComponent<UIEffect>().OnDisAppearEnd += delegate
        {
            m_progress.GetComponent<Progress>().Reset();
            return;
        };
        freezer.onFreezeState = delegate(Freezer.FreezeState state)
        {
            if (state == Freezer.FreezeState.FreezeStart)
            {
                GuideManager.Instance.RemoveAllGuides();
                m_progress.SetActive(true);
                m_progress.GetComponent<UIEffect>().show();
                Progress startProgress = m_progress.GetComponent<Progress>();
                // The bar animates to 70 over m_freezeDuration.
                startProgress.UpdatePercent(70, freezer.m_freezeDuration);
                m_pan.GetComponent<Container>().AddFood("cake/cut/cakecream0.png", null, true, 4);
            }
            else
            {
                if (state == Freezer.FreezeState.FreezeOk)
                {
                    Progress okProgress = m_progress.GetComponent<Progress>();
                    // From the ready state, the bar runs to 100 over the combined ok and bad
                    // durations. The switch is enabled now and disabled again after
                    // m_freezeOKDuration; with an ok duration of 3, the player has 3 seconds to
                    // stop in time.
                    okProgress.UpdatePercent(100, freezer.m_freezeBadDuration + freezer.m_freezeOKDuration);
                    freezer.DoFreezeBad();
                    GuideManager.Instance.RemoveAllGuides();
                    GuideManager.Instance.ShowGuideTouch(freezer.m_switch.transform.position, true, 0);
                    freezer.SetSwitchEnable(true);
                    Sequence okSequence = DOTween.Sequence();
                    okSequence.PrependInterval(freezer.m_freezeOKDuration);
                    okSequence.AppendCallback(delegate
                    {
                        freezer.SetSwitchEnable(false);
                        GuideManager.Instance.RemoveAllGuides();
                        return;
                    });
                }
                else
                {
                    if (state == Freezer.FreezeState.FreezeStop)
                    {
                        // Stop timeline: progress and freezer halt immediately, and 0.5 s later
                        // the bar fades and the door opens. After 1 s more, the pan moves to (0,
                        // -3.2) and scales to 1 over 0.5 s, and OnNextStep then runs about 2 s
                        // after the stop.
                        Debug.Log("=============FreezeStop======");
                        GuideManager.Instance.RemoveAllGuides();
                        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_well_done, 0f);
                        Progress stopProgress = m_progress.GetComponent<Progress>();
                        stopProgress.StopUpdate();
                        freezer.StopFreeze();
                        Sequence stopSequence = DOTween.Sequence();
                        stopSequence.PrependInterval(0.5f);
                        stopSequence.AppendCallback(delegate
                        {
                            m_progress.GetComponent<UIEffect>().disAppear(true);
                            m_freezer.GetComponent<Freezer>().OpenDoor(true, true);
                            return;
                        });
                        stopSequence.AppendInterval(1f);
                        stopSequence.Append(m_pan.transform.DOLocalMove(new Vector3(0f, -3.2f, 0f), 0.5f, false));
                        stopSequence.Join(m_pan.transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f));
                        stopSequence.AppendCallback(delegate
                        {
                            m_progress.GetComponent<UIEffect>().disAppear(true);
                            OnNextStep(2f, -1);
                            return;
                        });
                    }
                    else
                    {
                        if (state == Freezer.FreezeState.FreezeBad)
                        {
                            // A bad freeze fades out all three parts; the freezer's fade-end
                            // handler then restarts the step, so the freezer and pan stay active.
                            m_freezer.GetComponent<UIEffect>().disAppearAffterEffect = false;
                            m_pan.GetComponent<UIEffect>().disAppearAffterEffect = false;
                            m_freezer.GetComponent<UIEffect>().disAppear(true);
                            m_pan.GetComponent<UIEffect>().disAppear(true);
                            m_progress.GetComponent<UIEffect>().disAppear(true);
                        }
                    }
                }
            }
            return;
        };
    }

    private void Update()
    {
    }
}
