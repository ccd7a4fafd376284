using UnityEngine;

public class TouchEventArgs
{
    // World position of the touch, on the z = 0 plane.
    public Vector3 touchedPos;
}
