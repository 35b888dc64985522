/*
 * Lets the player choose a hex for an army to place a terraform device on, and previews the
 * result. Activation takes the army from the base class and the action from the parameters. It
 * then builds a preview path, subscribes to army and highlight events, and clones a ghost object
 * for the device. Each highlight change checks the hex with the terraform device service, sets the
 * mouse cursor key, rebuilds the path, tints and moves the ghost, and draws the hexes in device
 * range that have a terraform mapping. A left click posts either a go-to-and-terraform order or an
 * immediate placement order, then leaves the cursor. Services arrive through GameChange and
 * WorldViewTechniqueChange, so both must have run before activation.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ArmyActionTerraformWorldPlacementCursor : ArmyActionWorldCursor, IWorldPlacementCursorWithCaption
{
	/// <summary>
	/// Mouse cursor key switched on or off on each highlight change, according to whether the
	/// highlighted hex accepts the device.
	/// </summary>
	protected static readonly StaticString ValidPlacementMouseCursorKey = "ValidPlacementPosition";

	protected WorldArea worldArea;

	private ITerraformDeviceService terraformDeviceService;

	private IWorldPositionSimulationEvaluatorService worldPositionSimulationEvaluatorService;

	private List<short> regionsToRefresh;

	string IWorldPlacementCursorWithCaption.CaptionText
	{
		get
		{
			return "%ArmyVolcanoformCursorCaption";
		}
	}

	/// <summary>
	/// Filled on activation from the ArmyAction_Terraform. It selects the ghost prefab, gives the
	/// overlay range and goes into both kinds of order.
	/// </summary>
	protected StaticString TerraformDeviceDefinitionName
	{
		get;
		set;
	}

	/// <summary>
	/// Ghost of the device. It is created only when none exists and stays hidden until a
	/// highlighted hex is explored by the active empire. It is destroyed on deactivation or when
	/// the game goes away.
	/// </summary>
	public GameObject VolcanoformCursor
	{
		get;
		private set;
	}

	[Cyrotor.Unity.Framework.Ancillary]
	protected IGameEntityRepositoryService GameEntityRepositoryService
	{
		get;
		private set;
	}

	[Cyrotor.Unity.Framework.Ancillary]
	protected IPathfindingService PathfindingService
	{
		get;
		private set;
	}

	[Cyrotor.Unity.Framework.Ancillary]
	protected IPathRendererService PathRendererService
	{
		get;
		private set;
	}

	[Cyrotor.Unity.Framework.Ancillary]
	protected IPlayerControllerRepositoryService PlayerControllerRepositoryService
	{
		get;
		private set;
	}

	[Cyrotor.Unity.Framework.Ancillary]
	protected IResourceRendererService ResourceRendererService
	{
		get;
		private set;
	}

	[Cyrotor.Unity.Framework.Ancillary]
	protected IWorldPositionningService WorldPositionningService
	{
		get;
		private set;
	}

	[Cyrotor.Unity.Framework.Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService
	{
		get;
		private set;
	}

	/// <summary>
	/// Target of the latest pathfinding request. It is set to WorldPosition.Invalid once a click
	/// has been handled.
	/// </summary>
	protected WorldPosition LastHighlightedWorldPosition
	{
		get;
		set;
	}

	protected DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get;
		set;
	}

	/// <summary>
	/// Preview path from the army to the highlighted hex, rebuilt on each highlight and army move.
	/// It must be non-null for GeneratePath and InvalidPath to work.
	/// </summary>
	protected WorldPath TemporaryWorldPath
	{
		get;
		set;
	}

	/// <summary>
	/// Copy of the army's own path, kept so the path renderer can draw it and later remove it.
	/// </summary>
	protected WorldPath WorldPath
	{
		get;
		set;
	}

	public ArmyActionTerraformWorldPlacementCursor()
	{
		this.IsAbleToBackOnLeftClick = false;
		base.AllowSelection = false;
		base.IsStatic = true;
		// NameToLayer gives a layer index n, and 1 << n turns it into a one-bit mask. For example,
		// index 9 gives 512, so only the placement layer is hit.
		base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(WorldPlacementCursor.LayerName);
		this.regionsToRefresh = new List<short>();
	}

	protected override void OnCursorActivate(params object[] parameters)
	{
		// The base call must come first: it fills Army, which every step below uses.
		base.OnCursorActivate(parameters);
		if (parameters != null)
		{
			// Takes the first parameter that is an ArmyAction or a subclass of it, because the
			// check uses `is`.
			this.ArmyAction = (parameters.FirstOrDefault((object iterator) => iterator is ArmyAction) as ArmyAction);
		}
		if (this.ArmyAction == null)
		{
			this.Back();
			return;
		}
		// The preview path must exist before GeneratePath builds into it.
		this.TemporaryWorldPath = new WorldPath();
		this.GeneratePath();
		this.Army.WorldPathChange += new EventHandler<ArmyWorldPathChangeEventArgs>(this.Army_WorldPathChange);
		this.Army.WorldPositionChange += new EventHandler<ArmyWorldPositionChangeEventArgs>(this.Army_WorldPositionChange);
		WorldCursor.HighlightedWorldPositionChange += new EventHandler<HighlightedWorldPositionChangeEventArgs>(this.WorldCursor_HighlightedWorldPositionChange);
		if (this.VolcanoformCursor == null)
		{
			ArmyAction_Terraform armyAction_Terraform = this.ArmyAction as ArmyAction_Terraform;
			Diagnostics.Assert(armyAction_Terraform != null);
			this.TerraformDeviceDefinitionName = armyAction_Terraform.GetTerraformDeviceDefinitionName();
			if (string.IsNullOrEmpty(this.TerraformDeviceDefinitionName))
			{
				Diagnostics.LogError("Terraform device definition name is empty");
			}
			else
			{
				// These three keys choose which ghost the mapping service builds for this cursor
				// class and device definition.
				InterpreterContext interpreterContext = new InterpreterContext(null);
				interpreterContext.Register("PlacementCursorClass", base.GetType().ToString());
				interpreterContext.Register("Type", "TerraformDevice");
				interpreterContext.Register("TerraformDeviceDefinitionName", this.TerraformDeviceDefinitionName);
				GameObject gameObject = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor.Ghost", interpreterContext);
				if (gameObject != null)
				{
					// The cursor keeps a clone and destroys the service's object, so the clone is
					// the only copy it owns and later destroys.
					this.VolcanoformCursor = UnityEngine.Object.Instantiate<GameObject>(gameObject);
					if (this.VolcanoformCursor != null)
					{
						// Starts hidden; the highlight handler decides when to show it.
						this.VolcanoformCursor.SetActive(false);
					}
					UnityEngine.Object.Destroy(gameObject);
				}
			}
		}
	}

	protected override void OnCursorDeactivate()
	{
		// Stops highlight updates first, so nothing touches the ghost or the paths while they are
		// being torn down.
		WorldCursor.HighlightedWorldPositionChange -= new EventHandler<HighlightedWorldPositionChangeEventArgs>(this.WorldCursor_HighlightedWorldPositionChange);
		if (this.VolcanoformCursor != null)
		{
			UnityEngine.Object.DestroyImmediate(this.VolcanoformCursor);
			this.VolcanoformCursor = null;
		}
		if (this.PathRendererService != null)
		{
			if (this.TemporaryWorldPath != null)
			{
				this.PathRendererService.RemovePath(this.TemporaryWorldPath);
				this.TemporaryWorldPath = null;
			}
			if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
			}
		}
		// Army events are removed before the base call, because the base sets Army to null.
		if (this.Army != null)
		{
			this.Army.WorldPathChange -= new EventHandler<ArmyWorldPathChangeEventArgs>(this.Army_WorldPathChange);
			this.Army.WorldPositionChange -= new EventHandler<ArmyWorldPositionChangeEventArgs>(this.Army_WorldPositionChange);
		}
		base.OnCursorDeactivate();
	}

	protected override void OnCursorClick(Cyrotor.Unity.View.MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		// Only the left button does anything. A click on the army's own hex places the device at
		// once. A click elsewhere goes through only when the preview path ends at the highlighted
		// hex. Example: army at (3,4), highlight at (5,4), path destination (5,4): the order is
		// posted. If pathfinding failed and the path was cleared, the destinations differ and the
		// click is ignored.
		switch (mouseButton)
		{
		case Cyrotor.Unity.View.MouseButton.Left:
		{
			if (this.TemporaryWorldPath != null && this.Army.WorldPosition != WorldCursor.HighlightedWorldPosition)
			{
				if (this.TemporaryWorldPath.Destination != WorldCursor.HighlightedWorldPosition)
				{
					break;
				}
			}
			this.ValidatePath();
			this.Back();
			break;
		}
		}
	}

	protected void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
	{
		bool isValidPlacement = false;
		// A hex that isn't valid removes the preview and hides the ghost. The mouse cursor key
		// keeps its last value.
		if (!e.WorldPosition.IsValid)
		{
			this.InvalidPath(true);
			return;
		}
		isValidPlacement = this.AcceptDevicePosition(e.WorldPosition);
		base.SetMouseCursorKeyStatus(ArmyActionTerraformWorldPlacementCursor.ValidPlacementMouseCursorKey, isValidPlacement);
		// The path is rebuilt even when the hex is refused, so the preview follows the cursor
		// either way.
		this.GeneratePath();
		if (this.VolcanoformCursor != null)
		{
			// The ghost needs a world patch as parent. Without one the handler stops here and the
			// range overlay is also skipped.
			WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(WorldCursor.HighlightedWorldPosition);
			if (worldPatch == null)
			{
				return;
			}
			bool active = false;
			if (this.VisibilityService != null)
			{
				// Without a visibility service the ghost stays hidden.
				active = VisibilityService.IsWorldPositionExploredFor(e.WorldPosition, (this.PlayerControllerRepositoryService.ActivePlayerController.Empire as Empire));
			}
			this.VolcanoformCursor.SetActive(active);
			this.VolcanoformCursor.transform.parent = worldPatch.RootedTransform;
			this.VolcanoformCursor.transform.position = GlobalPositionningService.Get3DPosition(WorldCursor.HighlightedWorldPosition);
			// Each material that has the property gets its _TintColor copied from _TintColor0 for
			// a valid hex, or from _TintColor1 for a refused one.
			Renderer[] componentsInChildren = this.VolcanoformCursor.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				if (isValidPlacement)
				{
					for (int j = 0; j < componentsInChildren[i].materials.Length; j++)
					{
						if (componentsInChildren[i].materials[j].HasProperty("_TintColor0"))
						{
							Color tintColor0 = componentsInChildren[i].materials[j].GetColor("_TintColor0");
							componentsInChildren[i].materials[j].SetColor("_TintColor", tintColor0);
						}
					}
				}
				else
				{
					for (int k = 0; k < componentsInChildren[i].materials.Length; k++)
					{
						if (componentsInChildren[i].materials[k].HasProperty("_TintColor1"))
						{
							Color tintColor1 = componentsInChildren[i].materials[k].GetColor("_TintColor1");
							componentsInChildren[i].materials[k].SetColor("_TintColor", tintColor1);
						}
					}
				}
			}
		}
		// Device range in hexes. It becomes the radius of the overlay circle around the
		// highlighted hex.
		int rangeForDeviceDefinition = this.terraformDeviceService.GetRangeForDeviceDefinition(this.TerraformDeviceDefinitionName);
		Empire empire = this.PlayerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		Diagnostics.Assert(empire != null);
		Color empireColor = empire.Color;
		bool resetVisibilityTimer = true;
		// Reached even when the ghost is null; there are then no renderers and the overlay is
		// skipped.
		WorldAreaHexagonRenderer[] worldAreaHexagonRendererArray = (this.VolcanoformCursor != null) ? this.VolcanoformCursor.GetComponentsInChildren<WorldAreaHexagonRenderer>(true) : null;
		if (worldAreaHexagonRendererArray != null && worldAreaHexagonRendererArray.Length > 0)
		{
			World world = ((Game)GameService.Game).World;
			WorldCircle worldCircle = new WorldCircle(WorldCursor.HighlightedWorldPosition, rangeForDeviceDefinition);
			WorldPosition[] worldPositions = worldCircle.GetWorldPositions(this.WorldPositionningService.World.WorldParameters);
			List<WorldPosition> mappedWorldPositions = new List<WorldPosition>(worldPositions);
			// Drops each hex that has no terraform mapping. Going backward keeps the lower indices
			// that are still to be visited lined up with worldPositions, even after RemoveAt.
			for (int l = mappedWorldPositions.Count - 1; l >= 0; l--)
			{
				TerrainTypeMapping terrainTypeMapping = null;
				if (!world.TryGetTerraformMapping(worldPositions[l], out terrainTypeMapping))
				{
					mappedWorldPositions.RemoveAt(l);
				}
			}
			for (int m = 0; m < worldAreaHexagonRendererArray.Length; m++)
			{
				WorldAreaHexagonRenderer worldAreaHexagonRenderer = worldAreaHexagonRendererArray[m];
				// Every renderer is cleared first. When no hex in range has a mapping, it stays
				// empty.
				worldAreaHexagonRenderer.ClearContentASAP();
				if (mappedWorldPositions.Count > 0)
				{
					worldAreaHexagonRenderer.SetWorldArea(mappedWorldPositions.ToArray(), WorldCursor.HighlightedWorldPosition, this.GlobalPositionningService);
					worldAreaHexagonRenderer.SetMaterialSelectionStatus(true, true, resetVisibilityTimer);
					worldAreaHexagonRenderer.SetOnDestroyLaunchAutokillAnimation(2f);
				}
			}
			resetVisibilityTimer = false;
		}
	}

	protected override void GameChange(Cyrotor.Unity.Game.IGame game)
	{
		// Game services are looked up when a game arrives. Without a game they are dropped, and so
		// are the ghost, both paths and the army.
		base.GameChange(game);
		if (game != null)
		{
			this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
			this.PathfindingService = game.Services.GetService<IPathfindingService>();
			this.GameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
			this.PlayerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
			this.terraformDeviceService = game.Services.GetService<ITerraformDeviceService>();
			this.worldPositionSimulationEvaluatorService = game.Services.GetService<IWorldPositionSimulationEvaluatorService>();
		}
		else
		{
			this.WorldPositionningService = null;
			this.PathfindingService = null;
			this.GameEntityRepositoryService = null;
			this.PlayerControllerRepositoryService = null;
			this.terraformDeviceService = null;
			this.worldPositionSimulationEvaluatorService = null;
			if (this.VolcanoformCursor != null)
			{
				UnityEngine.Object.DestroyImmediate(this.VolcanoformCursor);
				this.VolcanoformCursor = null;
			}
			this.TemporaryWorldPath = null;
			this.WorldPath = null;
			this.Army = null;
		}
	}

	protected override void ShowTooltip(WorldPosition worldPosition)
	{
		// While the ghost is visible, the terraform tooltip replaces the base tooltip. Otherwise
		// the base tooltip is shown.
		if (this.VolcanoformCursor == null || !this.VolcanoformCursor.activeSelf)
		{
			base.ShowTooltip(worldPosition);
			return;
		}
		this.guiTooltipService.ShowTooltip("TerraformCursor", string.Empty, worldPosition, 0f, false);
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		// The view technique supplies the entity mapping service used to build the ghost and the
		// path renderer used for every path drawn here.
		if (technique != null)
		{
			this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
			this.PathRendererService = technique.GetService<IPathRendererService>();
		}
		else
		{
			this.WorldEntityMappingService = null;
			this.PathRendererService = null;
		}
	}

	/// <summary>
	/// Used both on highlight and on click, so a click checks the hex again instead of trusting the
	/// last tint.
	/// </summary>
	private bool AcceptDevicePosition(WorldPosition position)
	{
		Diagnostics.Assert(this.PlayerControllerRepositoryService != null);
		return this.terraformDeviceService.IsPositionValidForDevice(this.PlayerControllerRepositoryService.ActivePlayerController.Empire, position);
	}

	/// <summary>
	/// Replaces the drawn army path. The old one is removed, the army's new path is rebuilt from
	/// its current position with its movement ratio and int.MaxValue as the limit, then drawn.
	/// </summary>
	private void Army_WorldPathChange(object sender, ArmyWorldPathChangeEventArgs e)
	{
		if (this.WorldPath != null)
		{
			this.PathRendererService.RemovePath(this.WorldPath);
		}
		this.WorldPath = this.Army.WorldPath;
		this.WorldPath.Rebuild(this.Army.WorldPosition, this.Army, this.Army.GetPropertyValue(SimulationProperties.MovementRatio), int.MaxValue, PathfindingFlags.None, false);
		this.PathRendererService.RenderPath(this.WorldPath, this.Army.WorldPosition);
	}

	private void Army_WorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
	{
		// While a preview exists, an army move recomputes it from the new start. Otherwise only
		// the start marker of the army path moves.
		if (this.TemporaryWorldPath != null)
		{
			this.GeneratePath();
			return;
		}
		if (this.WorldPath != null)
		{
			this.PathRendererService.RefreshCurrentPosition(this.WorldPath, this.Army.WorldPosition);
		}
	}

	private void GeneratePath()
	{
		// The highlighted hex is stored first, so it is recorded even when no path is built.
		this.LastHighlightedWorldPosition = WorldCursor.HighlightedWorldPosition;
		if (this.Army.WorldPosition == this.LastHighlightedWorldPosition)
		{
			// The army already stands on the hex, so the preview is cleared and the ghost stays
			// visible for an in-place placement.
			this.InvalidPath(false);
			return;
		}
		Diagnostics.Assert(this.PathfindingService != null);
		Diagnostics.Assert(this.Army != null);
		PathfindingResult pathfindingResult = this.PathfindingService.FindPath(this.Army, this.Army.WorldPosition, this.LastHighlightedWorldPosition, PathfindingManager.RequestMode.Default, null, PathfindingFlags.None, null);
		// With no path, the preview is removed and emptied. A later click away from the army's hex
		// is then ignored, because the destinations no longer match.
		if (pathfindingResult == null)
		{
			Diagnostics.Log("Cannot find a path from ({0}) to ({1}).", new object[] { this.Army.WorldPosition, WorldCursor.HighlightedWorldPosition });
			if (this.TemporaryWorldPath != null)
			{
				this.PathRendererService.RemovePath(this.TemporaryWorldPath);
				this.TemporaryWorldPath.Clear();
			}
			return;
		}
		foreach (IGameEntityWithWorldPosition entitiesAtWorldPositionAsEnumerable in this.GameEntityRepositoryService.GetEntitiesAtWorldPositionAsEnumerable(this.LastHighlightedWorldPosition))
		{
			Army army = entitiesAtWorldPositionAsEnumerable as Army;
			if (army == null || army.Empire == this.Army.Empire)
			{
				continue;
			}
			break;
		}
		// The result is built with the army's movement ratio and int.MaxValue as the limit, then
		// drawn from the army's position.
		this.TemporaryWorldPath.Build(pathfindingResult, this.Army.GetPropertyValue(SimulationProperties.MovementRatio), int.MaxValue, false);
		this.PathRendererService.RenderPath(this.TemporaryWorldPath, this.Army.WorldPosition);
	}

	/// <summary>
	/// hideCursor is false only when the army stands on the highlighted hex, so the ghost stays up
	/// there.
	/// </summary>
	private void InvalidPath(bool hideCursor = true)
	{
		this.PathRendererService.RemovePath(this.TemporaryWorldPath);
		this.TemporaryWorldPath.Clear();
		if (hideCursor && this.VolcanoformCursor != null)
		{
			this.VolcanoformCursor.SetActive(false);
		}
	}

	protected virtual void ValidatePath()
	{
		IAudioEventService audioEventService = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
		Diagnostics.Assert(audioEventService != null);
		// The hex is checked again here, because it may have become unusable since the highlight.
		bool isValidPlacement = this.AcceptDevicePosition(WorldCursor.HighlightedWorldPosition);
		if (this.TemporaryWorldPath != null)
		{
			// A path longer than one step sends a move order that carries the path and the device.
			// Example: Length 3 on a valid hex posts OrderGoToAndTerraform. With one step or none,
			// the device is bought and placed where the army is. A refused hex posts no order, but
			// the preview is still removed.
			if (this.TemporaryWorldPath.Length > 1 && isValidPlacement)
			{
				OrderGoToAndTerraform orderGoToAndTerraform = new OrderGoToAndTerraform(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name, this.TemporaryWorldPath, this.TerraformDeviceDefinitionName);
				this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(orderGoToAndTerraform);
			}
			else if (isValidPlacement)
			{
				OrderBuyoutAndPlaceTerraformationDevice orderBuyoutAndPlaceTerraformationDevice = new OrderBuyoutAndPlaceTerraformationDevice(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name, this.TerraformDeviceDefinitionName);
				this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(orderBuyoutAndPlaceTerraformationDevice);
			}
			this.PathRendererService.RemovePath(this.TemporaryWorldPath);
			this.LastHighlightedWorldPosition = WorldPosition.Invalid;
			return;
		}
		// Without a preview path, only in-place placement can be ordered.
		if (isValidPlacement)
		{
			OrderBuyoutAndPlaceTerraformationDevice orderBuyoutAndPlaceTerraformationDevice = new OrderBuyoutAndPlaceTerraformationDevice(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name, this.TerraformDeviceDefinitionName);
			this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(orderBuyoutAndPlaceTerraformationDevice);
		}
	}
}
