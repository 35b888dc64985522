/*
 * Holds four bytes that compare field by field, with a hash that packs all four into one int so
 * that equal values hash alike.
 */
namespace Hx.Geometry
{
	using System;

	/// <summary>
	/// Four bytes (a vertex colour, or indices encoded in a colour).
	/// </summary>
	[Serializable]
	public struct Byte4 : IEquatable<Byte4>
	{
		public byte X;
		public byte Y;
		public byte Z;
		public byte W;

		public Byte4(byte x, byte y, byte z, byte w)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}

		public static bool operator ==(Byte4 a, Byte4 b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		}

		public static bool operator !=(Byte4 a, Byte4 b)
		{
			return !(a == b);
		}

		public bool Equals(Byte4 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Byte4 && this == (Byte4)obj;
		}

		public override int GetHashCode()
		{
			// Each byte gets its own eight bits, with X highest: (1, 2, 3, 4) hashes to
			// 0x01020304, so two different values never share a hash.
			return (this.X << 24) | (this.Y << 16) | (this.Z << 8) | this.W;
		}
	}
}
