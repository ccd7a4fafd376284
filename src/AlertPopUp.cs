/*
 * Shows an alert dialog with one message, loaded from the AlertPopUp prefab in Resources.
 * CreateAlert instantiates the dialog under a Canvas, and the caller then sets the text with Show.
 * Start wires the close button and has the ViewEffect reveal the dialog after 0.1 seconds. Closing
 * runs onClose, disables the component and leaves removal to the effect.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.SceneManagement;

public class AlertPopUp : SoundView {

    public Text txtInfo;
	// Use this for initialization
    private ViewEffect m_viewEffect;
	void Start () {
        // The handler fires on pointer down, not on a full click.
        EventTriggerListener.Get(transform.Find("Content/ButtonClose").gameObject).OnDown += (GameObject go,UnityEngine.EventSystems.PointerEventData eventData) =>{
            OnClickClose();
        };
        m_viewEffect = this.GetComponent<ViewEffect>();
        m_viewEffect.delayShow(0.1f);
	}

    public void Show( string info)
    {
        txtInfo.text = info;
    }

    public void OnClickClose()
    {
        // The enabled check makes closing run once, so a second press while the effect plays does
        // nothing.
        if (this.enabled)
        {
            onClose();
            this.enabled = false;
            // Through Effect, so ViewEffect's disAppear (shrink, then destroy) runs, not UIEffect's overload.
            ((Effect)m_viewEffect).disAppear();
        }
    }
	// Update is called once per frame
	void Update () {
	
	}

    public static AlertPopUp CreateAlert()
    {
        RectTransform res = Resources.Load<RectTransform>("AlertPopUp");
        if (res != null)
        {
            int sceneCount = SceneManager.sceneCount;
            // The last loaded scene is searched first, so in an additively loaded scene its own
            // Canvas is chosen over an earlier one.
            Scene scene = SceneManager.GetSceneAt(sceneCount-1);
            GameObject obj = null;
            GameObject[] root = scene.GetRootGameObjects();
            foreach( GameObject go in root)
            {
                if( go.name == "Canvas")
                {
                    obj = go;
                    break;
                }
            }

            if (obj == null) // not find, get selected default root
            {
                obj = GameObject.Find("Canvas");
            }

            RectTransform dialog = GameObject.Instantiate<RectTransform>(res);
            // Local scale and position are reset after reparenting, so the dialog sits at the
            // canvas origin at its prefab size.
            dialog.SetParent(obj.transform);
            dialog.localScale = Vector3.one;
            dialog.localPosition = Vector3.zero;

            return dialog.GetComponent<AlertPopUp>();
        }
        else
        {
            // The result is null when the prefab is missing, so callers must check it.
            return null;
        }
    }
}
