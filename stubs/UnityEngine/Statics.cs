// Stand-in for Unity 4's engine (UnityEngine): the static services Time, Screen, Input, Debug, Application, Random,
// Resources and GL. Input comes from the host (see Host); Debug.Log and Application.OpenURL print one line each
// through Host.Print; GL draws nothing (there is no renderer).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Game time in seconds: each frame adds the fixed deltaTime.</summary>
        public static float time { get; internal set; }
        public static float deltaTime => 0.05f;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1024;
        public static int height => 768;
        public static bool showCursor { get; set; } = true;
    }

    public static class Input
    {
        internal static Vector2 mouse;
        internal static readonly bool[] held = new bool[3];
        internal static readonly bool[] pressed = new bool[3];
        internal static readonly bool[] released = new bool[3];
        internal static readonly bool[] down = new bool[3];
        internal static readonly bool[] up = new bool[3];
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>In screen pixels, origin at the bottom left.</summary>
        public static Vector3 mousePosition => new Vector3(mouse.x, mouse.y, 0);

        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && held[button];

        /// <summary>True during the one frame after the host pressed the button.</summary>
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && down[button];

        /// <summary>True during the one frame after the host released the button.</summary>
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && up[button];

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;

        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        // At the start of a frame: the presses and releases since the last frame show for this frame.
        internal static void BeginFrame()
        {
            for (int i = 0; i < 3; i++)
            {
                down[i] = pressed[i];
                up[i] = released[i];
                pressed[i] = released[i] = false;
            }
        }

        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++)
            {
                down[i] = up[i] = false;
            }
        }
    }

    public static class Debug
    {
        /// <summary>Prints "log: (message)".</summary>
        public static void Log(object message)
        {
            Host.Print("log: " + message);
        }

        public static void LogError(object message)
        {
            Host.Print("error: " + message);
        }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static int loadedLevel => Host.loadedLevel;
        public static string loadedLevelName => Host.loadedLevelName;
        public static bool isEditor => Host.IsEditor;
        public static bool isWebPlayer => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string dataPath => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        public static string persistentDataPath => Path.Combine(dataPath, "Persistent");

        /// <summary>Loads the level at the start of the host's next frame (or when its frames end).</summary>
        public static void LoadLevel(int index)
        {
            if (index < 0 || index >= Host.levels.Count)
            {
                Debug.LogError("Level " + index + " couldn't be loaded: it is not registered.");
                return;
            }
            Host.pendingLevel = index;
        }

        public static void LoadLevel(string name)
        {
            LoadLevel(Host.levels.FindIndex(l => l.Key == name));
        }

        public static float GetStreamProgressForLevel(string levelName)
        {
            return Host.levels.Exists(l => l.Key == levelName) ? 1 : 0;
        }

        /// <summary>Prints "open: (url)".</summary>
        public static void OpenURL(string url)
        {
            Host.Print("open: " + url);
        }

        /// <summary>Only a web player has a page to run script in: does nothing.</summary>
        public static void ExternalEval(string script)
        {
        }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();
        private static int seedValue;

        public static int seed
        {
            get { return seedValue; }
            set { seedValue = value; random = new System.Random(value); }
        }

        /// <summary>In [0, 1].</summary>
        public static float value => (float)random.NextDouble();

        /// <summary>An int in [min, max) (min when max is not greater).</summary>
        public static int Range(int min, int max)
        {
            return max > min ? random.Next(min, max) : min;
        }

        /// <summary>A float in [min, max].</summary>
        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>A blank Texture named after the path (the same one for the same path).</summary>
        public static Object Load(string path)
        {
            return Load(path, typeof(Texture));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            if (!loaded.TryGetValue(key, out Object asset) || !asset)
            {
                Type type = systemTypeInstance.IsAssignableFrom(typeof(Texture)) ? typeof(Texture) : systemTypeInstance;
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = path;
                loaded[key] = asset;
            }
            return asset;
        }
    }

    /// <summary>There is no renderer: every call does nothing.</summary>
    public static class GL
    {
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void Color(Color c)
        {
        }
    }
}
