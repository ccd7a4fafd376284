using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine: no objects, no scenes, time at zero, empty PlayerPrefs.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Host.Reset();
    }

    public void Dispose()
    {
        Host.Reset();
    }

    protected static string ActiveScene { get { return SceneManager.GetActiveScene().name; } }

    protected static Camera MainCamera()
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0, 0, -10);
        return go.AddComponent<Camera>();
    }
}
