// Stands in for Unity's UnityEngine.Events: UnityEvent and UnityAction, events that listeners join
// from code and that Invoke raises in the order they joined.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        public virtual void RemoveAllListeners() { }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Only listeners added from code are kept. Unlike Unity, there are no persistent listeners
        /// set in the Inspector, so Invoke raises only these.
        /// </summary>
        readonly List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction call) => m_Listeners.Remove(call);
        public override void RemoveAllListeners() => m_Listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in m_Listeners.ToArray()) listener();
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
        public override void RemoveAllListeners() => m_Listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var listener in m_Listeners.ToArray()) listener(arg0);
        }
    }

    [System.Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> m_Listeners = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => m_Listeners.Remove(call);
        public override void RemoveAllListeners() => m_Listeners.Clear();

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var listener in m_Listeners.ToArray()) listener(arg0, arg1);
        }
    }
}
