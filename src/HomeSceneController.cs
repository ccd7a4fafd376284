/*
 * Plays the home screen's opening: after base setup and hooking the UI click handler, a DOTween
 * sequence shows each logo item at half-second steps, then shows the home UI, parents the start
 * painter to the Btn_Start button and draws five strokes 0.2 s apart. Module entry, music and the
 * module-back flag run at once, not after the sequence ends.
 */
using UnityEngine;
using DG.Tweening;

public class HomeSceneController : GamePageManager
{
	public GameObject [] m_logoItems;
	public RenderTexturePainter m_startPainter;

	protected override void Start () {
		m_showHomeBtn = false;
		base.Start ();
		m_gameUI.GetComponent<GameUIManager> ().onClick = OnUIButtonClick;

		AudioManager.Instance.PlaySoundEffect (SoundConifgs.Vo_home_them);

		Sequence sequence = DOTween.Sequence ();
		foreach (GameObject item in m_logoItems) {
			sequence.AppendInterval(0.5f);
			sequence.AppendCallback(() => {
				item.SetActive (true);
			});
		}
		sequence.AppendInterval (0.5f);
		sequence.AppendCallback(() => {
			m_gameUI.GetComponent<GameUIManager>().ShowUILayer(GameUIManager.GameUIType.HomeUI);
			m_startPainter.transform.SetParent(m_gameUI.GetComponent<GameUIManager>().GetButton("Btn_Start").transform);
			m_startPainter.transform.localPosition = Vector3.zero;
		});

		for (int i = 0; i < 5; i++) {
			// A copy made on each pass, so each callback draws with its own index.
			int j = i;
			sequence.AppendInterval(0.2f);
			sequence.AppendCallback(() => {
				// For j = 2 the offsets are (0.22, 0.41) and (-0.42, -0.44); j%5 equals j here.
				Vector3 offset = new Vector3 ((j - 1) * 0.22f, 0.85f - (j%5) * 0.22f, 0);
				Vector3 offset2 = new Vector3 (-0.86f + j * 0.22f, -(j%5) * 0.22f, 0);
				m_startPainter.Drawing (Camera.main.WorldToScreenPoint (m_startPainter.transform.position + offset));
				m_startPainter.Drawing (Camera.main.WorldToScreenPoint (m_startPainter.transform.position + offset2));
				m_startPainter.EndDraw ();
			});
		}

		ModuleManager.Instance.EnterModule ("food1.0_home");
		AudioManager.Instance.PlayBgMusic (SoundConifgs.Bgm_home, true);
		GameDatas.Instance.m_moduleBack = false;
	}

	void OnUIButtonClick(GameObject go) {

	}
}
