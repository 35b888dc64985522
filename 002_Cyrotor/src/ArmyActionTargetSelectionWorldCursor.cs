/*
 * Lets the player pick a target for an army action that implements IArmyActionWithTargetSelection.
 * On activation it takes the first such action from the parameters and asks it to fill the target
 * list. It places a destination marker on every target that has a valid world position, and it
 * parks a directional cursor object at the army's tile, hidden. Highlight changes show that
 * cursor, turn it toward the highlighted target and remember that target. A left click maps the
 * target back to a world position, resolves the matching entity from the target list, executes the
 * action and backs out. Deactivation or loss of the game destroys the markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using UnityEngine;

public class ArmyActionTargetSelectionWorldCursor : ArmyActionWorldCursor, IWorldPlacementCursorWithCaption
{
	/// <summary>
	/// Markers created by CreateHighlights; DestroyHighlights destroys each one and empties the
	/// list.
	/// </summary>
	protected List<GameObject> gameObjects = new List<GameObject>();

	/// <summary>
	/// Filled by the action; OnCursorClick searches it to turn a clicked position back into an
	/// entity.
	/// </summary>
	protected List<IGameEntity> targets = new List<IGameEntity>();

	/// <summary>
	/// Handed by reference to FillTargets and cleared before each fill.
	/// </summary>
	protected List<StaticString> failureFlags = new List<StaticString>();

	public ArmyActionTargetSelectionWorldCursor()
	{
		base.IsStatic = true;
		base.IsAbleToBackOnLeftClick = false;
		base.AllowSelection = false;
		// Single-bit mask, so cursor raycasts only see the layer named by
		// TransferUnitWorldPlacementCursor.LayerName.
		base.LayerMask = (1 << LayerMask.NameToLayer(TransferUnitWorldPlacementCursor.LayerName));
	}

	string IWorldPlacementCursorWithCaption.CaptionText
	{
		get
		{
			return "%ArmyTargetCursorCaption";
		}
	}

	[Ancillary]
	protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }

	[Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

	[Ancillary]
	protected IWorldPositionningService WorldPositionningService { get; private set; }

	private GameObject Cursor { get; set; }

	private Cyrotor.Unity.View.CursorTarget HighlightedCursorTarget { get; set; }

	private WorldPosition SourcePosition { get; set; }

	protected virtual void CreateHighlights()
	{
		if (this.ArmyAction == null)
		{
			return;
		}
		// Both lists are emptied first so each fill starts from nothing.
		this.targets.Clear();
		this.failureFlags.Clear();
		(this.ArmyAction as IArmyActionWithTargetSelection).FillTargets(this.Army, this.targets, ref this.failureFlags);
		if (this.targets.Count == 0)
		{
			return;
		}
		using (List<IGameEntity>.Enumerator enumerator = this.targets.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				IGameEntity gameEntity = enumerator.Current;
				// Entities without a world position stay in targets but get no marker.
				IGameEntityWithWorldPosition gameEntityWithWorldPosition = gameEntity as IGameEntityWithWorldPosition;
				if (gameEntityWithWorldPosition != null)
				{
					WorldPosition worldPosition = gameEntityWithWorldPosition.WorldPosition;
					if (worldPosition.IsValid)
					{
						GameObject gameObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor.Destination", null);
						if (gameObject != null)
						{
							WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(worldPosition);
							// The marker is parented to the patch and its local transform reset,
							// then the world position overrides the zeroed local offset.
							gameObject.transform.parent = worldPatch.RootedTransform;
							gameObject.transform.localPosition = Vector3.zero;
							gameObject.transform.localRotation = Quaternion.identity;
							Vector3 position = this.GlobalPositionningService.Get3DPosition(worldPosition);
							gameObject.transform.position = position;
							this.gameObjects.Add(gameObject);
						}
					}
				}
			}
		}
	}

	protected virtual void DestroyHighlights()
	{
		// Destroys markers only; the directional Cursor object survives and is reused on the next
		// activation.
		for (int i = 0; i < this.gameObjects.Count; i++)
		{
			UnityEngine.Object.Destroy(this.gameObjects[i]);
		}
		this.gameObjects.Clear();
		this.targets.Clear();
	}

	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		// Services are fetched from the running game; on a null game everything is torn down,
		// including the army and action.
		if (game != null)
		{
			this.WorldEntityMappingService = GameService.Game.Services.GetService<IWorldEntityMappingService>();
			this.WorldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
			this.GameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();
		}
		else
		{
			this.DestroyHighlights();
			this.WorldEntityMappingService = null;
			this.WorldPositionningService = null;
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
			// Takes the first parameter implementing the interface; the trailing "as ArmyAction"
			// yields null if that object is not an ArmyAction.
			this.ArmyAction = (from iterator in parameters
				where iterator is IArmyActionWithTargetSelection
				select iterator).FirstOrDefault<object>() as ArmyAction;
			// The mouse cursor key is only added when such a parameter was found.
			if (this.ArmyAction != null)
			{
				base.AddMouseCursorKey(this.ArmyAction.GetType().ToString());
			}
		}
		// Without an action the cursor backs out before any highlight or cursor object is made.
		if (this.ArmyAction == null)
		{
			this.Back();
			return;
		}
		this.SourcePosition = this.Army.WorldPosition;
		this.CreateHighlights();
		// Instantiated once and kept for later activations; only repositioned here.
		if (this.Cursor == null)
		{
			GameObject gameObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor", null);
			if (gameObject != null)
			{
				this.Cursor = gameObject;
			}
		}
		if (this.Cursor != null)
		{
			WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.SourcePosition);
			this.Cursor.transform.parent = worldPatch.RootedTransform;
			this.Cursor.transform.localPosition = Vector3.zero;
			this.Cursor.transform.localRotation = Quaternion.identity;
			Vector3 position = this.GlobalPositionningService.Get3DPosition(this.SourcePosition);
			this.Cursor.transform.position = position;
			// Stays hidden until OnHighlightChanged finds a highlighted target.
			this.Cursor.SetActive(false);
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Left:
			if (this.HighlightedCursorTarget != null)
			{
				IPlayerControllerRepositoryService service = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
				if (service != null)
				{
					// The highlighted marker's 3D position is converted back to a world position
					// so it can be matched against target positions.
					WorldPosition worldPosition = this.GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);
					if (worldPosition.IsValid)
					{
						// Armies win over other entities on the same tile: if an army and a city
						// both sit at the clicked position, the army is executed on.
						IGameEntity gameEntity = (from iterator in this.targets
							where iterator is Army && ((IGameEntityWithWorldPosition)iterator).WorldPosition == worldPosition
							select iterator).FirstOrDefault<IGameEntity>();
						if (gameEntity == null)
						{
							gameEntity = (from iterator in this.targets
								where iterator is IGameEntityWithWorldPosition && ((IGameEntityWithWorldPosition)iterator).WorldPosition == worldPosition
								select iterator).FirstOrDefault<IGameEntity>();
						}
						if (gameEntity != null)
						{
							IEnumerable<Unit> argument = null;
							if (this.ArmyAction is IArmyActionWithUnitSelection)
							{
								// Every parameter is scanned, so the last Unit or
								// IEnumerable<Unit> in the array decides the units; none leaves
								// the argument null.
								for (int i = 0; i < this.Parameters.Length; i++)
								{
									if (this.Parameters[i] is Unit)
									{
										argument = new Unit[]
										{
											(this.Parameters[i] as Unit)
										};
									}
									if (this.Parameters[i] is IEnumerable<Unit>)
									{
										argument = (this.Parameters[i] as IEnumerable<Unit>);
									}
								}
							}
							Ticket ticket;
							this.ArmyAction.Execute(this.Army, service.ActivePlayerController, out ticket, null, new object[]
							{
								gameEntity,
								argument
							});
						}
					}
				}
				// The cursor backs out after the attempt, whether or not a target was resolved or
				// executed.
				this.Back();
			}
			else
			{
				this.Back();
			}
			break;
		}
	}

	protected override void OnCursorDeactivate()
	{
		this.DestroyHighlights();
		if (this.Cursor != null)
		{
			this.Cursor.SetActive(false);
		}
		base.OnCursorDeactivate();
	}

	protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
		if (this.Cursor != null)
		{
			this.Cursor.SetActive(false);
		}
		// The valid-action mouse key is removed on every change and re-added only when a
		// highlighted target is found and Cursor exists.
		base.RemoveMouseCursorKeyIFN("ArmyActionValid");
		this.HighlightedCursorTarget = null;
		// Only the first highlighted target counts; the cursor's forward becomes the normalized
		// vector from its own position to that target.
		for (int i = 0; i < cursorTargets.Length; i++)
		{
			if (cursorTargets[i].Highlighted)
			{
				if (this.Cursor != null)
				{
					this.Cursor.SetActive(true);
					base.AddMouseCursorKey("ArmyActionValid");
					Vector3 vector = cursorTargets[i].transform.position - this.Cursor.transform.position;
					vector.Normalize();
					this.Cursor.transform.forward = vector;
				}
				this.HighlightedCursorTarget = cursorTargets[i];
				break;
			}
		}
	}

	protected virtual void ResetHightlights()
	{
		// Rebuilds markers from a fresh FillTargets call.
		this.DestroyHighlights();
		this.CreateHighlights();
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			// The mapping service is replaced by the technique's own one, overriding the one
			// fetched in GameChange.
			this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
		}
		else
		{
			this.WorldEntityMappingService = null;
		}
	}
}
