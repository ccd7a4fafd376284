/*
 * Base for one step layer of a page. When enabled, it finds the GameUIManager under
 * /Canvas/GameUILayer and the BasePageManager on /SceneController if they are not set, and then
 * calls OnStart. Disabling the layer calls OnEnd. Subclasses override these hooks and call
 * OnNextStep or GoBack to move the page manager between layers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BaseLayer : MonoBehaviour {

    protected GameObject m_canvas;
    public GameUIManager m_gameUI;
    public BasePageManager m_sceneManager;

    // Use this for initialization
    protected virtual void Start()
    {
	    Debug.Log("==========================onStart=="+this.gameObject.name);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    protected virtual void OnEnable()
    {
        // The lookup runs only when no manager is assigned; a missing Canvas or GameUILayer causes
        // a NullReferenceException here.
        if (m_gameUI == null)
        {
            m_canvas = GameObject.Find("/Canvas");  
            m_gameUI = m_canvas.transform.Find("GameUILayer").GetComponent<GameUIManager>();
        }

        if (m_sceneManager == null)
        {
            GameObject SceneControl = GameObject.Find("/SceneController");
            if( SceneControl)
            {
                m_sceneManager = SceneControl.GetComponent<BasePageManager>();
            }
        }

        OnStart();
    }

    protected virtual void OnDisable()
    {
        OnEnd();
    }

    protected virtual void OnNextStep(float delay = 1, int step = -1)
    {
        // The page manager treats a step of 0 or more as the layer to show next, and -1 as the
        // layer after the current one.
        m_sceneManager.FinishByStep(delay, step);
    }

    protected virtual void GoBack()
    {
        m_sceneManager.GoBack();
    }

    protected virtual void OnStart() { }
    protected virtual void OnEnd() { } 

    /// <summary>
    /// When started as a coroutine, this calls OnStart again after the given delay.
    /// </summary>
    IEnumerator StartDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        OnStart();
    }
}
