namespace Hx.Geometry
{
	using System;

	/// <summary>
	/// A vector of 2 floats of the world geometry.
	/// </summary>
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public static readonly Vector2 Zero = new Vector2(0f, 0f);
		public static readonly Vector2 XAxis = new Vector2(1f, 0f);
		public static readonly Vector2 YAxis = new Vector2(0f, 1f);

		/// <summary>
		/// Tells whether two boxes (min and max corners) overlap or touch.
		/// </summary>
		public static bool BBoxTouch(Vector2 minA, Vector2 maxA, Vector2 minB, Vector2 maxB)
		{
			return minA.X <= maxB.X && minB.X <= maxA.X && minA.Y <= maxB.Y && minB.Y <= maxA.Y;
		}

		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}

		/// <summary>
		/// Both components set to the value.
		/// </summary>
		public Vector2(float value)
		{
			this.X = value;
			this.Y = value;
		}

		/// <summary>
		/// The vector with its components swapped.
		/// </summary>
		public Vector2 YX()
		{
			return new Vector2(this.Y, this.X);
		}

		public float Length
		{
			get
			{
				return (float)System.Math.Sqrt(Vector2.Dot(this, this));
			}
		}

		/// <summary>
		/// The vector of length 1 in the same direction; the null vector stays null.
		/// </summary>
		public Vector2 Normalized()
		{
			return Vector2.Normalize(this);
		}

		/// <summary>
		/// Makes this vector of length 1 in the same direction; a null vector becomes the replacement.
		/// </summary>
		public void NormalizeReplaceIfNull(Vector2 replacement)
		{
			float length = this.Length;
			this = (length > 0f) ? this / length : replacement;
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		public static Vector2 Min(Vector2 a, Vector2 b)
		{
			return new Vector2(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y));
		}

		public static Vector2 Max(Vector2 a, Vector2 b)
		{
			return new Vector2(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y));
		}

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return new Vector2(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
		}

		public static Vector2 Floor(Vector2 v)
		{
			return new Vector2((float)System.Math.Floor(v.X), (float)System.Math.Floor(v.Y));
		}

		/// <summary>
		/// 0 for each component below the edge's, 1 for the others.
		/// </summary>
		public static Vector2 Step(Vector2 edge, Vector2 v)
		{
			return new Vector2((v.X < edge.X) ? 0f : 1f, (v.Y < edge.Y) ? 0f : 1f);
		}

		public static Vector2 Normalize(Vector2 v)
		{
			float length = v.Length;
			return (length > 0f) ? v / length : v;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X + b.X, a.Y + b.Y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y);
		}

		public static Vector2 operator -(Vector2 v)
		{
			return new Vector2(-v.X, -v.Y);
		}

		public static Vector2 operator *(Vector2 v, float s)
		{
			return new Vector2(v.X * s, v.Y * s);
		}

		public static Vector2 operator *(float s, Vector2 v)
		{
			return new Vector2(v.X * s, v.Y * s);
		}

		public static Vector2 operator /(Vector2 v, float s)
		{
			return new Vector2(v.X / s, v.Y / s);
		}

		/// <summary>
		/// Component by component.
		/// </summary>
		public static Vector2 operator *(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X * b.X, a.Y * b.Y);
		}

		/// <summary>
		/// Component by component.
		/// </summary>
		public static Vector2 operator /(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X / b.X, a.Y / b.Y);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector2 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && this == (Vector2)obj;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(this.X, this.Y);
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1})", this.X, this.Y);
		}
	}
}
