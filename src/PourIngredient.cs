/*
 * Plays a scripted pouring move with DOTween. The object travels to the target, or to a local
 * offset for Circle, tilts by rotateAngle and calls onPouring. It then runs the pour phase chosen
 * by animationType, clears isPouring, calls onPourFinish and tilts back. Last, it optionally
 * slides away and destroys itself.
 */
using UnityEngine;
using DG.Tweening;

public class PourIngredient : MonoBehaviour
{
    /// <summary>
    /// Static, so every pourer shares it: true from any DoPourIngredient call until that pour's
    /// finish callback.
    /// </summary>
    public static bool isPouring = false;

    public GameObject target;
    public GameObject triggle;

    public Vector3 targetOffset = Vector3.zero;
    public float rotateAngle = 90;
    public float pourTime = 3f;
    public float tweenTimeDisappear = 1f;
    public bool disAppearAffterEffect = true;
    public bool destoryAffterDisppear = true;

    public enum PourAnimationType
    {
        Normal = 0,
        Jump,
        Circle
    };

    public PourAnimationType animationType;
    public delegate void VoidDelegate();
    public VoidDelegate onPouring;
    public VoidDelegate onPourFinish;

    void Start()
    {        
        if(triggle == null){
            triggle = gameObject;
        }
    }

    void Update()
    {        
        
    }

    public void DoPourIngredient()
    {
        isPouring = true;
        
        Sequence seq = DOTween.Sequence();
        if (animationType == PourAnimationType.Circle) {
            // Append returns the Sequence, so SetDelay delays the whole sequence by 0.2 seconds.
            seq.Append(gameObject.transform.DOLocalMove(new Vector3(-targetOffset.x, 0, 0), 0.5f, false)).SetDelay(0.2f);
        } else {
            seq.Append(gameObject.transform.DOMove(target.transform.position + targetOffset, 1f, false)).SetDelay(0.2f);
        }
        
        // LocalAxisAdd adds to the current rotation, so the later -rotateAngle turn returns to the
        // starting angle.
        seq.Append(gameObject.transform.DORotate(new Vector3(0, 0, rotateAngle), 0.5f, RotateMode.LocalAxisAdd));        

        seq.AppendCallback(()=>{            
            if(onPouring != null)
                onPouring();
        });

        if(animationType == PourAnimationType.Normal){
            seq.AppendInterval(pourTime);
        }else if(animationType == PourAnimationType.Jump){
            Vector3 pos = target.transform.position + targetOffset;
            seq.Append(gameObject.transform.DOJump(pos, 1, 4, pourTime, false));
        }else if(animationType == PourAnimationType.Circle) {
            // With targetOffset (2,1,0) and pourTime 3, the object hops from local x -2 to 2
            // arching by 1 over 1.5 seconds, then back to -2 arching by -1 over 1.5 seconds.
            seq.Append(gameObject.transform.DOLocalJump(new Vector3(targetOffset.x, 0, 0), targetOffset.y, 1, pourTime * 0.5f, false));
            seq.Append(gameObject.transform.DOLocalJump(new Vector3(-targetOffset.x, 0, 0), -targetOffset.y, 1, pourTime * 0.5f, false));
        }

        seq.AppendCallback(() => {
            isPouring = false;
            if(onPourFinish != null)
                onPourFinish();
        });

        seq.Append(gameObject.transform.DORotate(new Vector3(0, 0, -rotateAngle), 0.5f, RotateMode.LocalAxisAdd));        
        if (disAppearAffterEffect) {
            // The exit point is the fixed world position (10,0,0), not relative to the target.
            seq.Append(gameObject.transform.DOMove(new Vector3(10, 0, 0), tweenTimeDisappear, false));
        }

        seq.AppendCallback(() => {
            if(destoryAffterDisppear)
                Destroy(gameObject.gameObject);    
        });
    }
}
