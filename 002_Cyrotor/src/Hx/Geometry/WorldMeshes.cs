/*
 * Holds the world's list of meshes and the constants that encode them: mesh types and material
 * types are plain values, while option masks and pick masks are bit flags meant to be combined and
 * tested with &.
 */
namespace Hx.Geometry
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The meshes of the world (terrain, water, lines), and the values their encoding uses.
	/// </summary>
	[Serializable]
	public class WorldMeshes
	{
		/// <summary>
		/// WorldData's vertical picks index this list with SubPartData.MeshIndex.
		/// </summary>
		public List<Mesh> MeshList = new List<Mesh>();

		public static class EncodingValues
		{
			public const int MeshTypeTerrain = 0;
			public const int MeshTypeWater = 1;
			public const int MeshTypeRegionLine = 2;
			public const int MeshTypeLevelLine = 3;
			public const int MeshTypeRiverLine = 4;

			public const int NoTransitionPlannarMaterialType = 0;
			public const int NoTransitionCliffMaterialType = 1;
			public const int SimpleTransitionPlannarMaterialType = 2;
			public const int SimpleTransitionCliffMaterialType = 3;
			public const int TripleTransitionPlannarMaterialType = 4;
			public const int TripleTransitionCliffMaterialType = 5;
			public const int SeaMaterialType = 6;
			public const int HoleMaterialType = 7;
			public const int RegionLineMaterialType = 8;
			public const int LevelLineMaterialType = 9;
			public const int RiverLineMaterialType = 10;
			public const int RiverMaterialType = 11;
			public const int RiverBedMaterialType = 12;

			/// <summary>
			/// Bits of a mesh's OptionMasks; WorldData's picks skip any mesh without the collidable
			/// bit.
			/// </summary>
			public const int CollidableMeshOptionMask = 1;
			public const int CastShadowOptionMask = 2;
			public const int ColorContainTerrainIndexMeshOptionMask = 4;

			/// <summary>
			/// Bits of a sub-mesh's PickMask; a pick keeps a sub-mesh when its mask shares any bit
			/// with the requested one, so PickMaskAll (15) accepts any sub-mesh holding at least
			/// one of these four bits.
			/// </summary>
			public const int PickMaskGround = 1;
			public const int PickMaskWater = 2;
			public const int PickMaskHole = 4;
			public const int PickMaskRiverBed = 8;
			public const int PickMaskAll = PickMaskGround | PickMaskWater | PickMaskHole | PickMaskRiverBed;
		}
	}
}
