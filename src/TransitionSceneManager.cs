/*
 * After a 0.01 s wait, loads the scene named in the static m_nextScene, if there is one, and
 * records its lowercased name as the analytics user property level.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class TransitionSceneManager : MonoBehaviour {

	public float m_duration = 1.0f;

	public GameObject m_bgSprite;
	public static string m_nextScene;
	void Start () {


		StartCoroutine("GoNext");
	}

	void Update () {
	}

    IEnumerator GoNext () {

		yield return new WaitForSeconds (0.01f);

		if (!string.IsNullOrEmpty (m_nextScene)) {
			SceneManager.LoadSceneAsync (m_nextScene, LoadSceneMode.Single);

			if (!string.IsNullOrEmpty (m_nextScene)) {
				PluginManager.Instance.analyticsPlugin.SetUserProperty ("level", m_nextScene.ToLower ());
			}
		}
	}
}
