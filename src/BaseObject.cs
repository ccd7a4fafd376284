using UnityEngine;

public class BaseObject : MonoBehaviour {
    public string type = "";
    public int tag = 0;
    /// <summary>
    /// Agitator uses 0 for idle and 1 for working.
    /// </summary>
    public int flag = 0;
	// Use this for initialization
	void Start () {
	  
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
