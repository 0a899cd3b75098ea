// Stands in for the engine (UnityEngine) that the library runs in: only the types and members that
// src/ calls, doing plain work. The engine itself is not rebuilt here.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor { get; internal set; }

        /// <summary>
        /// No browser or store is here, so the URL is printed.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Time
    {
        /// <summary>
        /// The clock starts when this class is first used, so realtimeSinceStartup counts from
        /// then, unlike Unity, which counts from the start of the game.
        /// </summary>
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static float s_TimeScale = 1;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_Clock.Elapsed.TotalSeconds; }
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; }

        public static int height { get; internal set; }

        public static float dpi { get; internal set; }
    }

    public static class Input
    {
        internal static bool s_MouseDown;

        /// <summary>
        /// Bottom-left origin, like the draws.
        /// </summary>
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && s_MouseDown;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Renders nothing: it records the screen rect, texture and colour in Host.draws and
        /// ignores the source rect and borders, where Unity draws the texture.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture2D texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color)
        {
            Host.draws.Add(new Draw { screenRect = screenRect, texture = texture, color = color });
        }
    }

    public static class GL
    {
        /// <summary>
        /// These three are empty, so no matrix is saved, set or restored, where Unity pushes, loads
        /// a pixel matrix and pops the projection and model-view matrices.
        /// </summary>
        public static void PushMatrix()
        {
        }

        public static void LoadPixelMatrix()
        {
        }

        public static void PopMatrix()
        {
        }
    }

    public class Texture2D : Object
    {
        private static readonly byte[] s_PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }

        public int height { get; private set; }

        /// <summary>
        /// Empty, so no pixel is stored, where Unity sets the pixel's colour.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
        }

        /// <summary>
        /// Reads only a PNG's size, from its header; other bytes are refused.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < s_PngSignature.Length; i++)
            {
                if (data[i] != s_PngSignature[i])
                {
                    return false;
                }
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin { get { return x; } }

        public float xMax { get { return x + width; } }

        public float yMin { get { return y; } }

        public float yMax { get { return y + height; } }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static Vector2 operator *(Vector2 a, float d)
        {
            return new Vector2(a.x * d, a.y * d);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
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
    }

    public enum ScreenOrientation
    {
        Portrait,
        Landscape
    }
}
