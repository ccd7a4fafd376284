/*
 * Tracks open popup views in one lazily created list; addView and removeView raise OnAdded and
 * OnRemoved, and getViewCount reports how many are open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PopUpManager
{
    public event Action<Transform> OnRemoved;
    public event Action<Transform> OnAdded;

    static PopUpManager m_instance = null;

    List<Transform> viewList = new List<Transform>();

    private PopUpManager()
    {
    }

    public static PopUpManager Instance
    {
        get
        {
            if(m_instance == null)
            {
                m_instance = new PopUpManager();
            }
            return m_instance;
        }
    }

    //移除所有view
    public void removeAll()
    {
        // Empties the list without raising OnRemoved for the dropped views.
        viewList.Clear();
    }

    //移除指定的view
    public void removeView(Transform view)
    {
        foreach(var v in viewList)
        {
            if(v == view)
            {                                
                // The break after Remove is required, since continuing a foreach over a modified
                // List throws; a view added twice loses only one entry.
                viewList.Remove(view);
                if(OnRemoved != null){
                    OnRemoved(view);
                }
                break;
            }
        }
    }

    //添加view
    public void addView(Transform view)
    {
        // Duplicates are kept, so the same view can be counted twice.
        viewList.Add(view);
        if(OnAdded != null) {
            OnAdded(view);
        }
    }

    public int getViewCount()
    {
        return viewList.Count;
    }
}
