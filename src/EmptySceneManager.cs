/*
 * Starts loading the LaunchPage scene additively and asynchronously when the object starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EmptySceneManager : MonoBehaviour {
	void Start () {
		SceneManager.LoadSceneAsync("LaunchPage", LoadSceneMode.Additive);
	}

	void Update () {
	}
}
