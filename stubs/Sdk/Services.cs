// SDK stand-in: the publisher's analytics helpers, app-resume event and module tracking, forwarding to PluginManager.
using UnityEngine;
using UnityEngine.Events;

public static class EventHelper
{
    public static void sendEventByScene(string sceneName)
    {
        PluginManager.Instance.analyticsPlugin.SendEvent("scene_" + sceneName.ToLower(), null);
    }
}

public class GlobalManager : MonoBehaviour
{
    static GlobalManager m_instance;
    public UnityEvent onAppResume = new UnityEvent();

    public static GlobalManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new GameObject("[GlobalManager]").AddComponent<GlobalManager>();
                DontDestroyOnLoad(m_instance.gameObject);
            }
            return m_instance;
        }
    }

    void OnApplicationPause(bool paused)
    {
        if (!paused) onAppResume.Invoke();
    }
}

public class ModuleManager
{
    static ModuleManager m_instance;
    public static ModuleManager Instance { get { return m_instance ?? (m_instance = new ModuleManager()); } }

    public string currentModule;

    public void EnterModule(string module, bool reportAgain = false)
    {
        if (module == currentModule && !reportAgain) return;
        currentModule = module;
        PluginManager.Instance.analyticsPlugin.SetUserProperty("module", module);
    }
}
