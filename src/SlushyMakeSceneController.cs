/*
 * Resets the shared count and cream index on start, then enters the named module with its flag
 * false.
 */
using UnityEngine;

public class SlushyMakeSceneController : BasePageManager {

    // Use this for initialization
    protected override void Start () {
        base.Start ();
         GameDatas.Instance.m_count = 0;
         GameDatas.Instance.m_creamIndex = -1;

        ModuleManager.Instance.EnterModule("food1.0_core_icecreamsoda", false);
    }
}
