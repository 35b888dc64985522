namespace Hx.Geometry
{
	using System;

	/// <summary>
	/// Three integers (an encoded position or size of a mesh's bounds).
	/// </summary>
	[Serializable]
	public struct Int3
	{
		public int X;
		public int Y;
		public int Z;

		public Int3(int x, int y, int z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}
	}
}
