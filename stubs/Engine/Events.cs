/*
 * Stands in for the Unity engine's events: a UnityEvent calls the listeners added to it, and has
 * no listeners set in an inspector (none to read or switch off); one with an argument keeps them.
 * Instantiate gives the copy an event of its own, without the listeners added at run time.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public enum UnityEventCallState
    {
        Off = 0,
        RuntimeOnly = 2
    }

    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>
        /// Listeners set in a scene's inspector; the host builds its scenes from code, so an event
        /// has none.
        /// </summary>
        public int GetPersistentEventCount()
        {
            return 0;
        }

        public string GetPersistentMethodName(int index)
        {
            throw new System.ArgumentOutOfRangeException(nameof(index));
        }

        public Object GetPersistentTarget(int index)
        {
            throw new System.ArgumentOutOfRangeException(nameof(index));
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            throw new System.ArgumentOutOfRangeException(nameof(index));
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

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> runtime = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            runtime.Add(call);
        }

        internal override UnityEventBase CopyWithoutListeners()
        {
            return (UnityEventBase)System.Activator.CreateInstance(GetType());
        }
    }
}
