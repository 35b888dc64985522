/*
 * Holds two ints with vector-style addition, subtraction, negation and scaling, plus value
 * equality. The operators, both Equals methods and GetHashCode agree with one another, so an Int2
 * can serve as a dictionary or set key.
 */
namespace Hx.Geometry
{
	using System;

	/// <summary>
	/// A pair of integers (a grid position, a size, an offset and stride).
	/// </summary>
	[Serializable]
	public struct Int2 : IEquatable<Int2>
	{
		public int X;
		public int Y;

		public Int2(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}

		public static Int2 operator +(Int2 a, Int2 b)
		{
			return new Int2(a.X + b.X, a.Y + b.Y);
		}

		public static Int2 operator -(Int2 a, Int2 b)
		{
			return new Int2(a.X - b.X, a.Y - b.Y);
		}

		public static Int2 operator -(Int2 v)
		{
			return new Int2(-v.X, -v.Y);
		}

		public static Int2 operator *(Int2 v, int s)
		{
			// Scales both components by the same factor: (3, -2) * 4 gives (12, -8).
			return new Int2(v.X * s, v.Y * s);
		}

		public static bool operator ==(Int2 a, Int2 b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Int2 a, Int2 b)
		{
			return !(a == b);
		}

		public bool Equals(Int2 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Int2 && this == (Int2)obj;
		}

		public override int GetHashCode()
		{
			// HashCode.Combine seeds its hash per process, so the same value hashes differently
			// between runs, and the hash should not be stored or sent.
			return HashCode.Combine(this.X, this.Y);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", this.X, this.Y);
		}
	}
}
