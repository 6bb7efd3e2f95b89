// Stand-in for the engine's value types, math, screen, input, preferences, shader globals, console and assets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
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

        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f); } }
        public static Color green { get { return new Color(0f, 1f, 0f); } }
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f); } }
    }

    public static class Mathf
    {
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp(t, 0f, 1f); }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        // Integer range: max exclusive.
        public static int Range(int min, int max)
        {
            return max > min ? rng.Next(min, max) : min;
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        public static int width, height;
        public static bool fullScreen;
        static readonly int[,] modes = { { 800, 600 }, { 1280, 720 }, { 1600, 900 }, { 1920, 1080 } };

        static Screen()
        {
            Reset();
        }

        internal static void Reset()
        {
            width = 1280;
            height = 720;
            fullScreen = false;
        }

        // The display's modes; the desktop runs the largest.
        public static Resolution[] resolutions
        {
            get
            {
                Resolution[] r = new Resolution[modes.GetLength(0)];
                for (int i = 0; i < r.Length; i++)
                {
                    r[i].width = modes[i, 0];
                    r[i].height = modes[i, 1];
                    r[i].refreshRate = 60;
                }
                return r;
            }
        }

        public static Resolution currentResolution
        {
            get { return resolutions[modes.GetLength(0) - 1]; }
        }

        public static void SetResolution(int w, int h, bool fs)
        {
            // Unity switches resolution when the current frame finishes. Here width, height and
            // fullScreen change at once.
            width = w;
            height = h;
            fullScreen = fs;
        }
    }

    public static class Input
    {
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        // Stand-in for a device moving an axis (no devices are read here).
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        // No joysticks are attached.
        public static string[] GetJoystickNames()
        {
            return new string[0];
        }
    }

    /// <summary>
    /// These values live only in memory for the running process. Unity keeps player preferences on
    /// disk between runs.
    /// </summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> prefs = new Dictionary<string, int>();

        public static void SetInt(string key, int value)
        {
            prefs[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return prefs.TryGetValue(key, out v) ? v : defaultValue;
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

    public class Texture2D : Object
    {
    }

    public class Font : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
    }

    public class Shader : Object
    {
        internal static Dictionary<string, Texture2D> globals = new Dictionary<string, Texture2D>();

        public static void SetGlobalTexture(string propertyName, Texture2D tex)
        {
            globals[propertyName] = tex;
        }

        public static Texture2D GetGlobalTexture(string propertyName)
        {
            Texture2D t;
            return globals.TryGetValue(propertyName, out t) ? t : null;
        }
    }

    public class Animation : Behaviour
    {
    }

    // No audio output here: sounds are not played.
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }

    public abstract class PropertyAttribute : Attribute
    {
    }
}
