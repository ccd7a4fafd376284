/*
 * Lets the player pick a corndog stick from a scroll view. A pick marks the item with m_ok, stores
 * the item's BaseObject tag as GameDatas.m_strawIndex, and slides a preview stick in from the
 * right while the old one slides out. canTouch blocks picks until the slide-in ends. The Next
 * button, shown after the first pick, hides the list and calls OnNextStep.
 */
using UnityEngine;
using DG.Tweening;
using Spine;
using Spine.Unity;
using CorndogPage;

namespace CorndogPage {
    public class ChooseStickLayer : BaseLayer 
    {

        public GameObject m_ok;
        public ScrollViewController m_scrollview;
        GameObject m_stick;
        int m_stickIndex = -1;
        private bool canTouch = true;

        protected override void Start()
        {
            base.Start();
            m_scrollview.onItemSelected += OnStickClick;
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_lovely_sticks_choose, 0, 1);

           
        }

        // Update is called once per frame
        void Update()
        {

        }


        protected override void OnStart()
        {
            m_scrollview.gameObject.SetActive(true);
            m_scrollview.GetComponent<UIEffect>().show();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_slide_sight, 0, 1);

            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;

        }


        protected override void OnEnd()
        {
            // Removes the handler OnStart added, so Next no longer reaches this layer.
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
            m_scrollview.gameObject.SetActive(false);
        }

        public void OnStickClick(int index, DecorationUtil util)
        {
            // Tapping the item already chosen does nothing, and neither does any tap during a
            // slide.
            if (m_stickIndex == index)
            {
                return;
            }

            if (!canTouch)
            {
                return;
            }
            canTouch = false;

            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0, 1);
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_great_choice, 0.5f, 1);
            m_ok.SetActive(true);
            m_ok.GetComponent<ScaleEffect>().show();
            m_ok.transform.SetParent(m_scrollview.ItemsList[index].transform);
            m_ok.transform.localPosition = Vector3.zero;

            // The stored value is the item's tag, while the preview sprite below uses the list
            // index + 1; BakeLayer builds its stick path from m_strawIndex + 1.
            int straw = m_scrollview.ItemsList[index].GetComponent<BaseObject>().tag;
            Debug.Log("====choose===="+straw);
            GameDatas.Instance.m_strawIndex = straw;

            m_stickIndex = index;

            if (m_stick)
            {
                // The old stick is captured in go so the delayed Destroy removes it and not the
                // new stick assigned to m_stick below.
                GameObject go = m_stick;
                m_stick.transform.DOMoveX(m_stick.transform.position.x + 15, 0.5f).OnComplete(() => Destroy(go));
            }
            m_stick = Instantiate(Resources.Load("Prefab/SpriteDynamic")) as GameObject;
            m_stick.GetComponent<DynamicAsset>().url = "corndog/stick/stick" + (index + 1) + ".png";
            m_stick.transform.SetParent(this.transform, false);
            // Starts at x 15 and moves 15 left to x 0 in 0.5 s; only then can another item be
            // picked.
            m_stick.transform.position = new Vector3(15, -1.5f, 0);
            m_stick.transform.DOMoveX(m_stick.transform.position.x - 15, 0.5f).OnComplete(() => canTouch = true);

            m_gameUI.ShowButton("Btn_Next", true);
        }

        private void OnGameUIClick(GameObject go)
        {
            string name = go.name;
            switch (name)
            {
                case "Btn_Next":
                    m_scrollview.gameObject.SetActive(false);
                    OnNextStep(1, -1);
                    break;

                default:
                    break;
            }
        }
    }
}
