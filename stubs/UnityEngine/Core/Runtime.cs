// Stand-in for Unity's Time, Debug, Application, Screen, Resolution and Cursor (engine not available here).
using System;
using System.IO;

namespace UnityEngine
{
    public class Time
    {
        internal static double timeD, unscaledD;
        static float scale = 1f;

        public static float time { get { return (float)timeD; } }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get { return (float)unscaledD; } }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledD += dt;
            deltaTime = dt * scale;
            timeD += deltaTime;
        }
        internal static void Reset()
        {
            timeD = unscaledD = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            scale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public class Debug
    {
        public static bool Quiet;
        /// <summary>
        /// This is always true here. Unity gives true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static void Write(string prefix, object message) { Console.WriteLine(prefix + (message == null ? "Null" : message.ToString())); }

        public static void Log(object message) { if (!Quiet) Write("[log] ", message); }
        public static void LogWarning(object message) { Write("[warning] ", message); }
        /// <summary>
        /// The context object is ignored here. Unity uses it to point at that object in the
        /// editor's console.
        /// </summary>
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write("[error] ", message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Write("[error] ", exception); }
    }

    public class Application
    {
        static string dataPathValue;

        /// <summary>
        /// This always gives true and ignores its argument. Unity gives false in the editor outside
        /// play mode.
        /// </summary>
        public static bool IsPlaying(Object obj) { return true; }
        public static string productName { get; set; } = "Game";
        public static string version { get; set; } = "1.0";
        public static string persistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(dataPathValue)) dataPathValue = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(dataPathValue);
                return dataPathValue;
            }
            set { dataPathValue = value; }
        }
        public static void Quit()
        {
            PlayerPrefs.Save();
            EngineHost.QuitRequested = true;
            Console.WriteLine("[application] quit");
        }
        /// <summary>
        /// This only prints the address. Unity's OpenURL opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[application] open url: " + url); }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public class Screen
    {
        static Resolution[] resolutionList;

        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        // The player keeps the window mode across runs itself, in its prefs.
        const string FullScreenKey = "Screenmanager Fullscreen mode";
        public static bool fullScreen
        {
            get { return PlayerPrefs.GetInt(FullScreenKey, 0) == 1; }
            set { PlayerPrefs.SetInt(FullScreenKey, value ? 1 : 0); }
        }
        /// <summary>
        /// The refresh rate is fixed at 60 here. Unity reports the display's actual rate.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions
        {
            get { return resolutionList ?? new[] { currentResolution }; }
            set { resolutionList = value; }
        }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
