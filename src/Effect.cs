/*
 * Base for show and disappear animations, which leaves the motion itself to subclasses that
 * override show and disAppear. While enabled, each instance listens for one shared message. So
 * DisAppearUI makes every enabled effect that has showDisAppearEffect set run its disappearance
 * after its own disappearDelay. Subclasses call showEnd and disAppearEnd when their animations
 * finish, to raise OnShowEnd and OnDisAppearEnd.
 */
using UnityEngine;
using System.Collections;

public class Effect : MonoBehaviour {
	public Transform effectTarget;//特效目标
	public float delay = 0; //延时出现
	public bool autoShow = true;
	public bool showDisAppearEffect = true;//收到UI消失广播后是否消失
	public float disappearDelay = 0;//消失延时

	public const string EVENT_UI_DISAPPEAR_EFFECT = "event_ui_disappear_effect";

	public event System.Action OnShowEnd;
	public event System.Action OnDisAppearEnd;

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable ties listening to the enabled state, so
	/// disabled effects ignore the broadcast.
	/// </summary>
	protected virtual void OnEnable() {
		//监听所有特效消失
		Messenger.AddListener (EVENT_UI_DISAPPEAR_EFFECT, OnDisAppear);
	}

	protected virtual void OnDisable() {
		//取消监听所有特效消失
		Messenger.RemoveListener (EVENT_UI_DISAPPEAR_EFFECT, OnDisAppear);
	}

	public static void DisAppearUI(){
		Messenger.DispatchEvent (EVENT_UI_DISAPPEAR_EFFECT);
	}

	private void OnDisAppear(){
		if (showDisAppearEffect == false) { return; }
		delayDisAppear (disappearDelay);
	}

	protected virtual void Start(){}

	public virtual void show(){}

	/// <summary>
	/// 延迟出现
	/// </summary>
	/// <param name="time">Time.</param>
	public void delayShow(float time){
		// Delays of 0.01 seconds or less skip the coroutine and show within this call, while a
		// delay of 0.5 waits half a second first.
		if (time > 0.01) {
			StartCoroutine (doDelayShow(time));
		} else {
			show ();
		}
	}

	IEnumerator doDelayShow(float time){
		yield return new WaitForSeconds (time);
		show ();
	}
		
	public virtual void disAppear (){
		
	}

	/// <summary>
	/// 延迟消失
	/// </summary>
	/// <param name="time">Time.</param>
	public void delayDisAppear (float time){
		// Uses the same 0.01 second threshold as delayShow, and it calls the parameterless virtual
		// disAppear.
		if (time > 0.01) {
			StartCoroutine (doDelayDisAppear(time));
		} else {
			disAppear ();
		}
	}

	IEnumerator doDelayDisAppear(float time){
		yield return new WaitForSeconds (time);
		disAppear ();
	}

	protected void showEnd(){
		if (OnShowEnd != null) {
			OnShowEnd ();
		}
	}

	protected void disAppearEnd(){
		if (OnDisAppearEnd != null) {
			OnDisAppearEnd ();
		}
	}

}
