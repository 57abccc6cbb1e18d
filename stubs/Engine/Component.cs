/*
 * Stands in for the Unity engine: components, behaviours and MonoBehaviour with its life cycle
 * (Awake and OnEnable when it becomes active, Start before its first Update, OnDisable and
 * OnDestroy) and its coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent<T>() : default(T);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledState = true;
        internal bool awake;
        internal bool enabledNow;

        public bool enabled
        {
            get { return enabledState; }
            set
            {
                if (enabledState == value)
                    return;
                enabledState = value;
                if (value && gameObject.activeInHierarchy)
                    Enable();
                else if (!value && enabledNow)
                    Disable();
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledNow && !destroyed; }
        }

        internal void Activate()
        {
            if (destroyed)
                return;
            if (!awake)
            {
                awake = true;
                PlayerLoop.Register(this);
                PlayerLoop.Call(this, "Awake");
            }
            if (enabledState && !destroyed && gameObject.activeInHierarchy)
                Enable();
        }

        internal void Deactivate()
        {
            if (enabledNow)
                Disable();
        }

        private void Enable()
        {
            if (enabledNow)
                return;
            enabledNow = true;
            PlayerLoop.Call(this, "OnEnable");
        }

        private void Disable()
        {
            enabledNow = false;
            PlayerLoop.Call(this, "OnDisable");
            // Disable also runs when enabled is set to false, so in this stub that stops every
            // coroutine of the behaviour; Unity keeps a disabled behaviour's coroutines running
            // and stops them only when its game object is deactivated or it is destroyed.
            if (this is MonoBehaviour behaviour)
                behaviour.StopAllCoroutines();
        }

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            if (enabledNow)
                Disable();
            if (awake)
                PlayerLoop.Call(this, "OnDestroy");
            base.DestroyNow();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

        /// <summary>
        /// Internal in this stub, so game code cannot call it, while Unity's StopAllCoroutines is
        /// public.
        /// </summary>
        internal void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToList())
                StopCoroutine(coroutine);
        }
    }
}
