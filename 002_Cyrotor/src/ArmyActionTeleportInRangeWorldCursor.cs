/*
 * Drives target picking for the teleport-in-range army action. On activation it takes the first
 * ArmyAction_TeleportInRange from the parameters and builds a pathfinding context from the army.
 * It places an origin object carrying a BattleArrowRenderer at the army and prepares a hidden
 * destination object, then subscribes to WorldCursor.HighlightedWorldPositionChange. Each
 * highlight change asks the action whether the tile is reachable: if not, the arrow is hidden and
 * destination particles stop; if so, the arrow runs from source to tile and the destination object
 * moves onto it. A left click on a valid tile executes the action when allowed and backs out, and
 * deactivation hides both objects, drops the context and unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using UnityEngine;

public class ArmyActionTeleportInRangeWorldCursor : ArmyActionWorldCursor, IWorldPlacementCursorWithCaption
{
	protected List<GameObject> gameObjects = new List<GameObject>();

	protected WorldArea targets = new WorldArea();

	protected List<StaticString> failureFlags = new List<StaticString>();

	public ArmyActionTeleportInRangeWorldCursor()
	{
		base.IsStatic = true;
		base.IsAbleToBackOnLeftClick = false;
		base.AllowSelection = false;
		base.LayerMask = (1 << LayerMask.NameToLayer(TransferUnitWorldPlacementCursor.LayerName));
	}

	/// <summary>
	/// Mapping names passed to the entity mapping service to instantiate the two cursor objects.
	/// </summary>
	private static readonly string TeleportCursorOriginMapping = "TeleportInRangeCursor.Origin";

	private static readonly string TeleportCursorDestinationMapping = "TeleportInRangeCursor.Destination";

	string IWorldPlacementCursorWithCaption.CaptionText
	{
		get
		{
			return "%ArmyTeleportInRangeCursorCaption";
		}
	}

	[Ancillary]
	protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }

	[Ancillary]
	protected IPathfindingService PathfindingService { get; private set; }

	[Ancillary]
	protected IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; private set; }

	[Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

	[Ancillary]
	protected IWorldPositionningService WorldPositionningService { get; private set; }

	private GameObject DestinationCursor { get; set; }

	private PathfindingContext PathfindingContext { get; set; }

	private GameObject SourceCursor { get; set; }

	private WorldPosition SourcePosition { get; set; }

	/// <summary>
	/// Empty here; the lifecycle methods and ResetHightlights still call it, so an override runs at
	/// those points.
	/// </summary>
	protected virtual void CreateHighlights()
	{
	}

	protected virtual void DestroyHighlights()
	{
	}

	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			this.WorldEntityMappingService = GameService.Game.Services.GetService<IWorldEntityMappingService>();
			this.WorldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
			this.PlayerControllerRepositoryService = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			this.PathfindingService = GameService.Game.Services.GetService<IPathfindingService>();
			this.GameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();
		}
		else
		{
			this.DestroyHighlights();
			this.WorldEntityMappingService = null;
			this.WorldPositionningService = null;
			this.PathfindingService = null;
			this.PlayerControllerRepositoryService = null;
			this.GameEntityRepositoryService = null;
			this.Army = null;
			this.ArmyAction = null;
		}
	}

	protected override void OnCursorActivate(params object[] parameters)
	{
		base.OnCursorActivate(parameters);
		if (parameters != null)
		{
			this.ArmyAction = ((from iterator in parameters
				where iterator is ArmyAction_TeleportInRange
				select iterator)).FirstOrDefault<object>() as ArmyAction;
		}
		// Built before the action check; CanTeleportTo passes this context to the action on every
		// query.
		this.PathfindingContext = this.Army.GenerateContext();
		if (this.ArmyAction == null)
		{
			this.Back();
			return;
		}
		this.SourcePosition = this.Army.WorldPosition;
		this.CreateHighlights();
		if (this.SourceCursor == null)
		{
			GameObject sourceCursorObject = this.WorldEntityMappingService.Instantiate(null, ArmyActionTeleportInRangeWorldCursor.TeleportCursorOriginMapping, null);
			if (sourceCursorObject != null)
			{
				this.SourceCursor = sourceCursorObject;
			}
		}
		if (this.SourceCursor != null)
		{
			WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.SourcePosition);
			// Parented above the patch, because the highlight handler later only moves it in world
			// space and never reparents it.
			this.SourceCursor.transform.parent = worldPatch.RootedTransform.parent.transform;
			this.SourceCursor.transform.localPosition = Vector3.zero;
			this.SourceCursor.transform.localRotation = Quaternion.identity;
			Vector3 sourcePosition3D = this.GlobalPositionningService.Get3DPosition(this.SourcePosition);
			this.SourceCursor.transform.position = sourcePosition3D;
			BattleArrowRenderer battleArrowRenderer = this.SourceCursor.GetComponent<BattleArrowRenderer>();
			if (battleArrowRenderer != null)
			{
				battleArrowRenderer.StartPos = sourcePosition3D;
				// The arrow takes the empire's RGB but keeps the prefab's start alpha for both
				// ends.
				battleArrowRenderer.StartColor = new Color(this.Army.Empire.Color.r, this.Army.Empire.Color.g, this.Army.Empire.Color.b, battleArrowRenderer.StartColor.a);
				battleArrowRenderer.EndColor = new Color(this.Army.Empire.Color.r, this.Army.Empire.Color.g, this.Army.Empire.Color.b, battleArrowRenderer.StartColor.a);
				// Hidden until the highlight handler finds a reachable tile.
				battleArrowRenderer.Hide = true;
				battleArrowRenderer.AutoDeactivateGameObjectAtEndOfAnimation = true;
			}
			else
			{
				Diagnostics.LogError("In prefab {0} you should have a component of type {1}", new object[]
				{
					this.SourceCursor.name,
					"BattleArrowRenderer"
				});
			}
		}
		else
		{
			Diagnostics.LogError("No prefab found for mapping {0}", new object[]
			{
				ArmyActionTeleportInRangeWorldCursor.TeleportCursorOriginMapping
			});
		}
		if (this.DestinationCursor == null)
		{
			GameObject destinationCursorObject = this.WorldEntityMappingService.Instantiate(null, ArmyActionTeleportInRangeWorldCursor.TeleportCursorDestinationMapping, null);
			if (destinationCursorObject != null)
			{
				this.DestinationCursor = destinationCursorObject;
				// Inactive until the first reachable highlighted tile.
				this.DestinationCursor.SetActive(false);
			}
		}
		// Paired with the removal in OnCursorDeactivate; without that removal the handler would
		// keep firing after this cursor is gone.
		WorldCursor.HighlightedWorldPositionChange += this.WorldCursor_HighlightedWorldPositionChange;
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Left:
			// With an invalid highlight the click only backs out if IsAbleToBackOnLeftClick, which
			// the constructor sets false, so such a click is ignored.
			if (WorldCursor.HighlightedWorldPosition.IsValid)
			{
				// Reachability is checked again at click time; an unreachable tile still backs
				// out, just without executing.
				bool canTeleport = this.CanTeleportTo(WorldCursor.HighlightedWorldPosition);
				if (canTeleport && this.PlayerControllerRepositoryService != null)
				{
					Ticket ticket;
					this.ArmyAction.Execute(this.Army, this.PlayerControllerRepositoryService.ActivePlayerController, out ticket, null, new object[]
					{
						WorldCursor.HighlightedWorldPosition
					});
				}
				this.Back();
			}
			else if (this.IsAbleToBackOnLeftClick)
			{
				this.Back();
			}
			break;
		}
	}

	protected override void OnCursorDeactivate()
	{
		this.DestroyHighlights();
		if (this.SourceCursor != null)
		{
			BattleArrowRenderer battleArrowRenderer = this.SourceCursor.GetComponent<BattleArrowRenderer>();
			if (battleArrowRenderer != null)
			{
				battleArrowRenderer.Hide = true;
			}
		}
		if (this.DestinationCursor != null)
		{
			// Detached from the last patch it was parented to while following the highlight.
			this.DestinationCursor.transform.parent = null;
			this.DestinationCursor.SetActive(false);
		}
		// Dropping the context here means a new one is generated on the next activation.
		this.PathfindingContext = null;
		WorldCursor.HighlightedWorldPositionChange -= this.WorldCursor_HighlightedWorldPositionChange;
		base.OnCursorDeactivate();
	}

	protected virtual void ResetHightlights()
	{
		this.DestroyHighlights();
		this.CreateHighlights();
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
		}
		else
		{
			this.WorldEntityMappingService = null;
		}
	}

	private void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
	{
		// Runs on every highlighted-position change while the cursor is active.
		bool canTeleport = this.CanTeleportTo(WorldCursor.HighlightedWorldPosition);
		if (!canTeleport)
		{
			BattleArrowRenderer battleArrowRenderer = this.SourceCursor.GetComponent<BattleArrowRenderer>();
			if (battleArrowRenderer != null)
			{
				battleArrowRenderer.Hide = true;
			}
			if (this.DestinationCursor != null)
			{
				// Emission is switched off on every child particle system rather than deactivating
				// the destination object.
				ParticleSystem[] componentsInChildren = this.DestinationCursor.GetComponentsInChildren<ParticleSystem>();
				int i = 0;
				int particleSystemCount = componentsInChildren.Length;
				while (i < particleSystemCount)
				{
					ParticleSystem particleSystem = componentsInChildren[i];
					ParticleSystem.EmissionModule emission = particleSystem.emission;
					emission.enabled = false;
					i++;
				}
			}
			return;
		}
		if (this.SourceCursor != null)
		{
			Vector3 sourcePosition3D = this.GlobalPositionningService.Get3DPosition(this.SourcePosition);
			Vector3 destinationPosition3D = this.GlobalPositionningService.Get3DPosition(WorldCursor.HighlightedWorldPosition);
			BattleArrowRenderer battleArrowRenderer = this.SourceCursor.GetComponent<BattleArrowRenderer>();
			if (battleArrowRenderer != null)
			{
				battleArrowRenderer.StartPos = sourcePosition3D;
				battleArrowRenderer.EndPos = destinationPosition3D;
				// Hide is cleared only when set, so an already visible arrow is left untouched
				// apart from its endpoints.
				if (battleArrowRenderer.Hide)
				{
					battleArrowRenderer.Hide = false;
				}
			}
			this.SourceCursor.transform.position = sourcePosition3D;
			this.SourceCursor.SetActive(true);
			// Points the origin object from the army's tile toward the highlighted tile.
			Vector3 normalized = (destinationPosition3D - sourcePosition3D).normalized;
			this.SourceCursor.transform.forward = normalized;
		}
		if (this.DestinationCursor != null)
		{
			WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(WorldCursor.HighlightedWorldPosition);
			// With no patch for the tile the destination object keeps its previous state and
			// place.
			if (worldPatch != null)
			{
				this.DestinationCursor.SetActive(true);
				ParticleSystem[] componentsInChildren = this.DestinationCursor.GetComponentsInChildren<ParticleSystem>();
				int j = 0;
				int particleSystemCount = componentsInChildren.Length;
				while (j < particleSystemCount)
				{
					ParticleSystem particleSystem = componentsInChildren[j];
					ParticleSystem.EmissionModule emission = particleSystem.emission;
					emission.enabled = true;
					j++;
				}
				// Same order as the other markers: parent to the patch, reset the local transform,
				// then set the world position.
				this.DestinationCursor.transform.parent = worldPatch.RootedTransform;
				this.DestinationCursor.transform.localPosition = Vector3.zero;
				this.DestinationCursor.transform.localRotation = Quaternion.identity;
				Vector3 position = this.GlobalPositionningService.Get3DPosition(WorldCursor.HighlightedWorldPosition);
				this.DestinationCursor.transform.position = position;
			}
		}
	}

	private bool CanTeleportTo(WorldPosition worldPosition)
	{
		// Invalid positions, a missing army or a missing action all report false; otherwise the
		// action decides using pathfinding, visibility and positioning services.
		if (!worldPosition.IsValid)
		{
			return false;
		}
		if (this.Army == null || this.ArmyAction == null)
		{
			return false;
		}
		return (this.ArmyAction as ArmyAction_TeleportInRange).CanTeleportTo(this.Army, worldPosition, this.PathfindingService, this.PathfindingContext, this.VisibilityService, this.WorldPositionningService);
	}
}
