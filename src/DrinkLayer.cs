/*
 * Runs the drinking step: the player holds the straw to sip, and once the cup is emptied the
 * drink-again and next buttons appear. Start prepares the cup from GameDatas and sets the finish
 * callback. OnStart and OnEnd add and remove the straw-touch and UI-click handlers as a pair, so
 * the two must stay matched. Next shows the recipe and, when the recipe disappears, records the
 * completed level and returns to ChooseScene. Back resets the drink and steps back. m_eatCount
 * counts straw presses since the last finish and only decides whether the tap hint slides away.
 */
using UnityEngine;
using DG.Tweening;

public class DrinkLayer : BaseLayer
{
    public Drink m_drink;
    public GameObject m_tapEat;
    public GameObject m_recipy;

    /// <summary>
    /// Straw presses since this step began or since the cup was last finished; zero means the next
    /// press is treated as the first.
    /// </summary>
    private int m_eatCount;

    protected override void Start()
    {
        base.Start();
        m_drink.UpdateCup(GameDatas.Instance.m_cupIndex);
        m_drink.drinkEnable = true;
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_cant_wait_try, 0.5f);
        // Fires when the cup is empty: it offers both follow-up buttons and zeroes the counter, so
        // the next press counts as a first sip again.
        m_drink.onDrinkJuiceFinish = () =>
        {
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_DrinkAgain", true);
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
            m_eatCount = 0;
        };
        m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Back", true);
        m_gameUI.GetComponent<GameUIManager>().ShowUILayer(GameUIManager.GameUIType.ShareUI);

        m_recipy.GetComponent<RecipeLayer>().UpdateRecipe(GameDatas.Instance.m_packageIndex);
    }

    protected void Update()
    {

    }

    protected override void OnStart()
    {
        m_drink.m_straw.GetComponent<SpriteTouch>().onDownCallback += OnStrawTouchDown;
        m_drink.m_straw.GetComponent<SpriteTouch>().onUpCallback += OnStrawTouchUp;
        m_gameUI.GetComponent<GameUIManager>().onClick += OnUIButtonClick;
        m_tapEat.SetActive(true);
        m_tapEat.GetComponent<UIEffect>().delayShow(1f);
        m_drink.UpdateStraw(GameDatas.Instance.m_strawIndex, false);
        m_eatCount = 0;
        // Puts the cup at a fixed spot, x 0 and y -1, each time the step starts.
        m_drink.transform.position = new Vector3(0f, -1f, 0f);
    }

    protected override void OnEnd()
    {
        m_drink.m_straw.GetComponent<SpriteTouch>().onDownCallback -= OnStrawTouchDown;
        m_drink.m_straw.GetComponent<SpriteTouch>().onUpCallback -= OnStrawTouchUp;
        m_gameUI.GetComponent<GameUIManager>().onClick -= OnUIButtonClick;
        m_tapEat.GetComponent<UIEffect>().Restart();
    }

    private void OnStrawTouchDown(GameObject go)
    {
        Debug.Log("=======");
        // The hint slides 9 units left over one second and is then hidden. This runs only on the
        // first press while the hint is still showing, so later presses do not start another
        // tween.
        if (m_eatCount == 0 && m_tapEat.activeSelf)
        {
            m_tapEat.transform.DOLocalMoveX(-9f, 1f).OnComplete(() =>
                {
                    m_tapEat.SetActive(false);
                });
        }
        m_eatCount++;
        m_drink.DoDrink();
    }

    private void OnStrawTouchUp(GameObject go)
    {
        // Releasing the straw ends the sip started in OnStrawTouchDown.
        m_drink.StopDrink();
    }

    private void OnUIButtonClick(GameObject go)
    {

        switch (go.name)
        {
            case "Btn_Next":
                m_drink.drinkEnable = false;
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Back", false);

                // Unhooks EnableDrink so that a drink-again button still disappearing cannot
                // switch sipping back on after it was turned off above.
                m_gameUI.GetComponent<GameUIManager>().GetButton("Btn_DrinkAgain").GetComponent<UIEffect>().OnDisAppearEnd -= EnableDrink;
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_DrinkAgain", false);
                m_recipy.SetActive(true);
                m_recipy.GetComponent<UIEffect>().show();
                m_recipy.GetComponent<RecipeLayer>().onRecipyDisappear = () =>
                    {
                        UnlockManager.instance.SaveLvCompleteCount();
                        GameDatas.Instance.m_backMapWithCompleted = true;
                        MySceneManager.Instance.ReplaceScene("ChooseScene");
                    };
                break;
            case "Btn_Back":
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Back", false);
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_DrinkAgain", false);
                // Resets the drink before GoBack leaves this step; drink-again is hidden while
                // Next stays visible.
                m_drink.DrinkAgain();
                GoBack();
                break;
            case "Btn_DrinkAgain":
                // Sipping stays off until the drink-again button has finished disappearing. The
                // handler is added once; Next removes it.
                m_drink.drinkEnable = false;
                m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_DrinkAgain", false);
                m_gameUI.GetComponent<GameUIManager>().GetButton("Btn_DrinkAgain").GetComponent<UIEffect>().OnDisAppearEnd -= EnableDrink;
                m_gameUI.GetComponent<GameUIManager>().GetButton("Btn_DrinkAgain").GetComponent<UIEffect>().OnDisAppearEnd += EnableDrink;
                // Ends any sip still held before the drink is reset.
                m_drink.StopDrink();
                m_drink.DrinkAgain();
                break;
            default:
                break;
        }
    }

    private void EnableDrink()
    {
        m_drink.drinkEnable = true;
    }
}
