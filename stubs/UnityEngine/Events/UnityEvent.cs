// Stand-in for the Unity engine's UnityEvent and UnityAction (runtime listeners only, no persistent calls).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    /// <summary>
    /// Only the zero- and one-argument forms exist here, while Unity also has UnityAction and
    /// UnityEvent with up to four arguments.
    /// </summary>
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        [NonSerialized] private List<TAction> listeners = new List<TAction>();

        protected List<TAction> Listeners { get { return listeners ?? (listeners = new List<TAction>()); } }
        public void AddListener(TAction call) { Listeners.Add(call); }
        public void RemoveListener(TAction call) { Listeners.Remove(call); }
        public void RemoveAllListeners() { Listeners.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (UnityAction a in Listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in Listeners.ToArray()) a(arg0);
        }
    }
}
