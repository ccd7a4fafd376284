/*
 * Tests the game's startup path and a delayed scene replacement by running scenes under a
 * simulated host. BuildStartScenes registers factories for EmptyScene and LaunchPage, wires a
 * Slider into LaunchPageManager and keeps it in m_bar, then loads EmptyScene. Each test advances
 * simulated time and checks load order, bar value, stored settings and the active scene.
 */
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameTest
{
    /// <summary>
    /// Set only when the LaunchPage factory runs, so it is null until LaunchPage loads.
    /// </summary>
    Slider m_bar;

    void BuildStartScenes()
    {
        Host.Scenes["EmptyScene"] = () => new GameObject("EmptySceneManager").AddComponent<EmptySceneManager>();
        Host.Scenes["LaunchPage"] = () =>
        {
            m_bar = new GameObject("Progress").AddComponent<Slider>();
            new GameObject("LaunchPageManager").AddComponent<LaunchPageManager>()._progress = m_bar;
        };
        SceneManager.LoadScene("EmptyScene");
    }

    [Fact]
    public void TheStartWalksFromEmptySceneThroughLaunchPageToHomeScene()
    {
        List<string> loads = new List<string>();
        // Subscribed before BuildStartScenes so the first load, EmptyScene, is recorded.
        SceneManager.sceneLoaded += (scene, mode) => loads.Add(scene.name);
        BuildStartScenes();

        Assert.True(Host.RunUntil(() => ActiveScene == "HomeScene", 20));

        Assert.Equal(new[] { "EmptyScene", "LaunchPage", "HomeScene" }, loads);
        Assert.Equal(1f, m_bar.value);
        // Read by reflection because the field is non-public.
        FieldInfo current = typeof(MySceneManager).GetField("_currentScene", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal("HomeScene", current.GetValue(MySceneManager.Instance));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheBarWaitsForTheNetworkCheckAndHomeSceneForTheFullBar()
    {
        BuildStartScenes();
        Host.Run(0.12f);
        Assert.Equal(0f, m_bar.value);

        // The check calls back one frame after it is asked; the bar then climbs a percent every 0.1 s.
        Host.Run(1.1f);
        // About 1.22 s have passed in all, so roughly eleven 0.01 steps give near 0.11; the range
        // leaves room for frame timing.
        Assert.InRange(m_bar.value, 0.09f, 0.12f);

        // Activation waits for the bar: LaunchPage is still up while the bar is below 1.
        Assert.True(Host.RunUntil(() => m_bar.value >= 0.95f, 15));
        Assert.Equal("EmptyScene", ActiveScene);
        Assert.Equal(2, SceneManager.sceneCount);
    }

    [Fact]
    public void TheStoredAudioSettingSetsTheListenerVolume()
    {
        // Saved before startup so the starting scenes read it.
        PlayerPrefs.SetInt("audio", 0);
        PlayerPrefs.Save();
        BuildStartScenes();
        Host.Run(0.2f);
        Assert.Equal(0f, AudioListener.volume);
    }

    [Fact]
    public void ADelayedReplaceSceneWithTransitionGoesThroughTheTransitionScene()
    {
        List<string> loads = new List<string>();
        Host.Scenes["TransitionScene"] = () => new GameObject("TransitionSceneManager").AddComponent<TransitionSceneManager>();
        // Starts directly in HomeScene; subscribing afterwards keeps this load out of the list.
        Host.LoadScene("HomeScene", () => { });
        SceneManager.sceneLoaded += (scene, mode) => loads.Add(scene.name);

        MySceneManager.Instance.ReplaceScene("ChooseScene", 0.5f, true);
        // At 0.45 s the 0.5 s delay has not run out, so nothing loads yet.
        Host.Run(0.45f);
        Assert.Empty(loads);

        Host.Run(0.2f);
        Assert.Equal(new[] { "TransitionScene", "ChooseScene" }, loads);
        Assert.Equal("ChooseScene", ActiveScene);
        // The level property is the scene name in lower case.
        Assert.Equal("choosescene", PluginManager.Instance.analyticsPlugin.UserProperties["level"]);
    }
}
