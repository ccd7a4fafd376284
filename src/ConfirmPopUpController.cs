using UnityEngine;

/// <summary>
/// Opens the yes/no dialog (Resources "Prefab/ConfirmPopUp") under /Canvas and remembers it until
/// it closes.
/// </summary>
public class ConfirmPopUpController
{
    static ConfirmPopUpController m_instance;

    public PopupLayer curDialog;

    public static ConfirmPopUpController Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new ConfirmPopUpController();
            }
            return m_instance;
        }
    }

    public PopupLayer CreateAlert()
    {
        curDialog = Object.Instantiate(Resources.Load<PopupLayer>("Prefab/ConfirmPopUp"));
        curDialog.transform.SetParent(GameObject.Find("/Canvas").transform, false);
        return curDialog;
    }
}
