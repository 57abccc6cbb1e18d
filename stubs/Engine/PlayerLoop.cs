/*
 * Stands in for the Unity engine's player loop. The host advances it a frame at a time: the physics
 * step, pending Start calls, Update, coroutines, then the objects destroyed during the frame. It
 * also keeps the scene's root objects and those kept across scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>True while a coroutine, a Start call or a destroy is waiting for a frame.</summary>
        public static bool HasPendingWork
        {
            get { return toDestroy.Count > 0 || SceneManager.HasPendingLoad || behaviours.Any(b => !b.destroyed && ((b.isActiveAndEnabled && !b.started) || b.coroutines.Any(c => !c.done))); }
        }

        /// <summary>Runs one frame that lasts the given seconds of unscaled time.</summary>
        public static void RunFrame(float seconds)
        {
            Time.Advance(seconds);
            Physics2D.Step(Time.deltaTime);
            foreach (MonoBehaviour behaviour in behaviours.ToList())
                StartIfNeeded(behaviour);
            foreach (MonoBehaviour behaviour in behaviours.ToList())
            {
                if (behaviour.isActiveAndEnabled && behaviour.started)
                    Call(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in behaviours.ToList())
            {
                foreach (Coroutine coroutine in behaviour.coroutines.ToList())
                {
                    if (!coroutine.done && coroutine.IsReady())
                        coroutine.Step();
                }
                behaviour.coroutines.RemoveAll(c => c.done);
            }
            foreach (Object obj in toDestroy.ToList())
                obj.DestroyNow();
            toDestroy.Clear();
            behaviours.RemoveAll(b => b.destroyed);
            SceneManager.LoadPendingScene();
        }

        /// <summary>Destroys every root object that is not kept across loads.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject root in roots.ToList())
            {
                if (!kept.Contains(root))
                    root.DestroyNow();
            }
            behaviours.RemoveAll(b => b.destroyed);
        }

        /// <summary>The root objects of the scene and those kept across loads.</summary>
        public static IEnumerable<GameObject> Roots
        {
            get { return roots.ToList(); }
        }

        internal static void StartIfNeeded(MonoBehaviour behaviour)
        {
            if (!behaviour.started && behaviour.isActiveAndEnabled)
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
        }

        internal static void Register(Behaviour behaviour)
        {
            if (behaviour is MonoBehaviour mono)
                behaviours.Add(mono);
        }

        internal static void AddRoot(GameObject gameObject)
        {
            if (!roots.Contains(gameObject))
                roots.Add(gameObject);
        }

        internal static void RemoveRoot(GameObject gameObject)
        {
            roots.Remove(gameObject);
            kept.Remove(gameObject);
        }

        internal static void KeepOnLoad(GameObject gameObject)
        {
            kept.Add(gameObject);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            return roots.ToList().SelectMany(r => r.transform.Subtree()).Select(t => t.gameObject);
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!toDestroy.Contains(obj))
                toDestroy.Add(obj);
        }

        /// <summary>Calls a life-cycle method by name, as the engine does, logging what it throws.</summary>
        internal static void Call(Behaviour behaviour, string methodName)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), methodName);
            if (method == null)
                return;
            try
            {
                object result = method.Invoke(behaviour, null);
                if (result is System.Collections.IEnumerator routine && behaviour is MonoBehaviour mono)
                    mono.StartCoroutine(routine);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        private static MethodInfo FindMethod(Type type, string methodName)
        {
            if (methods.TryGetValue((type, methodName), out MethodInfo cached))
                return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            methods[(type, methodName)] = found;
            return found;
        }
    }
}
