using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Egg dropped on a bowl: it moves to target + targetOffset, cracks, fades and is removed.
/// </summary>
public class CrackEgg : MonoBehaviour
{
    /// <summary>True while any egg cracks.</summary>
    public static bool isCracking = false;

    public GameObject target;
    public Vector3 targetOffset = Vector3.zero;

    public Action onCracking;
    public Action onCrackFinish;

    public void DoCrackEgg()
    {
        isCracking = true;
        Sequence seq = DOTween.Sequence();
        seq.Append(transform.DOMove(target.transform.position + targetOffset, 0.5f));
        // A knock on the rim before the egg opens.
        seq.Append(transform.DOLocalRotate(new Vector3(0, 0, 20), 0.15f));
        seq.Append(transform.DOLocalRotate(Vector3.zero, 0.15f));
        seq.AppendCallback(() =>
        {
            if (onCracking != null)
            {
                onCracking();
            }
        });
        seq.Append(GetComponent<SpriteRenderer>().DOFade(0, 0.5f));
        seq.AppendCallback(() =>
        {
            isCracking = false;
            if (onCrackFinish != null)
            {
                onCrackFinish();
            }
            Destroy(gameObject);
        });
    }
}
