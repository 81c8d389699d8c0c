// Stand-in for Unity's value types and services (maths, colours, Debug, PlayerPrefs, Application,
// Screen, Time, assets, audio, waits, scenes): only what the scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
        /// <summary>
        /// Only stores the angles; Unity's Euler computes the rotation's x, y, z and w.
        /// </summary>
        public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color white => new Color(1, 1, 1);
    }

    public static class ColorUtility
    {
        /// <summary>
        /// Only six or eight hex digits parse here, with or without '#'. Unity also accepts three-
        /// and four-digit forms and colour names such as "red", and reads hex only after '#'.
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.white;
            var hex = htmlString.TrimStart('#');
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, null, out _)) return false;
            float Part(int i) => Convert.ToInt32(hex.Substring(i * 2, 2), 16) / 255f;
            color = new Color(Part(0), Part(1), Part(2), hex.Length == 8 ? Part(3) : 1f);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
    }

    /// <summary>The player log: one line a message on standard error.</summary>
    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string prefix, object message)
        {
            lock (gate) Console.Error.WriteLine(prefix + Convert.ToString(message, CultureInfo.InvariantCulture)?.Replace("\r", "").Replace("\n", " "));
        }

        public static void Log(object message) => Write("", message);
        public static void LogError(object message) => Write("Error: ", message);
        /// <summary>
        /// Writes only the type name and message; Unity logs the exception with its stack trace.
        /// </summary>
        public static void LogException(Exception exception) => Write("Exception: ", exception.GetType().Name + ": " + exception.Message);
    }

    /// <summary>Preferences kept in a file in Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(EnginePlayer.DataPath, "prefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Contains('\t')))
                            values[line.Substring(0, line.IndexOf('\t'))] = line.Substring(line.IndexOf('\t') + 1);
                }
                return values;
            }
        }

        internal static void Reload() => values = null;

        static string Get(string key) => Values.TryGetValue(key, out var v) ? v : null;

        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key), out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(EnginePlayer.DataPath);
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public static class Application
    {
        public static string version { get; set; } = "1.0.0";
        public static string persistentDataPath => EnginePlayer.DataPath;
        /// <summary>
        /// Only logs the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");
        public static void Quit() => EnginePlayer.quitRequested = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static float dpi => EnginePlayer.Dpi;
        /// <summary>
        /// Only logs; Unity changes the window size and mode.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) =>
            Debug.Log($"Screen.SetResolution: {width}x{height} {fullscreenMode}");
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public byte[] bytes { get; internal set; }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public AudioClip clip { get; set; }
        /// <summary>
        /// Play and Stop only log and produce no sound, unlike Unity.
        /// </summary>
        public void Play() => Debug.Log($"AudioSource.Play: {clip?.name} at volume {volume.ToString(CultureInfo.InvariantCulture)}");
        public void Stop() => Debug.Log("AudioSource.Stop");
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Replaces the current scene's objects on the next frame.</summary>
        public static void LoadScene(string sceneName) => EnginePlayer.RequestScene(sceneName);
    }
}
