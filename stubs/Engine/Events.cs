/*
 * Stands in for the Unity engine's events: a UnityEvent calls the listeners added to it. The
 * listeners that a scene saves with an event (persistent ones) can be read and switched off; the
 * host's scenes are built in code and save none.
 * Instantiate gives the copy an event of its own, without the listeners added at run time.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState
    {
        Off = 0,
        RuntimeOnly = 2
    }

    public abstract class UnityEventBase
    {
        private readonly List<(Object target, string methodName, UnityEventCallState state)> persistentCalls = new List<(Object, string, UnityEventCallState)>();

        public int GetPersistentEventCount()
        {
            return persistentCalls.Count;
        }

        public Object GetPersistentTarget(int index)
        {
            return persistentCalls[index].target;
        }

        public string GetPersistentMethodName(int index)
        {
            return persistentCalls[index].methodName;
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            persistentCalls[index] = (persistentCalls[index].target, persistentCalls[index].methodName, state);
        }

        internal abstract UnityEventBase CopyWithoutListeners();
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> runtime = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            runtime.Add(call);
        }

        public void RemoveAllListeners()
        {
            runtime.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in runtime.ToList())
                call();
        }

        internal override UnityEventBase CopyWithoutListeners()
        {
            return (UnityEvent)System.Activator.CreateInstance(GetType());
        }
    }
}
