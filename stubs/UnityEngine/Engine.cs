// Stand-in for the Unity engine API, written from the game's calls: time, logging, the
// application and its paths, PlayerPrefs, keyboard input, the screen and the profiler.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum KeyCode
    {
        A = 97,
        D = 100,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    /// <summary>Advanced by the host each frame, so runs are repeatable.</summary>
    public class Time
    {
        static float _timeScale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * _timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }
    }

    public class Debug
    {
        public static void Log(object message) { Write(message, "", LogType.Log); }
        public static void LogWarning(object message) { Write(message, "", LogType.Warning); }
        public static void LogError(object message) { Write(message, "", LogType.Error); }

        internal static void Exception(Exception e)
        {
            Write(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
        }

        static void Write(object message, string stackTrace, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine("[" + type + "] " + text + (type == LogType.Exception ? "\n" + stackTrace : ""));
            Application.Raise(text, stackTrace, type);
        }
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform { get { return EngineHost.Platform; } }

        /// <summary>Under the data root, so the editor layout resolves from it: Build/, Data/.</summary>
        public static string streamingAssetsPath
        {
            get { return Path.Combine(EngineHost.DataRoot, "Assets", "StreamingAssets"); }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineHost.PersistentDataPath);
                return EngineHost.PersistentDataPath;
            }
        }

        /// <summary>
        /// Both values are only stored and change nothing in the frame loop, unlike Unity.
        /// </summary>
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null)
            {
                logMessageReceived(condition, stackTrace, type);
            }
        }

        /// <summary>True for a scene the host has made loadable by name.</summary>
        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return EngineHost.scenes.ContainsKey(levelName);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            // Loads additively here, so the objects of the running scene stay, unlike Unity, where
            // LoadLevelAsync replaces the loaded scene.
            return LoadLevelAdditiveAsync(name);
        }

        /// <summary>Builds the scene the host registered under this name into the running scene.</summary>
        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            Action build;
            if (!EngineHost.scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            // The scene is built at once, before the AsyncOperation is returned, whereas Unity
            // loads it over later frames.
            build();
            return new AsyncOperation();
        }
    }

    /// <summary>A string store kept in a file under persistentDataPath.</summary>
    public class PlayerPrefs
    {
        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        static Dictionary<string, string> Read()
        {
            Dictionary<string, string> prefs = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                    {
                        prefs[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                }
            }
            return prefs;
        }

        public static bool HasKey(string key)
        {
            return Read().ContainsKey(key);
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in prefs)
            {
                lines.Add(Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(pair.Value));
            }
            // Each SetString reads and rewrites the whole file at once, whereas Unity keeps
            // changes in memory and writes them on Save or at quit.
            File.WriteAllLines(FilePath, lines);
        }
    }

    /// <summary>Keys the host pressed or released this frame.</summary>
    public class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> pendingUp = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            down.UnionWith(pendingDown);
            up.UnionWith(pendingUp);
            pendingDown.Clear();
            pendingUp.Clear();
        }
    }

    public class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        /// <summary>
        /// The fullscreen argument is ignored and the size changes at once, whereas Unity applies a
        /// resolution switch when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public class Profiler
    {
        /// <summary>
        /// All four readings give the managed heap size from GC.GetTotalMemory, unlike Unity, where
        /// each reports its own measure.
        /// </summary>
        public static uint GetTotalReservedMemory() { return (uint)GC.GetTotalMemory(false); }
        public static uint GetTotalAllocatedMemory() { return (uint)GC.GetTotalMemory(false); }
        public static uint GetMonoHeapSize() { return (uint)GC.GetTotalMemory(false); }
        public static uint GetMonoUsedSize() { return (uint)GC.GetTotalMemory(false); }
    }
}
