/*
 * First selection screen. A tap stores the chosen flavor index in GameDatas.m_flavorIndex and
 * advances; m_selected lets only the first tap count.
 */
using UnityEngine;

public class ChooseLayer : BaseLayer {

    public ScrollViewController m_scrollview;

    private bool m_selected;



	// Use this for initialization
	protected override void Start () {
        base.Start();
        m_scrollview.onItemSelected = OnItemSelected;
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_sushi_burgers_popular);

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_make_together,3);
        ModuleManager.Instance.EnterModule("food1.0_core_burger", false);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    protected override void OnStart()
    {
        m_scrollview.gameObject.SetActive(true);   
    }

    protected override void OnEnd()
    {
        // Unity's bool check skips the hide when the scroll view reference is missing or
        // destroyed.
        if (m_scrollview)
        {
            m_scrollview.gameObject.SetActive(false);
        }
    }

    private void OnItemSelected(int index,DecorationUtil util)
    {
        if (m_selected)
        {
            return;
        }
        m_selected = true;
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice());

        GameDatas.Instance.m_flavorIndex = index;
        //普通口味
        if(index < 5)
        {
            OnNextStep();
        }
        else
        {
            OnNextStep(1,4);
        }
    }

   
}
