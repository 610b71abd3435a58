// Stand-in for the Unity engine's plain types, screen and quality settings: only what the launcher calls.
using System;

namespace UnityEngine
{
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
    }

    public struct Vector2
    {
        public static readonly Vector2 zero = new Vector2();
    }

    public class Texture2D
    {
    }

    public class GUIStyle
    {
        // The engine looks a style up by its name; the stand-in draws nothing, so any name gives a plain style.
        public static implicit operator GUIStyle(string name)
        {
            return new GUIStyle();
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Mathf
    {
        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }

    public static class Screen
    {
        public static void SetResolution(int width, int height, bool fullscreen)
        {
        }

        // The stand-in display's modes, smallest first as the engine orders them.
        public static Resolution[] resolutions
        {
            get
            {
                return new Resolution[] {
                    new Resolution { width = 800, height = 600 },
                    new Resolution { width = 1024, height = 768 },
                    new Resolution { width = 1280, height = 720 },
                    new Resolution { width = 1920, height = 1080 },
                };
            }
        }
    }

    public static class QualitySettings
    {
        public static string[] names
        {
            get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; }
        }

        public static int GetQualityLevel()
        {
            return 3;
        }
    }
}
