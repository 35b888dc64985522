/*
 * Holds four floats with the same component-wise operations as Vector3: dot, min, max, lerp,
 * floor, step and normalize. It also has exact value equality. Unlike Vector3, it has no cross
 * product and no instance Normalized.
 */
namespace Hx.Geometry
{
	using System;

	/// <summary>
	/// A vector of 4 floats of the world geometry.
	/// </summary>
	[Serializable]
	public struct Vector4 : IEquatable<Vector4>
	{
		public static readonly Vector4 Zero = new Vector4(0f, 0f, 0f, 0f);

		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}

		public float Length
		{
			get
			{
				// The Euclidean length over all four components: (1, 1, 1, 1) has length 2.
				return (float)System.Math.Sqrt(Vector4.Dot(this, this));
			}
		}

		public static float Dot(Vector4 a, Vector4 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
		}

		public static Vector4 Min(Vector4 a, Vector4 b)
		{
			// Min and Max choose per component, so the result may match neither argument: Min((1,
			// 4, 0, 0), (3, 2, 0, 0)) gives (1, 2, 0, 0).
			return new Vector4(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y), System.Math.Min(a.Z, b.Z), System.Math.Min(a.W, b.W));
		}

		public static Vector4 Max(Vector4 a, Vector4 b)
		{
			return new Vector4(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y), System.Math.Max(a.Z, b.Z), System.Math.Max(a.W, b.W));
		}

		public static Vector4 Lerp(Vector4 a, Vector4 b, float t)
		{
			return new Vector4(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t, a.W + (b.W - a.W) * t);
		}

		public static Vector4 Floor(Vector4 v)
		{
			// Floor rounds toward negative infinity: (1.5, -1.5, 2, -0.2) gives (1, -2, 2, -1).
			return new Vector4((float)System.Math.Floor(v.X), (float)System.Math.Floor(v.Y), (float)System.Math.Floor(v.Z), (float)System.Math.Floor(v.W));
		}

		/// <summary>
		/// 0 for each component below the edge's, 1 for the others.
		/// </summary>
		public static Vector4 Step(Vector4 edge, Vector4 v)
		{
			// A component equal to its edge counts on the 1 side: Step((1, 1, 1, 1), (0.5, 1, 2,
			// -3)) gives (0, 1, 1, 0).
			return new Vector4((v.X < edge.X) ? 0f : 1f, (v.Y < edge.Y) ? 0f : 1f, (v.Z < edge.Z) ? 0f : 1f, (v.W < edge.W) ? 0f : 1f);
		}

		public static Vector4 Normalize(Vector4 v)
		{
			float length = v.Length;
			// The zero vector is returned as it is, because dividing by a zero length would give
			// NaN components.
			return (length > 0f) ? v / length : v;
		}

		public static Vector4 operator +(Vector4 a, Vector4 b)
		{
			return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}

		public static Vector4 operator -(Vector4 a, Vector4 b)
		{
			return new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		}

		public static Vector4 operator -(Vector4 v)
		{
			return new Vector4(-v.X, -v.Y, -v.Z, -v.W);
		}

		public static Vector4 operator *(Vector4 v, float s)
		{
			return new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s);
		}

		public static Vector4 operator *(float s, Vector4 v)
		{
			return new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s);
		}

		public static Vector4 operator /(Vector4 v, float s)
		{
			return new Vector4(v.X / s, v.Y / s, v.Z / s, v.W / s);
		}

		public static bool operator ==(Vector4 a, Vector4 b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		}

		public static bool operator !=(Vector4 a, Vector4 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector4 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector4 && this == (Vector4)obj;
		}

		public override int GetHashCode()
		{
			// Equal vectors hash alike because the hash uses the same four fields that equality
			// does. The seed varies per process, so the hashes are not stable across runs.
			return HashCode.Combine(this.X, this.Y, this.Z, this.W);
		}

		public override string ToString()
		{
			// The invariant culture writes a dot as the decimal separator on any locale, so the
			// text is the same everywhere.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", this.X, this.Y, this.Z, this.W);
		}
	}
}
