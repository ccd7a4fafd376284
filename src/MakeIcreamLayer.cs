using UnityEngine;

/// <summary>
/// Layer with no behaviour beyond the base class.
/// </summary>
public class MakeIcreamLayer : BaseLayer {

    private Transform m_;
    // Use this for initialization
    protected override void Start () {
        base.Start ();
    }
	
    // Update is called once per frame
    void Update () {
	
    }

    protected override void OnStart(){
        base.OnStart ();
    }
    protected override void OnEnd(){
        base.OnEnd ();
    }
}
