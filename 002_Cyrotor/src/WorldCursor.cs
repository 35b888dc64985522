/*
 * Base cursor for the world map, holding static state that every instance shares: highlighted
 * region, highlighted world position, selected region and the nearest mouse-picked 3D point, each
 * raising a static event when it changes. OnCursorInitialize resolves the global services and
 * hooks game and world-view technique changes, which in turn load or clear the game-scoped
 * services and the positioning service. Activation adds this cursor's mouse-cursor key and
 * subscribes to highlight changes so the tooltip and encounter key follow the mouse, and
 * deactivation undoes both. Highlight and selection are filtered by the active empire's
 * exploration, visibility and detection bits, and clicks either open an encounter cursor or fall
 * back to the base WorldCursor.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using UnityEngine;

public class WorldCursor : Cyrotor.Unity.View.Cursor
{
	/// <summary>
	/// Built from the runtime type's full name in the constructor and added as a mouse-cursor key
	/// on activation, so each subclass contributes its own distinct key.
	/// </summary>
	private Cyrotor.StaticString worldCursorTypeAsStaticStringForCursorKey;

	/// <summary>
	/// These three events are static and raised with a null sender by the private On... helpers, so
	/// handlers cannot tell which instance caused the change.
	/// </summary>
	public static event EventHandler<HighlightedRegionChangeEventArgs> HighlightedRegionChange;

	public static event EventHandler<HighlightedWorldPositionChangeEventArgs> HighlightedWorldPositionChange;

	public static event EventHandler<SelectedRegionChangeEventArgs> SelectedRegionChange;

	protected static readonly Cyrotor.StaticString InEncounterMouseCursorKey = (StaticString)"InEncounter";

	public static Cyrotor.StaticString LayerName = (StaticString)"CursorTarget";

	/// <summary>
	/// The static fields below are shared by every WorldCursor instance and subclass; GameChange
	/// resets them when a game is loaded or released.
	/// </summary>
	private static Region highlightedRegion;

	private static WorldPosition highlightedWorldPosition;

	private static Region selectedRegion;

	/// <summary>
	/// Holds the candidate with the smallest camera distance seen since the last reset; see
	/// SetMousePickedPositionIFN.
	/// </summary>
	private static Vector3 mousePickedPosition;

	private static float mousePickedPositionDistanceFromCamera;

	private IWorldPositionningService worldPositionningService;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	/// <summary>
	/// Keys this instance pushed into the mouse cursor service, kept so it removes only its own
	/// keys; it is a List, so adding the same key twice records it twice.
	/// </summary>
	private List<StaticString> addedMouseCursorKeys;

	private IMouseCursorService mouseCursorService;

	protected IGuiTooltipService guiTooltipService;

	[Service]
	protected Cyrotor.Unity.Game.IGameService GameService { get; private set; }

	[Ancillary]
	protected Cyrotor.Unity.View.ICursorService CursorService { get; private set; }

	[Ancillary]
	protected ICursorTargetService CursorTargetService { get; private set; }

	/// <summary>
	/// The constructor sets this to false for an exact WorldCursor and true for any subclass, so a
	/// left click on empty ground returns to the base cursor only from a specialised one.
	/// </summary>
	protected virtual bool IsAbleToBackOnLeftClick { get; set; }

	protected virtual bool IsAbleToBackOnRightClick { get; set; }

	/// <summary>
	/// Gates whether Focus records the target in TrackedWorldPositionable, which LateUpdate
	/// watches.
	/// </summary>
	protected bool IsAbleToTrackFocusedWorldPositionable { get; set; }

	[Ancillary]
	protected IEncounterRepositoryService EncounterRepositoryService { get; private set; }

	[Ancillary]
	protected IVisibilityService VisibilityService { get; private set; }

	/// <summary>
	/// Cleared on every activation and deactivation; while set, LateUpdate calls Back once it
	/// leaves the camera view.
	/// </summary>
	protected IWorldPositionable TrackedWorldPositionable { get; private set; }
	
	/// <summary>
	/// Static so that all cursors share one camera focus; Focus moves the camera only when this
	/// value changes.
	/// </summary>
	protected static IWorldPositionable FocusedWorldPositionable { get; private set; }

	[Service]
	protected Cyrotor.Unity.View.IViewService ViewService { get; private set; }

	/// <summary>
	/// Bitmask of the active player's empire, ANDed with exploration bits and passed to visibility
	/// queries; it stays 0 until set on activation or a player change, and with 0 every exploration
	/// test fails, e.g. 0 &amp; 0b0110 = 0.
	/// </summary>
	protected int EmpireBits { get; private set; }

	[Ancillary]
	protected IGlobalPositionningService GlobalPositionningService
	{
		get;
		set;
	}

	/// <summary>
	/// When null every tooltip class may be shown; otherwise ShowTooltip shows only classes listed
	/// here and hides the rest.
	/// </summary>
	protected Cyrotor.StaticString[] TooltipFilters { get; set; }

	public CursorTarget CursorTarget { get; set; }

	/// <summary>
	/// The setter stores and raises HighlightedRegionChange only when the value differs by !=, so
	/// assigning the same region twice fires once.
	/// </summary>
	public static Region HighlightedRegion
	{
		get
		{
			return WorldCursor.highlightedRegion;
		}
		set
		{
			if (value != WorldCursor.highlightedRegion)
			{
				WorldCursor.highlightedRegion = value;
				WorldCursor.OnHighlightedRegionChange(new HighlightedRegionChangeEventArgs(value));
			}
		}
	}

	/// <summary>
	/// Stores before raising, so handlers reading HighlightedWorldPosition already see the new
	/// value.
	/// </summary>
	public static WorldPosition HighlightedWorldPosition
	{
		get
		{
			return WorldCursor.highlightedWorldPosition;
		}
		set
		{
			if (value != WorldCursor.highlightedWorldPosition)
			{
				WorldCursor.highlightedWorldPosition = value;
				WorldCursor.OnHighlightedWorldPositionChange(new HighlightedWorldPositionChangeEventArgs(value));
			}
		}
	}

	/// <summary>
	/// Unlike the other setters, the event is raised before storing: handlers see the new region in
	/// the args while SelectedRegion still returns the old one, and setting Cancel keeps the old
	/// value.
	/// </summary>
	public static Region SelectedRegion
	{
		get
		{
			return WorldCursor.selectedRegion;
		}
		set
		{
			if (value != WorldCursor.selectedRegion)
			{
				SelectedRegionChangeEventArgs e = new SelectedRegionChangeEventArgs(value);
				WorldCursor.OnSelectedRegionChange(e);
				if(!e.Cancel)
					WorldCursor.selectedRegion = value;
			}
		}
	}

	/// <summary>
	/// Read-only here; written only through SetMousePickedPositionIFN and reset by GameChange.
	/// </summary>
	public static UnityEngine.Vector3 MousePickedPosition
	{
		get
		{
			return WorldCursor.mousePickedPosition;
		}
	}

	public WorldCursor() : base()
	{
		// Converts the layer index into a single-bit mask; if the layer name is unknown
		// NameToLayer gives -1, and C# masks the shift count to 31, giving int.MinValue.
		base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(LayerName);
		// GetType returns the runtime type, so this compares the concrete subclass, not the
		// declaring class.
		this.IsAbleToBackOnLeftClick = base.GetType() == typeof(WorldCursor) ? false : true;
		this.IsAbleToBackOnRightClick = true;
		this.IsAbleToTrackFocusedWorldPositionable = true;
		this.addedMouseCursorKeys = new List<StaticString>();
		// The full type name, including any namespace, becomes the mouse cursor key for this
		// cursor kind.
		this.worldCursorTypeAsStaticStringForCursorKey = (StaticString)base.GetType().ToString();
		base.IsStatic = true;
	}

	/// <summary>
	/// Call before a new picking pass: setting the distance to float.MaxValue lets the first
	/// candidate win in SetMousePickedPositionIFN.
	/// </summary>
	public static void ResetMousePickedPosition()
	{
		WorldCursor.mousePickedPositionDistanceFromCamera = float.MaxValue;
	}

	/// <summary>
	/// Keeps only the strictly nearest candidate: after a reset, calls at distances 12, 5, 5 and 8
	/// leave the first position given at 5, since equal distances never replace.
	/// </summary>
	public static void SetMousePickedPositionIFN(Vector3 position, float distanceFromCamera)
	{
		if (distanceFromCamera < WorldCursor.mousePickedPositionDistanceFromCamera)
		{
			WorldCursor.mousePickedPositionDistanceFromCamera = distanceFromCamera;
			WorldCursor.mousePickedPosition = position;
		}
	}

	/// <summary>
	/// Subclasses consume a cancel by returning to the base WorldCursor; the base cursor returns
	/// false so the cancel passes on to other handlers.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		if (base.GetType() != typeof(WorldCursor))
		{
			this.Back();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Drops back to the base cursor when the tracked object leaves the camera view, but not while
	/// the camera is still moving to focus, which would otherwise trigger it mid-move.
	/// </summary>
	public override void LateUpdate()
	{
		base.LateUpdate();
		if (this.TrackedWorldPositionable != null && this.ViewService.CurrentView != null && this.GlobalPositionningService != null)
		{
			IWorldViewCameraController worldViewCameraController = this.ViewService.CurrentView.CameraController as IWorldViewCameraController;
			if (worldViewCameraController == null)
			{
				return;
			}
			if (!worldViewCameraController.IsFocusing)
			{
				Vector3 position = this.GlobalPositionningService.Get3DPosition(this.TrackedWorldPositionable.WorldPosition);
				Vector3 viewportPoint = worldViewCameraController.Camera.WorldToViewportPoint(position);
				// z at or below zero means the point lies behind the camera; otherwise x and y are
				// tested against the camera rect, so with the default rect (0,0,1,1) a viewport
				// point of (1.2, 0.5, 30) falls outside and triggers Back.
				if (viewportPoint.z <= 0f || !worldViewCameraController.Camera.rect.Contains(viewportPoint))
				{
					this.Back();
				}
			}
		}
	}

	/// <summary>
	/// Filters only entity targets that are also world-positionable and only once a game has
	/// supplied worldPositionningService; rejection order is invalid position, unexplored by the
	/// empire, then not visible or not detected when the target requires it. Other targets go
	/// straight to the base check.
	/// </summary>
	public override bool ValidateHighlight(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		if (cursorTarget is AbstractEntityWorldCursorTarget)
		{
			IWorldPositionable worldPositionable = cursorTarget as IWorldPositionable;
			if (this.worldPositionningService != null && worldPositionable != null)
			{
				WorldPosition worldPosition = worldPositionable.WorldPosition;
				if (!worldPosition.IsValid)
				{
					return false;
				}
				Diagnostics.Assert(this.VisibilityService != null);
				int explorationBits = this.worldPositionningService.GetExplorationBits(worldPosition);
				if ((this.EmpireBits & explorationBits) == 0)
				{
					return false;
				}
				if ((cursorTarget as AbstractEntityWorldCursorTarget).HighlightRequiresVisibility)
				{
					bool isVisible = this.VisibilityService.IsWorldPositionVisible(worldPosition, this.EmpireBits);
					if (!isVisible)
					{
						return false;
					}
				}
				if ((cursorTarget as AbstractEntityWorldCursorTarget).HighlightRequiresDetection)
				{
					bool isDetected = this.VisibilityService.IsWorldPositionDetected(worldPosition, this.EmpireBits);
					if (!isDetected)
					{
						return false;
					}
				}
			}
		}
		return base.ValidateHighlight(cursorTarget);
	}

	/// <summary>
	/// Any world-positionable target must be visible to the empire before selection, and entity
	/// targets may also demand detection; the exploration test used for highlighting is not applied
	/// here.
	/// </summary>
	public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		if (cursorTarget is IWorldPositionable && this.worldPositionningService != null)
		{
			WorldPosition worldPosition = (cursorTarget as IWorldPositionable).WorldPosition;
			Diagnostics.Assert(this.VisibilityService != null);
			bool isVisible = this.VisibilityService.IsWorldPositionVisible(worldPosition, this.EmpireBits);
			if (!isVisible)
			{
				return false;
			}
			if (cursorTarget is AbstractEntityWorldCursorTarget)
			{
				if ((cursorTarget as AbstractEntityWorldCursorTarget).SelectionRequiresDetection)
				{
					bool isDetected = this.VisibilityService.IsWorldPositionDetected(worldPosition, this.EmpireBits);
					if (!isDetected)
					{
						return false;
					}
				}
			}
		}
		return base.ValidateSelection(cursorTarget);
	}

	/// <summary>
	/// Fetches the mouse cursor service on first use, then records the key locally before adding it
	/// to the service, so the two stay in step.
	/// </summary>
	protected void AddMouseCursorKey(StaticString key)
	{
		if (this.mouseCursorService == null)
		{
			this.mouseCursorService = Services.GetService<IMouseCursorService>();
			Diagnostics.Assert(this.mouseCursorService != null);
		}
		this.addedMouseCursorKeys.Add(key);
		this.mouseCursorService.AddKey(key);
	}

	/// <summary>
	/// Removes one recorded occurrence and the matching service key; keys this instance never added
	/// are ignored, and if no key was ever added the service is still null and nothing happens.
	/// </summary>
	protected void RemoveMouseCursorKeyIFN(StaticString key)
	{
		Diagnostics.Assert(this.mouseCursorService != null);
		if (this.mouseCursorService != null)
		{
			int index = this.addedMouseCursorKeys.IndexOf(key);
			if (index >= 0)
			{
				this.addedMouseCursorKeys.RemoveAt(index);
				this.mouseCursorService.RemoveKey(key);
			}
		}
	}

	/// <summary>
	/// Adds or removes only when the wanted state differs from the recorded one, so repeated calls
	/// with added = true add the key once.
	/// </summary>
	protected void SetMouseCursorKeyStatus(StaticString key, bool added)
	{
		bool isAdded = this.addedMouseCursorKeys.IndexOf(key) >= 0;
		if (added != isAdded)
		{
			if (added)
			{
				this.AddMouseCursorKey(key);
				return;
			}
			this.RemoveMouseCursorKeyIFN(key);
		}
	}

	protected bool ContainsCursorKey(StaticString key)
	{
		return this.addedMouseCursorKeys.IndexOf(key) >= 0;
	}

	/// <summary>
	/// Removes every key this instance recorded, one service call per recorded entry, including
	/// duplicates; called on deactivation.
	/// </summary>
	protected void ClearMouseCursorKey()
	{
		if (this.addedMouseCursorKeys.Count > 0)
		{
			Diagnostics.Assert(this.mouseCursorService != null);
			for (int i = 0; i < this.addedMouseCursorKeys.Count; i++)
			{
				this.mouseCursorService.RemoveKey(this.addedMouseCursorKeys[i]);
			}
			this.addedMouseCursorKeys.Clear();
		}
	}

	/// <summary>
	/// Returns to the base WorldCursor and, when this cursor allows selection, clears the
	/// selection; either step is skipped if its service was never resolved.
	/// </summary>
	protected void Back()
	{
		if (this.CursorService != null)
		{
			this.CursorService.ChangeCursorBack(typeof(WorldCursor));
		}
		if (base.AllowSelection && this.CursorTargetService != null)
		{
			this.CursorTargetService.Select(null);
		}
	}

	/// <summary>
	/// Selects the target before switching cursor type, so the new cursor can see it in
	/// SelectedCursorTargets if it is activated without parameters.
	/// </summary>
	protected virtual void ChangeCursor(Type cursorType, Cyrotor.Unity.View.CursorTarget cursorTarget, IGameEntity gameEntity)
	{
		Diagnostics.Assert(cursorTarget != null);
		Diagnostics.Assert(gameEntity != null);
		if (this.CursorTargetService != null)
		{
			this.CursorTargetService.Select(cursorTarget);
		}
		if (this.CursorService != null)
		{
			this.CursorService.ChangeCursor(cursorType, 
				cursorTarget, 
				gameEntity
				);
		}
	}

	/// <summary>
	/// The camera moves only when the focused object changes, but tracking is updated on every
	/// call; Focus(null) clears both focus and tracking.
	/// </summary>
	protected void Focus(IWorldPositionable worldPositionable, bool track = true)
	{
		if (WorldCursor.FocusedWorldPositionable != worldPositionable)
		{
			WorldCursor.FocusedWorldPositionable = worldPositionable;
			if (WorldCursor.FocusedWorldPositionable != null && this.ViewService.CurrentView != null && this.ViewService.CurrentView.CameraController is IWorldViewCameraController)
			{
				IWorldViewCameraController worldViewCameraController = this.ViewService.CurrentView.CameraController as IWorldViewCameraController;
				if (worldViewCameraController != null)
				{
					worldViewCameraController.FocusCameraAt(worldPositionable.WorldPosition, false, true);
				}
			}
		}
		if (track && this.IsAbleToTrackFocusedWorldPositionable)
		{
			this.TrackedWorldPositionable = worldPositionable;
			return;
		}
		this.TrackedWorldPositionable = null;
	}

	/// <summary>
	/// A non-null game loads the game-scoped services and resets pick state; null deactivates the
	/// cursor if active, then clears services and shared state. Fields are written directly, so no
	/// change events fire during the reset.
	/// </summary>
	protected virtual void GameChange(Cyrotor.Unity.Game.IGame game)
	{
		if (game != null)
		{
			this.EncounterRepositoryService = game.Services.GetService<IEncounterRepositoryService>();
			this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
			this.playerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
			this.VisibilityService = game.Services.GetService<IVisibilityService>();
			WorldCursor.highlightedWorldPosition = new WorldPosition(0, 0);
			WorldCursor.mousePickedPosition = new Vector3(0f, 0f, 0f);
			WorldCursor.mousePickedPositionDistanceFromCamera = float.MaxValue;
			return;
		}
		if (base.IsActive)
		{
			this.OnCursorActivate(false, new object[0]);
		}
		this.EncounterRepositoryService = null;
		this.worldPositionningService = null;
		this.playerControllerRepositoryService = null;
		this.VisibilityService = null;
		WorldCursor.highlightedRegion = null;
		WorldCursor.selectedRegion = null;
		WorldCursor.highlightedRegion = null;
		WorldCursor.highlightedWorldPosition = WorldPosition.Invalid;
		WorldCursor.mousePickedPosition = new Vector3(0f, 0f, 0f);
		WorldCursor.FocusedWorldPositionable = null;
		this.CursorTarget = null;
	}

	/// <summary>
	/// Only Create and Release actions are handled; other actions leave the cursor unchanged.
	/// </summary>
	private void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		if (e.Action == GameChangeAction.Create)
		{
			this.GameChange(e.Game);
			return;
		}
		if (e.Action == GameChangeAction.Release)
		{
			this.GameChange(null);
		}
	}

	/// <summary>
	/// Needs CursorTargetService, set by OnCursorInitialize, since it is used without a null check.
	/// The target comes from parameters[0] when it is a CursorTarget, else from the first selected
	/// target; the base WorldCursor also drops any focus.
	/// </summary>
	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		this.CursorTarget = null;
		this.TrackedWorldPositionable = null;
		if (activate)
		{
			this.AddMouseCursorKey(this.worldCursorTypeAsStaticStringForCursorKey);
			if (parameters != null && parameters.Length > 0)
			{
				this.CursorTarget = (parameters[0] as CursorTarget);
			}
			if (this.CursorTarget == null && this.CursorTargetService.SelectedCursorTargets != null && this.CursorTargetService.SelectedCursorTargets.Count > 0)
			{
				if (this.CursorTargetService.SelectedCursorTargets.Count != 1)
				{
					Diagnostics.LogWarning("Multiple cursor target selection is not supported; using first and ignoring additional ones...");
				}
				this.CursorTarget = (this.CursorTargetService.SelectedCursorTargets[0] as CursorTarget);
			}
			if (base.GetType() == typeof(WorldCursor))
			{
				this.Focus(null, true);
			}
			// Removal below builds a new delegate; delegates with the same target and method
			// compare equal, so -= unsubscribes the handler added here.
			WorldCursor.HighlightedWorldPositionChange += new EventHandler<HighlightedWorldPositionChangeEventArgs>(this.WorldCursor_HighlightedWorldPositionChange);
			this.CursorTargetService.CursorTargetHighlightChanged += new EventHandler<CursorTargetHighlightChangeEventArgs>(this.CursorTargetService_CursorTargetHighlightChanged);
		}
		else
		{
			this.ClearMouseCursorKey();
			WorldCursor.HighlightedWorldPositionChange -= new EventHandler<HighlightedWorldPositionChangeEventArgs>(this.WorldCursor_HighlightedWorldPositionChange);
			this.CursorTargetService.CursorTargetHighlightChanged -= new EventHandler<CursorTargetHighlightChangeEventArgs>(this.CursorTargetService_CursorTargetHighlightChanged);
		}
		// EmpireBits is read only when a game and the player service exist; otherwise it keeps its
		// previous value.
		if (this.GameService != null && this.GameService.Game != null && this.playerControllerRepositoryService != null)
		{
			if (activate)
			{
				this.playerControllerRepositoryService.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepositoryService_ActivePlayerControllerChange);
				if (this.playerControllerRepositoryService.ActivePlayerController != null && this.playerControllerRepositoryService.ActivePlayerController.Empire != null)
				{
					this.EmpireBits = this.playerControllerRepositoryService.ActivePlayerController.Empire.Bits;
					return;
				}
			}
			else
			{
				this.playerControllerRepositoryService.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepositoryService_ActivePlayerControllerChange);
			}
		}
	}

	/// <summary>
	/// Left clicks act only on a valid highlighted position: an unfinished encounter there opens
	/// EncounterWorldCursor, otherwise an empty highlight backs out when allowed. Right clicks back
	/// out when allowed; other buttons do nothing beyond the base handling.
	/// </summary>
	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Left:
			if (WorldCursor.HighlightedWorldPosition.IsValid)
			{
				if (this.EncounterRepositoryService != null && this.EncounterRepositoryService.Count > 0)
				{
					Game game = this.GameService.Game as Game;
					// The encounter grid is indexed by world position, so the lookup finds an
					// encounter whose battle zone covers the highlighted cell.
					GridMap<Encounter> gridMap = game.World.Atlas.GetMap(WorldAtlas.Maps.Encounters) as GridMap<Encounter>;
					Encounter encounter = WorldPositionExtension.GetValue<Encounter>(gridMap, WorldCursor.HighlightedWorldPosition);
					if (encounter != null && encounter.EncounterState != EncounterState.BattleHasEnded)
					{
						Diagnostics.Assert(encounter.BattleZone.Contains(WorldCursor.HighlightedWorldPosition));
						IViewService service = Services.GetService<IViewService>();
						if (service != null)
						{
							WorldView worldView = service.FindByType(typeof(WorldView)) as WorldView;
							if (worldView != null)
							{
								IWorldEntityFactoryService worldEntityFactoryService = worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>();
								if (worldEntityFactoryService != null)
								{
									GameObject gameObject = null;
									// The encounter's view object is found by its GUID, and its
									// child CursorTarget becomes the target of the encounter
									// cursor.
									if (worldEntityFactoryService.TryGetValue(encounter.GUID, out gameObject))
									{
										CursorTarget componentInChildren = gameObject.GetComponentInChildren<CursorTarget>();
										if (componentInChildren != null)
										{
											EncounterWorldCursor encounterWorldCursor = this.CursorService.CurrentCursor as EncounterWorldCursor;
											// Switches only when not already showing this same
											// encounter; the return still stops the click from
											// backing out.
											if (encounterWorldCursor == null || encounterWorldCursor.Encounter != encounter)
											{
												this.ChangeCursor(typeof(EncounterWorldCursor), componentInChildren, encounter);
											}
											return;
										}
									}
								}
							}
						}
					}
				}
				// When highlighted targets exist the click returns here, so Back is never called
				// over a target.
				if (this.CursorTargetService == null || this.CursorTargetService.HighlightedCursorTargets.Count <= 0)
				{
					if (this.IsAbleToBackOnLeftClick)
					{
						this.Back();
						return;
					}
				}
				else
				{
					return;
				}
			}
			break;
		case MouseButton.Right:
			if (this.IsAbleToBackOnRightClick)
			{
				this.Back();
				return;
			}
			break;
		default:
			return;
		}
	}

	/// <summary>
	/// Each service is resolved only while null, so the GameChange and technique subscriptions are
	/// made once; if a game or technique already exists, its handler runs at once so state matches.
	/// </summary>
	protected override void OnCursorInitialize()
	{
		base.OnCursorInitialize();
		if (this.guiTooltipService == null)
			this.guiTooltipService = Services.GetService<Cyrotor.Unity.Gui.IGuiTooltipService>() as IGuiTooltipService;
		if (this.CursorService == null)
		{
			this.CursorService = Services.GetService<Cyrotor.Unity.View.ICursorService>();
			Diagnostics.Assert(this.CursorService != null);
		}
		if (this.CursorTargetService == null)
		{
			this.CursorTargetService = Services.GetService<ICursorTargetService>();
			Diagnostics.Assert(this.CursorTargetService != null);
		}
		if (this.GameService == null)
		{
			this.GameService = Services.GetService<IGameService>();
			Diagnostics.Assert(this.GameService != null);
			this.GameService.GameChange += new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
			if (this.GameService.Game != null)
			{
				this.GameChange(this.GameService.Game);
			}
		}
		if (this.ViewService == null)
		{
			this.ViewService = Services.GetService<IViewService>();
			Diagnostics.Assert(this.ViewService != null);
			WorldView worldView = this.ViewService.FindByType(typeof(WorldView)) as WorldView;
			if (worldView == null)
			{
				Diagnostics.LogError("Unable to retrieve the worl view.");
				return;
			}
			worldView.WorldViewTechniqueChange += new EventHandler<WorldViewTechniqueChangeEventArgs>(this.WorldView_WorldViewTechniqueChanged);
			if (worldView.CurrentWorldViewTechnique != null)
			{
				this.WorldViewTechniqueChange(worldView.CurrentWorldViewTechnique);
			}
		}
	}

	/// <summary>
	/// A null technique clears the positioning service and deactivates the cursor, since LateUpdate
	/// and world view queries need it.
	/// </summary>
	protected virtual void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		if (technique != null)
		{
			this.GlobalPositionningService = technique.Services.GetService<IGlobalPositionningService>();
			return;
		}
		this.GlobalPositionningService = null;
		if (base.IsActive)
		{
			this.OnCursorActivate(false, new object[0]);
		}
	}

	/// <summary>
	/// Looks up the static HighlightedWorldPosition rather than the argument; on the change-event
	/// path they are equal because the setter stores before raising. Toggles the InEncounter key on
	/// when an unfinished encounter covers that cell.
	/// </summary>
	protected virtual void HandleEncounterMouseCursor(WorldPosition highlightedWorldPosition)
	{
		bool inEncounter = false;
		if (this.EncounterRepositoryService != null && this.EncounterRepositoryService.Count > 0)
		{
			Game game = this.GameService.Game as Game;
			GridMap<Encounter> gridMap = game.World.Atlas.GetMap(WorldAtlas.Maps.Encounters) as GridMap<Encounter>;
			Encounter encounter = WorldPositionExtension.GetValue<Encounter>(gridMap, WorldCursor.HighlightedWorldPosition);
			if (encounter != null)
			{
				Diagnostics.Assert(encounter.BattleZone.Contains(WorldCursor.HighlightedWorldPosition));
				inEncounter = (encounter.EncounterState != EncounterState.BattleHasEnded);
			}
		}
		this.SetMouseCursorKeyStatus(WorldCursor.InEncounterMouseCursorKey, inEncounter);
	}

	/// <summary>
	/// Hides the tooltip for invalid or unexplored positions. It picks the first highlighted target
	/// with a tooltip class, else the last one, e.g. [A(no class), B("Army"), C("City")] gives B;
	/// with no classed target the terrain tooltip is used. Filters apply to both.
	/// </summary>
	protected virtual void ShowTooltip(WorldPosition worldPosition)
	{
		if (this.guiTooltipService == null) return;

		// Returns without hiding, so any tooltip already shown stays while the mouse is covered.
		if (AgeManager.IsMouseCovered)
			return;

		if (worldPosition.IsValid)
		{
			if (this.worldPositionningService != null)
			{
				if (this.worldPositionningService != null)
				{
					if ((this.worldPositionningService.GetExplorationBits(worldPosition) & this.EmpireBits) == 0)
					{
						this.guiTooltipService.HideTooltip();
						return;
					}
				}
				else
				{
					this.guiTooltipService.HideTooltip();
					return;
				}
				AgeTransform cursorTooltipAnchor = this.guiTooltipService.GetCursorTooltipAnchor();
				AgeTooltipAnchorMode cursorTooltipAnchorMode = this.guiTooltipService.GetCursorTooltipAnchorMode();
				CursorTarget cursorTarget = null;
				if (this.CursorTargetService.HighlightedCursorTargets.Count > 0)
				{
					for (int i = 0; i < this.CursorTargetService.HighlightedCursorTargets.Count; i++)
					{
						if (cursorTarget == null)
						{
							cursorTarget = (this.CursorTargetService.HighlightedCursorTargets[i] as CursorTarget);
						}
                        else if (Cyrotor.StaticString.IsNullOrEmpty(cursorTarget.TooltipClass))
						{
							cursorTarget = (this.CursorTargetService.HighlightedCursorTargets[i] as CursorTarget);
						}
					}
				}
				// A target's tooltip needs a non-empty class and, when filters are set, its class
				// among them; otherwise the tooltip is hidden.
				if (cursorTarget != null && !Cyrotor.StaticString.IsNullOrEmpty(cursorTarget.TooltipClass))
				{
					if (this.TooltipFilters == null || Array.Exists(this.TooltipFilters, delegate(Cyrotor.StaticString match)
					{
						return match == cursorTarget.TooltipClass;
					}))
					{
						this.guiTooltipService.ShowTooltip(cursorTarget.TooltipClass, 
							cursorTarget.TooltipContent, 
							cursorTarget.TooltipContext, 
							cursorTooltipAnchor, 
							cursorTooltipAnchorMode, 
							0f, false);
						return;
					}
					this.guiTooltipService.HideTooltip();
					return;
				}
				else
				{
					// The terrain fallback passes the world position itself as the tooltip
					// context.
					if (this.TooltipFilters == null || Array.Exists(this.TooltipFilters, (Cyrotor.StaticString match) => match == (Cyrotor.StaticString)"Terrain"))
					{
                        this.guiTooltipService.ShowTooltip(
                            (Cyrotor.StaticString)"Terrain",
                            string.Empty,
							worldPosition,
							cursorTooltipAnchor,
							cursorTooltipAnchorMode,
                            0f, false);
                        return;
					}
					this.guiTooltipService.HideTooltip();
				}
			}
		}
		else
		{
			this.guiTooltipService.HideTooltip();
		}
	}

	/// <summary>
	/// Raised with a null sender since the state is static; the null check skips raising when
	/// nobody has subscribed.
	/// </summary>
	private static void OnHighlightedRegionChange(HighlightedRegionChangeEventArgs args)
	{
		if (WorldCursor.HighlightedRegionChange != null)
		{
			WorldCursor.HighlightedRegionChange(null, args);
		}
	}

	private static void OnHighlightedWorldPositionChange(HighlightedWorldPositionChangeEventArgs args)
	{
		if (WorldCursor.HighlightedWorldPositionChange != null)
		{
			WorldCursor.HighlightedWorldPositionChange(null, args);
		}
	}

	/// <summary>
	/// Handlers may set Cancel on the args; the SelectedRegion setter reads it after this returns.
	/// </summary>
	private static void OnSelectedRegionChange(SelectedRegionChangeEventArgs args)
	{
		if (WorldCursor.SelectedRegionChange != null)
		{
			WorldCursor.SelectedRegionChange(null, args);
		}
	}

	/// <summary>
	/// A player switch always returns to the base cursor; EmpireBits is updated only when the new
	/// controller has an empire, else it keeps the old value.
	/// </summary>
	private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		this.CursorService.ChangeCursorBack(typeof(WorldCursor));
		if (e.ActivePlayerController != null && e.ActivePlayerController.Empire != null)
		{
			this.EmpireBits = e.ActivePlayerController.Empire.Bits;
		}
	}

	/// <summary>
	/// Subscribed only while active, so only active cursors refresh the tooltip and encounter key
	/// when the highlighted cell changes.
	/// </summary>
	private void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
	{
		this.ShowTooltip(e.WorldPosition);
		this.HandleEncounterMouseCursor(e.WorldPosition);
	}

	/// <summary>
	/// Refreshes the tooltip when the highlighted targets change while the highlighted cell stays
	/// the same.
	/// </summary>
	private void CursorTargetService_CursorTargetHighlightChanged(object sender, CursorTargetHighlightChangeEventArgs e)
	{
		this.ShowTooltip(WorldCursor.HighlightedWorldPosition);
	}

	private void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
	{
		// Both Releasing and Released are treated as loss of the technique, so the cursor lets go
		// before release completes.
		if (e.Action == WorldViewTechniqueChangeAction.Released || e.Action == WorldViewTechniqueChangeAction.Releasing)
		{
			this.WorldViewTechniqueChange(null);
			return;
		}
		this.WorldViewTechniqueChange(e.WorldViewTechnique);
	}
}

/// <summary>
/// Carries the cursor type passed to its constructor and returns it from the Type override.
/// </summary>
public class ArmyActionWorldCursorAttribute : WorldPlacementCursorAttribute
{
	private Type cursorType;

	public ArmyActionWorldCursorAttribute(Type type)
	{
		this.cursorType = type;
	}

	public override Type Type
	{
		get
		{
			return this.cursorType;
		}
	}
}
