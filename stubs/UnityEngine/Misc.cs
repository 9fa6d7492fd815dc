// Stands in for Unity's runtime services: Debug, Time, Input, Application, SystemInfo, Screen, PlayerPrefs,
// Handheld, SceneManagement and the Social API (sign-in is not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
        public static void LogException(Exception e)
        {
            string trace = e.StackTrace ?? "";
            int nl = trace.IndexOf('\n');
            LogError(e.GetType().Name + ": " + e.Message + " " + (nl < 0 ? trace : trace.Substring(0, nl)).Trim());
        }
        /// <summary>
        /// Draws nothing in this stub; Unity draws the line in the Scene view for the given
        /// duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { Escape = 27 }
    public enum TouchPhase { Ended, Canceled }
    public enum DeviceOrientation { Unknown }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static bool mouseNext, mouseNow;
        internal static HashSet<KeyCode> keysNext = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetMouseButton(int button) => button == 0 && mouseNow;
        public static bool GetKeyDown(KeyCode key) => keysNow.Contains(key);
        /// <summary>
        /// This is always an empty array here, so no touch is ever reported; Unity returns the
        /// touches of the current frame.
        /// </summary>
        public static Touch[] touches => new Touch[0];
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;

        internal static void BeginFrame()
        {
            mouseNow = mouseNext;
            keysNow = keysNext;
            keysNext = new HashSet<KeyCode>();
        }
        internal static void EndFrame()
        {
            keysNow = new HashSet<KeyCode>();
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { Chinese, English, French, German, Italian, Japanese, Korean, Russian, Spanish, ChineseTraditional }

    public static class Application
    {
        internal static bool quitFlag;
        /// <summary>
        /// This is fixed to Android in this stub, whatever the host; Unity reports the platform the
        /// player runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static string version => "1.0";
        public static string identifier => "com.example.cardgame";
        public static bool runInBackground;
        public static SystemLanguage systemLanguage =>
            (Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("fr", StringComparison.OrdinalIgnoreCase) ? SystemLanguage.French : SystemLanguage.English;
        public static void Quit() { quitFlag = true; Debug.Log("Application.Quit"); }
        /// <summary>
        /// This only logs the address here; Unity opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public enum DeviceType { Handheld, Desktop }

    public static class SystemInfo
    {
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceUniqueIdentifier { get; internal set; } = "device";
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    // Kept in a file per device (SystemInfo.deviceUniqueIdentifier) in the folder PLAYER_PREFS_DIR (the temp
    // folder's "playerprefs" when unset), read on first use and written at each change, as the device keeps them.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string file => Path.Combine(Environment.GetEnvironmentVariable("PLAYER_PREFS_DIR") ?? Path.Combine(Path.GetTempPath(), "playerprefs"),
            SystemInfo.deviceUniqueIdentifier + ".json");
        static Dictionary<string, object> Prefs => prefs ??= !File.Exists(file) ? new Dictionary<string, object>() :
            JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                .ToDictionary(p => p.Key, p => p.Value.ValueKind == JsonValueKind.Number ? (object)p.Value.GetInt32() : p.Value.GetString());
        static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(prefs));
        }
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { Prefs.Remove(key); Write(); }
        public static void SetInt(string key, int value) { Prefs[key] = value; Write(); }
        public static void SetString(string key, string value) { Prefs[key] = value; Write(); }
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    }

    public static class Handheld
    {
        /// <summary>
        /// This only logs here; Unity vibrates the device on handhelds.
        /// </summary>
        public static void Vibrate() => Debug.Log("Vibrate");
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Runtime.sceneToLoad = sceneName;
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// It has no members here, so there is no isDone, progress or completed event as Unity's
    /// AsyncOperation has.
    /// </summary>
    public class AsyncOperation { }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }

    internal class LocalUser : ILocalUser
    {
        public string id => "";
        public string userName => null;
        public void Authenticate(Action<bool> callback) => callback(false);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.LocalUser();
    }
}
