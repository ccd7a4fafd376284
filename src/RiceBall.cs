using UnityEngine;
using DG.Tweening;

/// <summary>
/// Holds references to a ball object and its plastic part.
/// </summary>
public class RiceBall : MonoBehaviour {

	public GameObject m_ball;
	public GameObject m_plastic;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
