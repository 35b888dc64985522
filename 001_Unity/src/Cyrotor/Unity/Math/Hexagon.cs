namespace Cyrotor.Unity.Math
{
	using UnityEngine;

	/// <summary>
	/// Measures of the pointy-top hexagon that the world's tiles are made of. Tiles lie in rows
	/// whose odd members are shifted half a tile to the right; columns are one Width apart and rows
	/// one Side apart, so that the rows interlock.
	/// </summary>
	public class Hexagon
	{
		/// <summary>
		/// The hexagon of radius 1, the size of one tile of the world.
		/// </summary>
		public static readonly Hexagon One = new Hexagon(1f);

		/// <summary>
		/// Builds the pointy-top hexagon whose corners lie radius away from its centre.
		/// </summary>
		public Hexagon(float radius)
		{
			this.Radius = radius;
			this.Apothem = radius * Mathf.Sqrt(3f) * 0.5f;
			this.Width = 2f * this.Apothem;
			this.Side = 1.5f * radius;
		}

		/// <summary>
		/// Distance from the centre to the middle of an edge: half the distance between two
		/// columns.
		/// </summary>
		public float Apothem { get; private set; }

		/// <summary>
		/// Distance from the centre to a corner.
		/// </summary>
		public float Radius { get; private set; }

		/// <summary>
		/// Height that one row of interlocking hexagons takes: an edge and one of the two tips, one
		/// and a half radius.
		/// </summary>
		public float Side { get; private set; }

		/// <summary>
		/// Flat-to-flat width: the distance between two columns.
		/// </summary>
		public float Width { get; private set; }

		/// <summary>
		/// Centre of the tile at (row, column) on the plane of the world, in Hexagon.One units, with
		/// the corner of tile (0, 0) at the origin. x grows with the column and y with the row.
		/// </summary>
		public static Vector2 GetGeometryPosition(int row, int column)
		{
			Hexagon hexagon = Hexagon.One;
			Vector2 position = new Vector2(column * hexagon.Width + hexagon.Apothem, row * hexagon.Side + hexagon.Radius);
			if (row % 2 != 0)
			{
				position.x += hexagon.Apothem;
			}

			return position;
		}
	}
}
