/*
 * Sets this layer's scale to the inverse of the reference canvas scale times 100, also in the
 * editor: a canvas scale of 0.005 gives 2.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class BackgroundLayer : MonoBehaviour {
    public CanvasScaler referenceCanvas;
	// Use this for initialization
	void Start () {
        if (referenceCanvas)
        {
            Vector3 size = referenceCanvas.transform.localScale*100;
            transform.localScale = new Vector3(1 / size.x, 1 / size.y, 1 / size.z);
        }
	}
}
