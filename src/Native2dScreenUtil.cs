using UnityEngine;

/// <summary>
/// Screen anchors in world units, seen through Camera.main.
/// </summary>
public static class Native2dScreenUtil
{
    static Vector3 ScreenPoint(float x, float y)
    {
        return Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * x, Screen.height * y, 0));
    }

    public static Vector3 GetScreenCenter()
    {
        return ScreenPoint(0.5f, 0.5f);
    }

    public static Vector3 GetScreenTopCenter()
    {
        return ScreenPoint(0.5f, 1);
    }

    public static Vector3 GetScreenBottomCenter()
    {
        return ScreenPoint(0.5f, 0);
    }

    public static Vector3 GetScreenMiddleLeft()
    {
        return ScreenPoint(0, 0.5f);
    }

    public static Vector3 GetScreenMiddleRight()
    {
        return ScreenPoint(1, 0.5f);
    }

    public static Vector3 GetScreenTopLeft()
    {
        return ScreenPoint(0, 1);
    }

    public static Vector3 GetScreenTopRight()
    {
        return ScreenPoint(1, 1);
    }

    public static Vector3 GetScreenBottomLeft()
    {
        return ScreenPoint(0, 0);
    }

    public static Vector3 GetScreenBottomRight()
    {
        return ScreenPoint(1, 0);
    }

    public static float GetScreenWidth()
    {
        return UnityHelp.GetMainCameraSize().x;
    }
}
