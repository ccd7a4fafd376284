/*
 * Cross-fades a sprite to a new image: Bake fades out a clone while this object switches its
 * DynamicAsset url to m_pathPre + m_backedName and fades back in after 0.3 s.
 */
using UnityEngine;
using DG.Tweening;

public class BakeUtil : MonoBehaviour {
	public string m_pathPre;
	public string m_backedName;

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void Bake(int duration)
	{
		GameObject temp = GameObject.Instantiate (gameObject);
		temp.transform.SetParent (transform.parent, false);
		temp.name = "temp";
		temp.GetComponent<SpriteRenderer> ().DOFade (0, duration).OnComplete(()=>{
			GameObject.Destroy(temp);
		});
		// The original is hidden almost at once, so only the fading clone shows while the image is
		// swapped.
		gameObject.GetComponent<SpriteRenderer>().DOFade(0,0.01f);
		gameObject.GetComponent<DynamicAsset>().url = m_pathPre + m_backedName;
		gameObject.GetComponent<SpriteRenderer>().DOFade(1,duration).SetDelay(0.3f).OnComplete (() => {
		
		});


	}
}
