using UnityEngine;

/// <summary>
/// The area a PaintCompleteChecker measures: points on its painter's canvas, each given as 0..1 of the canvas width and
/// height from the bottom-left corner.
/// </summary>
public class ScribbleCheckData : ScriptableObject
{
    public Vector2[] points;
}
