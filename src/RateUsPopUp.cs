using UnityEngine;

/// <summary>
/// The rating prompts. Rating opens the store page and is remembered by UnlockManager, which the
/// choose screen asks before prompting again.
/// </summary>
public class RateUsPopUp : MonoBehaviour
{
    public const string Rate_Url = "market://details?id=com.welvato.school_lunch_maker";

    public GameObject m_btnRate;
    public GameObject m_btnClose;

    void Awake()
    {
        EventTriggerListener.Get(m_btnRate).OnClick += (go, data) =>
        {
            Rate();
            Destroy(gameObject);
        };
        EventTriggerListener.Get(m_btnClose).OnClick += (go, data) => Destroy(gameObject);
    }

    static void Rate()
    {
        UnlockManager.instance.SetRateused();
        Application.OpenURL(Rate_Url);
    }

    /// <summary>
    /// The first-return prompt, through the yes/no dialog.
    /// </summary>
    public static void ShowConfrimPop()
    {
        PopupLayer dialog = ConfirmPopUpController.Instance.CreateAlert();
        dialog.UpdateTexte("Do you enjoy this game? Please rate us!");
        dialog.OnCallBack += (bool ok) =>
        {
            if (ok)
            {
                Rate();
            }
        };
    }

    /// <summary>
    /// The rating pop-up (Resources "Prefab/RateUsPopUp") under /Canvas.
    /// </summary>
    public static void CreateAlert()
    {
        RateUsPopUp popUp = Instantiate(Resources.Load<RateUsPopUp>("Prefab/RateUsPopUp"));
        popUp.transform.SetParent(GameObject.Find("/Canvas").transform, false);
    }
}
