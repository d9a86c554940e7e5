// Stand-in for the Unity engine: Time, Application, Screen, PlayerPrefs, Debug and the Android bridge.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return (float)(EngineHost.inFixedUpdate ? EngineHost.fixedTime : EngineHost.time); } }
        public static float deltaTime { get { return EngineHost.inFixedUpdate ? EngineHost.FixedStep : EngineHost.FrameSeconds; } }
        public static float unscaledDeltaTime { get { return EngineHost.FrameSeconds; } }
        public static float realtimeSinceStartup { get { return (float)EngineHost.time; } }
        public static float fixedDeltaTime { get { return EngineHost.FixedStep; } }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public static string streamingAssetsPath { get { return EngineHost.StreamingAssetsPath; } }
        public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
        public static string dataPath { get { return EngineHost.DataPath; } }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get { return EngineHost.Reachability; } }
        /// <summary>
        /// Unlike Unity, which opens the URL, this stub only appends it to EngineHost.OpenedUrls.
        /// </summary>
        public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); }
        /// <summary>
        /// Unlike Unity, the process keeps running and only EngineHost.QuitCalled is set.
        /// </summary>
        public static void Quit() { EngineHost.QuitCalled = true; }
    }

    public static class Screen
    {
        public static int width { get { return EngineHost.ScreenWidth; } }
        public static int height { get { return EngineHost.ScreenHeight; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class PlayerPrefs
    {
        // Kept between starts in one file of the persistent folder, read at the first use after a start.
        static Dictionary<string, float> values;

        static string PrefsFile { get { return Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, float> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, float>();
                    if (File.Exists(PrefsFile))
                    {
                        foreach (string line in File.ReadAllLines(PrefsFile))
                        {
                            int split = line.LastIndexOf('=');
                            values[line.Substring(0, split)] = float.Parse(line.Substring(split + 1), CultureInfo.InvariantCulture);
                        }
                    }
                }
                return values;
            }
        }

        internal static void DeleteAllInternal() { values = new Dictionary<string, float>(); }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            float v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetFloat(string key, float value) { Values[key] = value; }

        public static void Save()
        {
            Directory.CreateDirectory(EngineHost.PersistentDataPath);
            File.WriteAllLines(PrefsFile, Values.Select(kv => kv.Key + "=" + kv.Value.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        /// <summary>
        /// The context argument is ignored here, unlike Unity, which ties the log entry to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { Console.WriteLine("Error: " + message); }
    }

    public class AndroidJavaObject
    {
        internal string ClassName { get; private set; }
        public List<KeyValuePair<string, object[]>> Calls { get; } = new List<KeyValuePair<string, object[]>>();
        public Dictionary<string, object> Answers { get; } = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }

        public void Call(string methodName, params object[] args)
        {
            Calls.Add(new KeyValuePair<string, object[]>(methodName, args));
        }

        /// <summary>
        /// No Java is called, unlike Unity: the call is recorded, and the result comes from
        /// Answers, with a function stored there run on the arguments, or is default when no answer
        /// is set.
        /// </summary>
        public T Call<T>(string methodName, params object[] args)
        {
            Calls.Add(new KeyValuePair<string, object[]>(methodName, args));
            object v;
            if (!Answers.TryGetValue(methodName, out v) || v == null) return default(T);
            Func<object[], object> f = v as Func<object[], object>;
            if (f != null) v = f(args);
            if (v is T) return (T)v;
            return (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        public virtual T GetStatic<T>(string fieldName) { return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        /// <summary>
        /// Only UnityPlayer.currentActivity gives a value, EngineHost.Activity; any other field
        /// gives default, unlike Unity, which reads the Java static field.
        /// </summary>
        public override T GetStatic<T>(string fieldName)
        {
            if (ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && EngineHost.Activity is T)
                return (T)(object)EngineHost.Activity;
            return default(T);
        }
    }
}
