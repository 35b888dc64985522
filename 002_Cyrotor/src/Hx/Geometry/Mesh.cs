namespace Hx.Geometry
{
	using System;

	/// <summary>
	/// A mesh of the world geometry: vertices (with optional normals, UVs and colours) and
	/// sub-meshes of triangle indices. Each sub-mesh is cut in sub-parts, each with its bounding
	/// box (SubPartBBox, min then max corner) and the first of its triangles
	/// (SubPartTriangleIndices, one more entry than sub-parts).
	/// </summary>
	[Serializable]
	public class Mesh
	{
		public Vector3[] Vertices;

		public Vector3[] Normals;

		public Vector2[] UVs;

		public Byte4[] Colors;

		public SubMesh[] SubMeshes = new SubMesh[0];

		/// <summary>One of the WorldMeshes.EncodingValues.MeshType values.</summary>
		public int MeshType;

		/// <summary>WorldMeshes.EncodingValues option masks (collidable, casts shadows...).</summary>
		public int OptionMasks;

		public Vector3 BBoxMin;

		public Vector3 BBoxMax;

		/// <summary>
		/// Sets the bounding box of the mesh from its vertices.
		/// </summary>
		public void RecalculateBounds()
		{
			if (this.Vertices == null || this.Vertices.Length == 0)
			{
				this.BBoxMin = Vector3.Zero;
				this.BBoxMax = Vector3.Zero;
				return;
			}

			Vector3 min = this.Vertices[0];
			Vector3 max = this.Vertices[0];
			for (int index = 1; index < this.Vertices.Length; index++)
			{
				min = Vector3.Min(min, this.Vertices[index]);
				max = Vector3.Max(max, this.Vertices[index]);
			}

			this.BBoxMin = min;
			this.BBoxMax = max;
		}

		[Serializable]
		public class SubMesh
		{
			/// <summary>Triangle list, three vertex indices a triangle.</summary>
			public int[] Indices = new int[0];

			/// <summary>One of the WorldMeshes.EncodingValues material types.</summary>
			public int MaterialType;

			/// <summary>WorldMeshes.EncodingValues pick masks (ground, water, hole...).</summary>
			public int PickMask;

			public Vector3[] SubPartBBox = new Vector3[0];

			/// <summary>For each sub-part, the index of its first triangle; the last entry ends the last sub-part.</summary>
			public int[] SubPartTriangleIndices = new int[0];
		}
	}
}
