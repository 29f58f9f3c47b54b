// Stand-in for the Unity engine's small services and value types: Time, PlayerPrefs, Random,
// Debug, Application, Screen, Color, Color32, Vector3, Mathf, Animator, Renderer and textures.
// Only what the scripts call; the console stands for the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get { return Engine.FrameTime; } }

        public static int frameCount { get { return Engine.FrameCount; } }
    }

    /// <summary>Kept in a file under Application.persistentDataPath, written by Save and read when first used.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue("s:" + key, out string v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values["s:" + key] = value;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue("f:" + key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values["f:" + key] = value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Changes reach the file only when this is called, while Unity also writes them when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        /// <summary>The upper bound is left out.</summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : generator.Next(min, max);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Application
    {
        /// <summary>The folder named by MOBBOB_DATA, else one under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("MOBBOB_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mobbob");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The scene is built at the end of the frame.</summary>
        public static void LoadLevel(string name)
        {
            Engine.RequestLoad(name);
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// This value is only stored and setting NeverSleep has no effect here, while in Unity it
        /// keeps the screen from dimming.
        /// </summary>
        public static int sleepTimeout { get; set; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color green { get { return new Color(0f, 1f, 0f); } }

        public static Color red { get { return new Color(1f, 0f, 0f); } }

        public static Color white { get { return new Color(1f, 1f, 1f); } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }

        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }
    }

    /// <summary>Animation belongs to the renderer: a trigger is printed as `NAME: trigger TRIGGER`.</summary>
    public class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
            Console.WriteLine(gameObject.name + ": trigger " + name);
        }
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// This is a plain field, so every read gives this one Material, while Unity's material
        /// property gives the renderer its own copy on first use.
        /// </summary>
        public Material material = new Material();
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }

    /// <summary>Pixels are kept bottom row first, as the engine stores them.</summary>
    public class Texture2D : Texture
    {
        private Color32[] pixels;

        /// <summary>
        /// The format and mipmap arguments are ignored, so the texture holds width × height Color32
        /// pixels with no mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        /// <summary>
        /// This does nothing, while Unity uploads the pixels to the GPU; GetPixels32 already
        /// returns what SetPixels32 stored.
        /// </summary>
        public void Apply()
        {
        }
    }
}
