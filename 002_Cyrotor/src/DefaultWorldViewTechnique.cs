using System;
using System.Collections;
using System.Collections.Generic;
using Hx.Geometry;

/// <summary>
/// The technique the game draws its world with: the world's geometry (its surface meshes and the
/// data to pick heights on them), cut into the same patches as the world controller, and the
/// graphic data its patch renderers share (prefabs, instanced meshes...).
/// </summary>
public class DefaultWorldViewTechnique : WorldViewTechnique
{
	public HxTechniqueGraphicData HxTechniqueGraphicData = new HxTechniqueGraphicData();

	private PatchData[] surfacePatchDatas = new PatchData[0];

	private int patchColumnCount;

	public WorldData WorldData { get; private set; }

	public WorldMeshes WorldMeshes { get; private set; }

	/// <summary>
	/// The surface of the patch at that row and column (meshes in the patch's own space and
	/// cliffs); null outside the patch grid.
	/// </summary>
	public PatchData GetSurfacePatchData(int rowIndex, int columnIndex)
	{
		if (rowIndex < 0 || columnIndex < 0 || columnIndex >= this.patchColumnCount)
		{
			return null;
		}
		int index = columnIndex + rowIndex * this.patchColumnCount;
		if (index >= this.surfacePatchDatas.Length)
		{
			return null;
		}
		return this.surfacePatchDatas[index];
	}

	/// <summary>
	/// Sets the world's geometry: the whole-world meshes and picking data, and the surface of each
	/// patch (row-major, as the world controller's patches).
	/// </summary>
	public void SetGeometry(WorldData worldData, WorldMeshes worldMeshes, PatchData[] surfacePatchDatas)
	{
		if (worldData == null)
		{
			throw new ArgumentNullException("worldData");
		}
		if (worldMeshes == null)
		{
			throw new ArgumentNullException("worldMeshes");
		}
		this.WorldData = worldData;
		this.WorldMeshes = worldMeshes;
		if (surfacePatchDatas != null)
		{
			for (int index = 0; index < surfacePatchDatas.Length && index < this.surfacePatchDatas.Length; index++)
			{
				if (surfacePatchDatas[index] != null)
				{
					this.surfacePatchDatas[index] = surfacePatchDatas[index];
				}
			}
		}
	}

	/// <summary>
	/// Gives every patch of the world controller its surface (empty until the geometry is set) and
	/// the world its geometry holders.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.patchColumnCount = (base.WorldController != null) ? base.WorldController.PatchColumnCount : 0;
		int patchRowCount = (base.WorldController != null) ? base.WorldController.PatchRowCount : 0;
		this.surfacePatchDatas = new PatchData[this.patchColumnCount * patchRowCount];
		for (int index = 0; index < this.surfacePatchDatas.Length; index++)
		{
			this.surfacePatchDatas[index] = new PatchData();
		}
		if (this.WorldData == null)
		{
			this.WorldData = new WorldData();
		}
		if (this.WorldMeshes == null)
		{
			this.WorldMeshes = new WorldMeshes();
		}
	}

	protected override void OnUnload()
	{
		base.OnUnload();
		this.surfacePatchDatas = new PatchData[0];
		this.patchColumnCount = 0;
		this.WorldData = null;
		this.WorldMeshes = null;
	}

	/// <summary>
	/// The surface of one patch: its meshes, cliffs and water points of interest (waterfalls,
	/// river mouths).
	/// </summary>
	public class PatchData
	{
		public List<Mesh> MeshList = new List<Mesh>();

		public List<WorldData.CliffData> CliffDatas = new List<WorldData.CliffData>();

		public List<WorldData.WaterPOIData> WaterPOIDatas = new List<WorldData.WaterPOIData>();
	}
}
