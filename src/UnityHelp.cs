using UnityEngine;

public class UnityHelp {
	/// <summary>
	/// World size of the main orthographic camera: height is 2 × orthographicSize, width is height
	/// × screen aspect. For example, size 5 on 1920×1080 gives about 17.8 × 10.
	/// </summary>
	public static Vector2 GetMainCameraSize(){
		Camera cc = Camera.main;
		float cameraHeight = cc.orthographicSize;
		float screenRadio = Screen.width * 1.0f / Screen.height;
		float cameraHeight2 = cameraHeight * 2;
		float cameraWidth = cameraHeight2 * screenRadio;
		return new Vector2 (cameraWidth, cameraHeight2);
	}

	/// <summary>
	/// The position on the 2D plane (z = 0): 2D collider bounds and the screen rect have no depth.
	/// </summary>
	public static Vector3 GetWorldPos(Vector3 pos){
		return new Vector3 (pos.x, pos.y, 0);
	}
}
