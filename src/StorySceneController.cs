/*
 * After 0.3 s, pans the story content sideways for four seconds and back for four more, then shows
 * Next. Three voice lines are timed to start as each pan begins and ends, while crowd music loops.
 * Each student repeatedly fades in a randomly picked image, waits, and fades out. Next stops the
 * audio and replaces the scene only from the video-cross callback.
 */
using UnityEngine;
using DG.Tweening;

public class StorySceneController : BasePageManager {

    // Use this for initialization
    public GameObject m_content;
    public GameObject[] m_students;

    protected override void Start () {
        base.Start ();

        var contentTran = m_content.GetComponent<RectTransform>();
        Sequence seq = DOTween.Sequence ();
        seq.PrependInterval(0.3f);

        float width = Native2dScreenUtil.GetScreenWidth()*100/Screen.width;
        Debug.LogError("============"+width);
        // The pan target x is the world x of the right screen edge times 200, minus 1800; for
        // example, an edge at world x 5 gives -800.
        seq.Append(contentTran.DOLocalMove(new Vector3(Camera.main.ScreenToWorldPoint(new Vector3(Screen.width,0,0)).x*200-1800, m_content.transform.localPosition.y), 4));
        seq.Append(contentTran.DOLocalMove(new Vector3(0, m_content.transform.localPosition.y), 4));
        seq.AppendCallback (delegate {
            m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", true);

        });
      
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_story1,0.5f);
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_story2,4.5f);
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Vo_story3,8.5f);
        AudioManager.Instance.PlayMusic(SoundConifgs.Sound_street_crowd,1,true,false);


        m_gameUI.GetComponent<GameUIManager>().onClick += OnGameUIClick;

        ModuleManager.Instance.EnterModule("food1.0_story", false);

        foreach (var student in m_students) {
            Sequence seq1 = DOTween.Sequence();
            seq1.AppendCallback (delegate {
                // Range(0,100) mod 3 gives 0 to 2, which selects story/1.png to story/3.png.
                int id = UnityEngine.Random.Range(0,100);
                id= id% 3;
                Debug.Log("=============k==="+id);
                student.GetComponent<DynamicAsset>().url = "story/"+(id+1)+".png";
            });
            seq1.Append(student.GetComponent<SpriteRenderer>().DOFade(1, 1));
            seq1.AppendInterval(2+UnityEngine.Random.value);
            seq1.Append(student.GetComponent<SpriteRenderer>().DOFade(0, 1));
            seq1.AppendInterval(3);
            // Loops forever. The id built from the student's tag lets OnDestroy kill exactly these
            // sequences.
            seq1.SetLoops(-1);
            seq1.SetId("student"+student.GetComponent<BaseObject>().tag);
        }
    }

    /// <summary>
    /// The endless student sequences must be killed here, or they would keep running on destroyed
    /// objects.
    /// </summary>
    protected override void OnDestroy(){
        m_gameUI.GetComponent<GameUIManager>().onClick -= OnGameUIClick;
        foreach (var student in m_students) {
            DOTween.Kill("student"+student.GetComponent<BaseObject>().tag);
        }
        base.OnDestroy ();
    }

	private void OnGameUIClick(GameObject go) {

		var name = go.name;
		// Audio stops on any UI click, before the button name is checked.
		AudioManager.Instance.StopAllEffect();
		AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_street_crowd);
		switch (name)
		{
		case "Btn_Next":
			// The scene is replaced only inside the ad callback, after the ads action is removed
			// and Next is hidden.
			MySceneManager.Instance.ShowVideoCross("open_ads_showed", delegate(AdType obj) {

				MySceneManager.Instance.removeAdsAction();

				m_gameUI.GetComponent<GameUIManager>().ShowButton("Btn_Next", false);
				MySceneManager.Instance.ReplaceScene ("ChooseScene", 0, false);

			});

			break;
		}
	}
}
