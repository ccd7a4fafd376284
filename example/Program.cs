// The start: plays the engine's part for the first two scenes (EmptyScene, then LaunchPage) and runs simulated time until
// HomeScene is the active scene, printing each scene load, the progress bar as it climbs and the game's log lines.
using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static int Main()
    {
        Host.Reset();
        Host.Echo = true;
        Slider bar = null;
        Host.Scenes["EmptyScene"] = () => new GameObject("EmptySceneManager").AddComponent<EmptySceneManager>();
        Host.Scenes["LaunchPage"] = () =>
        {
            GameObject canvas = new GameObject("Canvas", typeof(Canvas));
            bar = new GameObject("Progress").AddComponent<Slider>();
            bar.transform.SetParent(canvas.transform);
            new GameObject("LaunchPageManager").AddComponent<LaunchPageManager>()._progress = bar;
        };
        SceneManager.LoadScene("EmptyScene");

        int shown = -1;
        bool home = Host.RunUntil(() =>
        {
            int percent = bar ? Mathf.RoundToInt(bar.value * 100) : shown;
            if (percent / 10 != shown / 10 || (percent == 100 && shown != 100))
            {
                Console.WriteLine("[progress] " + percent + "% at " + Time.time.ToString("F2") + " s");
            }
            shown = percent;
            return SceneManager.GetActiveScene().name == "HomeScene";
        }, 30);
        Console.WriteLine(home ? "HomeScene is active after " + Time.time.ToString("F2") + " s of simulated time." : "HomeScene was not reached.");
        return home ? 0 : 1;
    }
}
