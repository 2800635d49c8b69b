// Stand-in for UnityEvent and UnityAction (UnityEngine.Events): keeps the listeners added in code and calls them in order on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        List<Delegate> calls;
        List<Delegate> Calls => calls ??= new List<Delegate>();
        protected void Add(Delegate call) => Calls.Add(call);
        protected Delegate[] Listeners() => Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        /// <summary>
        /// Only listeners added in code are called; Unity also calls the persistent listeners set
        /// in the Inspector, which this stub does not hold.
        /// </summary>
        public void Invoke() { foreach (UnityAction c in Listeners()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Listeners()) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> c in Listeners()) c(arg0, arg1); }
    }
}
