/*
 * Stands in for the Unity engine's coroutines and yield instructions: yield return null waits one
 * frame, WaitForSeconds and WaitForSecondsRealtime wait on the frame clock, WaitUntil on a
 * condition, and a nested IEnumerator runs to its end before its caller goes on.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private int yieldFrame;
        private float resumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool IsReady()
        {
            if (Time.frameCount <= yieldFrame)
                return false;
            switch (waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= resumeTime;
                case WaitForSecondsRealtime _:
                    return Time.unscaledTime >= resumeTime;
                case WaitUntil waitUntil:
                    return waitUntil.predicate();
                case Coroutine other:
                    return other.done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        internal void Step()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    done = true;
                    return;
                }
                if (done || owner.destroyed)
                {
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = current;
                yieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                    resumeTime = Time.time + wait.seconds;
                else if (current is WaitForSecondsRealtime waitRealtime)
                    resumeTime = Time.unscaledTime + waitRealtime.seconds;
                return;
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Unlike Unity's WaitForSecondsRealtime and WaitUntil, which derive from
    /// CustomYieldInstruction and so are IEnumerators themselves, these are plain objects that
    /// IsReady checks by type.
    /// </summary>
    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        private static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        internal static float unscaledTime { get; private set; }
        /// <summary>
        /// frameCount and unscaledTime are internal in this stub, where Unity's Time.frameCount and
        /// Time.unscaledTime are public.
        /// </summary>
        internal static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value; }
        }

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledTime += seconds;
            deltaTime = seconds * scale;
            time += deltaTime;
        }
    }
}
