/*
 * Runs the baking step of a pizza. Start loads the base layers for the chosen shape into the pan,
 * attaches cheese and decoration to it, and slides the tool in for a drag. The first drag trigger
 * moves the pan into the background oven view and starts a progress bar, a looping light and a
 * cheese fade. Section 1 of the progress bakes the pan contents, and when the progress finishes
 * the tool returns. The second drag stops the light, brings the pan back out, captures the
 * decoration area and calls OnNextStep. m_captureSize is set by an asynchronous sprite load and
 * read only at capture time.
 */
using DG.Tweening;
using UnityEngine;

namespace PizzaPage
{
    public class BakeLayer : BaseLayer
    {
        public GameObject m_tool;
        public GameObject m_pan;
        public GameObject m_decoration;
        public GameObject m_cheese;
        public GameObject m_light;
        public GameObject m_bg;
        public GameObject m_progress;
        public ScreenCaptureRect m_capture;
        /// <summary>
        /// World size of the capture area: texture pixels times 0.01, so a 512 by 512 texture gives
        /// 5.12 by 5.12. It stays zero until the load callback in Start runs.
        /// </summary>
        private Vector2 m_captureSize;

        protected override void Start()
        {
            base.Start();
            m_tool.GetComponent<CollisionSpriteTool>().DragActionTriggerEvent = OnDragActionTriggerEvent;
            // Dragging stays off until the intro tween finishes; the callback below turns it back
            // on.
            m_tool.GetComponent<SpriteDrag>().enabled = false;
            // m_shapeIndex is zero-based while file names start at 1, so index 0 loads
            // tortilla1.png.
            m_pan.GetComponent<Container>().AddFood(@"pizza/ingredient/tortilla" + (GameDatas.Instance.m_shapeIndex + 1) + @".png", null);
            m_pan.GetComponent<Container>().AddFood(@"pizza/ingredient/oil" + (GameDatas.Instance.m_shapeIndex + 1) + @".png", null);
            m_pan.GetComponent<Container>().AddFood(@"pizza/ingredient/sauce" + (GameDatas.Instance.m_shapeIndex + 1) + @".png", null);

            // Waits 1 second, moves the tool to (-2, -2) over 1 second, then shows the guide and
            // allows dragging.
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(1f);
            seq.Append(m_tool.transform.DOMove(new Vector3(-2, -2, 0), 1));
            seq.AppendCallback(() =>
            {
                GuideManager.Instance.ShowGuideMove(m_tool.transform.position, Vector3.zero);
                m_tool.GetComponent<SpriteDrag>().enabled = true;
            });

            // Cheese and decoration become children of the pan at its origin, so they follow every
            // later move and scale of the pan.
            m_cheese.transform.SetParent(m_pan.transform, false);
            m_cheese.transform.localPosition = Vector3.zero;
            m_cheese.AddComponent<SortLayerManager>().m_sortingLayerName = "Tool";
            m_cheese.SetActive(true);
            m_decoration.transform.SetParent(m_pan.transform, false);
            m_decoration.transform.localPosition = Vector3.zero;
            m_decoration.AddComponent<SortLayerManager>().m_sortingLayerName = "Tool";
            m_decoration.SetActive(true);
            // The first cut sprite for this shape sets the size of the capture rectangle.
            ResManager.Instance.LoadAsset(new ResManager.Asset(@"pizza/cut/pizza" + (GameDatas.Instance.m_shapeIndex + 1) + @"/1.png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets), (asset) =>
            {
                m_captureSize = new Vector2(asset.sprite.texture.width * 0.01f, asset.sprite.texture.height * 0.01f);
            });
            m_capture.SetCaptureList(new Transform[] { m_decoration.transform });
        }

        void Update()
        {

        }

        /// <summary>
        /// Handles a drag trigger from the tool. The BaseObject flag on the dragged object picks
        /// the branch: 0 puts the pizza in, anything else takes it out.
        /// </summary>
        public void OnDragActionTriggerEvent(SpriteDrag go, CollisionSpriteTool tool)
        {
            GuideManager.Instance.RemoveAllGuides();

            if (go.gameObject.GetComponent<BaseObject>().flag == 0)
            {
                // Setting the flag to 1 sends the next trigger to the take-out branch.
                go.gameObject.GetComponent<BaseObject>().flag = 1;

                GuideManager.Instance.RemoveAllGuides();
                // The pan is parented to the background, so the double scale of the background
                // below also enlarges the pan.
                m_pan.transform.SetParent(m_bg.transform);
                m_pan.transform.localPosition = new Vector3(0, 0.8f, 0);
                m_pan.transform.DOScale(new Vector3(0.4f, 0.35f, 0), 0.3f);
                m_pan.GetComponent<Container>().SetSortLayer("Default");
                // The tool leaves over 0.5 seconds, then a 1 second pause, then the background
                // moves and scales over 0.5 seconds before baking starts.
                Sequence seq = DOTween.Sequence();
                seq.Append(m_tool.transform.DOMove(new Vector3(-10, -2, 0), 0.5f));
                seq.AppendInterval(1.0f);
                seq.Append(m_bg.transform.DOMove(new Vector3(0, -1, 0), 0.5f));
                seq.Join(m_bg.transform.DOScale(Vector3.one * 2, 0.5f));
                seq.AppendCallback(() =>
                {
                    OnStartBake();
                });
            }
            else
            {
                // Kills the looping light tween by its id without completing it, then fades the
                // light out.
                DOTween.Kill("fire", false);
                m_light.GetComponent<SpriteRenderer>().DOFade(0, 0.3f);
                // The pan is placed at the tool's trigger point so it travels with the tool.
                m_pan.transform.SetParent(m_tool.transform);
                m_pan.transform.localPosition = m_tool.GetComponent<SpriteDrag>().triggerPos.localPosition;
                m_pan.transform.DOScale(new Vector3(0.6f, 0.5f), 0.3f);
                m_pan.GetComponent<Container>().SetSortLayer("Tool");
                Sequence seq = DOTween.Sequence();
                seq.AppendInterval(1.0f);
                seq.Append(m_bg.transform.DOMove(Vector3.zero, 0.5f));
                seq.Join(m_bg.transform.DOScale(Vector3.one, 0.5f));
                seq.Join(m_tool.transform.DOMove(new Vector3(-2, -2, 0), 0.5f));
                // The pan returns to this layer only after the background is back at scale 1. It
                // then grows to full size at (0, -1) while the tool leaves.
                seq.AppendCallback(() =>
                {
                    m_pan.transform.SetParent(this.transform);
                });
                seq.Append(m_pan.transform.DOScale(Vector3.one, 0.5f));
                seq.Join(m_pan.transform.DOMove(new Vector3(0, -1), 0.5f));
                seq.Join(m_tool.transform.DOMove(new Vector3(-11, -2, 0), 0.5f));
                seq.AppendCallback(() =>
                {
                    Debug.LogError("=========m_captureSize==="+m_captureSize.x+"==="+m_captureSize.y);
                    // The rectangle is centred on the decoration with the bottom extended by 0.2.
                    // A 5.12 by 5.12 size at the origin gives a left-top of (-2.56, 2.56) and a
                    // right-bottom of (2.56, -2.76).
                    m_capture.SetLefTopPosition(m_decoration.transform.position + new Vector3(-m_captureSize.x / 2, m_captureSize.y / 2));
                    m_capture.SetRightBottomPosition(m_decoration.transform.position + new Vector3(m_captureSize.x / 2, -m_captureSize.y / 2- 0.2f));
                    m_capture.Capture(true);
                    OnNextStep();
                });
            }
        }

        /// <summary>
        /// Starts the bake. The two progress callbacks set below drive the rest of this step.
        /// </summary>
        private void OnStartBake()
        {
            m_progress.SetActive(true);
            m_progress.GetComponent<Progress>().Reset();
            m_progress.GetComponent<Progress>().m_type = Progress.ProgressType.Normal;
            m_progress.GetComponent<UIEffect>().show();
            m_progress.GetComponent<Progress>().UpdatePercent(100, 10);

            foreach (Transform child in m_cheese.transform)
            {
                // Each cheese child waits 3 seconds, then fades over 5 seconds, so it is gone at 8
                // seconds.
                child.GetComponent<SpriteRenderer>().DOFade(0, 5.0f).SetDelay(3.0f);
            }
            Sequence seq = DOTween.Sequence();
            seq.Append(m_light.GetComponent<SpriteRenderer>().DOFade(1, 2.0f));
            seq.Append(m_light.GetComponent<SpriteRenderer>().DOFade(0.5f, 2.0f));
            // The light cycles forever, going to 1 then to 0.5 every 4 seconds. The "fire" id lets
            // the take-out branch kill it.
            seq.SetLoops(-1).SetId("fire");
            m_progress.GetComponent<Progress>().onProgressFinishCallback = () =>
            {
                m_progress.GetComponent<UIEffect>().disAppear(true);
                Sequence seq2 = DOTween.Sequence();
                seq2.Append(m_tool.transform.DOMove(new Vector3(-2, -2, 0), 0.5f));
                seq2.AppendCallback(() =>
                {
                    // The guide points from the tool to the pan for the second drag, which reaches
                    // the else branch because the flag is now 1.
                    GuideManager.Instance.ShowGuideMove(m_tool.transform.position, m_pan.transform.position);

                    m_tool.GetComponent<SpriteDrag>().enabled = true;
                    m_tool.GetComponent<SpriteDrag>().canDrag = true;
                });
            };

            m_progress.GetComponent<Progress>().onProgressSectionCallback = (section) =>
            {
                // Only section 1 does anything. It pours out the current pan food, adds the baked
                // tortilla, and bakes each decoration child, passing the same 8 to every call.
                if (section == 1)
                {
                    m_pan.GetComponent<Container>().m_sortingLayerName = "Default";
                    m_pan.GetComponent<Container>().PourFood(true, 8);
                    m_pan.GetComponent<Container>().AddFood(@"pizza/bake/tortilla" + (GameDatas.Instance.m_shapeIndex + 1) + @".png", null, true, 8);
                    int count = m_decoration.transform.childCount;
                    // Going from the last index down keeps the remaining indexes valid even if
                    // Bake removes a child. Children without BakeUtil are skipped.
                    for(int i = count-1; i>= 0;i--){
                        Transform child =  m_decoration.transform.GetChild(i);
                        if(child.GetComponent<BakeUtil>()){
                            child.GetComponent<BakeUtil>().Bake(8);
                        }
                    }
                }
            };
        }
    }
}
