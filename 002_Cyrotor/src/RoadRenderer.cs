/*
 * Keeps a per-patch index of which roads cross each patch of the world grid, kept current by the
 * cadaster service's road events. Load sizes the patch table from the world controller, subscribes
 * to RoadRegistered, RoadUnregistered and RoadModified, and then adds every road already
 * registered. Each change bumps a global Revision and the Revision of each affected PatchInfo. A
 * small pool hands out and takes back scratch int arrays sized to one patch plus a one-cell
 * border.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoadRenderer : WorldViewTechniqueAncillary, IService
{
	
	/// <summary>
	/// One entry per patch in row-major order (index = col + row * patchColumnCount); null until
	/// Load and after Unload.
	/// </summary>
	public RoadRenderer.PatchInfo[] PatchInfos;

	/// <summary>
	/// Incremented on every add, remove or modify; exposed through Revision.
	/// </summary>
	private int revision;

	private WorldController worldController;

	private ICadasterService cadasterService;

	private int patchColumnCount;

	private int patchRowCount;

	private bool ready;

	/// <summary>
	/// Stack of reusable scratch arrays; GetOrCreatePatchWorkingArray pops the last one and
	/// ReleasePatchWorkingArray pushes onto the end.
	/// </summary>
	private List<int[]> patchWorkingArrays;

	public int Revision
	{
		get
		{
			return this.revision;
		}
	}

	public bool Ready
	{
		get
		{
			return this.ready;
		}
	}

	public int PatchIndex(int row, int col)
	{
		Diagnostics.Assert(this.ready);
		Diagnostics.Assert(row >= 0);
		Diagnostics.Assert(col >= 0);
		Diagnostics.Assert(row < this.patchRowCount);
		Diagnostics.Assert(col < this.patchColumnCount);
		// Row-major: with 12 patch columns, row 2, column 5 gives 5 + 2 * 12 = 29.
		return col + row * this.patchColumnCount;
	}

	/// <summary>
	/// Allocates a new array only when the pool is empty. The size adds 2 to each dimension: with 8
	/// x 8 cells per patch that is 10 * 10 = 100 ints.
	/// </summary>
	public int[] GetOrCreatePatchWorkingArray()
	{
		Diagnostics.Assert(this.ready);
		if (this.patchWorkingArrays.Count == 0)
		{
			return new int[(this.worldController.HexaColumnPerPatch + 2) * (this.worldController.HexaRowPerPatch + 2)];
		}
		int[] result = this.patchWorkingArrays[this.patchWorkingArrays.Count - 1];
		this.patchWorkingArrays.RemoveAt(this.patchWorkingArrays.Count - 1);
		return result;
	}

	public void ReleasePatchWorkingArray(int[] array)
	{
		Diagnostics.Assert(this.ready);
		// Only arrays of the exact patch-plus-border size may go back into the pool.
		Diagnostics.Assert(array.Length == (this.worldController.HexaColumnPerPatch + 2) * (this.worldController.HexaRowPerPatch + 2));
		this.patchWorkingArrays.Add(array);
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		if (this.WorldViewTechnique == null)
		{
			throw new InvalidOperationException("Invalid null technique.");
		}
		serviceContainer.AddService<RoadRenderer>(this);
		// Requires a game that offers an ICadasterService; Load subscribes to its events.
		this.worldController = this.WorldViewTechnique.WorldController;
		Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Game game = gameService.Game as Game;
		this.cadasterService = game.GetService<ICadasterService>();
		Diagnostics.Assert(this.cadasterService != null);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		Diagnostics.Log("RoadRenderer.Load start");
		this.cadasterService.RoadRegistered += this.CadasterService_RoadRegistered;
		this.cadasterService.RoadUnregistered += this.CadasterService_RoadUnregistered;
		this.cadasterService.RoadModified += this.CadasterService_RoadModified;
		this.patchColumnCount = this.worldController.PatchColumnCount;
		this.patchRowCount = this.worldController.PatchRowCount;
		this.PatchInfos = new RoadRenderer.PatchInfo[this.patchColumnCount * this.patchRowCount];
		this.patchWorkingArrays = new List<int[]>();
		// PatchInfo is a struct, but an array element is a variable, so Load runs on the stored
		// element and its Roads list stays in the array.
		for (int i = 0; i < this.PatchInfos.Length; i++)
		{
			this.PatchInfos[i].Load();
		}
		// Set before the initial fill because AddRoad goes through PatchIndex, which asserts
		// ready.
		this.ready = true;
		// The cadaster is indexed by ushort; empty slots are null and skipped.
		for (int j = 0; j < this.cadasterService.Count; j++)
		{
			if (this.cadasterService[(ushort)j] != null)
			{
				this.AddRoad(this.cadasterService[(ushort)j]);
			}
		}
		Diagnostics.Log("RoadRenderer.Load end");
	}

	public override void Unload()
	{
		base.Unload();
		this.cadasterService.RoadRegistered -= this.CadasterService_RoadRegistered;
		this.cadasterService.RoadUnregistered -= this.CadasterService_RoadUnregistered;
		this.cadasterService.RoadModified -= this.CadasterService_RoadModified;
		if (this.patchWorkingArrays != null)
		{
			this.patchWorkingArrays.Clear();
			this.patchWorkingArrays = null;
		}
		if (this.PatchInfos != null)
		{
			for (int i = 0; i < this.PatchInfos.Length; i++)
			{
				this.PatchInfos[i].Unload();
			}
			this.PatchInfos = null;
		}
		// -1 marks the patch grid as unsized until the next Load.
		this.patchColumnCount = -1;
		this.patchRowCount = -1;
		this.worldController = null;
		this.PatchInfos = null;
	}

	/// <summary>
	/// Maps each road position to its patch by integer division: column 19, row 5 with 8 x 8 cells
	/// per patch is patch column 2, row 0. Consecutive positions in the same patch are skipped, and
	/// IndexOf stops a road that re-enters a patch from being listed twice.
	/// </summary>
	private void AddRoad(Road road)
	{
		this.revision++;
		int hexaColumnPerPatch = this.worldController.HexaColumnPerPatch;
		int hexaRowPerPatch = this.worldController.HexaRowPerPatch;
		int previousPatchIndex = -1;
		for (int i = 0; i < road.WorldPositions.Length; i++)
		{
			int col = road.WorldPositions[i].Column / hexaColumnPerPatch;
			int row = road.WorldPositions[i].Row / hexaRowPerPatch;
			int patchIndex = this.PatchIndex(row, col);
			if (previousPatchIndex != patchIndex)
			{
				int roadIndex = this.PatchInfos[patchIndex].Roads.IndexOf(road);
				if (roadIndex < 0)
				{
					this.PatchInfos[patchIndex].Roads.Add(road);
					this.PatchInfos[patchIndex].Revision++;
				}
				previousPatchIndex = patchIndex;
			}
		}
	}

	private void RemoveRoad(Road road)
	{
		this.revision++;
		int hexaColumnPerPatch = this.worldController.HexaColumnPerPatch;
		int hexaRowPerPatch = this.worldController.HexaRowPerPatch;
		int previousPatchIndex = -1;
		for (int i = 0; i < road.WorldPositions.Length; i++)
		{
			int column = road.WorldPositions[i].Column / hexaColumnPerPatch;
			int row = road.WorldPositions[i].Row / hexaRowPerPatch;
			// Same patch arithmetic as AddRoad, written out without PatchIndex and its range
			// asserts.
			int patchIndex = column + row * this.patchColumnCount;
			if (previousPatchIndex != patchIndex)
			{
				int roadIndex = this.PatchInfos[patchIndex].Roads.IndexOf(road);
				if (roadIndex >= 0)
				{
					// Swap-remove: the last road moves into the freed slot, so removal is cheap
					// but the patch's road order changes.
					this.PatchInfos[patchIndex].Roads[roadIndex] = this.PatchInfos[patchIndex].Roads[this.PatchInfos[patchIndex].Roads.Count - 1];
					this.PatchInfos[patchIndex].Roads.RemoveAt(this.PatchInfos[patchIndex].Roads.Count - 1);
					this.PatchInfos[patchIndex].Revision++;
				}
				previousPatchIndex = patchIndex;
			}
		}
	}

	/// <summary>
	/// Bumps the revision of each patch on the road's current path that already lists the road; it
	/// adds or removes no list entries.
	/// </summary>
	private void ModifiedRoad(Road road)
	{
		this.revision++;
		int hexaColumnPerPatch = this.worldController.HexaColumnPerPatch;
		int hexaRowPerPatch = this.worldController.HexaRowPerPatch;
		int previousPatchIndex = -1;
		for (int i = 0; i < road.WorldPositions.Length; i++)
		{
			int col = road.WorldPositions[i].Column / hexaColumnPerPatch;
			int row = road.WorldPositions[i].Row / hexaRowPerPatch;
			int patchIndex = this.PatchIndex(row, col);
			if (previousPatchIndex != patchIndex)
			{
				int roadIndex = this.PatchInfos[patchIndex].Roads.IndexOf(road);
				if (roadIndex >= 0)
				{
					this.PatchInfos[patchIndex].Revision++;
				}
				previousPatchIndex = patchIndex;
			}
		}
	}

	private void CadasterService_RoadRegistered(object sender, RoadEventArgs e)
	{
		if (e.Road != null)
		{
			this.AddRoad(e.Road);
		}
	}

	private void CadasterService_RoadModified(object sender, RoadEventArgs e)
	{
		if (e.Road != null)
		{
			this.ModifiedRoad(e.Road);
		}
	}

	private void CadasterService_RoadUnregistered(object sender, RoadEventArgs e)
	{
		if (e.Road != null)
		{
			this.RemoveRoad(e.Road);
		}
	}

	/// <summary>
	/// Mutable struct; change it through the PatchInfos array element, since a local copy would not
	/// change the stored entry.
	/// </summary>
	public struct PatchInfo
	{

		public List<Road> Roads;


		public int Revision;

		public void Load()
		{
			this.Roads = new List<Road>();
			this.Revision = 0;
		}

		public void Unload()
		{
			this.Roads.Clear();
			this.Roads = null;
		}
	}
}
