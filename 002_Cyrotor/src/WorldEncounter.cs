/*
 * Shows a battle encounter on the world map. It creates one battle-unit object per encounter unit
 * of each contender, walks the units to their deployment tiles, and draws the battle boundary,
 * deployment areas, reachable-area overlay and reinforcement banners. Ignite subscribes to the
 * Encounter's events and replays the contenders already present as Add changes; from then on the
 * handlers drive the flow. ReadyForBattle builds the battle-zone ghost, BattleIsPending moves the
 * units and starts the battle, BattleIsReporting sends units home and restores armies, and
 * BattleHasEnded clears the overlays. Round, targeting and deployment reports go to
 * WorldBattleDirector, and ready or finished orders are posted through the active player
 * controller. Release undoes the subscriptions and destroys the objects it owns.
 */
using Cyrotor;
using Cyrotor.Unity.Alteration;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Traits;
using Cyrotor.Unity.View;
using Cyrotor.WorldGenerator.Generator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class WorldEncounter : WorldEntity
{
	private const float ContenderDeploymentZoneColorAlpha = 0.8f;

	/// <summary>
	/// Instantiated once per encounter unit in ContenderAdded. Ignite asserts it is assigned, but
	/// only when the battle is not automatic.
	/// </summary>
	public GameObject WorldBattleUnitPrefab;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private IWorldEntityFactoryService worldEntityFactoryService;

	private IPathfindingService pathfindingService;

	private Cyrotor.Unity.Framework.IServiceProvider serviceProvider;

	private IWorldPositionningService worldPositionningService;

	private IGlobalPositionningService globalPositionningService;

	private IVisibilityRendererService visibilityRendererService;

	/// <summary>
	/// Parent of the reinforcement banners. GenerateBattleZoneGhost creates it with no parent, so
	/// its offset is a world-space position; ClearBattleZoneGhostIFN destroys it.
	/// </summary>
	private GameObject battleZoneGameObject;

	/// <summary>
	/// Kept across regenerations: ClearBattleZoneGhostIFN only deactivates it, and only
	/// BattleEnd-independent Release destroys it.
	/// </summary>
	private GameObject battleBoundaryGameObject;

	/// <summary>
	/// Root of the per-contender deployment-area objects, parented to the world patch of the battle
	/// zone's first position.
	/// </summary>
	private GameObject battleDeploymentGameObject;

	/// <summary>
	/// Reused between calls: hiding keeps the object, and only a destroying clear sets it back to
	/// null.
	/// </summary>
	private GameObject battleUnitReachablePositionsGameObject;

	/// <summary>
	/// Deployment-area objects indexed by contender position in WorldContenders, so a regeneration
	/// reuses the object at the same index.
	/// </summary>
	private List<GameObject> battleDeploymentSubGameObject;

	/// <summary>
	/// Filled by RegisterCastedSpellGhost and emptied, with each object destroyed, at every round
	/// update.
	/// </summary>
	private List<GameObject> castedSpellGhostGameObjects;

	/// <summary>
	/// Records exactly the hexes handed to the visibility renderer, so that only those are removed
	/// later.
	/// </summary>
	private List<WorldPosition> battleZoneHexAdded;

	private bool selected;

	/// <summary>
	/// Set true when the boundary is generated and false when reporting begins; passed as the
	/// visible flag whenever the boundary material is refreshed.
	/// </summary>
	private bool boundaryIsVisible;

	/// <summary>
	/// Backing delegate for the UnitsRoundRankingRefreshed event, invoked by
	/// OnUnitsRoundRankingRefreshed.
	/// </summary>
	private EventHandler unitsRoundRankingRefreshed;

	/// <summary>
	/// Units whose deployment move has not finished yet. Each is subscribed once to
	/// AllEventsFinished, and deployment is reported finished when the list empties while the
	/// battle is pending.
	/// </summary>
	private List<WorldBattleUnit> deploymentMovingUnits = new List<WorldBattleUnit>();

	public WorldBattleDirector WorldBattleDirector { get; private set; }

	public List<WorldContender> WorldContenders { get; private set; }

	/// <summary>
	/// The setter acts only on a real change, then refreshes the boundary material without
	/// resetting its visibility timer.
	/// </summary>
	public bool Selected
	{
		get
		{
			return this.selected;
		}
		set
		{
			if (this.selected != value)
			{
				this.selected = value;
				this.OnSelectedChange();
			}
		}
	}

	public Encounter Encounter { get; private set; }

	/// <summary>
	/// Read from lobby data in Awake, with a default of 1 when the lobby holds no value.
	/// </summary>
	public float EncounterSpeedScaleFactor { get; set; }

	/// <summary>
	/// Scans contenders in list order and returns the first unit whose GUID matches, or null. Needs
	/// WorldContenders, which Ignite creates only for non-automatic battles.
	/// </summary>
	public WorldBattleUnit GetWorldBattleUnitByGUID(GameEntityGUID unitGUID)
	{
		WorldBattleUnit result = null;
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			result = this.WorldContenders[i].WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == unitGUID);
			if (result != null)
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// With destroyObject false, the overlay is kept for reuse but rendered invisible with a reset
	/// timer. With true, it is destroyed and the field cleared, so the next generation instantiates
	/// a new one.
	/// </summary>
	public void ClearBattleUnitReachablePositionsZoneGhostIFN(bool destroyObject)
	{
		if (this.battleUnitReachablePositionsGameObject != null)
		{
			if (destroyObject)
			{
				UnityEngine.Object.DestroyImmediate(this.battleUnitReachablePositionsGameObject, true);
				this.battleUnitReachablePositionsGameObject = null;
			}
			else
			{
				this.SetMaterialSelectionStatus(this.battleUnitReachablePositionsGameObject, this.selected, false, true);
			}
		}
	}

	/// <summary>
	/// Hides any previous overlay first, so a unit with no reachable positions leaves the overlay
	/// hidden. Otherwise it creates the overlay if needed and gives it the unit's positions.
	/// </summary>
	public void GenerateBattleUnitReachablePositionsZoneGhost(WorldBattleUnit unit)
	{
		this.ClearBattleUnitReachablePositionsZoneGhostIFN(false);
		if (unit.ReachablePositions == null)
		{
			return;
		}
		// The battle zone must hold at least one position, because First throws on an empty
		// sequence. That position anchors the renderer and selects the world patch.
		WorldPosition anyPositionWithinDistrict = this.Encounter.BattleZone.GetWorldPositions().First<WorldPosition>();
		WorldPatch worldPatch = this.globalPositionningService.GetWorldPatch(anyPositionWithinDistrict);
		if (this.battleUnitReachablePositionsGameObject == null)
		{
			this.battleUnitReachablePositionsGameObject = this.InstantiateGameObjectFromPrefabNameAndInitMeshFilter("Prefabs/Encounters/WorldEncounterUnitReachableArea", this.battleDeploymentGameObject.transform, false);
			// Reparented to the patch root right after creation. The small 0.005 height offset
			// lifts it off the ground surface.
			this.battleUnitReachablePositionsGameObject.transform.parent = worldPatch.RootedTransform;
			this.battleUnitReachablePositionsGameObject.transform.localPosition = new Vector3(0f, 0.005f, 0f);
		}
		WorldAreaHexagonRenderer component = this.battleUnitReachablePositionsGameObject.GetComponent<WorldAreaHexagonRenderer>();
		if (component == null)
		{
			Diagnostics.LogError("Unable to find component of type {0} in {1}", new object[]
			{
				"WorldAreaHexagonRenderer",
				this.battleUnitReachablePositionsGameObject.name
			});
		}
		else
		{
			component.SetWorldArea(unit.ReachablePositions, anyPositionWithinDistrict, this.globalPositionningService);
		}
		// Shown with visible true and a reset timer, while keeping the current selection state.
		component.SetMaterialSelectionStatus(this.selected, true, true);
	}

	/// <summary>
	/// Coroutine. Runs base ignition first, then stores the Encounter. For an automatic battle it
	/// stops there, so no director, contenders, services or event subscriptions exist, and Release
	/// relies on its null checks for that case.
	/// </summary>
	public override IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		yield return base.Ignite(gameEntity, serviceProvider);
		Diagnostics.Assert(gameEntity is Encounter);
		this.Encounter = (gameEntity as Encounter);
		if (this.Encounter.OrderCreateEncounter.IsAutomaticBattle)
		{
			yield break;
		}
		Diagnostics.Assert(this.WorldBattleUnitPrefab != null);
		this.WorldBattleDirector = new WorldBattleDirector();
		// The director is ignited before any contender exists, since contender events handled
		// below may reach it.
		yield return this.WorldBattleDirector.Ignite(this, serviceProvider);
		this.WorldContenders = new List<WorldContender>();
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null, "Game service should not be 'null'.");
		Diagnostics.Assert(gameService.Game != null, "Game should not be 'null'.");
		// The repository, controller, positioning and pathfinding services come from the game's
		// container. The visibility renderer, entity factory and global positioning services come
		// from the provider passed to Ignite.
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(this.gameEntityRepositoryService != null, "Game entity repository service should not be 'null'.");
		this.playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(this.playerControllerRepositoryService != null, "Player controller repository service should not be 'null'.");
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.worldPositionningService != null, "World positionning service should not be 'null'.");
		this.visibilityRendererService = serviceProvider.GetService<IVisibilityRendererService>();
		Diagnostics.Assert(this.visibilityRendererService != null, "VisibilityRendererService service should not be 'null'.");
		this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		Diagnostics.Assert(this.pathfindingService != null, "Path finding service should not be 'null'.");
		this.serviceProvider = serviceProvider;
		this.worldEntityFactoryService = serviceProvider.GetService<IWorldEntityFactoryService>();
		Diagnostics.Assert(this.worldEntityFactoryService != null, "World entity factory service should not be 'null'.");
		this.globalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
		Diagnostics.Assert(this.globalPositionningService != null, "Global positionning service should not be 'null'.");
		// Subscribed before the replay below, so that a contender added during the loop still
		// reaches the handler.
		this.Encounter.ContenderCollectionChange += this.Encounter_ContenderCollectionChange;
		this.Encounter.ContenderStateChange += this.Encounter_ContenderStateChange;
		this.Encounter.ContenderDeploymentChange += this.Encounter_ContenderDeploymentChange;
		this.Encounter.EncounterStateChange += this.Encounter_EncounterStateChange;
		this.Encounter.RoundUpdate += this.Encounter_RoundUpdate;
		this.Encounter.TargetingPhaseUpdate += this.Encounter_TargetingPhaseStart;
		this.Encounter.DeploymentUpdate += this.Encounter_DeploymentStart;
		this.Encounter.RoundEnd += this.Encounter_RoundEnd;
		// Existing contenders go through the same Add handler as later arrivals. Each starts a
		// ContenderAdded coroutine that is not awaited, so Ignite can finish before their units
		// exist.
		for (int index = 0; index < this.Encounter.Contenders.Count; index++)
		{
			Contender contender = this.Encounter.Contenders[index];
			this.Encounter_ContenderCollectionChange(this, new ContenderCollectionChangeEventArgs(ContenderCollectionChangeAction.Add, this.Encounter, contender));
		}
		// Hides armies listed as external to the encounter. The BattleIsReporting handler shows
		// them again.
		this.SetExternalArmiesVisibility(false);
		yield break;
	}

	/// <summary>
	/// Creates the list on first use. Registered ghosts are destroyed by DestroyAllCastedSpellGhost
	/// at the next round update.
	/// </summary>
	public void RegisterCastedSpellGhost(GameObject castedSpellGhost)
	{
		if (this.castedSpellGhostGameObjects == null)
		{
			this.castedSpellGhostGameObjects = new List<GameObject>();
		}
		this.castedSpellGhostGameObjects.Add(castedSpellGhost);
	}

	public override void Release()
	{
		// Event removal below is harmless even for an automatic battle, where nothing was added:
		// removing an absent handler leaves the delegate unchanged.
		base.Release();
		if (this.Encounter != null)
		{
			this.Encounter.ContenderCollectionChange -= this.Encounter_ContenderCollectionChange;
			this.Encounter.ContenderDeploymentChange -= this.Encounter_ContenderDeploymentChange;
			this.Encounter.ContenderStateChange -= this.Encounter_ContenderStateChange;
			this.Encounter.EncounterStateChange -= this.Encounter_EncounterStateChange;
			this.Encounter.RoundUpdate -= this.Encounter_RoundUpdate;
			this.Encounter.RoundEnd -= this.Encounter_RoundEnd;
			this.Encounter.TargetingPhaseUpdate -= this.Encounter_TargetingPhaseStart;
			this.Encounter.DeploymentUpdate -= this.Encounter_DeploymentStart;
			this.Encounter = null;
		}
		if (this.WorldBattleDirector != null)
		{
			this.WorldBattleDirector.Release();
			this.WorldBattleDirector = null;
		}
		if (this.WorldContenders != null)
		{
			using (List<WorldContender>.Enumerator contenderEnumerator = this.WorldContenders.GetEnumerator())
			{
				while (contenderEnumerator.MoveNext())
				{
					WorldContender worldContender = contenderEnumerator.Current;
					if (worldContender.WorldBattleUnits != null)
					{
						using (List<WorldBattleUnit>.Enumerator battleUnitEnumerator = worldContender.WorldBattleUnits.GetEnumerator())
						{
							while (battleUnitEnumerator.MoveNext())
							{
								WorldBattleUnit worldBattleUnit = battleUnitEnumerator.Current;
								// The back-reference is cleared before the unit object is
								// destroyed.
								worldBattleUnit.WorldEncounter = null;
								UnityEngine.Object.DestroyImmediate(worldBattleUnit.gameObject);
							}
						}
						worldContender.WorldBattleUnits.Clear();
						worldContender.WorldBattleUnits = null;
					}
				}
			}
			this.WorldContenders.Clear();
			this.WorldContenders = null;
		}
		if (this.battleBoundaryGameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.battleBoundaryGameObject, true);
			this.battleBoundaryGameObject = null;
		}
		// Passing true destroys the deployment root together with its children and drops the child
		// list; false would only hide them.
		this.ClearBattleDeploymentZoneGhostIFN(true);
		this.ClearBattleUnitReachablePositionsZoneGhostIFN(true);
		this.ClearBattleZoneGhostIFN();
		this.serviceProvider = null;
		this.gameEntityRepositoryService = null;
		this.playerControllerRepositoryService = null;
		this.worldPositionningService = null;
		this.pathfindingService = null;
		this.worldEntityFactoryService = null;
		this.globalPositionningService = null;
		this.visibilityRendererService = null;
		this.castedSpellGhostGameObjects = null;
	}

	/// <summary>
	/// Raises UnitsRoundRankingRefreshed with this encounter as sender; does nothing when nobody is
	/// subscribed.
	/// </summary>
	public void OnUnitsRoundRankingRefreshed()
	{
		if (this.unitsRoundRankingRefreshed != null)
		{
			this.unitsRoundRankingRefreshed(this, new EventArgs());
		}
	}

	/// <summary>
	/// Posts one ready-for-next-round order per contender owned by the active player's empire. Two
	/// such contenders give two orders.
	/// </summary>
	public void RoundExecutionDone()
	{
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire)
			{
				OrderReadyForNextRound order = new OrderReadyForNextRound(this.Encounter.GUID, this.WorldContenders[i].Contender.GUID);
				this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
	}

	protected override void Awake()
	{
		// The speed factor is read before base.Awake runs.
		ISessionService sessionService = Services.GetService<ISessionService>();
		Diagnostics.Assert(sessionService != null);
		this.EncounterSpeedScaleFactor = sessionService.Session.GetLobbyData<float>("EncounterSpeedScaleFactor", 1f);
		base.Awake();
	}

	/// <summary>
	/// The Contains check keeps each unit listed and subscribed at most once, so one
	/// AllEventsFinished removes it completely.
	/// </summary>
	private void AddDeploymentMovingUnit(WorldBattleUnit unit)
	{
		if (!this.deploymentMovingUnits.Contains(unit))
		{
			this.deploymentMovingUnits.Add(unit);
			unit.AllEventsFinished += this.WorldBattleUnit_AllEventsFinished;
		}
	}

	/// <summary>
	/// Flags the encounter's visibility for recomputation. Each unit is shown only if it stands on
	/// a valid position, then the director is told the battle started.
	/// </summary>
	private void BattleStart()
	{
		this.Encounter.VisibilityDirty = true;
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			for (int j = 0; j < this.WorldContenders[i].WorldBattleUnits.Count; j++)
			{
				this.WorldContenders[i].WorldBattleUnits[j].gameObject.SetActive(this.WorldContenders[i].WorldBattleUnits[j].WorldPosition.IsValid);
			}
		}
		this.WorldBattleDirector.OnBattleStart();
	}

	/// <summary>
	/// For each contender whose garrison still has a world object, the army regains line of sight
	/// and its object is shown. All battle-zone, deployment and reachable-area overlays are then
	/// destroyed.
	/// </summary>
	private void BattleEnd()
	{
		this.Encounter.VisibilityDirty = true;
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Garrison.GUID.IsValid && this.worldEntityFactoryService.Contains(this.WorldContenders[i].Contender.Garrison.GUID))
			{
				if (this.WorldContenders[i].Contender.Garrison is Army)
				{
					(this.WorldContenders[i].Contender.Garrison as Army).LineOfSightActive = true;
				}
				GameObject garrisonGameObject = this.worldEntityFactoryService[this.WorldContenders[i].Contender.Garrison.GUID];
				if (garrisonGameObject != null)
				{
					garrisonGameObject.SetActive(true);
				}
			}
		}
		this.ClearBattleZoneGhostIFN();
		this.ClearBattleDeploymentZoneGhostIFN(true);
		this.ClearBattleUnitReachablePositionsZoneGhostIFN(true);
	}

	/// <summary>
	/// Sends every unit still on the map back toward its contender's deployment-area centre and
	/// hides the rest. It fades out every pawn, then shows each contender's army again when at
	/// least one of its units survived.
	/// </summary>
	private void BattleReport()
	{
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			Contender contender = this.WorldContenders[i].Contender;
			bool allUnitsDead = true;
			for (int j = 0; j < this.WorldContenders[i].WorldBattleUnits.Count; j++)
			{
				WorldBattleUnit worldBattleUnit = this.WorldContenders[i].WorldBattleUnits[j];
				if (worldBattleUnit.WorldPosition.IsValid)
				{
					worldBattleUnit.AlterationController.NotifyEvent(Alteration.Events.BattleEnd, new object[0]);
					// The flags make the path ignore armies, foreign districts, diplomacy,
					// encounter areas, fog of war, points of interest and sieges. The same set is
					// used for deployment moves.
					PathfindingResult pathfindingResult = this.pathfindingService.FindPath(worldBattleUnit.Unit, worldBattleUnit.WorldPosition, contender.Deployment.DeploymentArea.Center, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
					if (pathfindingResult != null)
					{
						WorldPosition[] reversePath = null;
						// The control points written to reversePath are the waypoints the move
						// event follows.
						pathfindingResult.ComputeControlPoints(float.MaxValue, out reversePath, null);
						// The property is rounded before the test: 0.6 rounds to 1 and walks home,
						// while 0.4 rounds to 0 and takes the fade-out branch.
						if (Mathf.RoundToInt(worldBattleUnit.EncounterUnit.GetPropertyValue(SimulationProperties.CanUpdateFormation)) > 0)
						{
							WorldBattleEventMove worldBattleEventMove = new WorldBattleEventMove(worldBattleUnit, reversePath);
							worldBattleEventMove.FinalOrientation = contender.WorldOrientation;
							worldBattleUnit.Enqueue(worldBattleEventMove);
						}
						else
						{
							for (int k = 0; k < worldBattleUnit.WorldPawns.Length; k++)
							{
								worldBattleUnit.WorldPawns[k].AlterationController.NotifyEvent(Alteration.Events.AlterationFadeOutPawnVisual, new object[]
								{
									3f
								});
							}
							// The 3-second wait matches the 3-second pawn fade, so the
							// deactivation queued next happens after the fade.
							worldBattleUnit.Enqueue(new WorldBattleEventWait(worldBattleUnit)
							{
								Duration = 3f
							});
						}
						// Queued after the move or wait, so the unit object is switched off only
						// once it has arrived or faded.
						WorldBattleEventActive worldBattleEventActive = new WorldBattleEventActive(worldBattleUnit, false);
						worldBattleUnit.Enqueue(worldBattleEventActive);
					}
					else
					{
						this.WorldContenders[i].WorldBattleUnits[j].gameObject.SetActive(false);
					}
					// allUnitsDead stays true only if every unit that was on the map is dead. Only a
					// contender with a survivor gets its army object shown again below.
					if (!worldBattleUnit.Dead)
					{
						allUnitsDead = false;
					}
				}
				else
				{
					this.WorldContenders[i].WorldBattleUnits[j].gameObject.SetActive(false);
				}
				for (int l = 0; l < worldBattleUnit.WorldPawns.Length; l++)
				{
					WorldBattlePawn worldBattlePawn = worldBattleUnit.WorldPawns[l];
					// Every pawn of every unit gets a fade-out component, including pawns of units
					// already hidden, and loses its queued pawn events. The unit's own queue keeps
					// the move or wait queued above.
					WorldPawnFadeIn worldPawnFadeIn = worldBattlePawn.gameObject.AddComponent<WorldPawnFadeIn>();
					worldPawnFadeIn.FadeOut = true;
					worldBattlePawn.ClearWorldBattleEventQueue();
				}
			}
			// The army is shown again only if a unit survived and its garrison is an army still
			// known to the entity factory.
			if (!allUnitsDead && this.WorldContenders[i].Contender.Garrison is Army && this.WorldContenders[i].Contender.Garrison.GUID.IsValid && this.worldEntityFactoryService.Contains(this.WorldContenders[i].Contender.Garrison.GUID))
			{
				GameObject armyGameObject = this.worldEntityFactoryService[this.WorldContenders[i].Contender.Garrison.GUID];
				(this.WorldContenders[i].Contender.Garrison as Army).LineOfSightActive = true;
				if (armyGameObject != null)
				{
					armyGameObject.SetActive(true);
					WorldArmy worldArmy = armyGameObject.GetComponent<WorldArmy>();
					if (worldArmy != null && worldArmy.WorldUnit != null && worldArmy.WorldUnit.WorldPawns != null)
					{
						for (int m = 0; m < worldArmy.WorldUnit.WorldPawns.Length; m++)
						{
							worldArmy.WorldUnit.WorldPawns[m].AlterationController.NotifyEvent(Alteration.Events.BattleEnd, new object[0]);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Coroutine. Builds the world contender of a contender entering the encounter: one world battle
	/// unit for each of its encounter units, made from the prefab, standing on the contender's tile
	/// and facing its orientation.
	/// </summary>
	private IEnumerator ContenderAdded(Encounter encounter, Contender contender)
	{
		// Ignores events from another encounter, and automatic battles where WorldContenders was
		// never created.
		if (encounter != this.Encounter || this.WorldContenders == null)
		{
			yield break;
		}
		List<WorldBattleUnit> worldBattleUnits = new List<WorldBattleUnit>();
		// The world contender is listed before its units exist, and the list grows as the
		// coroutine resumes. Code reading WorldBattleUnits meanwhile sees a partial list.
		this.WorldContenders.Add(new WorldContender(contender, worldBattleUnits));
		for (int i = 0; i < contender.EncounterUnits.Count; i++)
		{
			EncounterUnit encounterUnit = contender.EncounterUnits[i];
			GameObject battleUnitGameObject = UnityEngine.Object.Instantiate(this.WorldBattleUnitPrefab);
			// Each unit object is parented to this encounter's transform.
			battleUnitGameObject.transform.parent = base.transform;
			WorldBattleUnit worldBattleUnit = battleUnitGameObject.GetComponent<WorldBattleUnit>();
			// The component is added when the prefab does not carry it.
			if (worldBattleUnit == null)
			{
				worldBattleUnit = battleUnitGameObject.AddComponent<WorldBattleUnit>();
			}
			worldBattleUnit.WorldEncounter = this;
			worldBattleUnit.WorldOrientation = contender.WorldOrientation;
			worldBattleUnit.WorldPosition = contender.WorldPosition;
			// Waits for the unit's own ignition before placing it and adding it to the list.
			yield return worldBattleUnit.Ignite(encounterUnit, this.serviceProvider);
			// The position is already stored, so this only places the unit on its tile.
			worldBattleUnit.OnWorldPositionChange(worldBattleUnit.WorldPosition);
			worldBattleUnits.Add(worldBattleUnit);
		}
	}

	/// <summary>
	/// Posts one set-deployment-finished order per contender owned by the active player's empire.
	/// </summary>
	private void DeployementExecutionDone()
	{
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire)
			{
				OrderSetDeploymentFinished order = new OrderSetDeploymentFinished(this.Encounter.GUID, this.WorldContenders[i].Contender.GUID);
				this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
	}

	/// <summary>
	/// Destroys every registered ghost and empties the list, keeping it for later registrations.
	/// </summary>
	private void DestroyAllCastedSpellGhost()
	{
		if (this.castedSpellGhostGameObjects != null)
		{
			for (int i = 0; i < this.castedSpellGhostGameObjects.Count; i++)
			{
				GameObject castedSpellGhost = this.castedSpellGhostGameObjects[i];
				UnityEngine.Object.DestroyImmediate(castedSpellGhost);
			}
			this.castedSpellGhostGameObjects.Clear();
		}
	}

	private void Encounter_ContenderCollectionChange(object sender, ContenderCollectionChangeEventArgs e)
	{
		ContenderCollectionChangeAction action = e.Action;
		// Only Add is handled: other actions leave the world contenders unchanged.
		if (action != ContenderCollectionChangeAction.Add)
		{
			return;
		}
		Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.ContenderAdded(e.Encounter, e.Contender), null);
		// When the new contender belongs to the active player and its garrison army is among the
		// selected cursor targets, the cursor switches to the encounter cursor for this encounter.
		if (this.playerControllerRepositoryService != null && e.Contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire)
		{
			Cyrotor.Unity.View.ICursorTargetService cursorTargetService = Services.GetService<Cyrotor.Unity.View.ICursorTargetService>();
			if (cursorTargetService != null)
			{
				Cyrotor.Unity.View.CursorTarget cursorTarget = cursorTargetService.SelectedCursorTargets.FirstOrDefault((Cyrotor.Unity.View.CursorTarget target) => target is ArmyWorldCursorTarget && (target as ArmyWorldCursorTarget).WorldArmy.Army.GUID == e.Contender.Garrison.GUID);
				if (cursorTarget != null)
				{
					ICursorService cursorService = Services.GetService<ICursorService>();
					if (cursorService != null)
					{
						cursorService.ChangeCursor(typeof(EncounterWorldCursor), new object[]
						{
							null,
							this
						});
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves the units of the active player's contender toward the tiles in its deployment. A unit
	/// already moving is redirected through a move-state change that gets path, final orientation
	/// and path length. An idle unit gets a queued move event.
	/// </summary>
	private void Encounter_ContenderDeploymentChange(object sender, ContenderDeploymentChangeEventArgs e)
	{
		Contender contender = e.Contender;
		WorldContender worldContender = this.WorldContenders.Find((WorldContender match) => match.Contender == contender);
		if (worldContender == null)
		{
			Diagnostics.LogError("Invalid null actor.");
			return;
		}
		bool isActivePlayerContender = contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire;
		bool moveEveryContender = false;
		UnitDeployment[] unitDeployment = contender.Deployment.UnitDeployment;
		for (int i = 0; i < unitDeployment.Length; i++)
		{
			// A copy per iteration, so the lambda reads this iteration's index.
			int index = i;
			WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == unitDeployment[index].UnitGUID);
			if (worldBattleUnit == null)
			{
				Diagnostics.LogError("Invalid null world battle unit.");
				// A missing unit aborts the whole method, so later entries of the deployment are
				// not processed.
				return;
			}
			// moveEveryContender is always false here, so paths are only computed for the active player's own
			// contender. Every other contender's units just turn to face the contender's
			// orientation.
			if (isActivePlayerContender || moveEveryContender)
			{
				// A unit on an invalid position gets no path and falls through to the
				// orientation-only branch.
				PathfindingResult pathfindingResult = (!worldBattleUnit.WorldPosition.IsValid) ? null : this.pathfindingService.FindPath(worldBattleUnit.Unit, worldBattleUnit.WorldPosition, unitDeployment[index].WorldPosition, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
				if (pathfindingResult != null)
				{
					WorldPosition[] reversePath = null;
					pathfindingResult.ComputeControlPoints(float.MaxValue, out reversePath, null);
					if (worldBattleUnit.IsMoving)
					{
						worldBattleUnit.PostStateChange(typeof(WorldBattleUnitState_Move), new object[]
						{
							reversePath,
							contender.WorldOrientation,
							(float)reversePath.Length
						});
					}
					else
					{
						WorldBattleEventMove worldBattleEventMove = new WorldBattleEventMove(worldBattleUnit, reversePath);
						worldBattleEventMove.FinalOrientation = contender.WorldOrientation;
						worldBattleUnit.Enqueue(worldBattleEventMove);
					}
					worldBattleUnit.SetActiveForDeployment();
					// Tracked so that deployment is reported finished only after this move ends.
					this.AddDeploymentMovingUnit(worldBattleUnit);
				}
				else
				{
					worldBattleUnit.WorldOrientation = contender.WorldOrientation;
				}
			}
			else
			{
				worldBattleUnit.WorldOrientation = contender.WorldOrientation;
			}
		}
	}

	/// <summary>
	/// ReadyForBattle validates the contender's units and builds the battle-zone ghost; it picks no
	/// cursor type. Targeting maps to the targeting cursor, and ready or round-in-progress to the
	/// battle cursor.
	/// </summary>
	private void Encounter_ContenderStateChange(object sender, ContenderStateChangeEventArgs e)
	{
		Type type = null;
		switch (e.ContenderState)
		{
		case ContenderState.ReadyForBattle:
			this.ValidateActor(e.Contender);
			break;
		case ContenderState.TargetingPhaseInProgress:
			type = typeof(EncounterTargetingPhaseWorldCursor);
			break;
		case ContenderState.ReadyForNextPhase:
		case ContenderState.RoundInProgress:
			type = typeof(EncounterBattleWorldCursor);
			break;
		}
		if (this.playerControllerRepositoryService != null && e.Contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire)
		{
			ICursorService cursorService = Services.GetService<ICursorService>();
			if (cursorService != null)
			{
				EncounterWorldCursor encounterWorldCursor = cursorService.CurrentCursor as EncounterWorldCursor;
				// The cursor is replaced only when the current one is an encounter cursor bound to
				// this encounter and of a different type, so the same cursor is never recreated.
				if (encounterWorldCursor != null && encounterWorldCursor.WorldEncounter == this && type != null && type != cursorService.CurrentCursor.GetType())
				{
					cursorService.ChangeCursor(type, new object[]
					{
						null,
						this
					});
				}
			}
		}
	}

	private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
	{
		switch (e.EncounterState)
		{
		case EncounterState.Deployment:
			return;
		case EncounterState.BattleIsPending:
			// Must run before the count test: it may start moves and add units to
			// deploymentMovingUnits. With no move started, deployment is reported here; otherwise
			// WorldBattleUnit_AllEventsFinished reports it when the last unit stops.
			this.RefreshUnitsPosition();
			if (this.deploymentMovingUnits.Count == 0)
			{
				this.DeployementExecutionDone();
			}
			this.ClearBattleDeploymentZoneGhostIFN(false);
			this.BattleStart();
			return;
		case EncounterState.BattleIsInProgress:
			return;
		case EncounterState.BattleIsReporting:
			// The director reports first, then units head home, the boundary is hidden with a
			// reset timer, the zone hexes leave the visibility renderer and external armies
			// reappear.
			this.WorldBattleDirector.Report();
			this.BattleReport();
			this.boundaryIsVisible = false;
			this.SetBoundaryMaterialSelectionStatus(true);
			this.RemoveBattleZoneHexToVisibilityService();
			this.SetExternalArmiesVisibility(true);
			return;
		case EncounterState.BattleHasEnded:
			this.BattleEnd();
			break;
		default:
			return;
		}
	}

	/// <summary>
	/// Destroys the previous round's spell ghosts and posts ready-for-next-round, through the
	/// active player's controller, for each lesser-empire contender. Then the round report goes to
	/// the director.
	/// </summary>
	private void Encounter_RoundUpdate(object sender, RoundUpdateEventArgs e)
	{
		this.DestroyAllCastedSpellGhost();
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Empire is LesserEmpire)
			{
				OrderReadyForNextRound order = new OrderReadyForNextRound(this.Encounter.GUID, this.WorldContenders[i].Contender.GUID);
				this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
		RoundReport roundReport = e.RoundReport;
		this.WorldBattleDirector.ParseRoundReport(roundReport);
	}

	/// <summary>
	/// Lesser-empire contenders are marked ready for the next phase through the active player's
	/// controller before the targeting report is parsed.
	/// </summary>
	private void Encounter_TargetingPhaseStart(object sender, TargetingPhaseStartEventArgs e)
	{
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Empire is LesserEmpire)
			{
				OrderReadyForNextPhase order = new OrderReadyForNextPhase(this.Encounter.GUID, this.WorldContenders[i].Contender.GUID);
				this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
		RoundReport report = e.Report;
		this.WorldBattleDirector.ParseRoundReportTargeting(report);
	}

	/// <summary>
	/// Hands the deployment report to the director; raised through the encounter's DeploymentUpdate
	/// event.
	/// </summary>
	private void Encounter_DeploymentStart(object sender, RoundUpdateEventArgs e)
	{
		RoundReport roundReport = e.RoundReport;
		this.WorldBattleDirector.ParseRoundReportDeployment(roundReport);
	}

	private void Encounter_RoundEnd(object sender, EventArgs e)
	{
		this.WorldBattleDirector.OnRoundEnd();
	}

	/// <summary>
	/// Unlike the deployment-change handler, this covers every contender. A unit with no deployment
	/// entry, already on its tile, or on an invalid position is left untouched.
	/// </summary>
	private void RefreshUnitsPosition()
	{
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.WorldContenders[i];
			for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
			{
				WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits[j];
				UnitDeployment unitDeployment = null;
				// Linear search by unit GUID; the first matching entry wins.
				for (int k = 0; k < worldContender.Contender.Deployment.UnitDeployment.Length; k++)
				{
					if (worldContender.Contender.Deployment.UnitDeployment[k].UnitGUID == worldBattleUnit.Unit.GUID)
					{
						unitDeployment = worldContender.Contender.Deployment.UnitDeployment[k];
						break;
					}
				}
				if (unitDeployment != null && worldBattleUnit.WorldPosition != unitDeployment.WorldPosition)
				{
					PathfindingResult pathfindingResult = (!worldBattleUnit.WorldPosition.IsValid) ? null : this.pathfindingService.FindPath(worldBattleUnit.Unit, worldBattleUnit.WorldPosition, unitDeployment.WorldPosition, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
					if (pathfindingResult != null)
					{
						WorldPosition[] reversePath = null;
						pathfindingResult.ComputeControlPoints(float.MaxValue, out reversePath, null);
						if (worldBattleUnit.IsMoving)
						{
							worldBattleUnit.PostStateChange(typeof(WorldBattleUnitState_Move), new object[]
							{
								reversePath,
								worldContender.Contender.WorldOrientation,
								(float)reversePath.Length
							});
						}
						else
						{
							WorldBattleEventMove worldBattleEventMove = new WorldBattleEventMove(worldBattleUnit, reversePath);
							worldBattleEventMove.FinalOrientation = worldContender.Contender.WorldOrientation;
							worldBattleUnit.Enqueue(worldBattleEventMove);
						}
						worldBattleUnit.SetActiveForDeployment();
						this.AddDeploymentMovingUnit(worldBattleUnit);
					}
				}
			}
		}
	}

	/// <summary>
	/// Logs and stops if the contender or any deployed unit is missing, in which case no zone ghost
	/// is built. Otherwise it rebuilds the zone ghost, once for each contender reaching
	/// ReadyForBattle.
	/// </summary>
	private void ValidateActor(Contender contender)
	{
		WorldContender worldContender = this.WorldContenders.Find((WorldContender match) => match.Contender == contender);
		if (worldContender == null)
		{
			Diagnostics.LogError("Invalid null actor.");
			return;
		}
		bool isActivePlayerContender = contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire;
		bool keepActive = true;
		for (int i = 0; i < contender.Deployment.UnitDeployment.Length; i++)
		{
			int index = i;
			WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == contender.Deployment.UnitDeployment[index].UnitGUID);
			if (worldBattleUnit == null)
			{
				Diagnostics.LogError("Invalid null world battle unit.");
				return;
			}
			// keepActive is always true, so this leaves each unit's active state unchanged. A unit that
			// is already inactive stays inactive.
			worldBattleUnit.gameObject.SetActive(worldBattleUnit.gameObject.activeSelf && (isActivePlayerContender || keepActive));
		}
		this.GenerateBattleZoneGhost();
	}

	/// <summary>
	/// Removes only the hexes this encounter added and empties the record, so a second call does
	/// nothing.
	/// </summary>
	private void RemoveBattleZoneHexToVisibilityService()
	{
		Diagnostics.Assert(this.visibilityRendererService != null);
		if (this.battleZoneHexAdded != null)
		{
			for (int i = 0; i < this.battleZoneHexAdded.Count; i++)
			{
				this.visibilityRendererService.RemoveBattleZoneHex(this.battleZoneHexAdded[i]);
			}
			this.battleZoneHexAdded.Clear();
		}
	}

	/// <summary>
	/// Looks up each external army's object by GUID in the entity factory and skips armies with no
	/// object.
	/// </summary>
	private void SetExternalArmiesVisibility(bool visible)
	{
		for (int i = 0; i < this.Encounter.ExternalArmies.Count; i++)
		{
			GameObject armyGameObject = this.worldEntityFactoryService[this.Encounter.ExternalArmies[i]];
			if (armyGameObject != null)
			{
				armyGameObject.SetActive(visible);
			}
		}
	}

	/// <summary>
	/// Clears first, which destroys the banner root, removes the zone hexes and deactivates the
	/// boundary; everything is then rebuilt from the current battle zone and contenders.
	/// </summary>
	private void GenerateBattleZoneGhost()
	{
		this.ClearBattleZoneGhostIFN();
		WorldPosition anyPositionWithinDistrict = this.Encounter.BattleZone.GetWorldPositions().First<WorldPosition>();
		WorldPatch worldPatch = this.globalPositionningService.GetWorldPatch(anyPositionWithinDistrict);
		if (this.battleZoneGameObject == null)
		{
			this.battleZoneGameObject = new GameObject("BattleArea");
			this.battleZoneGameObject.transform.localPosition = new Vector3(0f, 0.02f, 0f);
		}
		if (this.battleBoundaryGameObject == null)
		{
			// The boundary prefab is instantiated only once. Each call reparents it to the patch
			// of the zone's first position and reactivates it.
			this.battleBoundaryGameObject = this.InstantiateGameObjectFromPrefabNameAndInitMeshFilter("Prefabs/Encounters/WorldEncounterBoundary", worldPatch.RootedTransform, false);
		}
		if (this.battleBoundaryGameObject != null)
		{
			this.battleBoundaryGameObject.transform.parent = worldPatch.RootedTransform;
			this.battleBoundaryGameObject.transform.localPosition = new Vector3(0f, 0.03f, 0f);
			WorldAreaHexagonRenderer component = this.battleBoundaryGameObject.GetComponent<WorldAreaHexagonRenderer>();
			if (component == null)
			{
				Diagnostics.LogError("Unable to find component of type {0} in {1}", new object[]
				{
					"WorldAreaHexagonRenderer",
					this.battleBoundaryGameObject.name
				});
			}
			else
			{
				component.SetWorldArea(this.Encounter.BattleZone, anyPositionWithinDistrict, this.globalPositionningService);
			}
			this.boundaryIsVisible = true;
			this.SetBoundaryMaterialSelectionStatus(true);
			this.battleBoundaryGameObject.SetActive(true);
		}
		if (this.battleZoneHexAdded == null)
		{
			this.battleZoneHexAdded = new List<WorldPosition>();
		}
		foreach (WorldPosition worldPosition in this.Encounter.BattleZone.GetWorldPositions())
		{
			// Each zone position is normalised against the world parameters, and only valid
			// results are registered and remembered for removal.
			WorldPosition validPosition = WorldPosition.GetValidPosition(worldPosition, this.worldPositionningService.World.WorldParameters);
			if (validPosition.IsValid)
			{
				this.visibilityRendererService.AddBattleZoneHex(validPosition);
				this.battleZoneHexAdded.Add(validPosition);
			}
		}
		IWorldEntityMappingService worldEntityMappingService = null;
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null && viewService.CurrentView != null)
		{
			WorldView worldView = viewService.CurrentView as WorldView;
			if (worldView != null)
			{
				worldEntityMappingService = worldView.CurrentWorldViewTechnique.GetService<IWorldEntityMappingService>();
			}
		}
		Diagnostics.Assert(worldEntityMappingService != null);
		bool useNavalVariation = false;
		// The naval variation depends on the first contender only: its garrison must be a fortress
		// or a naval army.
		if (this.Encounter.Contenders.Count > 0 && (this.Encounter.Contenders[0].Garrison is Fortress || (this.Encounter.Contenders[0].Garrison is Army && (this.Encounter.Contenders[0].Garrison as Army).IsNaval)))
		{
			useNavalVariation = true;
		}
		// The loaded prefab is only tested for presence; banners themselves come from the entity
		// mapping service. A missing prefab means no banners for any contender.
		GameObject reinforcementPointPrefab = Resources.Load("Prefabs/Encounters/BattleReinforcementPoint") as GameObject;
		if (reinforcementPointPrefab != null)
		{
			for (int i = 0; i < this.WorldContenders.Count; i++)
			{
				WorldContender worldContender = this.WorldContenders[i];
				Diagnostics.Assert(worldContender != null && worldContender.Contender != null);
				Diagnostics.Assert(this.battleZoneGameObject != null);
				InterpreterContext interpreterContext = new InterpreterContext(worldContender.Contender.Empire.SimulationObject);
				bool isPrivateers = worldContender.Contender.IsPrivateers;
				if (isPrivateers)
				{
					interpreterContext.Register("BesiegingAffinityMapping", "Privateers");
				}
				else if (worldContender.Contender.Empire != null)
				{
					// The suffix is stripped from the faction's mapping name, so a name like
					// "XAffinityMapping" registers "X". Privateers register a fixed value instead.
					interpreterContext.Register("BesiegingAffinityMapping", worldContender.Contender.Empire.Faction.AffinityMapping.Name.ToString().Replace("AffinityMapping", string.Empty));
				}
				if (useNavalVariation)
				{
					interpreterContext.Register("Variation", "naval");
				}
				for (int j = 0; j < worldContender.Contender.Deployment.ReinforcementPoints.Length; j++)
				{
					WorldPosition reinforcementPoint = worldContender.Contender.Deployment.ReinforcementPoints[j];
					Vector3 position = this.globalPositionningService.Get3DPosition(reinforcementPoint);
					// One banner per reinforcement point, at the point's 3D position, under the
					// banner root.
					GameObject banner = worldEntityMappingService.Instantiate(worldContender.Contender.GameEntity, "Banner", interpreterContext);
					Diagnostics.Assert(base.gameObject != null);
					banner.transform.parent = this.battleZoneGameObject.transform;
					banner.transform.position = position;
					banner.transform.localScale = new Vector3(2f, 2f, 2f);
					// Privateers use the game's privateers colour; any other contender uses its
					// empire colour.
					Color color = Game.PrivateersColor;
					if (!isPrivateers)
					{
						color = worldContender.Contender.Empire.Color;
					}
					this.RefreshBannerColor(banner, color);
				}
			}
		}
		else
		{
			Diagnostics.LogError("Can't found the BattleReinforcementPoint prefab.");
		}
	}

	/// <summary>
	/// The boundary is only deactivated here so GenerateBattleZoneGhost can reuse it. The banner
	/// root is destroyed outright.
	/// </summary>
	private void ClearBattleZoneGhostIFN()
	{
		if (this.battleZoneGameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.battleZoneGameObject, true);
			this.battleZoneGameObject = null;
		}
		if (this.battleZoneHexAdded != null && this.battleZoneHexAdded.Count > 0)
		{
			this.RemoveBattleZoneHexToVisibilityService();
		}
		if (this.battleBoundaryGameObject != null)
		{
			this.battleBoundaryGameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Draws one deployment area per contender in list order. Hexes already drawn for an earlier
	/// contender are excluded, so a shared hex is coloured only by the first contender claiming it.
	/// </summary>
	private void GenerateBattleDeploymentZoneGhost()
	{
		this.ClearBattleDeploymentZoneGhostIFN(false);
		WorldPosition anyPositionWithinDistrict = this.Encounter.BattleZone.GetWorldPositions().First<WorldPosition>();
		WorldPatch worldPatch = this.globalPositionningService.GetWorldPatch(anyPositionWithinDistrict);
		List<WorldPosition> positionsAlreadyMarkedAsDeploymentPosition = new List<WorldPosition>();
		if (this.battleDeploymentGameObject == null)
		{
			this.battleDeploymentGameObject = new GameObject("BattleDeploymentArea");
			this.battleDeploymentGameObject.transform.parent = worldPatch.RootedTransform;
			this.battleDeploymentGameObject.transform.localPosition = new Vector3(0f, 0.005f, 0f);
			this.battleDeploymentSubGameObject = new List<GameObject>();
		}
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.WorldContenders[i];
			Diagnostics.Assert(worldContender != null && worldContender.Contender != null);
			GameObject deploymentAreaGameObject = null;
			if (i >= this.battleDeploymentSubGameObject.Count)
			{
				// A child is created only for a contender index with no object yet; later calls
				// reuse the child at that index.
				deploymentAreaGameObject = this.InstantiateGameObjectFromPrefabNameAndInitMeshFilter("Prefabs/Encounters/WorldEncounterDeploymentArea", this.battleDeploymentGameObject.transform, false);
				this.battleDeploymentSubGameObject.Add(deploymentAreaGameObject);
				deploymentAreaGameObject.transform.parent = this.battleDeploymentGameObject.transform;
				deploymentAreaGameObject.transform.localPosition = new Vector3(0f, 0.005f, 0f);
			}
			else
			{
				deploymentAreaGameObject = this.battleDeploymentSubGameObject[i];
			}
			// Example: contender 0 covers A and B, contender 1 covers B and C. Contender 0 draws A
			// and B; contender 1 draws only C.
			WorldPosition[] deploymentPositions = (from position in worldContender.Contender.Deployment.DeploymentArea.GetWorldPositions(this.worldPositionningService.World.WorldParameters)
			where !positionsAlreadyMarkedAsDeploymentPosition.Contains(position)
			select position).ToArray<WorldPosition>();
			WorldAreaHexagonRenderer component = deploymentAreaGameObject.GetComponent<WorldAreaHexagonRenderer>();
			if (component == null)
			{
				Diagnostics.LogError("Unable to find component of type {0} in {1}", new object[]
				{
					"WorldAreaHexagonRenderer",
					deploymentAreaGameObject.name
				});
			}
			else
			{
				component.SetWorldArea(deploymentPositions, anyPositionWithinDistrict, this.globalPositionningService);
			}
			positionsAlreadyMarkedAsDeploymentPosition.AddRange(deploymentPositions);
			Color color = worldContender.Contender.Empire.Color;
			// The empire colour keeps its RGB and gets alpha 0.8.
			color.a = 0.8f;
			component.SetColor(color);
			component.SetMaterialSelectionStatus(this.selected, true, true);
		}
	}

	/// <summary>
	/// Loads the named resource, instantiates it and parents it to the given transform. A missing
	/// resource returns null and is logged unless allowNull is true.
	/// </summary>
	private GameObject InstantiateGameObjectFromPrefabNameAndInitMeshFilter(string prefabName, Transform parentTransform, bool allowNull)
	{
		UnityEngine.Object prefab = Resources.Load(prefabName);
		if (prefab == null)
		{
			if (!allowNull)
			{
				Diagnostics.LogError("Unable to load prefab [{0}]", new object[]
				{
					prefabName
				});
			}
			return null;
		}
		GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
		instance.transform.parent = parentTransform;
		return instance;
	}

	/// <summary>
	/// With destroyObject true, the root and its children are destroyed and the child list dropped.
	/// Otherwise each child is kept but rendered invisible with a reset timer.
	/// </summary>
	private void ClearBattleDeploymentZoneGhostIFN(bool destroyObject)
	{
		if (this.battleDeploymentGameObject != null)
		{
			if (destroyObject)
			{
				UnityEngine.Object.DestroyImmediate(this.battleDeploymentGameObject, true);
				this.battleDeploymentGameObject = null;
				this.battleDeploymentSubGameObject.Clear();
				this.battleDeploymentSubGameObject = null;
			}
			else
			{
				for (int i = 0; i < this.battleDeploymentSubGameObject.Count; i++)
				{
					this.SetMaterialSelectionStatus(this.battleDeploymentSubGameObject[i], this.selected, false, true);
				}
			}
		}
	}

	private void OnSelectedChange()
	{
		// Only the boundary reflects the new selection here, keeping its visibility flag and
		// timer.
		this.SetBoundaryMaterialSelectionStatus(false);
	}

	private void RefreshBannerColor(GameObject bannerGameObject, Color color)
	{
		// Renderer.materials returns this renderer's own material instances, so changing them
		// tints this banner only. Materials without _FactionColor are left as they are.
		Renderer[] componentsInChildren = bannerGameObject.GetComponentsInChildren<Renderer>();
		if (componentsInChildren != null && componentsInChildren.Length > 0)
		{
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Renderer renderer = componentsInChildren[i];
				Material[] materials = renderer.materials;
				for (int j = 0; j < materials.Length; j++)
				{
					Material material = materials[j];
					if (material.HasProperty("_FactionColor"))
					{
						material.SetColor("_FactionColor", color);
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the current selection and boundaryIsVisible; the caller decides whether the visibility
	/// timer restarts.
	/// </summary>
	private void SetBoundaryMaterialSelectionStatus(bool resetVisibilityTimer)
	{
		this.SetMaterialSelectionStatus(this.battleBoundaryGameObject, this.selected, this.boundaryIsVisible, resetVisibilityTimer);
	}

	/// <summary>
	/// Does nothing when the object is null or has no WorldAreaHexagonRenderer.
	/// </summary>
	private void SetMaterialSelectionStatus(GameObject gameObject, bool selected, bool visible, bool resetVisibilityTimer)
	{
		if (gameObject != null)
		{
			WorldAreaHexagonRenderer component = gameObject.GetComponent<WorldAreaHexagonRenderer>();
			if (component != null)
			{
				component.SetMaterialSelectionStatus(selected, visible, resetVisibilityTimer);
			}
		}
	}

	/// <summary>
	/// Removes the finished unit and its subscription. When the last unit stops while the battle is
	/// pending, deployment is reported finished; a unit finishing in any other state only leaves
	/// the list.
	/// </summary>
	private void WorldBattleUnit_AllEventsFinished(object sender, WorldBattleUnitActionsFinishedEventArgs e)
	{
		this.deploymentMovingUnits.Remove(e.BattleUnit);
		e.BattleUnit.AllEventsFinished -= this.WorldBattleUnit_AllEventsFinished;
		if (this.deploymentMovingUnits.Count == 0 && this.Encounter.EncounterState == EncounterState.BattleIsPending)
		{
			this.DeployementExecutionDone();
		}
	}

	/// <summary>
	/// Custom accessors combine handlers into, and remove them from, the unitsRoundRankingRefreshed
	/// field, which OnUnitsRoundRankingRefreshed invokes.
	/// </summary>
	public event EventHandler UnitsRoundRankingRefreshed
	{
		add
		{
			this.unitsRoundRankingRefreshed = (EventHandler)Delegate.Combine(this.unitsRoundRankingRefreshed, value);
		}
		remove
		{
			this.unitsRoundRankingRefreshed = (EventHandler)Delegate.Remove(this.unitsRoundRankingRefreshed, value);
		}
	}
}
