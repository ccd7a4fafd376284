/*
 * Runs the eating step. Each first touch erases a bite from the RenderTexturePainter at the touch
 * point and plays a crumb particle there. Now and then it measures transparency in the capture
 * and, once the value is low enough, offers Next and Eat Again. OnStart subscribes to UI clicks
 * and touches and resets the bite count; OnEnd unsubscribes. Next shows the recipe, and when the
 * recipe goes away it records completion and loads ChooseScene.
 */
using UnityEngine;
using DG.Tweening;

namespace BurgerPage
{
    public class EatLayer : BaseLayer
    {

        public RenderTexturePainter m_foodRender;

        public GameObject m_plate;

        public GameObject m_recipy;

        public GameObject m_tapEat;

        public ScreenCaptureRect m_capture;

        /// <summary>
        /// Bites since the last transparency check; it is set back to 0 at each check.
        /// </summary>
        int m_eatCount = 0;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_cant_wait_try,0.5f);
        }

        // Update is called once per frame
        void Update()
        {

        }

       

        protected override void OnStart()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
            TouchManager.Instance.onFirstTouchBegan += OnFirtTouchBegin;
            m_eatCount = 0;
            m_foodRender.enabled = true;
            m_tapEat.SetActive(true);
            m_tapEat.GetComponent<UIEffect>().delayShow(0.5f);
        }

        protected override void OnEnd()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
            TouchManager.Instance.onFirstTouchBegan -= OnFirtTouchBegin;
            m_tapEat.GetComponent<UIEffect>().Restart();
        }

        private void OnFirtTouchBegin(TouchEventArgs args)
        {
            Vector3 wordPos = args.touchedPos;
            Debug.Log("======DoEat========================================================================");
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_Eat_cream);

            // On the first bite, the tap hint slides to x=-9 over one second and is then hidden.
            if (m_eatCount == 0 && m_tapEat.activeSelf)
            {
                m_tapEat.transform.DOLocalMoveX(-9, 1.0f).OnComplete(() => {
                    m_tapEat.SetActive(false);
                });
            }
            Camera cam = Camera.main;

            // ClickDraw works in screen coordinates, so the world touch point is converted with
            // the main camera.
            Vector3 screenPos = cam.WorldToScreenPoint(wordPos);
            // The last argument is scaled inversely with the renderer's x scale. At scale 1 it is
            // 0.65; at scale 0.5 it is 1.3.
            m_foodRender.ClickDraw(screenPos, null, null, 1f /m_foodRender.transform.localScale.x * 0.65f);
            GameObject particleObj;
            // The particle is created from Prefab/Bit once, named eat_particle, and found and
            // reused on later bites.
            Transform t = this.transform.Find("eat_particle");
            if (t != null)
            {
                particleObj = t.gameObject;
            }
            else
            {
                particleObj = Instantiate(Resources.Load("Prefab/Bit") as GameObject) as GameObject;
                particleObj.name = "eat_particle";
                particleObj.transform.SetParent(this.transform, false);
            }
            particleObj.transform.position = wordPos;
            particleObj.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
            particleObj.GetComponent<Particle2DSystem>().Play();
            m_eatCount++;

            // A check runs on a touch longer than 0.8 by TouchTimeDelt, or on every sixth bite
            // since the last check, because the count restarts at 0.
            if (TouchManager.Instance.TouchTimeDelt > 0.8f || m_eatCount % 6 == 0)
            {
                m_eatCount = 0;
                Debug.LogError("========gameObject.name====="+gameObject.name);
                // The result is multiplied by 100 before being compared. A raw 0.35 becomes 35,
                // which passes the 40 limit and shows both buttons.
                float percent = m_capture.CaculateTransparentPercent(gameObject.name) * 100;
                Debug.Log("========percent====="+percent);
                if (percent <= 40f)
                {
                    m_eatCount = 0;
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
                    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_EatAgain", true);
                }
            }

        }

        private void OnGameUIClick(GameObject go)
        {
            string name = go.name;
            if (name == "Btn_Next")
            {

                Debug.LogError("GALRIVEX>>>>>>EatLayer>GameUIManager.sNext");
                // Assigning null removes every subscriber to these touch events, not only this
                // layer's handler, so no more bites register after Next.
                TouchManager.Instance.onFirstTouchBegan = null;
                TouchManager.Instance.onFirstTouchEnded = null;
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_EatAgain", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Back", false);
                m_recipy.SetActive(true);
                m_recipy.GetComponent<UIEffect>().show();

                // The callback is set before the recipe can disappear, so the completion save and
                // the scene change run when it does.
                m_recipy.GetComponent<RecipeLayer>().onRecipyDisappear = delegate
                {
                    UnlockManager.instance.SaveLvCompleteCount();
                    GameDatas.Instance.m_backMapWithCompleted = true;
                    MySceneManager.Instance.ReplaceScene("ChooseScene");
                };
            }
            else if (name == "Btn_Back")
            {
                // Back restores the decorate step's Next and Reset buttons before GoBack returns
                // to that layer.
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_EatAgain", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Back", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
                GoBack();
            }
            else if (name == "Btn_EatAgain")
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
				m_gameUI.ShowButton("Btn_EatAgain", false);
                // ResetCanvas restores the drawing so the food can be eaten again.
                m_foodRender.ResetCanvas();
            }
        }
    }
}
