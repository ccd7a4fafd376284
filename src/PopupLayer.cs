using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A yes/no dialog. Either button raises OnCallBack (true = OK) and closes it.
/// </summary>
public class PopupLayer : MonoBehaviour
{
    public RectTransform m_content;
    public Text m_text;
    public GameObject m_btnOk;
    public GameObject m_btnCancel;

    public event System.Action<bool> OnCallBack;

    void Awake()
    {
        EventTriggerListener.Get(m_btnOk).OnClick += (go, data) => Close(true);
        EventTriggerListener.Get(m_btnCancel).OnClick += (go, data) => Close(false);
    }

    public void UpdateTexte(string text)
    {
        m_text.text = text;
    }

    public void UpdateSize(Vector2 size)
    {
        m_content.sizeDelta = size;
    }

    void Close(bool ok)
    {
        if (OnCallBack != null)
        {
            OnCallBack(ok);
        }
        Disapear();
    }

    public void Disapear()
    {
        if (ConfirmPopUpController.Instance.curDialog == this)
        {
            ConfirmPopUpController.Instance.curDialog = null;
        }
        Destroy(gameObject);
    }
}
