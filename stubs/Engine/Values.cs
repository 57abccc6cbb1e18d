/*
 * Stands in for the Unity engine's value types and math helpers: vectors, colours, rectangles and
 * Mathf.
 */
using System;

namespace UnityEngine
{
    /// <summary>
    /// Plain vectors, colours, rectangles and bounds, plus Mathf clamps, minimums, maximums and
    /// roundings.
    /// </summary>
    public struct Vector2
    {
        public static readonly Vector2 zero = new Vector2(0f, 0f);

        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public static readonly Vector3 one = new Vector3(1f, 1f, 1f);

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion { w = 1f };

        public float x;
        public float y;
        public float z;
        public float w;
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// xMin and xMax are read-only here, while Unity's Rect also lets them be set.
        /// </summary>
        public float xMin
        {
            get { return x; }
        }

        public float xMax
        {
            get { return x + width; }
        }
    }

    /// <summary>
    /// Bounds stores min and max as plain fields here, while Unity's Bounds keeps a center and
    /// extents and derives min and max from them.
    /// </summary>
    public struct Bounds
    {
        public Vector3 min;
        public Vector3 max;
    }

    public struct Color
    {
        public static readonly Color white = new Color(1f, 1f, 1f);

        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Abs(float value)
        {
            return Math.Abs(value);
        }

        public static int RoundToInt(float value)
        {
            return (int)Math.Round(value, MidpointRounding.ToEven);
        }

        public static int FloorToInt(float value)
        {
            return (int)Math.Floor(value);
        }
    }
}
