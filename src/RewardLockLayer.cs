/*
 * Covers a locked item. On Start it destroys itself if its LockIcon's content is already unlocked,
 * otherwise it calls Requeset; it also destroys itself when the icon reports unlocking.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RewardLockLayer : MonoBehaviour
{
    void Start()
    {
        LockIcon lockIcon = transform.GetComponent<LockIcon>();
        if (!UnlockManager.instance.Islocked(lockIcon.unlockContent, lockIcon.unlockType, lockIcon.unlockTime, lockIcon.id)) {
            GameObject.Destroy(gameObject);
        } else {
            lockIcon.Requeset();
        }

        lockIcon.UnlockedAction += delegate (LockIcon LockIcon) {
            GameObject.Destroy(this.gameObject);
        };

        // Taps call Requeset again, with the click effect turned off.
        EventTriggerListener.Get(gameObject).showEffect = false;
        EventTriggerListener.Get(gameObject).OnClick += delegate(GameObject go, PointerEventData eventData) {
            lockIcon.Requeset();
        };
    }

    void Update()
    {        
        
    }
}
