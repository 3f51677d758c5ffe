// Stand-in for Unity's math and value types (Vector2, Vector3, Quaternion, Rect, Color, Mathf,
// Resolution, Random), written for this project from the calls that its scripts make; it is not Unity.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float fX, float fY) { x = fX; y = fY; }

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float fX, float fY, float fZ) { x = fX; y = fY; z = fZ; }

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		public static Vector3 operator *(float f, Vector3 a) { return a * f; }

		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float fX, float fY, float fZ, float fW) { x = fX; y = fY; z = fZ; w = fW; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		/*! Rotation of fAngle degrees around the axis */
		public static Quaternion AngleAxis(float fAngle, Vector3 axis)
		{
			float fHalf = fAngle * Mathf.PI / 360f;
			float fLength = (float)Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			float fSin = (float)Math.Sin(fHalf) / fLength;
			return new Quaternion(axis.x * fSin, axis.y * fSin, axis.z * fSin, (float)Math.Cos(fHalf));
		}

		public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
			return new Vector3(r.x, r.y, r.z);
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float fX, float fY, float fWidth, float fHeight) { x = fX; y = fY; width = fWidth; height = fHeight; }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float fR, float fG, float fB, float fA) { r = fR; g = fG; b = fB; a = fA; }
		public Color(float fR, float fG, float fB) : this(fR, fG, fB, 1f) { }

		public static Color black { get { return new Color(0f, 0f, 0f); } }
		public static Color white { get { return new Color(1f, 1f, 1f); } }
	}

	public struct Resolution
	{
		public int width, height;
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;

		public static float Abs(float f) { return Math.Abs(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		/// <summary>
		/// When fMin exceeds fMax this returns fMin for every input, whereas Unity's Clamp tests
		/// the low bound first and then the high one, so there any input at or above fMin returns
		/// fMax.
		/// </summary>
		public static float Clamp(float f, float fMin, float fMax) { return Math.Max(fMin, Math.Min(fMax, f)); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }

		/*! t is clamped to 0..1 */
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp(t, 0f, 1f); }
	}

	/*! Named by the scripts' using directives; none of its members is called */
	public static class Random { }
}
