namespace Hx.Geometry
{
	/// <summary>
	/// Constants of the pointy-top hexagon of radius 1 that the world meshes are built on.
	/// </summary>
	public static class HexConstants
	{
		/// <summary>
		/// √3 / 2: the apothem of the hexagon of radius 1, half the distance between two columns.
		/// </summary>
		public const float kHalfSqrt3 = 0.8660254f;
	}
}
