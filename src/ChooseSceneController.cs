/*
 * Runs the food-picking scene. On start it resets the per-round choices in GameDatas, starts
 * audio, builds one particle object from a prefab, and may show a rating popup or video cross. A
 * coroutine slides the scrolling menu across and back, and only after that does each list entry
 * get an index and a click handler. A click stores that index and locks every entry. It then plays
 * the particle at the item and, after half a second, replaces this scene with the matching make
 * scene.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class ChooseSceneController : GamePageManager {

    public GameObject m_scrollView;
    public GameObject m_content;

    public System.Collections.Generic.List<GameObject> m_chooseList;

    private GameObject m_particle;

    protected override void Start()
    {
        base.Start();
        // Both reset to -1 so a new round starts with no flavor or straw chosen; ChooseStickLayer
        // later writes m_strawIndex and BakeLayer reads it.
        GameDatas.Instance.m_flavorIndex = -1;
        GameDatas.Instance.m_strawIndex = -1;
        GameDatas.Instance.ClearCaptureDic();

        StartCoroutine("ShowScrollViewBg");

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_choose_foods_yummy, 0.5f, 1);
        AudioManager.Instance.PlayBgMusic(SoundConifgs.Bgm_home, true);
        ModuleManager.Instance.EnterModule("food1.0_select", false);

        // One particle instance is made per scene and reused by OnClick, which moves it above the
        // tapped item when it plays.
        m_particle = Instantiate(Resources.Load("Prefab/Win")) as GameObject;
        m_particle.transform.SetParent(m_gameLayer.transform, false);
        m_particle.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
        m_particle.GetComponent<Particle2DSystem>().sortingOrder = 1;
        m_particle.transform.position = new Vector3(0, 10, 0);

        MySceneManager.Instance.RegisterNewAdsResumeLogic("mainapp_resume_ads_showed");
        // CheckShowRateUsPop runs before m_moduleBack is set below, so it sees the value earlier
        // code left in GameDatas.
        CheckShowRateUsPop();
        GameDatas.Instance.m_moduleBack = true;
    }

    /// <summary>
    /// Timeline: a 0.1 s wait, a 0.3 s pause, then a 4 s slide of the content to an x taken from
    /// the screen's right edge (world x times 200, minus the content width), then a 0.3 s slide
    /// back to x 0. Entries become clickable only after all of it, about 4.7 s in.
    /// </summary>
    IEnumerator ShowScrollViewBg()
    {
        yield return new WaitForSeconds(0.1f);
        m_scrollView.SetActive(true);
        RectTransform rectTrans = m_content.GetComponent<RectTransform>();
        Sequence seq = DOTween.Sequence();
        seq.PrependInterval(0.3f);
        seq.Append(rectTrans.DOLocalMove(new Vector3(Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x * 200 
            - m_content.GetComponent<RectTransform>().sizeDelta.x, m_content.transform.localPosition.y), 4));
        seq.Append(rectTrans.DOLocalMove(new Vector3(0, m_content.transform.localPosition.y), 0.3f));
        seq.AppendCallback(() => {
            int k1 = 0;
            foreach (GameObject go in m_chooseList)
            {
                // Tags follow list order, so the first entry gets 0 and the fifth gets 4, matching
                // the cases in GoToMakeFood.
                go.AddComponent<BaseObject>().tag = k1++;
                PointerClickListener.Get(go).onClick += OnClick;
            }
        });
    }


    void OnClick(GameObject go)
    {
        Sequence seq1 = DOTween.Sequence();
        seq1.Append(go.transform.DOScale(1.2f, 0.3f));
        seq1.Append(go.transform.DOScale(1, 0.5f));

        BaseObject bo = go.GetComponent<BaseObject>();
        int index = bo.tag;
        Debug.Log("======="+index);
        GameDatas.Instance.m_packageIndex = index;

        // Every entry's listener is switched off so a second tap can't start another scene change
        // while this one waits.
        foreach(GameObject _go in m_chooseList)
            PointerClickListener.Get(_go).enabled = false;
        
        m_particle.GetComponent<Particle2DSystem>().Play();
        m_particle.GetComponent<Particle2DSystem>().transform.position = go.transform.position + new Vector3(0, 1, 0);
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_magic_effect, 0, 1);
        StartCoroutine(GoToMakeFood(index));
        AudioManager.Instance.PlayBgMusic(SoundConifgs.Bgm_make, true);
    }

    IEnumerator GoToMakeFood(int index)
    {
        yield return new WaitForSeconds(0.5f);
        // Indices 0 to 4 each play a voice line and replace the scene; any other index only waits
        // and changes nothing.
        switch (index)
        {
            case 0:
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_choose0, 0.5f, 1);
                MySceneManager.Instance.ReplaceScene("CakeMakeScene", 0, false);
                break;
            case 1:
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_choose1, 0.5f, 1);
                MySceneManager.Instance.ReplaceScene("BurgerMakeScene", 0, false);
                break;
            case 2:
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_choose2, 0.5f, 1);
                MySceneManager.Instance.ReplaceScene("CorndogMakeScene", 0, false);
                break;
            case 3:
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_choose3, 0.5f, 1);
                MySceneManager.Instance.ReplaceScene("PizzaMakeScene", 0, false);
                break;
            case 4:
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_choose4, 0.5f, 1);
                MySceneManager.Instance.ReplaceScene("SodaMakeScene", 0, false);
                break;
            default:
                break;
        }

    }


    /// <summary>
    /// Show RateUsPopUp when back map from subapp
    /// </summary>
    void CheckShowRateUsPop()
    {
        if (GameDatas.Instance.m_moduleBack)
        {                  
            // The count is kept in PlayerPrefs so it lasts across runs, and it is saved at once;
            // it only grows while m_moduleBack is set. Example: a stored 0 becomes 1, and an
            // unrated player then gets ShowConfrimPop whether or not the module was completed.
            int backMapCount = PlayerPrefs.GetInt("FromSonApp", 0);
            backMapCount += 1;
            Debug.Log("CheckShowRateUsPop>>>Back Map From Sub APP count = "+backMapCount);
            PlayerPrefs.SetInt("FromSonApp", backMapCount);
            PlayerPrefs.Save();
            if(!UnlockManager.instance.GetRateused())
            {
                Debug.Log("CheckShowRateUsPop>>> Not Rateused");
                if (GameDatas.Instance.m_backMapWithCompleted)
                {
                    Debug.Log("CheckShowRateUsPop>>>Back Map With Completed! ");
                    // Cleared here so one completion is acted on once; with the count above 1 an
                    // unrated player gets the alert rather than the confirm popup.
                    GameDatas.Instance.m_backMapWithCompleted = false;

                    if (backMapCount == 1)
                    {
                        //当前是回到ChooseScene
                        RateUsPopUp.ShowConfrimPop();
                    }
                    else
                    {
                        RateUsPopUp.CreateAlert();
                    }
                }
                else
                {
                    Debug.Log("CheckShowRateUsPop>>>Back Map Without Completed! ");
                    if (backMapCount == 1)
                    {
                        //当前是回到ChooseScene
                        RateUsPopUp.ShowConfrimPop();
                    }
                    else
                    {
                        // show video cross
                        Debug.Log("CheckShowRateUsPop>>> Not First back Map,show video cross");
                        MySceneManager.Instance.ShowVideoCross("subapp_back_ads_showed");
                    }
                }
            }
            else
            {
                // show cross
                Debug.Log("CheckShowRateUsPop>>> Rateused,show video cross");
                // Once rated, every return goes to the video cross and no rating popup is shown.
                MySceneManager.Instance.ShowVideoCross("subapp_back_ads_showed");
            }

        }
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Pairs with the registration in Start so the resume logic does not outlive this scene.
		MySceneManager.Instance.UnregisterNewAdsResumeLogic();
	}
}
