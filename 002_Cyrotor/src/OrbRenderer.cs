/*
 * Turns orb events into counters that a renderer can compare. Load waits frame by frame for the
 * game and its orb service, subscribes to orb events, and sizes the per-patch array from the world
 * controller. It only does this when BindServices found orbs available, so BindServices must run
 * first. The class also writes whether the active player's empire has the orb-hunter trait into
 * the global shader float _OrbHunterTrait, and resets that float to 0 on unload and destroy.
 */
using System;
using System.Collections;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.WorldGenerator.Embedded;


/// <summary>
/// Marks map patches whose orbs changed by bumping per-patch counters, so a renderer can compare
/// stored values and redraw only what moved. Does nothing unless orbs are available when bound.
/// The vortex renderer's contract is the same, and is served with it.
/// </summary>
public class OrbRenderer : WorldViewTechniqueAncillary, IService, IOrbRendererService, IVortexRendererService
{
	public OrbRenderer()
	{
	}


	/// <summary>
	/// Increases by one on every orb change or collection, whatever its size.
	/// </summary>
	public int OverallModificationDate
	{
		get { return this.overallModificationDate; }
	}


	public bool OrbAvailable
	{
		get { return this.orbAvailable; }
	}


	/// <summary>
	/// Uses row-major indexing. Adding forceRefreshAllModificationDate lets one large change alter
	/// every patch's value at once. Example: with 4 patch columns, patch (1,2) reads entry 6. The
	/// array only exists after Load has run with orbs available.
	/// </summary>
	public int PerPatchModificationDate(int patchRowIndex, int patchColumnIndex)
	{
		Diagnostics.Assert(patchRowIndex >= 0);
		Diagnostics.Assert(patchColumnIndex >= 0);
		Diagnostics.Assert(patchRowIndex < this.patchRowCount);
		Diagnostics.Assert(patchColumnIndex < this.patchColumnCount);

		return this.perPatchModificationDate[patchRowIndex * this.patchColumnCount + patchColumnIndex] + forceRefreshAllModificationDate;
	}


	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);

		if (this.WorldViewTechnique == null)
		{
			throw new InvalidOperationException("Invalid null technique.");
		}

		this.worldController = this.WorldViewTechnique.WorldController;

		IDownloadableContentService downloadableContentService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
		// Fixed at bind time. Load reads this value to decide whether to do anything.
		this.orbAvailable = (downloadableContentService != null) && downloadableContentService.IsShared(DownloadableContent13.ReadOnlyName);

		serviceContainer.AddService<IOrbRendererService>(this);
		serviceContainer.AddService<IVortexRendererService>(this);
	}


	public override IEnumerator Load()
	{
		yield return base.Load();

		if (this.orbAvailable)
		{
			IGameService gameService;
			// Polls at the end of each frame, so Load does not finish until both the game and the
			// orb service exist.
			while (true)
			{
				gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
				if ((gameService != null) && (gameService.Game != null))
				{
					break;
				}

				yield return new WaitForEndOfFrame();
			}

			while (true)
			{
				this.orbService = gameService.Game.Services.GetService<IOrbService>();
				if (this.orbService != null)
				{
					this.orbService.OrbChange += OrbService_OrbChange;
					this.orbService.OrbsCollected += OrbService_OrbsCollected;
					break;
				}

				yield return new WaitForEndOfFrame();
			}

			// These patch sizes are what InvalidatePatchFromWorldPosition divides by.
			this.patchRowCount = this.worldController.PatchRowCount;
			this.patchColumnCount = this.worldController.PatchColumnCount;
			this.hexaRowPerPatch = this.worldController.HexaRowPerPatch;
			this.hexaColumnPerPatch = this.worldController.HexaColumnPerPatch;

			this.perPatchModificationDate = new int[this.patchRowCount * this.patchColumnCount];

			IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			playerControllerRepository.ActivePlayerControllerChange += this.PlayerControllerRepository_ActivePlayerControllerChange;
			// Sets the shader value for the player already active. Later switches arrive through
			// the event subscribed just above.
			if (playerControllerRepository.ActivePlayerController != null)
			{
				this.ExportOrbHunterTraitToGlobalShader(playerControllerRepository.ActivePlayerController.Empire as Empire);
			}

			this.loaded = true;
		}
	}


	public override void Unload()
	{
		this.loaded = false;

		if (this.orbService != null)
		{
			this.orbService.OrbChange -= this.OrbService_OrbChange;
			this.orbService.OrbsCollected -= this.OrbService_OrbsCollected;
			this.orbService = null;
		}

		// Runs even when orbs were never available, so it tolerates a game service or game that
		// no longer exists at unload time.
		IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		if ((gameService != null) && (gameService.Game != null))
		{
			IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			playerControllerRepository.ActivePlayerControllerChange -= this.PlayerControllerRepository_ActivePlayerControllerChange;
		}
		this.ExportOrbHunterTraitToGlobalShader(0.0f);

		base.Unload();
	}


	protected virtual void OnDestroy()
	{
		this.ExportOrbHunterTraitToGlobalShader(0.0f);
	}


	private void InvalidatePatchFromWorldPosition(WorldPosition worldPosition)
	{
		// Example: with 8 hexa rows and 10 hexa columns per patch and 5 patch columns, row 17 and
		// column 23 fall in patch (2,2), which is entry 12.
		int patchRowIndex = worldPosition.Row / this.hexaRowPerPatch;
		int patchColumnIndex = worldPosition.Column / this.hexaColumnPerPatch;
		int index = patchRowIndex * this.patchColumnCount + patchColumnIndex;
		this.perPatchModificationDate[index]++;
	}


	private void OrbService_OrbChange(object sender, OrbChangeEventArgs e)
	{
		// A change spanning more than 10 positions bumps the shared term instead, so all patches
		// change together. Example: 11 positions give one global bump, while 10 positions give 10
		// patch bumps.
		if (e.WorldPositions.Length > 10)
		{
			this.forceRefreshAllModificationDate++;
		}
		else
		{
			for (int index = 0; index < e.WorldPositions.Length; index++)
			{
				this.InvalidatePatchFromWorldPosition(e.WorldPositions[index]);
			}
		}

		this.overallModificationDate++;
	}


	/// <summary>
	/// A null empire exports 0.
	/// </summary>
	private void ExportOrbHunterTraitToGlobalShader(Empire empire)
	{
		bool hasOrbHunterTrait = false;
		if (empire != null)
		{
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
			hasOrbHunterTrait = departmentOfForeignAffairs.CanSeeOrbWithOrbHunterTrait;
		}

		this.ExportOrbHunterTraitToGlobalShader(hasOrbHunterTrait ? 1.0f : 0.0f);
	}


	private void ExportOrbHunterTraitToGlobalShader(float value)
	{
		Shader.SetGlobalFloat("_OrbHunterTrait", value);
	}


	private void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		this.ExportOrbHunterTraitToGlobalShader(e.ActivePlayerController.Empire as Empire);
	}


	private void OrbService_OrbsCollected(object sender, OrbsCollectedEventArgs e)
	{
		// Don't need a full refresh for this, simply refresh at this location.
		this.InvalidatePatchFromWorldPosition(e.WorldPosition);
		this.overallModificationDate++;
	}


	// Fields
	private bool loaded;
	private WorldController worldController;
	private IOrbService orbService;
	private int overallModificationDate;
	private int forceRefreshAllModificationDate;
	/// <summary>
	/// Null until Load runs with orbs available.
	/// </summary>
	private int[] perPatchModificationDate;
	private int patchRowCount;
	private int patchColumnCount;
	private int hexaRowPerPatch;
	private int hexaColumnPerPatch;
	private bool orbAvailable;
}
