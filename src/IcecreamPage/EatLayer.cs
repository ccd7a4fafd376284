/*
 * Runs the eating step. It loads the chosen sauce and side-dish textures, and each first touch
 * erases a circle from the food, sauce and dish painters and plays a crumb particle at the touch
 * point. Every few touches it measures the capture area's transparent percentage and, at or below
 * 40, shows the Next and Eat Again buttons. OnStart subscribes to GUI clicks and first touches,
 * and OnEnd removes both. Next shows the recipe, whose disappearance saves progress and loads
 * ChooseScene.
 */
using UnityEngine;
using TFActionSheet;
using DG.Tweening;

namespace IcecreamPage
{
    public class EatLayer : BaseLayer
    {
        public RenderTexturePainter m_foodRender;
        public RenderTexturePainter m_sauceRender;
        public RenderTexturePainter m_dishRender;
        public GameObject m_sauceCup;
        public GameObject m_plate;
        public GameObject m_stick;
        public GameObject m_recipy;
        public GameObject m_tapEat;

        public ScreenCaptureRect m_capture;

        /// <summary>
        /// Touches since the last transparency check; OnStart and every check set it back to 0.
        /// </summary>
        private int m_eatCount;

        protected override void Start()
        {
            base.Start();
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_cant_wait_try, 0.5f);

            int dishIndex = GameDatas.Instance.m_dishIndex;

            int sauceIndex = GameDatas.Instance.m_sauceIndex;
            // -1 means nothing was chosen. Indexes are 0-based and file names 1-based, so
            // sauceIndex 2 loads sauce/3.png.
            if (sauceIndex != -1) {
                ResManager.Instance.LoadAsset (new ResManager.Asset ("corndog/dec/sauce/" + (sauceIndex + 1) + ".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), (asset) => {
                    // Init runs only after the texture is assigned. Until the load finishes,
                    // sourceTexture stays unset and the touch handler skips this painter.
                    m_sauceRender.sourceTexture = asset.sprite.texture;
                    m_sauceRender.Init();
                });
                // The cup is shown at once, whether or not the sauce texture has loaded yet.
                m_sauceCup.SetActive (true);
            }
            if (dishIndex != -1) {
                ResManager.Instance.LoadAsset (new ResManager.Asset ("corndog/dec/side/" + (dishIndex + 1) + ".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), (asset) => {
                    m_dishRender.sourceTexture = asset.sprite.texture;
                    m_dishRender.Init();
                });
            }
            GameObject plate = GameObject.Instantiate(m_stick);
            plate.name = "stick";
            plate.transform.SetParent(m_plate.transform);
            // The copy takes the original stick's parent local position as its own local position
            // under the plate.
            plate.transform.localPosition = m_stick.transform.parent.localPosition;
            plate.transform.localScale = m_stick.transform.localScale;
            plate.transform.rotation = m_stick.transform.rotation;
        }
        void Update()
        {
        }
        protected override void OnStart()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
            TouchManager.Instance.onFirstTouchBegan += OnFirtTouchBegin;
			m_eatCount = 0;
            m_foodRender.enabled = true;
            m_sauceRender.enabled = true;
            m_dishRender.enabled = true;

            m_tapEat.SetActive(true);
            m_tapEat.GetComponent<UIEffect>().delayShow(0.5f);
        }

        protected override void OnEnd()
        {
            m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
            TouchManager.Instance.onFirstTouchBegan -= OnFirtTouchBegin;
            m_tapEat.GetComponent<UIEffect>().Restart();
        }

		void OnFirtTouchBegin(TouchEventArgs args)
		{
			Vector3 pos = args.touchedPos;
            Debug.Log("======DoEat====");
            AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_Eat_cream);
            if(m_eatCount == 0)
            {
                if(m_tapEat.activeSelf)
                {              
                    // Slides the tap hint away and hides it when the tween completes, so later
                    // rounds skip this.
                    m_tapEat.transform.DOLocalMoveX(-9, 1f).OnComplete(()=>
                        {
                            m_tapEat.SetActive(false);
                        });
                }
            }

            Camera cam = Camera.main;
			// The touch arrives as a world position, and ClickDraw is given the screen point.
			Vector3 viewPos = cam.WorldToScreenPoint (pos);

            // The radius shrinks as the painter's scale grows, which keeps the on-screen size
            // steady: x scale 0.5 gives 1/0.5*0.65 = 1.3.
            float radius = 1f/m_foodRender.transform.localScale.x * 0.65f;//HARD CODE, os the ui scale

            m_foodRender.ClickDraw (viewPos,null,null,radius,null,null);
            // Sauce and dish are erased only once their textures are loaded, and never when no
            // item was chosen.
            if (m_sauceRender.sourceTexture)
                m_sauceRender.ClickDraw (viewPos,null,null,1f/m_sauceRender.transform.localScale.x * 0.65f,null,null);
            if (m_dishRender.sourceTexture)
                m_dishRender.ClickDraw (viewPos,null,null,1f/m_dishRender.transform.localScale.x * 0.65f,null,null);

			GameObject particle;
			// One particle object named eat_particle is reused under this layer and created from
			// Prefab/Bit only the first time.
			Transform child = transform.Find ("eat_particle");
			if (child != null) {
				particle = child.gameObject;
			} else {
				particle = Instantiate (Resources.Load ("Prefab/Bit") as GameObject);
				particle.name = "eat_particle";
				particle.transform.SetParent (transform, false);
			}

			particle.transform.position = pos;

            particle.GetComponent<Particle2DSystem>().sortingLayerName = "UI";
			particle.GetComponent<Particle2DSystem> ().Play ();

            m_eatCount++;
            // The check runs when TouchTimeDelt exceeds 0.8 or on every 6th touch, for example
            // touches 6 and 12 of steady tapping.
            if(TouchManager.Instance.TouchTimeDelt > 0.8f || m_eatCount % 6 == 0)
            {
                m_eatCount = 0;
				float percent = m_capture.CaculateTransparentPercent (gameObject.name) * 100;
				Debug.Log ("========percent=====" + percent);
                if(percent <= 40)
				{
                    m_eatCount = 0;
					m_gameUI.GetComponent<GameUIManager> ().ShowButton ("Btn_Next",true);
					m_gameUI.GetComponent<GameUIManager> ().ShowButton ("Btn_EatAgain",true);
				}
            }
		}

		void OnGameUIClick(GameObject go)
		{
		    string name = go.name;
		    if (name == "Btn_Next")
		    {
                // Assigning null removes every subscriber, not only this layer's handlers, so no
                // further eating touches arrive.
                TouchManager.Instance.onFirstTouchBegan = null;
                TouchManager.Instance.onFirstTouchEnded = null;
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_EatAgain", false);
        	    m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Back", false);
		        m_recipy.GetComponent<UIEffect>().show();
				// The callback is set right after show is called. Completion is saved and the map
				// flag set before the scene changes.
				m_recipy.GetComponent<RecipeLayer> ().onRecipyDisappear = delegate {
			        UnlockManager.instance.SaveLvCompleteCount();
                    GameDatas.Instance.m_backMapWithCompleted = true;
                    MySceneManager.Instance.ReplaceScene("ChooseScene", 0, false);
                };
            }
            else if (name == "Btn_Back")
            {   m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_EatAgain", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Back", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Reset", true);
                GoBack();
            }
            else if (name == "Btn_EatAgain")
            {
                AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button);
                m_gameUI.ShowButton("Btn_EatAgain", false);
				// All three canvases are reset, including any painter that never received a
				// texture.
				m_foodRender.ResetCanvas ();
                m_sauceRender.ResetCanvas();
                m_dishRender.ResetCanvas();
            }
        }
    }
}
