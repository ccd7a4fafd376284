using UnityEngine;

public static class FileUtil
{
    /// <summary>URL prefix of StreamingAssets for WWW; on Android the path is already a jar URL.</summary>
    public static string streamingAssetPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return Application.streamingAssetsPath + "/";
            }
            return "file://" + Application.streamingAssetsPath + "/";
        }
    }
}
