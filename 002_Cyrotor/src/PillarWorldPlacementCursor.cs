/*
 * Runs a placement cursor for pillars. Activation takes one string, the pillar definition name. It
 * then subscribes to the static highlighted-position event, fills the interpreter context and
 * spawns a hidden ghost object. Each highlight move asks the pillar service whether the position
 * is valid, updates the mouse cursor key, moves and tints the ghost, and redraws its area
 * renderers over a circle of the pillar's active range. A valid left click posts an
 * OrderBuyoutAndActivatePillar and calls Back. Game and world-view changes supply or drop the
 * services, and deactivation clears the context, destroys the ghost and unsubscribes.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Linq;
using UnityEngine;

public class PillarWorldPlacementCursor : WorldCursor, IWorldPlacementCursorWithCaption
{
	public static StaticString LayerName = "WorldPlacementCursorTarget";

	/// <summary>
	/// Key given to SetMouseCursorKeyStatus on every highlight change; it is switched on only when
	/// the pillar service accepts the hovered position.
	/// </summary>
	protected static readonly StaticString ValidPlacementMouseCursorKey = "ValidPlacementPosition";

	/// <summary>
	/// Set only by OnCursorActivate from its single string parameter, then used for the interpreter
	/// context, the active-range query and the buyout order.
	/// </summary>
	protected string pillarDefinitionName;

	/// <summary>
	/// Fetched from the current game during activation and cleared on deactivation; the area step
	/// reads World.WorldParameters from it to turn the range circle into positions.
	/// </summary>
	private IWorldPositionningService worldPositionningService;

	private IPillarService pillarService;

	/// <summary>
	/// True at start and again whenever DestroyHighlights removes the ghost. It is passed to
	/// SetMaterialSelectionStatus and then cleared, so only the first area update after a new ghost
	/// passes true.
	/// </summary>
	private bool resetPillarTimerNextTime = true;

	/// <summary>
	/// -1 means the shader property ID has not been looked up yet; the field is static, so one
	/// lookup serves every instance.
	/// </summary>
	private static int factionColorShaderParamId = -1;

	string IWorldPlacementCursorWithCaption.CaptionText
	{
		get
		{
			return "%PillarCursorCaption";
		}
	}

	public GameObject PillarCursor
	{
		get;
		private set;
	}

	public IWorldEntityMappingService WorldEntityMappingService
	{
		get;
		private set;
	}

	protected Cyrotor.Unity.Simulation.Advanced.InterpreterContext InterpreterContext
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
	protected IPlayerControllerRepositoryService PlayerControllerRepositoryService
	{
		get;
		private set;
	}

	public PillarWorldPlacementCursor()
	{
		base.IsStatic = true;
		this.InterpreterContext = new Cyrotor.Unity.Simulation.Advanced.InterpreterContext(null);
		// The layer index becomes a single-bit mask, e.g. layer 9 gives 1 << 9 = 512.
		base.LayerMask = 1 << LayerMask.NameToLayer(WorldPlacementCursor.LayerName);
	}

	/// <summary>
	/// Builds the ghost only when none exists. The object mapped for "PlacementCursor.Ghost" is
	/// cloned, the clone is kept hidden, and the mapped original is destroyed so only the copy
	/// remains. WorldEntityMappingService must already be set by WorldViewTechniqueChange.
	/// </summary>
	protected virtual void CreateHighlights()
	{
		if (this.PillarCursor == null)
		{
			GameObject gameObject = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor.Ghost", this.InterpreterContext);
			if (gameObject != null)
			{
				this.PillarCursor = UnityEngine.Object.Instantiate<GameObject>(gameObject);
				if (this.PillarCursor != null)
				{
					this.PillarCursor.SetActive(false);
				}
				UnityEngine.Object.Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// Registers the values the mapping service sees when it resolves the ghost, so it has to run
	/// before CreateHighlights.
	/// </summary>
	protected virtual void InitializeInterpreterContext()
	{
		this.InterpreterContext.Register("PlacementCursorClass", base.GetType().ToString());
		this.InterpreterContext.Register("Type", "Pillar");
		this.InterpreterContext.Register("AffinityMapping", "RageWizards");
		this.InterpreterContext.Register("PillarDefinitionName", this.pillarDefinitionName);
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		// The base gets no parameters; the caller's parameters go only to the activate overload,
		// while deactivation takes none.
		base.OnCursorActivate(activate, new object[0]);
		if (activate)
		{
			this.OnCursorActivate(parameters);
			return;
		}

		this.OnCursorDeactivate();
	}

	protected virtual void OnCursorActivate(params object[] parameters)
	{
		Cyrotor.Diagnostics.Assert(this.WorldEntityMappingService != null);
		Cyrotor.Diagnostics.Assert(this.GlobalPositionningService != null);
		// Exactly one parameter is required. An empty array or two values logs an error and
		// returns before the subscription, so no ghost is created.
		if (parameters.Length != 1)
		{
			Cyrotor.Diagnostics.LogError("Invalid number of parameters for placement cursor.");
			return;
		}

		// 'as' turns a non-string, such as a boxed 42, into null, which the check below rejects.
		this.pillarDefinitionName = (parameters[0] as string);
		if (this.pillarDefinitionName == null)
		{
			Cyrotor.Diagnostics.LogError("Invalid parameter for placement cursor (expecting parameter of type 'string' at index 0).");
			return;
		}
		Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		if (gameService == null)
		{
			Cyrotor.Diagnostics.LogError("Unable to retrieve gameService");
			return;
		}
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		if (this.worldPositionningService == null)
		{
			Cyrotor.Diagnostics.LogError("Unable to retrieve worldPositionningService");
			return;
		}
		// Static event: the handler must be removed in OnCursorDeactivate, or it keeps firing and
		// the event keeps this instance reachable.
		WorldCursor.HighlightedWorldPositionChange += this.WorldCursor_HighlightedWorldPositionChange;
		this.InitializeInterpreterContext();
		this.CreateHighlights();
	}

	protected override void OnCursorClick(Cyrotor.Unity.View.MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case Cyrotor.Unity.View.MouseButton.Left:
			{
				bool isValidPlacement = false;
				// Validity is checked again at click time instead of reusing the last hover
				// result.
				isValidPlacement = this.AcceptPillarPosition(WorldCursor.HighlightedWorldPosition);
				if (isValidPlacement)
				{
					// The order carries the active empire index, the definition name from
					// activation and the highlighted position. Back runs only after a valid
					// placement, so an invalid click leaves the cursor open.
					OrderBuyoutAndActivatePillar order = new OrderBuyoutAndActivatePillar(this.PlayerControllerRepositoryService.ActivePlayerController.Empire.Index, this.pillarDefinitionName, WorldCursor.HighlightedWorldPosition);
					this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
					this.Back();
				}
				break;
			}
		default:
			{
				return;
			}
		}
	}

	/// <summary>
	/// Also runs after an activation that returned early; in C#, removing a handler that was never
	/// added has no effect.
	/// </summary>
	protected virtual void OnCursorDeactivate()
	{
		this.InterpreterContext.Clear();
		this.DestroyHighlights();
		this.worldPositionningService = null;
		WorldCursor.HighlightedWorldPositionChange -= this.WorldCursor_HighlightedWorldPositionChange;
	}

	protected virtual void DestroyHighlights()
	{
		if (this.PillarCursor != null)
		{
			// The ghost is removed at once and the property is nulled, so the next
			// CreateHighlights builds a fresh one.
			DestroyImmediate(this.PillarCursor);
			this.PillarCursor = null;
			this.resetPillarTimerNextTime = true;
		}
	}

	protected override void GameChange(Cyrotor.Unity.Game.IGame game)
	{
		base.GameChange(game);
		// A null game drops the ghost and every game-bound service. Otherwise the three services
		// are taken from the new game's container.
		if (game == null)
		{
			this.InterpreterContext.Clear();
			this.InterpreterContext.SimulationObject = null;
			this.DestroyHighlights();
			this.WorldPositionningService = null;
			this.PlayerControllerRepositoryService = null;
			this.pillarService = null;
		}
		else
		{
			this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
			this.PlayerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
			this.pillarService = game.Services.GetService<IPillarService>();
		}
	}

	/// <summary>
	/// DestroyHighlights nulls PillarCursor, so CreateHighlights does not skip creation here, and
	/// the timer flag is back to true.
	/// </summary>
	protected virtual void ResetHightlights()
	{
		this.DestroyHighlights();
		this.CreateHighlights();
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		// A null technique clears the mapping service, and CreateHighlights cannot build a ghost
		// until a technique returns.
		if (technique != null)
		{
			this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
		}
		else
		{
			this.WorldEntityMappingService = null;
		}
	}

	protected void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
	{
		bool acceptable = false;
		acceptable = this.AcceptPillarPosition(e.WorldPosition);

		// The cursor key is set before the ghost checks, so it updates even when there is no
		// ghost.
		base.SetMouseCursorKeyStatus(PillarWorldPlacementCursor.ValidPlacementMouseCursorKey, acceptable);

		if (this.PillarCursor != null)
		{
			WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(WorldCursor.HighlightedWorldPosition);
			// If no patch contains the position, the method returns here, and the area renderers
			// below are not updated either.
			if (worldPatch == null)
			{
				return;
			}
			// The ghost is shown only where the position is visible to the active empire; with no
			// VisibilityService it stays hidden.
			bool isVisible = false;
			if (this.VisibilityService != null)
			{
				isVisible = this.VisibilityService.IsWorldPositionVisibleFor(e.WorldPosition, this.PlayerControllerRepositoryService.ActivePlayerController.Empire as Empire);
			}
			this.PillarCursor.SetActive(isVisible);
			this.PillarCursor.transform.parent = worldPatch.RootedTransform;
			this.PillarCursor.transform.position = this.GlobalPositionningService.Get3DPosition(WorldCursor.HighlightedWorldPosition);
			// Each material that has the source property gets its _TintColor overwritten, from
			// _TintColor0 on a valid position and from _TintColor1 otherwise. Materials without
			// that property keep their tint.
			Renderer[] componentsInChildren = this.PillarCursor.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				if (acceptable)
				{
					for (int j = 0; j < componentsInChildren[i].materials.Length; j++)
					{
						if (componentsInChildren[i].materials[j].HasProperty("_TintColor0"))
						{
							Color tintColor0 = componentsInChildren[i].materials[j].GetColor("_TintColor0");
							componentsInChildren[i].materials[j].SetColor("_TintColor", tintColor0);
						}
					}
					continue;
				}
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

		// The active range for this definition and empire becomes the radius of the area circle
		// below.
		int activeRange = this.pillarService.GetActiveRange(this.pillarDefinitionName, this.PlayerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		
		Empire playerEmpire = this.PlayerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		Cyrotor.Diagnostics.Assert(playerEmpire != null);
		Color factionColor = playerEmpire.Color;

		// The property ID is looked up on first use and then reused by every later call.
		if (PillarWorldPlacementCursor.factionColorShaderParamId == -1)
		{
			PillarWorldPlacementCursor.factionColorShaderParamId = Shader.PropertyToID(WorldPillar.FactionColorShaderParamName);
		}
		// Passing true also finds renderers on inactive children, so the area still updates while
		// the ghost is hidden. With no ghost the whole area step is skipped.
		WorldAreaHexagonRenderer[] areaRenderers = (this.PillarCursor != null) ? this.PillarCursor.GetComponentsInChildren<WorldAreaHexagonRenderer>(true) : null;
		if (areaRenderers != null && areaRenderers.Length > 0)
		{
			WorldCircle circle = new WorldCircle(WorldCursor.HighlightedWorldPosition, activeRange);
			// The positions are computed once and shared by every area renderer.
			WorldPosition[] positions = circle.GetWorldPositions(this.worldPositionningService.World.WorldParameters);
			for (int areaIndex = 0; areaIndex < areaRenderers.Length; ++areaIndex)
			{
				WorldAreaHexagonRenderer worldAreaHexagonRenderer = areaRenderers[areaIndex];
				// Each renderer is cleared, given the empire colour, handed the new area centred
				// on the highlighted position and switched to selected.
				worldAreaHexagonRenderer.ClearContentASAP();
				worldAreaHexagonRenderer.AddOrReplaceAdditionalMaterialColorProperty(PillarWorldPlacementCursor.factionColorShaderParamId, factionColor);
				worldAreaHexagonRenderer.SetWorldArea(positions, WorldCursor.HighlightedWorldPosition, this.GlobalPositionningService);
				worldAreaHexagonRenderer.SetMaterialSelectionStatus(true, true, this.resetPillarTimerNextTime);
				worldAreaHexagonRenderer.SetOnDestroyLaunchAutokillAnimation(2f);
			}
			// The flag is cleared only after at least one renderer was updated.
			this.resetPillarTimerNextTime = false;
		}
	}

	/// <summary>
	/// Validity comes entirely from the pillar service for the active empire. Both hover and click
	/// go through here, and both need the game services set by GameChange.
	/// </summary>
	private bool AcceptPillarPosition(WorldPosition pillarPosition)
	{
		Cyrotor.Diagnostics.Assert(this.PlayerControllerRepositoryService != null);
		return this.pillarService.IsPositionValidForPillar(this.PlayerControllerRepositoryService.ActivePlayerController.Empire, pillarPosition);
	}
}
