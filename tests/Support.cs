using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine (no objects, no scenes, time at zero, empty PlayerPrefs) and clears the game's
/// static state (captures, event listeners, pour and crack flags). The helpers build
/// what a scene holds: the camera, /Canvas/GameUILayer with its buttons, /SceneController with the step layers and
/// /GameLayer.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Host.Reset();
        ScreenCaptureRect.ClearCaptures();
        Messenger.Cleanup();
        PourIngredient.isPouring = false;
        CrackEgg.isCracking = false;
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

    /// <summary>/Canvas (tagged "Canvas") with GameUILayer and the named buttons, each with an Image and a UIEffect; hidden until shown.</summary>
    protected static GameUIManager Ui(params string[] buttons)
    {
        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        canvas.tag = "Canvas";
        GameObject layer = new GameObject("GameUILayer");
        layer.transform.SetParent(canvas.transform);
        foreach (string name in buttons)
        {
            GameObject button = new GameObject(name, typeof(Image), typeof(UIEffect));
            button.transform.SetParent(layer.transform);
            button.GetComponent<UIEffect>().autoShow = false;
            button.SetActive(false);
        }
        return layer.AddComponent<GameUIManager>();
    }

    /// <summary>/SceneController with the step layers; the first layer is the one shown at load.</summary>
    protected static T Controller<T>(params GameObject[] layers) where T : BasePageManager
    {
        T manager = new GameObject("SceneController").AddComponent<T>();
        manager.m_nextStepLayer = layers;
        return manager;
    }

    /// <summary>A step layer under /GameLayer, created inactive so its fields can be wired before it is shown.</summary>
    protected static T Layer<T>(string name = null) where T : Component
    {
        GameObject gameLayer = GameObject.Find("/GameLayer") ?? new GameObject("GameLayer");
        GameObject go = new GameObject(name ?? typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(gameLayer.transform);
        return go.AddComponent<T>();
    }

    /// <summary>A sprite object (a blank 1x1-unit sprite) at a world position, with a box collider when asked.</summary>
    protected static GameObject Sprite(string name, Vector3 position, Transform parent = null, bool collider = false)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        go.transform.position = position;
        go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("blank");
        if (collider)
        {
            go.AddComponent<BoxCollider2D>();
        }
        return go;
    }

    /// <summary>The recipe card's Next ends a food: the level is counted and ChooseScene loads.</summary>
    protected static void LeaveThroughRecipeCard(RecipeLayer recipe)
    {
        Xunit.Assert.True(recipe.m_btnNext.activeSelf);
        Host.Click(recipe.m_btnNext);
        Xunit.Assert.True(Host.RunUntil(() => ActiveScene == "ChooseScene", 5));
        Xunit.Assert.Equal(1, PlayerPrefs.GetInt("lv_complete_count"));
        Xunit.Assert.True(GameDatas.Instance.m_backMapWithCompleted);
    }

    /// <summary>Runs the frames a scene needs to wake up (Start, then a first Update).</summary>
    protected static void Settle()
    {
        Host.Step(2);
    }
}
