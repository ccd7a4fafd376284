/*
 * Lets the player pick a cup from a scroll list. Each accepted pick marks the item with the OK
 * badge, stores the cup in GameDatas, and slides a preview cup in from the right while the old one
 * slides out. canTouch blocks new picks until the incoming preview finishes its 0.5 second tween.
 * The Next button, shown after a pick, hides the list, moves on to the next step and destroys this
 * layer.
 */
using UnityEngine;
using DG.Tweening;
using SlushyPage;

namespace SlushyPage
{
    ///<summary>
    /// 选择杯子界面
    /// </summary>
    public class ChooseCupLayer : BaseLayer
    {
        public GameObject m_ok;
        public CupScrollView m_scrollview;
        private GameObject m_cup;
        /// <summary>
        /// Scroll index of the current pick; -1 means none yet, so the first click always passes
        /// the duplicate check.
        /// </summary>
        private int m_cupIndex = -1;
        private bool canTouch = true;

        protected override void Start()
        {
            base.Start();
            // Subscribed in Start rather than OnStart, so cup clicks stay hooked for the layer's
            // whole life while UI clicks are added and removed per step.
            m_scrollview.onCupClick += OnCupClick;
        }

        private void Update()
        {

        }

        protected override void OnStart()
        {
            m_scrollview.gameObject.SetActive(true);
            m_scrollview.GetComponent<UIEffect>().show();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_slide_sight);
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
        }

        protected override void OnEnd()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
            m_scrollview.gameObject.SetActive(false);
        }

        /// <summary>
        /// 添加杯子 
        /// </summary>
        /// <param name="go"></param>
        /// <param name="index"></param>
        public void OnCupClick(GameObject go, int index)
        {
            if (m_cupIndex == index)
            {
                return;
            }
            if (!canTouch)
            {
                return;
            }
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_slushy_cup);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice(), 0.5f);
            var rewardUtil = gameObject.GetComponent<RewardManager>();
            if (rewardUtil != null)
            {
                // When Requeset returns true, the click is dropped before any state changes,
                // leaving the previous pick in place.
                var notReawd = rewardUtil.Requeset(go.gameObject, go.GetComponent<BaseObject>().tag);
                if (notReawd)
                {
                    return;
                }
            }
            canTouch = false;
            m_ok.SetActive(true);
            m_ok.GetComponent<ScaleEffect>().show();
            m_ok.transform.SetParent(go.transform);
            m_ok.transform.localPosition = Vector3.zero;
            var tag = go.GetComponent<BaseObject>().tag;
            Debug.Log("====choose====" + tag);

            // GameDatas receives the item's BaseObject tag, which DrinkLayer later passes to
            // UpdateCup. m_cupIndex keeps the scroll index for the duplicate check.
            GameDatas.Instance.m_cupIndex = tag;
            m_cupIndex = index;

            if (m_cup)
            {
                // The old cup is captured in a local because m_cup is reassigned below before its
                // slide-out tween completes.
                var todelete = m_cup;
                m_cup.transform.DOMoveX(m_cup.transform.position.x + 15f, 0.5f).OnComplete(() =>
                    {
                        GameObject.Destroy(todelete);
                    });
            }


            m_cup = GameObject.Instantiate(Resources.Load("Prefab/SlushyCup") as GameObject);
            m_cup.GetComponent<UICup>().m_cupPath = "soda/cup/";
            m_cup.GetComponent<UICup>().UpdateCup(index);
            m_cup.GetComponent<UICup>().CoverLid(true);
            //再添加新的
            m_cup.transform.SetParent(transform, false);
            m_cup.transform.localScale = Vector3.one * 1.2f;
            // Starts 15 units to the right and tweens to x 15 - 15 = 0 over 0.5 seconds; touch is
            // re-enabled only when it arrives.
            m_cup.transform.position = new Vector3(15f, -1f, 0f);
            m_cup.transform.DOMoveX(m_cup.transform.position.x - 15f, 0.5f).OnComplete(() =>
               {
                   canTouch = true;
               });


            m_gameUI.ShowButton("Btn_Next", true);
        }



        private void OnGameUIClick(GameObject go)
        {
            string name = go.name;
            switch (name)
            {
                case "Btn_Next":
                    {
                        m_scrollview.gameObject.SetActive(false);
                        OnNextStep(1f);
                        DestroyImmediate(gameObject);
                        break;
                    }
            }
        }

    }



}
