// Stand-in for the Unity engine: the math value types as the engine defines them (only what the code uses).
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float a_X, float a_Y)
		{
			x = a_X;
			y = a_Y;
		}

		public static Vector2 one { get { return new Vector2(1f, 1f); } }

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1})", x, y);
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float a_X, float a_Y, float a_Z)
		{
			x = a_X;
			y = a_Y;
			z = a_Z;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

		public float magnitude
		{
			get { return (float)Math.Sqrt(x * x + y * y + z * z); }
		}

		public Vector3 normalized
		{
			get
			{
				float lMagnitude = magnitude;
				return lMagnitude > 1E-05f ? this / lMagnitude : zero;
			}
		}

		public static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		/// Spherical interpolation: direction turns, length is interpolated, as the engine does.
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			float lLengthA = a.magnitude;
			float lLengthB = b.magnitude;
			if (lLengthA < 1E-05f || lLengthB < 1E-05f)
				return Lerp(a, b, t);
			Vector3 lFrom = a / lLengthA;
			Vector3 lTo = b / lLengthB;
			float lDot = Mathf.Clamp(Dot(lFrom, lTo), -1f, 1f);
			float lAngle = (float)Math.Acos(lDot) * t;
			Vector3 lOrtho = lTo - lFrom * lDot;
			if (lOrtho.magnitude < 1E-05f)
				return Lerp(a, b, t);
			Vector3 lDirection = lFrom * (float)Math.Cos(lAngle) + lOrtho.normalized * (float)Math.Sin(lAngle);
			return lDirection * (lLengthA + (lLengthB - lLengthA) * t);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return (a - b).magnitude < 1E-05f;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object a_Other)
		{
			return a_Other is Vector3 && x == ((Vector3)a_Other).x && y == ((Vector3)a_Other).y && z == ((Vector3)a_Other).z;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float a_X, float a_Y, float a_Z, float a_W)
		{
			x = a_X;
			y = a_Y;
			z = a_Z;
			w = a_W;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		/// Degrees around z, then x, then y, as the engine applies them.
		public static Quaternion Euler(float a_X, float a_Y, float a_Z)
		{
			return AngleAxis(a_Y, new Vector3(0f, 1f, 0f)) * AngleAxis(a_X, new Vector3(1f, 0f, 0f)) * AngleAxis(a_Z, new Vector3(0f, 0f, 1f));
		}

		public static Quaternion AngleAxis(float a_Angle, Vector3 a_Axis)
		{
			Vector3 lAxis = a_Axis.normalized;
			double lHalf = a_Angle * Math.PI / 360.0;
			float lSin = (float)Math.Sin(lHalf);
			return new Quaternion(lAxis.x * lSin, lAxis.y * lSin, lAxis.z * lSin, (float)Math.Cos(lHalf));
		}

		public static Quaternion Inverse(Quaternion a)
		{
			return new Quaternion(-a.x, -a.y, -a.z, a.w);
		}

		public static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			if (Dot(a, b) < 0f)
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float lDot = Dot(a, b);
			if (lDot < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				lDot = -lDot;
			}
			if (lDot > 0.9995f)
				return Lerp(a, b, t);
			double lTheta = Math.Acos(lDot);
			float lA = (float)(Math.Sin((1 - t) * lTheta) / Math.Sin(lTheta));
			float lB = (float)(Math.Sin(t * lTheta) / Math.Sin(lTheta));
			return new Quaternion(a.x * lA + b.x * lB, a.y * lA + b.y * lB, a.z * lA + b.z * lB, a.w * lA + b.w * lB);
		}

		static Quaternion Normalize(Quaternion q)
		{
			float lLength = (float)Math.Sqrt(Dot(q, q));
			return lLength < 1E-05f ? identity : new Quaternion(q.x / lLength, q.y / lLength, q.z / lLength, q.w / lLength);
		}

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
			Vector3 lAxis = new Vector3(q.x, q.y, q.z);
			Vector3 lT = 2f * Cross(lAxis, v);
			return v + q.w * lT + Cross(lAxis, lT);
		}

		static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static bool operator ==(Quaternion a, Quaternion b)
		{
			return Dot(a, b) > 0.999999f;
		}

		public static bool operator !=(Quaternion a, Quaternion b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Equals here uses the approximate == test on the dot product, so nearly equal rotations
		/// count as Equal; Unity's Quaternion.Equals compares the four components exactly.
		/// </summary>
		public override bool Equals(object a_Other)
		{
			return a_Other is Quaternion && this == (Quaternion)a_Other;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float a_R, float a_G, float a_B, float a_A)
		{
			r = a_R;
			g = a_G;
			b = a_B;
			a = a_A;
		}

		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
	}

	public static class Mathf
	{
		public static float Clamp(float a_Value, float a_Min, float a_Max)
		{
			return a_Value < a_Min ? a_Min : a_Value > a_Max ? a_Max : a_Value;
		}

		public static float Clamp01(float a_Value)
		{
			return Clamp(a_Value, 0f, 1f);
		}

		public static int CeilToInt(float a_Value)
		{
			return (int)Math.Ceiling(a_Value);
		}

		public static float Round(float a_Value)
		{
			return (float)Math.Round(a_Value);
		}
	}

	public static class Random
	{
		static readonly System.Random s_Random = new System.Random();

		/// A point inside the sphere of radius 1.
		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 lPoint;
				do
				{
					lPoint = new Vector3((float)s_Random.NextDouble() * 2f - 1f, (float)s_Random.NextDouble() * 2f - 1f, (float)s_Random.NextDouble() * 2f - 1f);
				}
				while (lPoint.magnitude > 1f);
				return lPoint;
			}
		}
	}
}
