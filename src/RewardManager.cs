/*
 * Places ad locks on a range of the items in m_utils while the content under m_lockKey is still
 * locked by purchase. AddLock, run from Start, walks the indices from m_beginIndex to m_endIndex.
 * For each chosen item it reuses or creates a child named rewardIcon and configures that child's
 * LockIcon with an id built from the key, the suffix and the index. Requeset forwards a tap on an
 * item to that LockIcon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardManager : MonoBehaviour
{
	public enum AdsType
	{
		RewardAds,
		InterstitialAds
	}
	public enum LockType //0.order .1.insert
	{
		Order, Insert
	}
	public List<GameObject> m_utils;
	public string m_lockKey;
	public string m_lockSufKey;
	public int m_beginIndex = 1;
	/// <summary>
	/// A value of -1 means up to the last item.
	/// </summary>
	public int m_endIndex = -1;
	public Vector2 m_lockOffset;
	public AdsType m_adsType;
	public UnlockManager.UnlockContent m_lockContent;
	public float m_lockScale = 1f;
	public LockType m_lockType = LockType.Insert;

	List<LockIcon> m_rewardList = new List<LockIcon> ();
        void Start()
	{
		AddLock ();
	}

        void OnEnable()
{
    }
	void Update()
	{

	}

	public void AddLock()
	{
		// Once the whole content has been bought, no locks are placed.
		if (!UnlockManager.instance.Islocked (m_lockContent, UnlockManager.UnLockType.UnLockIap, UnlockManager.UnLockTime.UnLockInTime, m_lockKey)) {
			Debug.Log ("==========iap purchased =="+m_lockKey);
			return;
		}

	
	
		

		int count = m_utils.Count;

		// Clamps the range: with 5 items and m_endIndex set to -1 or 9, the range ends at 4. The
		// field keeps the clamped value.
		if (m_endIndex==-1 || m_endIndex>=count) {
			m_endIndex = count - 1;
		}

		m_rewardList.Clear ();

		int addIdx = 0;

		for (int i = m_beginIndex; i <= m_endIndex; i++,addIdx++) {
			
			if (addIdx==9)
			{
				Debug.Log("====");
			}
			// In Insert mode every second position gets a null placeholder and no lock. With
			// m_beginIndex 1, items 1, 3 and 5 get locks and items 2 and 4 stay open.
			if (m_lockType == LockType.Insert && addIdx%2==1 )
				{
				m_rewardList.Add (null);
				continue;
			}


			// Each item is checked under its own id, formed as key plus suffix plus index; for
			// example "cup", "_" and 3 give "cup_3".
			if (UnlockManager.instance.Islocked (UnlockManager.UnlockContent.None, UnlockManager.UnLockType.UnLockVideo, UnlockManager.UnLockTime.UnLockInTime, m_lockKey+m_lockSufKey+i)) {
				GameObject util = m_utils [i];

				if (util == null) {
					continue;
				}
				//先判断是否已经添加过了聚光灯特效，如果已经有了，就取出来
				GameObject rewardIcon=null;
				// Reusing an existing rewardIcon keeps a second AddLock from stacking icons on the
				// same item.
				if( util.transform.Find("rewardIcon")!=null)
                {
					rewardIcon = util.transform.Find ("rewardIcon").gameObject;
				}
				else
                {
					if (m_adsType == AdsType.RewardAds) {
						rewardIcon = GameObject.Instantiate (Resources.Load ("Prefab/RewardLock") as GameObject);
					} else {
						rewardIcon = GameObject.Instantiate (Resources.Load ("Prefab/InterstitialLock") as GameObject);
					}
					rewardIcon.transform.SetParent (util.transform, false);

                }

				Debug.Log ("==========reward managet m_lockContent "+m_lockContent);
				Debug.Log ("==========rewardIcon "+rewardIcon);
				rewardIcon.name = "rewardIcon";
				LockIcon lockIcon = rewardIcon.GetComponent<LockIcon> ();
				if (lockIcon) {
					lockIcon.unlockContent = m_lockContent;
					lockIcon.id = m_lockKey + m_lockSufKey + i;
					lockIcon.lockImgPos = m_lockOffset;
					lockIcon.lockImgScale = m_lockScale;
					rewardIcon.transform.localPosition = Vector3.zero;
					lockIcon.SetLocked();
					m_rewardList.Add (lockIcon);
				}
			}

			
		

		}
	}

	public bool Requeset(GameObject go,int index=0)
	{
		// Returns false when go has no direct child named rewardIcon; otherwise it returns that
		// LockIcon's own result.
		Transform rewardIcon = go.transform.Find ("rewardIcon");
		if (rewardIcon != null) {
			return rewardIcon.GetComponent<LockIcon> ().Requeset ();
		}
		return false;
	}
}
