// Stand-in for Unity 4's engine (UnityEngine): Host is the host's side of the stand-in and NOT Unity API. Unity
// scenes are not files here, so the host registers each level as a build function, loads levels, runs the frame
// loop on request, feeds the mouse and axes, and says where printed lines (sound:, open:, animation:, log:) go.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<KeyValuePair<string, Action>> levels = new List<KeyValuePair<string, Action>>();
        internal static int loadedLevel = -1;
        internal static string loadedLevelName = "";
        internal static int pendingLevel = -1;

        /// <summary>Where the engine's printed lines go (default Console.WriteLine).</summary>
        public static Action<string> Print = Console.WriteLine;

        /// <summary>Application.isEditor.</summary>
        public static bool IsEditor { get; set; }

        /// <summary>Every object of the scene, roots and children, in creation order.</summary>
        public static IEnumerable<GameObject> AllObjects => Scene.Objects.ToArray();

        /// <summary>Registers a level; its index is the registration order (registering a name again replaces
        /// its build function and keeps its index).</summary>
        public static void RegisterLevel(string name, Action build)
        {
            int index = levels.FindIndex(l => l.Key == name);
            var level = new KeyValuePair<string, Action>(name, build);
            if (index < 0)
            {
                levels.Add(level);
            }
            else
            {
                levels[index] = level;
            }
        }

        public static void ClearLevels()
        {
            levels.Clear();
            pendingLevel = -1;
        }

        /// <summary>Loads the level at once: destroys every object, runs the build function (components made
        /// there wake after it returns, Awake then OnEnable, in creation order).</summary>
        public static void LoadLevel(string name)
        {
            int index = levels.FindIndex(l => l.Key == name);
            if (index < 0)
            {
                throw new ArgumentException("No level named '" + name + "'.");
            }
            LoadLevel(index);
        }

        public static void LoadLevel(int index)
        {
            if (index < 0 || index >= levels.Count)
            {
                throw new ArgumentException("No level with index " + index + ".");
            }
            pendingLevel = -1;
            Scene.DestroyAll();
            loadedLevel = index;
            loadedLevelName = levels[index].Key;
            Scene.Building = true;
            try
            {
                levels[index].Value?.Invoke();
            }
            finally
            {
                Scene.EndBuild();
            }
        }

        /// <summary>Runs n frames; a level that Application.LoadLevel asked for is loaded before the next frame,
        /// or after the last one.</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                LoadPendingLevel();
                RunFrame();
            }
            LoadPendingLevel();
        }

        private static void LoadPendingLevel()
        {
            if (pendingLevel >= 0)
            {
                LoadLevel(pendingLevel);
            }
        }

        // One frame: Start (first time) and Update of the live behaviours, then the coroutines, then OnGUI,
        // then the clock advances by the fixed step.
        private static void RunFrame()
        {
            Time.frameCount++;
            Input.BeginFrame();
            try
            {
                MonoBehaviour[] behaviours = Scene.Behaviours.ToArray();
                foreach (MonoBehaviour b in behaviours)
                {
                    if (b.Live)
                    {
                        Guard(b.EnsureStarted);
                    }
                }
                foreach (MonoBehaviour b in behaviours)
                {
                    if (b.Live)
                    {
                        Guard(() => { b.EnsureStarted(); Messages.Call(b, "Update"); });
                    }
                }
                foreach (Coroutine co in Scene.Coroutines.ToArray())
                {
                    if (co.Due)
                    {
                        Guard(co.Step);
                    }
                }
                Scene.Coroutines.RemoveAll(co => co.done);
                foreach (MonoBehaviour b in Scene.Behaviours.ToArray())
                {
                    if (b.Live)
                    {
                        Guard(() => { b.EnsureStarted(); Messages.Call(b, "OnGUI"); });
                    }
                }
            }
            finally
            {
                Time.time += Time.deltaTime;
                Input.EndFrame();
            }
        }

        // As the engine does, a script's exception is printed and the frame goes on.
        private static void Guard(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Print("error: " + e);
            }
        }

        /// <summary>The mouse position in screen pixels, origin at the bottom left (Input.mousePosition).</summary>
        public static void SetMousePosition(Vector2 screenPos)
        {
            Input.mouse = screenPos;
        }

        /// <summary>Holds the button down; GetMouseButtonDown is true during the next frame.</summary>
        public static void PressMouse(int button)
        {
            Input.held[button] = true;
            Input.pressed[button] = true;
        }

        /// <summary>Lets the button go; GetMouseButtonUp is true during the next frame.</summary>
        public static void ReleaseMouse(int button)
        {
            Input.held[button] = false;
            Input.released[button] = true;
        }

        /// <summary>The value Input.GetAxis/GetAxisRaw give for the axis until set again.</summary>
        public static void SetAxis(string name, float value)
        {
            Input.axes[name] = value;
        }
    }
}
