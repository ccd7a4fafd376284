/*
 * Builds twelve juice-machine pages inside a paged scroll view, one flavor per page, and wires
 * each machine's handle and new-flavor callbacks back to this layer; it also drops ice pieces for
 * the chosen shape into the cup. Pressing a handle starts the CheckAddJuice coroutine, which pours
 * only if the scroll content has not moved, so a swipe between pages is not taken as a pour.
 * Releasing the handle stops the pour and any pending check. The new-flavor button pushes
 * MakeJuiceScene, and Btn_Next passes the last poured flavor on through GameDatas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class  FillCupLayer : BaseLayer
{

    /// <summary>
    /// Uniform local scale given to every instantiated machine.
    /// </summary>
    public float m_machineScale = 100;
	public int m_nextIndex = -1;
    public GameObject m_scrollView;
    public Drink m_drink;

    /// <summary>
    /// Content position saved in OnJuiceHandleDown; CheckAddJuice measures movement from it.
    /// </summary>
    Vector2 m_beiginPos = Vector2.zero;
	List<GameObject> m_machines;
	Vector2 m_offset = Vector2.zero;
	/// <summary>
	/// Set once a new-flavor click is handled so repeat clicks are ignored; OnStart clears it.
	/// </summary>
	bool m_click = false;
    /// <summary>
    /// Flavor of the machine that last started pouring; written to GameDatas when Btn_Next is
    /// clicked.
    /// </summary>
    int m_flavorIndex;

    // Use this for initialization
    protected override void Start () {
        base.Start();

        m_machines = new List<GameObject>();

        GameObject contentObj = m_scrollView.GetComponent<PageView> ().content.gameObject;
        int flavorMax = GameDatas.Instance.m_juiceUnlock.Count;

        m_drink.UpdateCup (GameDatas.Instance.m_cupIndex);

        List<GameObject> utils = new List<GameObject> ();

        UnityEngine.Material mask = null;
        mask = Resources.Load ("Material/JuiceMachineMask") as UnityEngine.Material;

        // The index i is both the page number minus one and the flavor index, so page "Page(i+1)"
        // holds flavor i. That is why m_machines[n] can later be found by page number.
        for (int i = 0; i < 12; i++) {

            Transform page = contentObj.transform.Find ("Page" + (i + 1));
            GameObject juiceMachine = Instantiate (Resources.Load ("Prefab/JuiceMachine") as GameObject);
            juiceMachine.transform.SetParent (page);
            juiceMachine.name = "Machine";
            juiceMachine.transform.localPosition = new Vector3 (0,0,0);
            juiceMachine.transform.localScale = new Vector3 (m_machineScale, m_machineScale, m_machineScale);

            var fillCup = juiceMachine.GetComponent<JuiceMachine> ();
            fillCup.m_pathPre = "juice_machine/1/";

            // Each machine gets its own copy of the mask material, set both on its SpriteMask and
            // on its juice renderer, so the twelve machines do not share one material instance.
            Material newMask = Object.Instantiate(mask) as UnityEngine.Material;
            fillCup.GetComponent<SpriteMask>().maskMaterials = new Material[]{newMask};
            fillCup.m_juice.GetComponent<SpriteRenderer>().material = newMask;

            fillCup.UpdateFlavor (i);

            fillCup.OnJuiceHandleDown = new JuiceMachine.VoidDelegate(OnJuiceHandleDown);
            fillCup.OnJuiceHandleUp = new JuiceMachine.VoidDelegate(OnJuiceHandleUp);
            fillCup.OnJuiceNewClick = new JuiceMachine.VoidDelegate(OnJuiceNewClick);

			// The tag keeps the flavor index, and OnJuiceNewClick reads it back.
			BaseObject obj=	juiceMachine.AddComponent<BaseObject> ();
			obj.tag = i;

            fillCup.SetMachineEnable(true);

			m_machines.Add (juiceMachine);
			// The machines' parent pages are handed to RewardManager to lock, and Requeset later
			// receives the same parent object.
			utils.Add (juiceMachine.transform.parent.gameObject);
        }


		int modelIndex = GameDatas.Instance.m_shapeIndex;

		// Shape index 5 gets five ice pieces and every other shape gets four.
		int waterTotal = 4;
		if (modelIndex == 5) {
			waterTotal = 5;
		}

		// Ice pieces are created once the sprite has loaded. Each piece uses the drink's first
		// mask material, so the drink's mask clips it like the juice.
		ResManager.Instance.LoadAsset(new ResManager.Asset("tool/module/ice/ice"+(modelIndex+1)+".png", ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets, false), (ResManager.Asset asset) => {

			for(int i=0; i<waterTotal;i++)
			{
				GameObject water = Instantiate (Resources.Load ("Prefab/ice") as GameObject);
				water.GetComponent<DynamicAsset>().url = "tool/module/ice/ice"+(modelIndex+1)+".png";
				Vector2 size = water.GetComponent<SpriteRenderer>().sprite.bounds.size;
				CircleCollider2D cc = water.AddComponent<CircleCollider2D>();  
				// Collider radius is half the smaller sprite side; for example, bounds of 0.8 by
				// 0.6 give a radius of 0.3.
				cc.radius = Mathf.Min(size.x, size.y)/2f;  

				water.GetComponent<SpriteRenderer>().material = m_drink.GetComponent<SpriteMask> ().maskMaterials [0];

				water.transform.SetParent (m_drink.transform,false);
				water.transform.localPosition = Vector3.zero;
				water.transform.localScale = Vector3.one*0.6f;
				water.GetComponent<SpriteRenderer>().sortingOrder = 2;
				water.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
			}

		});

        RewardManager rewardman = gameObject.GetComponent<RewardManager> ();
        if (rewardman != null) {
            rewardman.m_utils = utils;
            rewardman.AddLock ();
        }

        // When the drink reports its juice is full, the Next button appears and a voice line
        // plays.
        m_drink.onAddJuiceFinish = delegate{
        	m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);
        	AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_good_job,0,1);
        };

    }
	

	void Update () {

	}

    protected override void OnStart(){

        GameDatas.Instance.m_juiceMachineGroup = 0;
        m_click = false;

        m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;
        m_scrollView.gameObject.SetActive(true);
        m_scrollView.GetComponent<UIEffect>().show();

        int flavor = GameDatas.Instance.m_flavorIndex;
        Debug.Log("=====flavor==="+flavor);
        // Flavor 0 is the page already shown, so only a later flavor needs the delayed page turn.
        // After the page turn, the machine on that page is enabled one second later. The flavor
        // must be below twelve to index m_machines.
        if (flavor > 0) { //有预置
            DG.Tweening.Sequence seq = DOTween.Sequence ();
            seq.AppendInterval(1f);
            seq.AppendCallback (delegate {
                m_scrollView.GetComponent<PageView>().GotoPage(flavor,true);
            });
            seq.AppendInterval(1f);
            seq.AppendCallback (delegate {
                GameObject machine = m_machines [flavor];
                if (machine) {
                    JuiceMachine fillCup = (JuiceMachine)machine.GetComponent<JuiceMachine> ();
                    fillCup.SetMachineEnable (true);
                }
            });
            
        }

        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_slide_sight,0.5f,1);
    }
    /// <summary>
    /// Undoes OnStart's subscription and restores horizontal paging at page 0, so the layer starts
    /// from a clean state next time.
    /// </summary>
    protected override void OnEnd(){
        m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
        m_scrollView.gameObject.SetActive(false);
        m_scrollView.GetComponent<PageView> ().horizontal = true;
        m_scrollView.GetComponent<PageView>().GotoPage(0,true);
    }
    void OnTouchBegin(TouchEventArgs args){

        m_beiginPos = args.touchedPos;
    }
    void OnTouchMoved(TouchEventArgs args){
        Vector2 dragPos = args.touchedPos;
        Vector2 offset = dragPos - m_beiginPos;
        if (Mathf.Abs (offset.x) > Mathf.Abs (m_offset.x))
            m_offset.x = offset.x;
        if (Mathf.Abs (offset.y) > Mathf.Abs (m_offset.y))
            m_offset.y = offset.y;
        Debug.LogError("========"+m_offset);
    }
    void OnTouchEnd(TouchEventArgs args){
        m_beiginPos = Vector2.zero;
        m_offset = Vector2.zero;
    }

    void OnJuiceHandleDown(GameObject go){
        Debug.Log ("=====OnJuiceHandleDown===");
        RewardManager rewardman = gameObject.GetComponent<RewardManager> ();
        if (rewardman != null) {
            Debug.Log ("============name========"+go.transform.parent.name);
            // A true result from Requeset for this machine's page returns before any pour starts.
            bool request = rewardman.Requeset (go.transform.parent.gameObject, 0);
            Debug.Log("======request==="+request);
            if (request) {
                return;
            }
        }
      
        m_beiginPos = m_scrollView.GetComponent<PageView> ().content.gameObject.transform.position;
        m_curMachine = go;
        // The coroutine is started by name so that OnJuiceHandleUp can stop it by the same string.
        StartCoroutine ("CheckAddJuice");

    }

	GameObject m_curMachine;
	bool m_selected = false;
    /// <summary>
    /// The first press waits 0.2 s and then compares the content position with the one saved at
    /// press time. If the content moved less than 0.02 on both axes, for example 0.01, the press is
    /// a pour; a move of 0.5 means a swipe and nothing happens. After the first pour, m_selected
    /// stays true, so later presses skip both the wait and the test.
    /// </summary>
    IEnumerator CheckAddJuice(){
		if (!m_selected) {
			yield return new WaitForSeconds(0.2f);
		}

        Vector2 pos = m_scrollView.GetComponent<PageView> ().content.gameObject.transform.position;
		m_offset = pos - m_beiginPos;
		Debug.LogError("========"+m_offset);
		if ((Mathf.Abs(m_offset.x) < 0.02f && Mathf.Abs(m_offset.y)<0.02f) || m_selected) {
			m_selected = true;
			AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_press_keyboard,0,1);
			AudioManager.Instance.PlaySoundEffect(SoundConifgs.GreateChoice(),0.5f,1);
			JuiceMachine machine = m_curMachine.GetComponent<JuiceMachine> ();
			int flavorTag = machine.flavorIndex;
			int pageIndex = m_scrollView.GetComponent<PageView> ().currentPage;
			Debug.Log ("=====flavorTag======pageIndex==="+flavorTag+"======="+pageIndex);

			// Juice is added only when the pressed machine's flavor is the page shown.
			if (flavorTag == pageIndex) {
				m_drink.AddJuice (flavorTag, 0.01f);
			}

			m_flavorIndex = flavorTag;

			machine.DoStartAddJuice();
            // Paging is frozen while pouring, and the neighbouring pages tween to world x -10 and
            // 10. The bounds checks skip the left neighbour on page 0 and the right one on the
            // last page.
            m_scrollView.GetComponent<ScrollRect>().horizontal = false;
			if (pageIndex > 0) {
				Debug.LogError ("=====left==="+(pageIndex-1));
				m_machines [pageIndex - 1].transform.parent.DOMoveX (-10, 1f);
			}
			if (pageIndex < m_machines.Count - 1) {
				Debug.LogError ("=====right==="+(pageIndex+1));
				m_machines [pageIndex + 1].transform.parent.DOMoveX (10, 1f);

			}
		}
     
    }

    /// <summary>
    /// Releasing within 0.2 s stops the coroutine before it can pour.
    /// </summary>
    void OnJuiceHandleUp(GameObject go){
		m_drink.StopAddJuice ();
        StopCoroutine ("CheckAddJuice");

    }

    void OnJuiceNewClick(GameObject go){

        if (m_click)
            return;

        RewardManager rewardman = gameObject.GetComponent<RewardManager> ();
        if (rewardman != null) {
            bool request = rewardman.Requeset (go.transform.parent.gameObject, 0);
            Debug.Log("======request==="+request);
           if (request) {
               return;
           }
        }

        // The flag is set before the scene push so that a second click cannot push twice. This
        // layer is hidden and kept in m_preSceneObj before MakeJuiceScene is pushed.
        m_click = true;
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_click_button, 0);
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_start_new_flavor,0.5f,1);
        GameDatas.Instance.m_flavorIndex = go.GetComponent<BaseObject> ().tag;
        gameObject.SetActive (false);

        GameDatas.Instance.m_preSceneObj = gameObject;
        MySceneManager.Instance.PushScene ("MakeJuiceScene", 0);
    }

    private void OnGameUIClick(GameObject go) {

        var name = go.name;
        switch (name)
        {
        case "Btn_Next":
            Debug.Log("=====FillCupLayer====OnGameUIClick=");
            m_scrollView.gameObject.SetActive(false);
            // The flavor last poured is saved before moving on one second later.
            GameDatas.Instance.m_flavorIndex = m_flavorIndex;
            this.OnNextStep(1f, -1);
            break;
        }
    }
}
