/*
 * Holds three floats with the dot and cross products, component-wise min, max, floor and step,
 * linear interpolation and normalisation. MathHelper's ray tests and the bounds of Mesh are built
 * on these. Equality compares the floats exactly, with no tolerance.
 */
namespace Hx.Geometry
{
	using System;

	/// <summary>
	/// A vector of 3 floats of the world geometry.
	/// </summary>
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);
		/// <summary>
		/// The horizontal part (X, Z) of the vector.
		/// </summary>
		public Vector2 XZ()
		{
			// The Y component is dropped: (1, 5, 2) gives (1, 2).
			return new Vector2(this.X, this.Z);
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			// The cross product in component form: Cross((1, 0, 0), (0, 1, 0)) gives (0, 0, 1).
			// Swapping the arguments negates the result, and parallel vectors give the zero
			// vector.
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		public float Length
		{
			get
			{
				// The square root of the vector's dot product with itself: (3, 4, 0) has length 5.
				return (float)System.Math.Sqrt(Vector3.Dot(this, this));
			}
		}

		/// <summary>
		/// The vector's length.
		/// </summary>
		public float Magnitude()
		{
			return this.Length;
		}

		/// <summary>
		/// The vector of length 1 in the same direction; the null vector stays null.
		/// </summary>
		public Vector3 Normalized()
		{
			return Vector3.Normalize(this);
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static Vector3 Min(Vector3 a, Vector3 b)
		{
			return new Vector3(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y), System.Math.Min(a.Z, b.Z));
		}

		public static Vector3 Max(Vector3 a, Vector3 b)
		{
			return new Vector3(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y), System.Math.Max(a.Z, b.Z));
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			// t is not clamped: 0 gives a, 1 gives b, and values outside [0, 1] extrapolate along
			// the line through a and b.
			return new Vector3(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);
		}

		public static Vector3 Floor(Vector3 v)
		{
			return new Vector3((float)System.Math.Floor(v.X), (float)System.Math.Floor(v.Y), (float)System.Math.Floor(v.Z));
		}

		/// <summary>
		/// 0 for each component below the edge's, 1 for the others.
		/// </summary>
		public static Vector3 Step(Vector3 edge, Vector3 v)
		{
			return new Vector3((v.X < edge.X) ? 0f : 1f, (v.Y < edge.Y) ? 0f : 1f, (v.Z < edge.Z) ? 0f : 1f);
		}

		public static Vector3 Normalize(Vector3 v)
		{
			float length = v.Length;
			// A zero vector has no direction, so it comes back unchanged instead of being divided
			// by 0. For example, (0, 3, 4) becomes (0, 0.6, 0.8).
			return (length > 0f) ? v / length : v;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator -(Vector3 v)
		{
			return new Vector3(-v.X, -v.Y, -v.Z);
		}

		public static Vector3 operator *(Vector3 v, float s)
		{
			return new Vector3(v.X * s, v.Y * s, v.Z * s);
		}

		public static Vector3 operator *(float s, Vector3 v)
		{
			return new Vector3(v.X * s, v.Y * s, v.Z * s);
		}

		public static Vector3 operator /(Vector3 v, float s)
		{
			return new Vector3(v.X / s, v.Y / s, v.Z / s);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			// The floats are compared exactly, so a vector with a NaN component is unequal even to
			// itself.
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector3 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && this == (Vector3)obj;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(this.X, this.Y, this.Z);
		}

		public override string ToString()
		{
			// The invariant culture keeps the decimal separator a dot whatever the machine's
			// locale.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}, {2})", this.X, this.Y, this.Z);
		}
	}
}
