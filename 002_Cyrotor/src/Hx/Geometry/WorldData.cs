namespace Hx.Geometry
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The data of the world geometry beside its meshes: generation settings, cliff vectors, and a
	/// grid over the ground (SubPartCountWidth x SubPartCountHeight cells of PosToSubPartCellSize
	/// from PosToSubPartBBoxMin) listing the mesh sub-parts over each cell, that vertical picks use.
	/// </summary>
	[Serializable]
	public class WorldData
	{
		public GenerationData GenerationDatas = new GenerationData();

		public Vector3[] CliffVectors = new Vector3[0];

		public int SubPartCountWidth;

		public int SubPartCountHeight;

		public Vector2 PosToSubPartBBoxMin;

		public Vector2 PosToSubPartCellSize = new Vector2(1f, 1f);

		/// <summary>For each cell, the first of its entries in PosToSubPartDatas; one more entry than cells.</summary>
		public uint[] PosToSubPartDataIndex = new uint[0];

		public SubPartData[] PosToSubPartDatas = new SubPartData[0];

		public bool VerticalPick(WorldMeshes worldMeshes, Vector2 position, ref float height)
		{
			int outPickMask = 0;
			return this.VerticalPick(worldMeshes, position, WorldMeshes.EncodingValues.PickMaskAll, false, ref height, ref outPickMask);
		}

		/// <summary>
		/// Casts a vertical ray at the position on the collidable meshes whose sub-mesh pick mask
		/// meets pickMask; gives the height of the highest hit (or of the first one found, with
		/// firstHit) and the pick mask of the sub-mesh hit. False if nothing is hit.
		/// </summary>
		public bool VerticalPick(WorldMeshes worldMeshes, Vector2 position, int pickMask, bool firstHit, ref float height, ref int outPickMask)
		{
			if (worldMeshes == null)
			{
				return false;
			}

			bool found = false;
			float best = float.NegativeInfinity;
			int bestMask = 0;
			foreach (SubPartData subPart in this.GetSubParts(worldMeshes, position))
			{
				Mesh mesh = worldMeshes.MeshList[(int)subPart.MeshIndex];
				Mesh.SubMesh subMesh = mesh.SubMeshes[(int)subPart.SubMeshIndex];
				float hit;
				if ((subMesh.PickMask & pickMask) != 0 && WorldData.PickSubPart(mesh, subMesh, (int)subPart.SubMeshPartIndex, position, out hit) && hit > best)
				{
					best = hit;
					bestMask = subMesh.PickMask;
					found = true;
					if (firstHit)
					{
						break;
					}
				}
			}

			if (found)
			{
				height = best;
				outPickMask = bestMask;
			}

			return found;
		}

		/// <summary>
		/// The highest pick at the position and at six points around it, radius away.
		/// </summary>
		public bool VerticalPickWithRadius(WorldMeshes worldMeshes, Vector2 position, int pickMask, float radius, ref float height)
		{
			bool found = false;
			float best = float.NegativeInfinity;
			for (int index = -1; index < 6; index++)
			{
				Vector2 point = position;
				if (index >= 0)
				{
					double angle = index * Math.PI / 3.0;
					point = position + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
				}

				float hit = 0f;
				int mask = 0;
				if (this.VerticalPick(worldMeshes, point, pickMask, false, ref hit, ref mask) && hit > best)
				{
					best = hit;
					found = true;
				}
			}

			if (found)
			{
				height = best;
			}

			return found;
		}

		private static bool PickSubPart(Mesh mesh, Mesh.SubMesh subMesh, int part, Vector2 position, out float height)
		{
			height = 0f;
			if ((mesh.OptionMasks & WorldMeshes.EncodingValues.CollidableMeshOptionMask) == 0 || mesh.Vertices == null)
			{
				return false;
			}

			int first = 0;
			int last = subMesh.Indices.Length / 3;
			if (subMesh.SubPartTriangleIndices.Length > part + 1)
			{
				first = subMesh.SubPartTriangleIndices[part];
				last = subMesh.SubPartTriangleIndices[part + 1];
			}

			Vector3 start = new Vector3(position.X, mesh.BBoxMax.Y + 1f, position.Y);
			Vector3 down = new Vector3(0f, -1f, 0f);
			bool found = false;
			for (int triangle = first; triangle < last; triangle++)
			{
				Vector3 uv = Vector3.Zero;
				float t = 0f;
				Vector3 v0 = mesh.Vertices[subMesh.Indices[triangle * 3]];
				Vector3 v1 = mesh.Vertices[subMesh.Indices[(triangle * 3) + 1]];
				Vector3 v2 = mesh.Vertices[subMesh.Indices[(triangle * 3) + 2]];
				if (MathHelper.IntersectTriangle(start, down, v0, v1, v2, ref uv, ref t))
				{
					float y = start.Y - t;
					if (!found || y > height)
					{
						height = y;
						found = true;
					}
				}
			}

			return found;
		}

		// The sub-parts listed over the cell of the position, or every sub-part of every mesh
		// when there is no grid.
		private IEnumerable<SubPartData> GetSubParts(WorldMeshes worldMeshes, Vector2 position)
		{
			if (this.SubPartCountWidth > 0 && this.SubPartCountHeight > 0 && this.PosToSubPartDataIndex.Length > this.SubPartCountWidth * this.SubPartCountHeight)
			{
				int x = (int)Math.Floor((position.X - this.PosToSubPartBBoxMin.X) / this.PosToSubPartCellSize.X);
				int y = (int)Math.Floor((position.Y - this.PosToSubPartBBoxMin.Y) / this.PosToSubPartCellSize.Y);
				if (x < 0 || y < 0 || x >= this.SubPartCountWidth || y >= this.SubPartCountHeight)
				{
					yield break;
				}

				int cell = x + (y * this.SubPartCountWidth);
				for (uint index = this.PosToSubPartDataIndex[cell]; index < this.PosToSubPartDataIndex[cell + 1]; index++)
				{
					yield return this.PosToSubPartDatas[index];
				}

				yield break;
			}

			for (int meshIndex = 0; meshIndex < worldMeshes.MeshList.Count; meshIndex++)
			{
				Mesh mesh = worldMeshes.MeshList[meshIndex];
				for (int subMeshIndex = 0; subMeshIndex < mesh.SubMeshes.Length; subMeshIndex++)
				{
					int parts = Math.Max(1, mesh.SubMeshes[subMeshIndex].SubPartTriangleIndices.Length - 1);
					for (int part = 0; part < parts; part++)
					{
						yield return new SubPartData { MeshIndex = (uint)meshIndex, SubMeshIndex = (uint)subMeshIndex, SubMeshPartIndex = (uint)part };
					}
				}
			}
		}

		[Serializable]
		public class GenerationData
		{
			/// <summary>The height of one elevation level of the world.</summary>
			public float HeightPerLevel = 1f;
		}

		/// <summary>
		/// One sub-part of a sub-mesh of a mesh of the world.
		/// </summary>
		[Serializable]
		public class SubPartData
		{
			public uint MeshIndex;

			public uint SubMeshIndex;

			public uint SubMeshPartIndex;
		}

		/// <summary>
		/// A run of cliff edges: CliffCount vectors from CliffVectorIndex in CliffVectors.
		/// </summary>
		[Serializable]
		public class CliffData
		{
			public int CliffVectorIndex;

			public int CliffCount;

			public float Height;

			public byte TerrainTypeId;
		}

		/// <summary>
		/// A water (or lava) effect placed by the world geometry on the tile (Row, Column): a
		/// waterfall's top or bottom, or a river's end in a water tile, at Position, facing Direction,
		/// Size.X wide. WaterPOIType is one of the WaterPOI* values below; 5 to 8 are lava effects.
		/// </summary>
		[Serializable]
		public class WaterPOIData
		{
			public const int WaterPOIWaterFallTop = 1;

			public const int WaterPOIWaterFallBottom = 2;

			public const int WaterPOIWaterFallBottomInWaterTile = 3;

			public const int WaterPOIWaterRiverEndInWaterTile = 4;

			public int Row;

			public int Column;

			public Vector3 Position;

			public Vector3 Direction;

			public Vector3 Size;

			public byte WaterPOIType;
		}
	}
}
