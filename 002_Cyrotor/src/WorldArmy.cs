/*
 * Mirrors one simulated Army in the 3D world: Ignite binds it to the Army, subscribes to the
 * Army's change events, parents it to the world patch for its position and spawns a child
 * WorldUnit for one chosen leader unit. Hero, sails and leader-removal events drop the current
 * WorldUnit and restart IgniteLeaderUnit as a coroutine one frame later, with the coroutine field
 * preventing two runs at once. Path, position, camouflage, shifting-form and privateer events are
 * forwarded to the WorldUnit and its pawns. Map boost effects are cached by name and pinned to the
 * pawn barycenter each LateUpdate, and Release undoes the subscriptions and destroys the cached
 * effects.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class WorldArmy : WorldEntity, IWorldEntityWithCulling, IWorldEntityWithInterfaceConstraintCulling
{
	protected Army army;

	/// <summary>
	/// The running IgniteLeaderUnit coroutine, or null. Handlers start a new one only while this is
	/// null, and the coroutine sets it back to null at its end.
	/// </summary>
	private UnityCoroutine coroutine;

	/// <summary>
	/// Unit whose WorldUnit is displayed. Null means none is spawned, which makes OnEnable restart
	/// spawning; unit-removal events compare the removed element against it.
	/// </summary>
	private Unit currentLeaderUnit;

	/// <summary>
	/// Fetched in Ignite and nulled in Release; OnWorldPositionChange only touches culling while it
	/// is set.
	/// </summary>
	[Ancillary]
	private IWorldEntityCullingService worldEntityCulling;

	[Ancillary]
	private IWorldEntityMappingService worldEntityMapping;

	private Cyrotor.Unity.Framework.IServiceProvider serviceProvider;

	/// <summary>
	/// Boost name to effect instance. Removing a boost only deactivates its entry; entries are
	/// destroyed and dropped only by ClearMapBoostEffects.
	/// </summary>
	private Dictionary<string, GameObject> mapBoosts;

	/// <summary>
	/// Controllers found under the current WorldUnit. Cleared whenever the leader or unit
	/// collection changes, so SetImmolatedVfxState collects them again.
	/// </summary>
	private List<ImmolateVfxController> immolateVfxControllers;

	/// <summary>
	/// Point above the army for its label. With a constraint: one unit up plus
	/// MaximumArmyLabelHeightDisplacement, offset from the barycenter dummy if present, else from
	/// the transform; e.g. displacement 2 and dummy at (5,0,3) gives (5,3,3). Without a constraint
	/// it is the transform position plus (0,1,0).
	/// </summary>
	public Vector3 AnchorPosition
	{
		get
		{
			Vector3 up = Vector3.up;
			if (this.WorldUnitInterfaceConstraint != null)
			{
				up.y += this.WorldUnitInterfaceConstraint.MaximumArmyLabelHeightDisplacement;
				if (this.WorldUnitInterfaceConstraint.WorldPawnBarycenterDummy != null)
				{
					up += this.WorldUnitInterfaceConstraint.WorldPawnBarycenterDummy.transform.position;
				}
				else
				{
					up += base.transform.position;
				}
				return up;
			}
			else
			{
				return base.transform.position + up;
			}
		}
	}

	bool IWorldEntityWithCulling.Visible
	{
		get;
		set;
	}

	/// <summary>
	/// Uses the first WorldUnitInterfaceConstraint under this object and logs an error if there are
	/// several. With none it returns false and keeps the previous constraint. IgniteLeaderUnit
	/// calls it after the WorldUnit is spawned, so the new unit's constraint is found.
	/// </summary>
	bool IWorldEntityWithCulling.PrepareForCulling()
	{
		WorldUnitInterfaceConstraint[] componentsInChildren = base.GetComponentsInChildren<WorldUnitInterfaceConstraint>();
		if (componentsInChildren.Length <= 0)
		{
			return false;
		}
		if (componentsInChildren.Length > 1)
		{
			Diagnostics.LogError("World army has {0} components of type 'WorldUnitInterfaceConstraint', only one shall be used.");
		}
		this.WorldUnitInterfaceConstraint = componentsInChildren[0];
		return true;
	}

	public Army Army
	{
		get
		{
			return this.army;
		}
		private set
		{
			this.army = value;
		}
	}

	public ArmyWorldCursorTarget CursorTarget
	{
		get;
		private set;
	}

	/// <summary>
	/// Reads and writes go straight to the Army, so setting it changes simulation state, not only
	/// the view.
	/// </summary>
	public override global::WorldOrientation WorldOrientation
	{
		get
		{
			return this.Army.WorldOrientation;
		}
		set
		{
			this.Army.WorldOrientation = value;
		}
	}

	public override global::WorldPosition WorldPosition
	{
		get
		{
			return this.Army.WorldPosition;
		}
	}

	public WorldUnit WorldUnit
	{
		get;
		private set;
	}

	protected ICursorService CursorService
	{
		get;
		private set;
	}

	protected IGlobalPositionningService GlobalPositionningService
	{
		get;
		private set;
	}

	private WorldUnitInterfaceConstraint WorldUnitInterfaceConstraint
	{
		get;
		set;
	}

	/// <summary>
	/// Army must be assigned before OnWorldPositionChange, which reads the position through it.
	/// WorldPathChange is subscribed only after the leader unit is ignited, and IgniteLeaderUnit
	/// replays the army's current path itself.
	/// </summary>
	public override IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		yield return base.Ignite(gameEntity, serviceProvider);
		this.serviceProvider = serviceProvider;
		this.immolateVfxControllers = new List<ImmolateVfxController>();
		this.CursorService = Services.GetService<ICursorService>();
		this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
		this.Army = (gameEntity as Army);
		if (this.Army == null)
		{
			throw new InvalidOperationException("The game entity is not an army.");
		}
		this.mapBoosts = new Dictionary<string, GameObject>();
		base.name = this.Army.Name;
		this.Army.WorldPositionChange += this.Army_WorldPositionChange;
		// Uses Game.Time as the arrival time without teleport. Here the WorldUnit and culling
		// service are still null, so only the transform parent and position are set.
		this.OnWorldPositionChange(Game.Time, false);
		this.Army.StandardUnitCollectionChange += this.Army_UnitCollectionChange;
		this.Army.HeroChange += this.Army_HeroChange;
		this.Army.SailsChange += this.Army_SailsChange;
		this.Army.ShiftingFormChange += this.Army_ShiftingFormChange;
		this.Army.PrivateersStateChange += this.Army_PrivateersStateChange;
		// Reuses a cursor target already on the object, otherwise adds one.
		this.CursorTarget = base.GetComponent<ArmyWorldCursorTarget>();
		if (this.CursorTarget == null)
		{
			this.CursorTarget = base.gameObject.AddComponent<ArmyWorldCursorTarget>();
		}
		this.CursorTarget.HighlightChanged += this.CursorTarget_HighlightChanged;
		this.CursorTarget.SelectionChanged += this.CursorTarget_SelectionChanged;
		this.worldEntityCulling = serviceProvider.GetService<IWorldEntityCullingService>();
		this.worldEntityMapping = serviceProvider.GetService<IWorldEntityMappingService>();
		// Runs the leader spawn nested with no frame delay; it is not stored in the coroutine
		// field.
		yield return this.IgniteLeaderUnit(0);
		this.Army.WorldPathChange += this.Army_WorldPathChange;
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		// These subscriptions depend on which downloadable content is shared. Release removes
		// every handler unconditionally, which is harmless because removing an unsubscribed
		// handler is a no-op.
		if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName))
		{
			this.Army.CamouflageChange += this.Army_CamouflageChange;
		}
		if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent9.ReadOnlyName))
		{
			this.Army.ArmyAction += this.Army_ArmyAction;
			// An army already aspirating when the view is built gets the "ArmyActionAspirate"
			// action replayed through OnArmyAction, so its presentation matches the current state.
			if (this.Army.IsAspirating)
			{
				ArmyAction armyAction = null;
				IDatabase<ArmyAction> database = Databases.GetDatabase<ArmyAction>(false);
				if (database.TryGetValue("ArmyActionAspirate", out armyAction))
				{
					this.army.OnArmyAction(armyAction, this.army);
				}
			}
		}
		if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName))
		{
			this.Army.MapBoostChange += this.Army_MapBoostChange;
			this.Army.Army_OnUnitsImmolated += this.Army_OnUnitImmolated;
		}
		yield break;
	}

	public override void Release()
	{
		base.Release();
		// CursorTarget is null if Ignite failed before assigning it.
		if (this.CursorTarget != null)
		{
			this.CursorTarget.HighlightChanged -= this.CursorTarget_HighlightChanged;
			this.CursorTarget.SelectionChanged -= this.CursorTarget_SelectionChanged;
		}
		this.Army.ArmyAction -= this.Army_ArmyAction;
		this.Army.CamouflageChange -= this.Army_CamouflageChange;
		this.Army.StandardUnitCollectionChange -= this.Army_UnitCollectionChange;
		this.Army.HeroChange -= this.Army_HeroChange;
		this.Army.SailsChange -= this.Army_SailsChange;
		this.Army.ShiftingFormChange -= this.Army_ShiftingFormChange;
		this.Army.PrivateersStateChange -= this.Army_PrivateersStateChange;
		this.Army.WorldPositionChange -= this.Army_WorldPositionChange;
		this.Army.WorldPathChange -= this.Army_WorldPathChange;
		this.Army.MapBoostChange -= this.Army_MapBoostChange;
		this.Army.Army_OnUnitsImmolated -= this.Army_OnUnitImmolated;
		this.worldEntityCulling = null;
		this.worldEntityMapping = null;
		this.WorldUnitInterfaceConstraint = null;
		if (this.WorldUnit != null)
		{
			this.WorldUnit.Release();
			this.WorldUnit = null;
		}
		// Only the list is cleared; the controllers live under the WorldUnit.
		if (this.immolateVfxControllers != null)
		{
			this.immolateVfxControllers.Clear();
		}
		this.GlobalPositionningService = null;
		this.CursorService = null;
		// Boost effects are destroyed last, after the WorldUnit has been released.
		this.ClearMapBoostEffects();
	}

	/// <summary>
	/// Highlight and selection both forward the cursor target as a whole, and the WorldUnit reads
	/// its full state.
	/// </summary>
	protected virtual void CursorTarget_HighlightChanged(object sender, CursorTargetEventArgs e)
	{
		if (this.WorldUnit != null)
		{
			this.WorldUnit.OnCusorTargetStateChange(this.CursorTarget);
		}
	}

	protected virtual void CursorTarget_SelectionChanged(object sender, CursorTargetEventArgs e)
	{
		if (this.WorldUnit != null)
		{
			this.WorldUnit.OnCusorTargetStateChange(this.CursorTarget);
		}
	}

	/// <summary>
	/// Handlers start respawning only while enabled, so a leader lost while disabled is respawned
	/// here on re-enable. StartCoroutine can finish synchronously, and IsFinished then clears the
	/// field so later events are not blocked. The transform is also snapped to the army's 3D
	/// position.
	/// </summary>
	protected virtual void OnEnable()
	{
		if (this.Army != null && this.currentLeaderUnit == null)
		{
			if (this.coroutine == null)
			{
				this.coroutine = UnityCoroutine.StartCoroutine(this, this.IgniteLeaderUnit(0), null);
				if (this.coroutine.IsFinished)
				{
					this.coroutine = null;
				}
			}
			if (this.GlobalPositionningService != null)
			{
				base.transform.position = this.GlobalPositionningService.Get3DPosition(this.Army.WorldPosition);
			}
		}
	}

	private void Army_ArmyAction(object sender, ArmyActionEventArgs e)
	{
		// Only actions of this army with an action definition are handled.
		if (e != null && e.Army != null && e.Army == this.Army && e.ArmyAction != null)
		{
			// The animation is forwarded only when the action names both an animation parameter
			// and its type.
			if (!string.IsNullOrEmpty(e.ArmyAction.AnimationParameterName) && !string.IsNullOrEmpty(e.ArmyAction.AnimationParameterType) && this.WorldUnit != null)
			{
				this.WorldUnit.OnArmyAction(e.ArmyAction);
			}
			if (e.Target != null)
			{
				if (e.Target.WorldPosition.IsValid && this.GlobalPositionningService != null && !string.IsNullOrEmpty(e.ArmyAction.WorldFX))
				{
					// The world FX is loaded by resource path and parented to the patch of this
					// army's position, but placed at the target's 3D position.
					UnityEngine.Object worldFxPrefab = Resources.Load(e.ArmyAction.WorldFX);
					if (worldFxPrefab != null)
					{
						GameObject worldFx = UnityEngine.Object.Instantiate(worldFxPrefab) as GameObject;
						if (worldFx != null)
						{
							WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.WorldPosition);
							worldFx.transform.parent = worldPatch.transform;
							Vector3 localPosition = this.GlobalPositionningService.Get3DPosition(e.Target.WorldPosition);
							worldFx.transform.position = localPosition;
						}
					}
				}
			}
		}
	}

	private void Army_CamouflageChange(object sender, EventArgs e)
	{
		if (this.WorldUnit != null && this.WorldUnit.WorldPawns != null)
		{
			// Null pawn slots are skipped.
			for (int i = 0; i < this.WorldUnit.WorldPawns.Length; i++)
			{
				if (this.WorldUnit.WorldPawns[i] != null)
				{
					this.WorldUnit.WorldPawns[i].UpdateCamouflagedState();
				}
			}
		}
	}

	/// <summary>
	/// Boost effects are hidden before the unit goes because they are parented to its first pawn;
	/// AddMapBoostFxs reattaches them to the new unit. Spawning waits one frame through
	/// IgniteLeaderUnit(1).
	/// </summary>
	private void Army_HeroChange(object sender, HeroChangeEventArgs e)
	{
		this.currentLeaderUnit = null;
		if (this.WorldUnit != null)
		{
			this.DisableMapBoostEffects();
			this.KillCurrentWorldUnit(false);
		}
		if (base.enabled && this.coroutine == null)
		{
			this.coroutine = UnityCoroutine.StartCoroutine(this, this.IgniteLeaderUnit(1), null);
			if (this.coroutine.IsFinished)
			{
				this.coroutine = null;
			}
		}
	}

	private void Army_PrivateersStateChange(object sender, EventArgs e)
	{
		if (this.WorldUnit != null && this.WorldUnit.WorldPawns != null)
		{
			for (int i = 0; i < this.WorldUnit.WorldPawns.Length; i++)
			{
				if (this.WorldUnit.WorldPawns[i] != null)
				{
					this.WorldUnit.WorldPawns[i].SetupFactionColor();
				}
			}
		}
	}

	/// <summary>
	/// Sails change swaps the displayed unit the same way, with a one-frame delay.
	/// </summary>
	private void Army_SailsChange(object sender, EventArgs e)
	{
		this.currentLeaderUnit = null;
		if (this.WorldUnit != null)
		{
			this.KillCurrentWorldUnit(false);
		}
		if (base.enabled && this.coroutine == null)
		{
			this.coroutine = UnityCoroutine.StartCoroutine(this, this.IgniteLeaderUnit(1), null);
			if (this.coroutine.IsFinished)
			{
				this.coroutine = null;
			}
		}
	}

	private void Army_ShiftingFormChange(object sender, EventArgs e)
	{
		if (this.WorldUnit != null && this.WorldUnit.WorldPawns != null)
		{
			for (int i = 0; i < this.WorldUnit.WorldPawns.Length; i++)
			{
				if (this.WorldUnit.WorldPawns[i] != null)
				{
					// The event args are read as ArmyShiftingFormChangeEventArgs to get the
					// force-shift flag.
					this.WorldUnit.WorldPawns[i].UpdateShiftingFormState((e as ArmyShiftingFormChangeEventArgs).IsForceShift);
				}
			}
		}
	}

	private void Army_UnitCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Only removal of the displayed leader respawns the unit. Any other change refreshes the
		// immolate VFX instead, clearing the controller cache so it is collected again.
		if (e.Action == CollectionChangeAction.Remove && e.Element == this.currentLeaderUnit)
		{
			this.currentLeaderUnit = null;
			if (this.WorldUnit != null)
			{
				this.KillCurrentWorldUnit(false);
			}
			if (base.enabled && this.coroutine == null)
			{
				this.coroutine = UnityCoroutine.StartCoroutine(this, this.IgniteLeaderUnit(1), null);
				if (this.coroutine.IsFinished)
				{
					this.coroutine = null;
				}
			}
		}
		else
		{
			this.immolateVfxControllers.Clear();
			if (DepartmentOfTheInterior.CanImmolateUnits(this.army.Empire))
			{
				this.SetImmolatedVfxState(this.IsArmyImmolated());
			}
		}
	}

	/// <summary>
	/// Turns an army path into the section the pawns should follow. A double.MaxValue arrival time
	/// is ignored, a null path stops tracking at the army's current position and orientation, and
	/// paths whose ShortestLength is 1 or less are ignored.
	/// </summary>
	private void Army_WorldPathChange(object sender, ArmyWorldPathChangeEventArgs eventArgs)
	{
		if (this.WorldUnit == null)
		{
			return;
		}
		if (eventArgs.EstimatedTimeOfArrival == double.MaxValue)
		{
			return;
		}
		if (eventArgs.WorldPath == null)
		{
			this.WorldUnit.StopPawnTracking(this.army.WorldPosition, Game.Time, this.army.WorldOrientation, 1f);
			return;
		}
		if (eventArgs.WorldPath.ShortestLength <= 1)
		{
			return;
		}
		WorldPosition[] trackedPath;
		// A path longer than ShortestLength is cut to its first ShortestLength positions. If the
		// army already stands at or beyond that index, nothing is tracked.
		if (eventArgs.WorldPath.Length > eventArgs.WorldPath.ShortestLength)
		{
			if (eventArgs.WorldPath.WorldPositions != null)
			{
				int armyPositionIndex = Array.IndexOf<WorldPosition>(eventArgs.WorldPath.WorldPositions, this.WorldPosition);
				if (armyPositionIndex != -1 && armyPositionIndex >= eventArgs.WorldPath.ShortestLength)
				{
					return;
				}
			}
			trackedPath = new WorldPosition[eventArgs.WorldPath.ShortestLength];
			Array.Copy(eventArgs.WorldPath.WorldPositions, trackedPath, eventArgs.WorldPath.ShortestLength);
		}
		else
		{
			trackedPath = eventArgs.WorldPath.WorldPositions;
		}
		// If the army's position is found at index i > 1, the path is restarted one step before
		// it. Example: 6 positions with the army at index 3 gives a new length of 6-3+1=4, copied
		// from index 2, so positions 2 to 5. At index 0 or 1, or if not found, the path is kept
		// whole.
		for (int i = 0; i < trackedPath.Length; i++)
		{
			if (this.Army.WorldPosition == trackedPath[i])
			{
				if (i > 1)
				{
					WorldPosition[] trimmedPath = new WorldPosition[trackedPath.Length - i + 1];
					Array.Copy(trackedPath, i - 1, trimmedPath, 0, trackedPath.Length - i + 1);
					trackedPath = trimmedPath;
				}
				break;
			}
		}
		// The arrival time comes from the event's army, not from the event args.
		this.WorldUnit.StartPawnTracking(trackedPath, eventArgs.Army.EstimatedTimeOfArrival, true, global::WorldOrientation.Undefined, PathfindingFlags.None, true, 1f);
	}

	private void Army_WorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
	{
		this.OnWorldPositionChange(e.EstimatedTimeOfArrival, e.IsATeleport);
	}

	/// <summary>
	/// Reparents the transform to the world patch of the new position and moves it to its 3D point.
	/// The WorldUnit gets the displacement, e.g. old (0,0,0) and new (2,0,1) give (2,0,1); a
	/// teleport passes zero. Finally the culling service is touched so it re-evaluates this entity.
	/// </summary>
	private void OnWorldPositionChange(double estimatedTimeOfArrival, bool shouldTeleport = false)
	{
		WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.WorldPosition);
		base.transform.parent = worldPatch.transform;
		Vector3 oldPosition = base.transform.position;
		Vector3 newPosition = this.GlobalPositionningService.Get3DPosition(this.Army.WorldPosition);
		base.transform.position = newPosition;
		if (this.WorldUnit != null)
		{
			this.WorldUnit.OnWorldPositionChange(this.WorldPosition, (!shouldTeleport) ? (newPosition - oldPosition) : Vector3.zero, estimatedTimeOfArrival);
		}
		if (this.worldEntityCulling != null)
		{
			this.worldEntityCulling.Touch(this);
		}
	}

	/// <summary>
	/// Waits delayFrames frames, then picks the leader: the hero if there is one, otherwise a
	/// standard unit.
	/// </summary>
	private IEnumerator IgniteLeaderUnit(int delayFrames)
	{
		while (delayFrames-- > 0)
		{
			yield return null;
		}
		Unit leaderUnit = this.army.Hero;
		if (leaderUnit == null && this.Army.StandardUnits.Count > 0)
		{
			int i = 0;
			float health = 0f;
			do
			{
				leaderUnit = this.Army.StandardUnits[i];
				health = leaderUnit.GetPropertyValue(SimulationProperties.Health);
				i++;
			}
			while (health <= 0f && i < this.Army.StandardUnits.Count);
			if (leaderUnit == null && health > 0f)
			{
				leaderUnit = this.Army.StandardUnits[i];
			}
			// From the first standard unit, every later living unit is compared. A seafaring unit
			// replaces a non-seafaring leader, and within the same kind the higher maximum health
			// wins, with ties keeping the earlier unit. Example: A land 50, B seafaring 20, C
			// seafaring 30 gives B over A, then C over B, so C leads.
			leaderUnit = this.Army.StandardUnits[0];
			bool leaderUnitIsSeafaringUnit = leaderUnit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit);
			float leaderUnitMaximumHealth = leaderUnit.GetPropertyValue(SimulationProperties.MaximumHealth);
			for (i = 1; i < this.Army.StandardUnits.Count; i++)
			{
				Unit unit = this.Army.StandardUnits[i];
				float unitHealth = unit.GetPropertyValue(SimulationProperties.Health);
				if (unitHealth > 0f)
				{
					bool unitIsSeafaringUnit = unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit);
					float unitMaximumHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
					if (((!leaderUnitIsSeafaringUnit && unitIsSeafaringUnit) || (leaderUnitIsSeafaringUnit == unitIsSeafaringUnit && leaderUnitMaximumHealth < unitMaximumHealth)))
					{
						leaderUnit = unit;
						leaderUnitIsSeafaringUnit = unitIsSeafaringUnit;
						leaderUnitMaximumHealth = unitMaximumHealth;
					}
				}
			}
		}
		// With no hero and no standard units the leader is null and no WorldUnit is spawned, but
		// the remaining steps still run.
		this.currentLeaderUnit = leaderUnit;
		if (this.currentLeaderUnit != null)
		{
			// The mapping service instantiates the unit's prefab under the "WorldUnit" key; a
			// missing prefab or a missing WorldUnit component throws.
			GameObject unitGameObject = this.worldEntityMapping.Instantiate(this.currentLeaderUnit, "WorldUnit", null);
			if (unitGameObject == null)
			{
				throw new InvalidOperationException("The unit prefab does not exist.");
			}
			// Parented at the local origin so the unit moves with the army transform.
			unitGameObject.transform.parent = base.transform;
			unitGameObject.transform.localPosition = Vector3.zero;
			unitGameObject.transform.localRotation = Quaternion.identity;
			this.WorldUnit = unitGameObject.GetComponent<WorldUnit>();
			if (this.WorldUnit == null)
			{
				throw new InvalidOperationException("The unit prefab has no world unit class on it.");
			}
			this.WorldUnit.WorldPosition = this.WorldPosition;
			this.WorldUnit.WorldOrientation = this.WorldOrientation;
			// The WorldUnit is fully ignited before culling preparation looks for its constraint.
			yield return this.WorldUnit.Ignite(this.currentLeaderUnit, this.serviceProvider);
		}
		((IWorldEntityWithCulling)this).PrepareForCulling();
		if (this.Army.WorldPath != null)
		{
			// Replays the army's current path so a unit spawned mid-move starts tracking at once.
			this.Army_WorldPathChange(this, new ArmyWorldPathChangeEventArgs(this.Army, this.Army.WorldPath, this.Army.EstimatedTimeOfArrival));
		}
		// Reattaches the army's boosts to the new unit.
		if (this.Army.MapBoostsOnArmy.Count > 0)
		{
			this.AddMapBoostFxs();
		}
		this.immolateVfxControllers.Clear();
		if (DepartmentOfTheInterior.CanImmolateUnits(this.army.Empire))
		{
			this.SetImmolatedVfxState(this.IsArmyImmolated());
		}
		// Cleared last so the next hero, sails or removal event can start a new run.
		this.coroutine = null;
		yield break;
	}

	/// <summary>
	/// An instant kill, or a WorldUnit whose object is inactive, is released and destroyed at once.
	/// Otherwise the WorldUnit starts its own auto-kill delay and handles its removal. Either way
	/// the reference is dropped so a new unit can be spawned.
	/// </summary>
	private void KillCurrentWorldUnit(bool instant)
	{
		if (instant || (this.WorldUnit.gameObject != null && !this.WorldUnit.gameObject.activeSelf))
		{
			this.WorldUnit.Release();
			UnityEngine.Object.DestroyImmediate(this.WorldUnit.gameObject);
		}
		else
		{
			this.WorldUnit.BeginAutoKillDelayPeriod();
		}
		this.WorldUnit = null;
	}

	private void Army_OnUnitImmolated(object sender, ArmyUnitsImmolatedEventArgs eventArgs)
	{
		// The event's immolated flag is applied directly, without rescanning the units.
		if (this.WorldUnit != null)
		{
			this.SetImmolatedVfxState(eventArgs.UnitImmolated);
		}
	}

	/// <summary>
	/// True if any unit in army.Units, not only standard units, is already immolated.
	/// </summary>
	private bool IsArmyImmolated()
	{
		foreach (Unit unit in this.army.Units)
		{
			if (unit != null && unit.IsAlreadyImmolated())
			{
				return true;
			}
		}
		return false;
	}

	private void SetImmolatedVfxState(bool active)
	{
		// Collects only active controllers, and only when the cache is empty and a WorldUnit
		// exists. If none are found, the search repeats on the next call.
		if (this.immolateVfxControllers.Count == 0 && this.WorldUnit != null)
		{
			this.immolateVfxControllers = this.WorldUnit.GetComponentsInChildren<ImmolateVfxController>(false).ToList<ImmolateVfxController>();
		}
		if (this.immolateVfxControllers.Count > 0)
		{
			for (int i = 0; i < this.immolateVfxControllers.Count; i++)
			{
				this.immolateVfxControllers[i].isImmolated = active;
			}
		}
	}

	/// <summary>
	/// Boost effects are cached by boost name. Reapplying a cached boost reparents and re-enables
	/// the same object instead of loading it again. Any action other than Add only hides the
	/// effect, so it can come back later.
	/// </summary>
	private void Army_MapBoostChange(object sender, ArmyMapBoostChangeEventArgs eventArgs)
	{
		// Prefab path built from the boost name, e.g. "Haste" gives "Prefabs/MapBoost/Haste_Ch".
		string path = "Prefabs/MapBoost/" + eventArgs.MapBoostInfo.BoostName + "_Ch";
		switch (eventArgs.MapBoostInfo.Action)
		{
		case MapBoostChangeAction.Add:
		{
			GameObject boostFx;
			if (this.mapBoosts.TryGetValue(eventArgs.MapBoostInfo.BoostName, out boostFx))
			{
				// Effects attach to the first pawn at the barycenter dummy. A cached effect with
				// no WorldUnit stays hidden until AddMapBoostFxs runs for a new unit.
				if (this.WorldUnit != null && boostFx != null && this.WorldUnit.WorldPawns[0] != null)
				{
					boostFx.transform.parent = this.WorldUnit.WorldPawns[0].transform;
					boostFx.transform.position = this.WorldUnit.PawnBarycenterDummy.transform.position;
					boostFx.SetActive(true);
					this.WorldUnit.WorldPawns[0].UpdateExtractedMaterials();
				}
			}
			else
			{
				UnityEngine.Object boostFxPrefab = Resources.Load(path);
				// If the prefab or the WorldUnit is missing, nothing is cached, so a later Add
				// tries the load again.
				if (boostFxPrefab != null && this.WorldUnit != null && this.WorldUnit.WorldPawns[0] != null)
				{
					GameObject boostFxInstance = UnityEngine.Object.Instantiate(boostFxPrefab) as GameObject;
					if (boostFxInstance != null)
					{
						boostFxInstance.transform.parent = this.WorldUnit.WorldPawns[0].transform;
						boostFxInstance.transform.position = this.WorldUnit.PawnBarycenterDummy.transform.position;
						this.WorldUnit.WorldPawns[0].UpdateExtractedMaterials();
						this.mapBoosts.Add(eventArgs.MapBoostInfo.BoostName, boostFxInstance);
					}
				}
			}
			break;
		}
		default:
		{
			GameObject boostFx;
			if (this.mapBoosts.TryGetValue(eventArgs.MapBoostInfo.BoostName, out boostFx))
			{
				if (boostFx != null)
				{
					boostFx.SetActive(false);
				}
				else
				{
					Diagnostics.LogWarning("Army_MapBoostChange: Trying to remove a boostFx that is null ");
				}
			}
			break;
		}
		}
	}

	/// <summary>
	/// Applies every boost on the army to a freshly spawned WorldUnit, with the same logic as the
	/// Add case, and logs warnings when a cached effect cannot be attached.
	/// </summary>
	private void AddMapBoostFxs()
	{
		for (int i = 0; i < this.Army.MapBoostsOnArmy.Count; i++)
		{
			GameObject boostFx;
			if (this.mapBoosts.TryGetValue(this.Army.MapBoostsOnArmy[i], out boostFx))
			{
				if (this.WorldUnit != null && boostFx != null && this.WorldUnit.WorldPawns[0] != null)
				{
					boostFx.transform.parent = this.WorldUnit.WorldPawns[0].transform;
					boostFx.transform.position = this.WorldUnit.PawnBarycenterDummy.transform.position;
					boostFx.SetActive(true);
					this.WorldUnit.WorldPawns[0].UpdateExtractedMaterials();
				}
				else
				{
					Diagnostics.LogWarning("AddMapBoostFxs: WorldUnit is null? " + (this.WorldUnit == null));
					Diagnostics.LogWarning("AddMapBoostFxs: BoostFx is null? " + (boostFx == null));
				}
			}
			else
			{
				string path = "Prefabs/MapBoost/" + this.Army.MapBoostsOnArmy[i] + "_Ch";
				UnityEngine.Object boostFxPrefab = Resources.Load(path);
				if (boostFxPrefab != null && this.WorldUnit != null && this.WorldUnit.WorldPawns[0] != null)
				{
					GameObject boostFxInstance = UnityEngine.Object.Instantiate(boostFxPrefab) as GameObject;
					if (boostFxInstance != null)
					{
						boostFxInstance.transform.parent = this.WorldUnit.WorldPawns[0].transform;
						boostFxInstance.transform.position = this.WorldUnit.PawnBarycenterDummy.transform.position;
						this.WorldUnit.WorldPawns[0].UpdateExtractedMaterials();
						this.mapBoosts.Add(this.Army.MapBoostsOnArmy[i], boostFxInstance);
					}
				}
			}
		}
	}

	private void ClearMapBoostEffects()
	{
		if (this.mapBoosts != null)
		{
			foreach (GameObject boostFx in this.mapBoosts.Values)
			{
				if (boostFx != null)
				{
					// Unparented before DestroyImmediate so it is detached from the pawn hierarchy
					// first; the dictionary is cleared afterwards.
					boostFx.transform.parent = null;
					UnityEngine.Object.DestroyImmediate(boostFx);
				}
				else
				{
					Diagnostics.LogWarning("MapBoostFx is null");
				}
			}
			this.mapBoosts.Clear();
		}
	}

	/// <summary>
	/// Only hides the effects and keeps their entries, so AddMapBoostFxs can reattach them later
	/// without reloading.
	/// </summary>
	private void DisableMapBoostEffects()
	{
		if (this.mapBoosts != null)
		{
			foreach (GameObject boostFx in this.mapBoosts.Values)
			{
				if (boostFx == null)
				{
					Diagnostics.LogError("DisableMapBoostEffects: MapBoostFx is null");
				}
				else
				{
					boostFx.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Runs after Update, so the effects follow the pawn barycenter after the pawns have moved this
	/// frame.
	/// </summary>
	private void LateUpdate()
	{
		if (this.WorldUnit != null && this.WorldUnit.PawnBarycenterDummy != null)
		{
			foreach (GameObject boostFx in this.mapBoosts.Values)
			{
				if (boostFx != null && boostFx.transform != null)
				{
					boostFx.transform.position = this.WorldUnit.PawnBarycenterDummy.transform.position;
				}
			}
		}
	}

	/// <summary>
	/// Lets a WorldArmy be passed where an Army is expected; the Army property is read from
	/// worldArmy.
	/// </summary>
	public static implicit operator Army(WorldArmy worldArmy)
	{
		return worldArmy.Army;
	}

	Transform IWorldEntityWithCulling.Transform
	{
		get
		{
			return this.Transform;
		}
	}
}
