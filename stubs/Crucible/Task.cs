// Replacement for the maker's UI framework Crucible (not public), written from its callers:
// Crucible.Task runs a coroutine on the frame loop, on a runner object of the current level.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Crucible
{
    /// <summary>
    /// A coroutine run on the frame loop: the first step at once (like StartCoroutine), then one step a
    /// frame until it ends or Stop() is called. A nested IEnumerator yielded runs to its end first.
    /// Tasks live as long as the level: the runner object goes with it.
    /// </summary>
    public class Task
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private readonly TaskRunner runner;
        private bool running;

        public Task(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }
            stack.Push(routine);
            running = true;
            runner = TaskRunner.Get();
            runner.StartCoroutine(Run());
        }

        public void Stop()
        {
            running = false;
            stack.Clear();
        }

        /// <summary>Calls the action back once Time.time has advanced by the given seconds (never at once).</summary>
        public static Task DeferredCall(float seconds, Action action)
        {
            return new Task(Defer(seconds, action));
        }

        private static IEnumerator Defer(float seconds, Action action)
        {
            float start = Time.time;
            do
            {
                yield return null;
            }
            while (Time.time - start < seconds - 1e-4f);

            if (action != null)
            {
                action();
            }
        }

        // The engine steps this once at once and then once a frame; each step here is one step of
        // the task's own coroutine (descending into nested enumerators), so Stop() acts at once.
        private IEnumerator Run()
        {
            while (running)
            {
                if (!Step())
                {
                    running = false;
                    yield break;
                }
                yield return null;
            }
        }

        private bool Step()
        {
            while (running && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    // As in Unity: a failing coroutine is logged and ends; the frame goes on.
                    Debug.Log("Crucible.Task failed: " + e);
                    stack.Clear();
                    return false;
                }

                if (!running)
                {
                    return false;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }

                IEnumerator nested = top.Current as IEnumerator;
                if (nested != null)
                {
                    stack.Push(nested);
                    continue;
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>The behaviour on the "Crucible.Tasks" object that runs the tasks of a level.</summary>
    internal class TaskRunner : MonoBehaviour
    {
        private static TaskRunner current;

        internal static TaskRunner Get()
        {
            if (current == null)
            {
                var go = new GameObject("Crucible.Tasks");
                current = go.AddComponent<TaskRunner>();
            }
            return current;
        }
    }
}
