// Engine stand-in: UnityEngine.Events (UnityAction and UnityEvent listener lists).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        /// <summary>
        /// Runtime listeners only; Unity also invokes inspector-set persistent calls.
        /// </summary>
        [NonSerialized] List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_calls.Add(call); }
        public void RemoveAllListeners() { m_calls.Clear(); }
        public void Invoke() { foreach (UnityAction a in m_calls.ToArray()) a(); }
    }
}
