// Stand-in for Unity's value types and maths: Vector3, Quaternion (kept as Euler angles), Color,
// Rect, Mathf and Random.
using System;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3 (0, 0, 0); } }
		public static Vector3 one { get { return new Vector3 (1, 1, 1); } }
		public static Vector3 back { get { return new Vector3 (0, 0, -1); } }

		public static Vector3 operator + (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator - (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator * (Vector3 a, float d)
		{
			return new Vector3 (a.x * d, a.y * d, a.z * d);
		}
	}

	/// <summary>
	/// Holds the given Euler angles unchanged, so Euler (0, 0, -90).eulerAngles reads -90 here,
	/// where Unity stores a rotation and reads the angles back in the range 0 to 360.
	/// </summary>
	public struct Quaternion
	{
		public Vector3 eulerAngles;

		public static Quaternion identity { get { return new Quaternion (); } }

		public static Quaternion Euler (float x, float y, float z)
		{
			return new Quaternion { eulerAngles = new Vector3 (x, y, z) };
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color (float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color red { get { return new Color (1, 0, 0); } }
		public static Color green { get { return new Color (0, 1, 0); } }
		public static Color yellow { get { return new Color (1, 0.92f, 0.016f); } }
		public static Color white { get { return new Color (1, 1, 1); } }
		public static Color black { get { return new Color (0, 0, 0); } }

		public static Color operator + (Color x, Color y)
		{
			return new Color (x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
		}

		// Hue, saturation and value, each from 0 to 1.
		public static void RGBToHSV (Color rgb, out float H, out float S, out float V)
		{
			float max = Math.Max (rgb.r, Math.Max (rgb.g, rgb.b));
			float delta = max - Math.Min (rgb.r, Math.Min (rgb.g, rgb.b));
			V = max;
			S = max == 0 ? 0 : delta / max;
			if (delta == 0)
				H = 0;
			else if (max == rgb.r)
				H = (rgb.g - rgb.b) / delta / 6f;
			else if (max == rgb.g)
				H = ((rgb.b - rgb.r) / delta + 2) / 6f;
			else
				H = ((rgb.r - rgb.g) / delta + 4) / 6f;
			if (H < 0)
				H += 1;
		}
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect (float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public static class Mathf
	{
		public static float Abs (float f)
		{
			return Math.Abs (f);
		}

		public static float Round (float f)
		{
			return (float)Math.Round (f);
		}

		public static float Max (float a, float b)
		{
			return Math.Max (a, b);
		}

		public static int FloorToInt (float f)
		{
			return (int)Math.Floor (f);
		}

		public static float Clamp01 (float value)
		{
			return Math.Clamp (value, 0f, 1f);
		}

		public static float Lerp (float a, float b, float t)
		{
			return a + (b - a) * Clamp01 (t);
		}
	}

	public static class Random
	{
		static System.Random random = new System.Random ();

		// Both ends can come out.
		public static float Range (float min, float max)
		{
			return min + (max - min) * random.Next (0, 16777217) / 16777216f;
		}

		// The upper end is left out.
		public static int Range (int min, int max)
		{
			return min < max ? random.Next (min, max) : min;
		}
	}
}
