using UnityEngine;
using DG.Tweening;

/// <summary>
/// Pops effectTarget (default: this object) in from scale 0 to its own scale.
/// </summary>
public class ScaleEffect : Effect
{
    public float tweenTime = 0.3f;

    Vector3 m_scale;

    void Awake()
    {
        if (effectTarget == null)
        {
            effectTarget = transform;
        }
        m_scale = effectTarget.localScale;
    }

    public override void show()
    {
        effectTarget.localScale = Vector3.zero;
        effectTarget.DOScale(m_scale, tweenTime).SetEase(Ease.OutBack).OnComplete(showEnd);
    }
}
