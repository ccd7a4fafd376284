/*
 * Moves a UI bar rightward from its starting local position in proportion to a percent from 0 to
 * 100, in one of three modes chosen by m_type through UpdatePercent. Normal mode runs a coroutine
 * that adds one percent per tick. BadTime and Manual move straight to the given percent, at once
 * or by tween, and UpdateManualPercent places the bar directly. When the percent reaches an entry
 * of m_sectionPercent, a star image is added under m_check and the section callback fires;
 * reaching 100 fires the finish callback. Awake must record the start position before any update,
 * and Reset restores it and clears the callbacks and counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// 进度条 
/// </summary>
public class Progress : MonoBehaviour
{
	public delegate void VoidDelegate();

	public delegate void VoidDelegateInt(int section);

	public enum ProgressType
	{
		Normal,
		BadTime,
		Manual
	}

	public GameObject m_bar;

	public GameObject m_check;

	public ProgressType m_type;

	public Texture2D m_checkTexture;

	/// <summary>
	/// Section thresholds, checked in array order through m_curSection, so they must ascend; each
	/// is matched against an integer percent.
	/// </summary>
	public int[] m_sectionPercent= new int[]
	{
		25,
		50,
		75
	};

	public VoidDelegateInt onProgressSectionCallback;

	public VoidDelegate onProgressFinishCallback;

	public int m_okPercent;

	public Texture2D m_okTexture;

	/// <summary>
	/// Set once the bar has passed m_okPercent and shown the ok image, so later BadTime updates use
	/// a plain tween.
	/// </summary>
	private bool m_ok;

	private int m_percent;

	/// <summary>
	/// Number of sections already passed, which is also the index of the next threshold to wait
	/// for.
	/// </summary>
	private int m_curSection;

	/// <summary>
	/// Percent step and seconds per step in Normal mode; in the other modes m_duration is the tween
	/// time.
	/// </summary>
	private int m_delt = 1;
	private float m_duration = 0.1f;

	private Vector3 m_defautPos;


	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}

	void Awake()
	{
		// Every bar position is computed as an offset from this point, so it must be recorded
		// before any update.
		m_defautPos = m_bar.transform.localPosition;
	}

	/// <summary>
	/// Each pass adds m_delt and tweens the bar for slightly less than the wait, so one move ends
	/// before the next starts. Example: dt 5 gives m_duration 0.05, a 0.03 s move, then a 0.05 s
	/// wait.
	/// </summary>
	IEnumerator UpdatePercent()
	{
		while (true)
		{
			m_percent = m_percent + m_delt;
			// The offset is the bar width times percent/100; with width 400 and percent 25 the bar
			// sits 100 units right of its start.
			Vector3 pos = new Vector3(1f * m_bar.GetComponent<RectTransform>().rect.width * m_percent / 100, 0);
			pos += m_defautPos;
			var seq = DOTween.Sequence();
			seq.Append(m_bar.transform.DOLocalMove(pos, m_duration - 0.02f));

			if (m_curSection < m_sectionPercent.Length)
			{
				// The callback reads m_percent when the move ends, which still holds this pass's
				// value because the next increment waits m_duration.
				seq.AppendCallback(delegate ()
				{
					// True only when the threshold lies in [m_percent, m_percent + m_delt); with a
					// step of 1 this is an exact match, so reaching 25 adds star1 and reports
					// section 1.
					if (m_sectionPercent[m_curSection] >= m_percent && m_sectionPercent[m_curSection] < m_percent + m_delt)
					{
						m_curSection++;
						AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_magic_effect, 0, 1);
						GameObject newImage = new GameObject("star" + m_curSection);
						newImage.AddComponent<Image>();
						var img = newImage.GetComponent<Image>();
						if(m_checkTexture)
						{
							img.sprite = Sprite.Create(m_checkTexture, new Rect(0, 0, m_checkTexture.width, m_checkTexture.height), Vector2.one * 0.5f);
							img.GetComponent<RectTransform>().sizeDelta = new Vector2(m_checkTexture.width, m_checkTexture.height);
						}
						newImage.transform.SetParent(m_check.transform, false);
						newImage.transform.position = m_bar.transform.position;

						if(onProgressSectionCallback != null)
						{
							onProgressSectionCallback(m_curSection);
						}
					}
				});
			}
			if (m_percent >= 100)
			{
				// Stopping by name ends the coroutine at its next yield, so the finish callback
				// fires once.
				StopCoroutine("UpdatePercent");
				if (onProgressFinishCallback != null)
				{
					onProgressFinishCallback();
				}
			}
			yield return new WaitForSeconds(m_duration);
		}
	}

	public void UpdateManualPercent(float percent)
	{
		Debug.Log("==========UpdateManualPercent==========="+percent);
		// Values of 100 and over clamp to 100 once; after the bar is full they are ignored, so the
		// finish callback does not repeat.
		if (percent >= 100)
		{
			if (m_percent >= 100)
			{
				return;
			}

			percent = 100;
		}

		// After clamping, exactly 100 fires the finish callback before the bar is moved there.
		if(percent == 100)
		{
			if (onProgressFinishCallback != null)
			{
				onProgressFinishCallback();
			}
		}
			

		Debug.Log("==========percent===="+ percent);
		Vector3 pos = new Vector3(m_bar.GetComponent<RectTransform>().rect.width * percent / 100, 0);
		pos += m_defautPos;

		// The cast truncates, so 24.9 counts as 24; a threshold fires only when the truncated
		// value equals it, and later thresholds wait until it does.
		m_percent = (int)percent;
		m_bar.transform.localPosition = pos;
		if (m_curSection < m_sectionPercent.Length)
		{
			if (m_sectionPercent[m_curSection] >= m_percent && m_sectionPercent[m_curSection] < m_percent + 1)
			{
				m_curSection++;
				AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_magic_effect, 0, 1);
				GameObject newImage = new GameObject("star" + m_curSection);
				newImage.AddComponent<Image>();
				var img = newImage.GetComponent<Image>();
				if(m_checkTexture)
				{
					img.sprite = Sprite.Create(m_checkTexture, new Rect(0, 0, m_checkTexture.width, m_checkTexture.height), Vector2.one * 0.5f);
					img.GetComponent<RectTransform>().sizeDelta = new Vector2(m_checkTexture.width, m_checkTexture.height);
				}
				newImage.transform.SetParent(m_check.transform, false);
				newImage.transform.position = m_bar.transform.position;
				if(onProgressSectionCallback != null)
				{
					onProgressSectionCallback(m_curSection);
				}
			}
		}
		else if(m_curSection > m_sectionPercent.Length)
		{
			if (onProgressFinishCallback != null)
			{
				onProgressFinishCallback();
			}
		}
	}

	/// <summary>
	/// Moves to m_percent: snaps when the duration is zero, otherwise tweens linearly. The first
	/// time m_percent reaches m_okPercent, the move is split in two and the ok image appears at the
	/// split point.
	/// </summary>
	void UpdateBadPercent()
	{
		Debug.Log("=========UpdateBadPercent========" + m_bar.GetComponent<RectTransform>().rect.width);
		Vector3 pos = new Vector3(m_bar.GetComponent<RectTransform>().rect.width * m_percent / 100, 0);
		Debug.Log("==========pos =======" + pos);
		pos += m_defautPos;
		Debug.Log("==========pos =======" + pos);
		if(m_duration == 0)
		{
			m_bar.transform.localPosition = pos;
		}
		else
		{
			if (m_percent < m_okPercent)
			{
				m_bar.transform.DOLocalMove(pos, m_duration).SetEase(Ease.Linear).SetId("barmove0");
			}
			else
			{
				var seq = DOTween.Sequence();
				if (!m_ok)
				{
					m_ok = true;

					// Time is split by distance: duration 2, m_okPercent 60 and m_percent 80 give
					// 1.5 s to the ok point and 2*20/80 = 0.5 s for the rest.
					var okDuration = m_duration * (1f * m_okPercent / m_percent);

					Vector3 posok = new Vector3(m_bar.GetComponent<RectTransform>().rect.width * m_okPercent / 100, 0);
					posok += m_defautPos;

                    // These ids let StopUpdate pause the tweens by name.
                    seq.SetId("seqbarmove");

					Debug.Log("==========posOK =======" + posok);
					Debug.Log("==========okDuration =======" + okDuration);
					Debug.Log("==========m_duration =======" + m_duration);

					seq.Append(m_bar.transform.DOLocalMove(posok, okDuration).SetEase(Ease.Linear).SetId("barmove2"));
					seq.AppendCallback(delegate ()
					{
						var tex = m_okTexture;
						if (tex)
						{

							GameObject newImage = new GameObject("ok");
							newImage.AddComponent<Image>();
							var img = newImage.GetComponent<Image>();
							img.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
							img.GetComponent<RectTransform>().sizeDelta = new Vector2(tex.width, tex.height);
							newImage.transform.SetParent(m_check.transform, false);
							newImage.transform.position = m_bar.transform.position;

							// Pops the ok image up to scale 1.2 and back to 1 over 0.3 s.
							var seqn = DOTween.Sequence();
							seqn.Append(newImage.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.2f));
							seqn.Append(newImage.transform.DOScale(new Vector3(1, 1, 1), 0.1f));
						}
					});

					if (m_percent != m_okPercent)
					{
						seq.Append(m_bar.transform.DOLocalMove(pos, m_duration * (m_percent - m_okPercent) / m_percent).SetEase(Ease.Linear).SetId("barmove3"));
					}
				}
				else
				{
					Debug.Log("==========m_duration =======" + m_duration);
					m_bar.transform.DOLocalMove(pos, m_duration).SetEase(Ease.Linear).SetId("barmove1");
				}
			}
		}
	}

	/// <summary>
	/// percent is unused in Normal mode, which steps from the current value to 100 over dt seconds;
	/// BadTime and Manual take the same path.
	/// </summary>
	public void UpdatePercent(int percent, float dt = 0)
	{
		Debug.Log("=========m_type========" + m_type);
		if(m_type == ProgressType.Normal)
		{
			m_delt = 1;
			m_duration = 1f * dt / (100/m_delt);
			StartCoroutine("UpdatePercent");
		}
		else if(m_type == ProgressType.BadTime)
		{
			m_percent = percent;
			m_duration = dt;
			UpdateBadPercent();
		}
		else if(m_type == ProgressType.Manual)
		{
			m_percent = percent;
			m_duration = dt;
			UpdateBadPercent();
		}
	}

	public void StopUpdate()
	{
		Debug.Log("=========StopUpdate========");
		if (m_type == ProgressType.Normal)
		{
			StopCoroutine("UpdatePercent");
		}
		else if(m_type == ProgressType.BadTime || m_type == ProgressType.Manual)
		{
			// Tweens are paused, not killed; the sequence has no target, so it is paused by its
			// id.
			m_bar.transform.DOPause();
			DOTween.Pause("seqbarmove");
			DOTween.Pause("barmove0");
			DOTween.Pause("barmove1");
			DOTween.Pause("barmove2");
			DOTween.Pause("barmove3");
		}
	}

	public void Reset()
	{
		Debug.LogWarning("=========Reset========" + m_defautPos);
		m_bar.transform.localPosition = m_defautPos;
		// Removes every star and ok image created under m_check.
		foreach (Transform child in m_check.transform)
		{
			GameObject.Destroy(child.gameObject);
		}

		// Callbacks are cleared, so callers must subscribe again after each Reset.
		onProgressSectionCallback = null;
		onProgressFinishCallback = null;

		m_percent = 0;
		m_curSection = 0;
		m_ok = false;
	}
}
