/*
 * Popup variant of UIEffect that drops in from above with an optional half-transparent mask behind
 * it and shrinks away when dismissed. Awake replaces the inspector settings before OnEnable
 * computes positions. As a result, the appear point is 9 units above the current position and
 * Start leaves the view at its target. show fades the mask to half alpha and eases to the target.
 * disAppear fades the mask, scales the view to zero and then destroys it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ViewEffect: UIEffect {

    public Image mask;//灰色底

    void Awake() {
        //覆盖一些基本属性
        autoShow = false;

        disAppearAffterEffect = false;

        appearDirection = AppearDirection.Up;
        targetType = TargetType.CURRENT;

        appearOffset = 9f;

        tweenTime = 0.8f;
    }

    protected override void Start() {
        base.Start();
        // The mask starts fully transparent so that show can fade it in.
        if (mask != null) {
            Color c = mask.color;
            c.a = 0;
            mask.color = c;
        }
    }

    public override void show() {
        if (mask != null) {
            mask.DOFade(0.5f, 0.25f);
        }
        // targetPos was computed in world space from effectTarget.position, so the move is in
        // world space too.
        effectTarget.DOMove(targetPos, tweenTime).SetEase(Ease.OutBack).OnComplete(() => {
            showEnd();

        });
    }

    /// <summary>
    /// This overrides Effect's parameterless virtual, so the shared disappear broadcast reaches it.
    /// Unlike the base, it destroys the object whatever disAppearAffterEffect holds.
    /// </summary>
    public override void disAppear() {
		if (mask != null) {
			mask.DOFade (0, 0.25f);
		}
		effectTarget.DOScale (Vector3.zero, 0.3f).SetEase (Ease.InBack).OnComplete (()=> {
            disAppearEnd();
            Destroy(gameObject);
        });
        
    }
}
