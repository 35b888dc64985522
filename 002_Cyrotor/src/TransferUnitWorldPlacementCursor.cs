/*
 * Implements a world cursor that moves a chosen set of units, or an army's hero, from a garrison
 * onto one of the six hex tiles around it. On activation it reads the source and the action from
 * the parameters. It takes the weakest movement values of the moved units and the movement
 * capacities they all share, and puts them into a pathfinding context. It maps adjacent cities and
 * friendly armies into garrisonByWorldPosition, then places a destination marker on each neighbour
 * that IsTransferable accepts. A left click posts a hero reassignment, a unit transfer or a
 * new-army order, depending on what occupies the clicked tile, and then backs out.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Server;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor.Unity.Session;

public class TransferUnitWorldPlacementCursor : WorldCursor, IWorldPlacementCursorWithCaption
{
  /// <summary>
  /// The constructor turns this name into a single-bit layer mask, so the cursor only hits objects
  /// on the layer with exactly this name.
  /// </summary>
  public static StaticString LayerName = (StaticString)nameof (TransferUnitWorldPlacementCursor);
  /// <summary>
  /// Holds one destination marker per hex direction, indexed by the WorldOrientation value 0 to 5
  /// used in GenerateTargets; markers are created on first use.
  /// </summary>
  protected GameObject[] gameObjects = new GameObject[6];
  /// <summary>
  /// Maps adjacent tiles to the garrison that would receive the units there; filled by
  /// UpdateGarrisonByWorldPosition, read by IsTransferable and the click handler, and emptied by
  /// DestroyHighlights.
  /// </summary>
  protected Dictionary<WorldPosition, IGarrison> garrisonByWorldPosition = new Dictionary<WorldPosition, IGarrison>();
  /// <summary>
  /// Decides which order a click posts, and makes any tile whose garrison already has a hero
  /// invalid.
  /// </summary>
  private bool isHeroTransfer = true;

  public TransferUnitWorldPlacementCursor() {
    this.IsStatic = true;
    this.IsAbleToBackOnLeftClick = false;
    this.AllowSelection = false;
    this.LayerMask = 1 << LayerMask.NameToLayer((string) TransferUnitWorldPlacementCursor.LayerName);
  }

  string IWorldPlacementCursorWithCaption.CaptionText {
    get { return "%TransferUnitCursorCaption"; }
  }

  /// <summary>
  /// Set when the source is an army or when detaching a leader; it is used for the encounter
  /// subscription.
  /// </summary>
  protected Army Army { get; set; }

  [Ancillary]
  protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }

  [Ancillary]
  protected IPathfindingService PathfindingService { get; private set; }

  [Ancillary]
  protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

  [Ancillary]
  protected IWorldPositionningService WorldPositionningService { get; private set; }

  private GameObject Cursor { get; set; }

  private Cyrotor.Unity.View.CursorTarget HighlightedCursorTarget { get; set; }

  /// <summary>
  /// Built from the source's GUID and empire plus the movement capacities shared by every moved
  /// unit, and passed to every passability query; dropped on deactivation.
  /// </summary>
  private PathfindingContext pathfindingContext;

  /// <summary>
  /// Holds the smallest movement ratio among the moved units; at zero, IsTransferable rejects every
  /// tile, and deactivation resets it to zero.
  /// </summary>
  private float movementRatio;

  private bool allowCity;
  private bool allowArmy;
  private bool allowTerrain;

  private float maximumMovement;

  private float maximumMovementOnLand;

  private float maximumMovementOnWater;

  /// <summary>
  /// Holds the summed UnitSlotCount of the moved units, compared against a garrison's free slots.
  /// </summary>
  private int NewUnitSlotCount { get; set; }

  private IGarrison Source { get; set; }

  private WorldPosition SourcePosition { get; set; }

  private GameEntityGUID[] TransferedUnitGuids { get; set; }

  /// <summary>
  /// WorldEntityMappingService is not fetched here; it comes from the view technique in
  /// WorldViewTechniqueChange.
  /// </summary>
  protected override void GameChange(IGame game)
  {
    base.GameChange(game);
    if (game != null)
    {
      this.WorldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
      this.GameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();
      this.PathfindingService = GameService.Game.Services.GetService<IPathfindingService>();
    }
    else
    {
      this.WorldEntityMappingService = null;
      this.GameEntityRepositoryService = null;
    }
  }

  protected override void OnCursorActivate(bool activate, params object[] parameters)
  {
    // The base call gets no parameters; they go only to the overload below.
    base.OnCursorActivate(activate);
    if (activate)
      this.OnCursorActivate(parameters);
    else
      this.OnCursorDeactivate();
  }

  /// <summary>
  /// Expects parameters[0] to be an IGarrison that is also IWorldPositionable, and parameters[1] to
  /// be an ArmyAction_TransferUnits (with the Unit[] to move in parameters[2]) or an
  /// ArmyAction_DetachLeader; any other shape calls Back and stops.
  /// </summary>
  protected virtual void OnCursorActivate(params object[] parameters)
  {
    if (parameters.Length < 2)
    {
      this.Back();
    }
    else
    {
      if (parameters[0] is IGarrison)
      {
        this.Source = (IGarrison) parameters[0];
      } else {
        this.Back();
        return;
      }
      if (this.Source is IWorldPositionable)
      {
        this.SourcePosition = ((IWorldPositionable) this.Source).WorldPosition;
      } else
      { 
        this.Back(); 
        return;
      }
      if (parameters[1] is ArmyAction_TransferUnits)
      {
        if (this.Source is Army)
          this.Army = this.Source as Army;
        ArmyAction_TransferUnits armyActionTransferUnits = parameters[1] as ArmyAction_TransferUnits;
        this.allowCity = true;
        this.allowArmy = true;
        this.allowTerrain = true;
        this.isHeroTransfer = false;

        if (armyActionTransferUnits != null)
        {
          // A City target type turns off armies and terrain, an Army target type turns off cities,
          // and any other value leaves all three allowed.
          this.allowArmy = armyActionTransferUnits.AllowedTransferTarget != ArmyAction_TransferUnits.AllowedTransferTargetType.City;
          this.allowTerrain = armyActionTransferUnits.AllowedTransferTarget != ArmyAction_TransferUnits.AllowedTransferTargetType.City;
          this.allowCity = armyActionTransferUnits.AllowedTransferTarget != ArmyAction_TransferUnits.AllowedTransferTargetType.Army;
        }

        if (!(parameters[2] is Unit[]))
        {
          this.Back();
          return;
        }
        else
        {
          Unit[] transferedUnits = parameters[2] as Unit[];

          this.TransferedUnitGuids = new GameEntityGUID[transferedUnits.Length];
          this.NewUnitSlotCount = 0;
          // The limits start at float.MaxValue so the loop keeps each minimum; ratios 1.0 and 0.5
          // give 0.5, so the group moves like its slowest unit.
          this.movementRatio = float.MaxValue;
          this.maximumMovement = float.MaxValue;
          this.maximumMovementOnLand = float.MaxValue;
          this.maximumMovementOnWater = float.MaxValue;

          // Starting from All and ANDing in each unit's capacities keeps only the capabilities
          // every unit has.
          PathfindingMovementCapacity movementCapacities = PathfindingMovementCapacity.All;

          for (int index = 0; index < transferedUnits.Length; ++index)
          {
            this.TransferedUnitGuids[index] = transferedUnits[index].GUID;
            this.NewUnitSlotCount += (int)transferedUnits[index].GetPropertyValue(SimulationProperties.UnitSlotCount);

            float unitMovementRatio = transferedUnits[index].GetPropertyValue(SimulationProperties.MovementRatio);
            if ( unitMovementRatio < this.movementRatio )
              this.movementRatio = unitMovementRatio;

            float unitMaximumMovement = transferedUnits[index].GetPropertyValue(SimulationProperties.MaximumMovement);
            if ( unitMaximumMovement < this.maximumMovement )
              this.maximumMovement = unitMaximumMovement;

            float unitMaximumMovementOnLand = transferedUnits[index].GetPropertyValue(SimulationProperties.MaximumMovementOnLand);
            if ( unitMaximumMovementOnLand < this.maximumMovementOnLand )
              this.maximumMovementOnLand = unitMaximumMovementOnLand;

            float unitMaximumMovementOnWater = transferedUnits[index].GetPropertyValue(SimulationProperties.MaximumMovementOnWater);
            if ( unitMaximumMovementOnWater < this.maximumMovementOnWater )
              this.maximumMovementOnWater = unitMaximumMovementOnWater;

            movementCapacities &= transferedUnits[index].GenerateContext().MovementCapacities;
          }

          this.pathfindingContext = new PathfindingContext(this.Source.GUID, this.Source.Empire, movementCapacities);
        }
      }
      else if (parameters[1] is ArmyAction_DetachLeader)
      {
        // To detach a leader, the source must be an army with a hero; the hero is the only moved
        // entity and may go to an army or an empty tile, never a city.
        this.Army = parameters[0] as Army;
        if (this.Army == null || this.Army.Hero == null)
        {
          this.Back();
          return;
        }
        else
        {
          this.allowCity = false;
          this.allowArmy = true;
          this.allowTerrain = true;
          this.isHeroTransfer = true;

          this.TransferedUnitGuids = new GameEntityGUID[1]
          {
            this.Army.Hero.GUID
          };
          this.NewUnitSlotCount = (int)this.Army.Hero.GetPropertyValue(SimulationProperties.UnitSlotCount);

          this.movementRatio = this.Army.Hero.GetPropertyValue(SimulationProperties.MovementRatio);
          this.maximumMovement = this.Army.Hero.GetPropertyValue(SimulationProperties.MaximumMovement);
          this.maximumMovementOnLand = this.Army.Hero.GetPropertyValue(SimulationProperties.MaximumMovementOnLand);
          this.maximumMovementOnWater = this.Army.Hero.GetPropertyValue(SimulationProperties.MaximumMovementOnWater);

          PathfindingMovementCapacity movementCapacities = this.Army.Hero.GenerateContext().MovementCapacities;
          this.pathfindingContext = new PathfindingContext(this.Source.GUID, this.Source.Empire, movementCapacities);
        }
      }
      else
      {
        this.Back();
        return;
      }
      // The cursor closes if the army enters an encounter; OnCursorDeactivate removes this
      // handler.
      if (this.Army != null)
        this.Army.EncounterChange += new EventHandler<EventArgs>(this.Army_EncounterChange);
      // The context must carry the group's limits before the passability checks made by the next
      // two calls.
      this.pathfindingContext.RefreshProperties(this.movementRatio, this.maximumMovement, false, false, this.maximumMovementOnLand, this.maximumMovementOnWater);
      // The garrison map must exist before GenerateTargets, because IsTransferable reads it.
      this.UpdateGarrisonByWorldPosition();
      this.GenerateTargets();

      // The arrow object is created once and kept between activations; it sits on the source tile
      // and stays hidden until a target is highlighted.
      if (this.Cursor == null)
      {
        GameObject cursorObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor", null);
        if (cursorObject != null)
          this.Cursor = cursorObject;
      }

      if (this.Cursor != null)
      {
        WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.SourcePosition);
        this.Cursor.transform.parent = worldPatch.RootedTransform;
        this.Cursor.transform.localPosition = Vector3.zero;
        this.Cursor.transform.localRotation = Quaternion.identity;
        Vector3 cursorPosition = this.GlobalPositionningService.Get3DPosition(this.SourcePosition);
        this.Cursor.transform.position = cursorPosition;
        this.Cursor.SetActive(false);
      }
    }
  }

  protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
  {
    base.OnCursorClick(mouseButton, cursorTargets);
    switch (mouseButton)
    {
      case MouseButton.Left:
        // Only a highlighted target posts an order; every left click ends with Back.
        if (this.HighlightedCursorTarget != null)
        {
          IPlayerControllerRepositoryService playerControllerRepositoryService = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
          if (playerControllerRepositoryService != null)
          {
            // Converting the target's 3D position back to a world position gives the key for
            // garrisonByWorldPosition.
            WorldPosition worldPosition = this.GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);
            if (this.garrisonByWorldPosition.ContainsKey(worldPosition))
            {
              IGarrison garrison = this.garrisonByWorldPosition[worldPosition];
              if (this.isHeroTransfer)
              {
                // Only the first GUID is used, which is the hero stored by the detach-leader
                // branch.
                OrderChangeHeroAssignment heroOrder = new OrderChangeHeroAssignment(this.Source.Empire.Index, this.TransferedUnitGuids[0], garrison.GUID);
                playerControllerRepositoryService.ActivePlayerController.PostOrder(heroOrder);
              }
              else
              {
                OrderTransferUnits transferOrder = new OrderTransferUnits(this.Source.Empire.Index, this.Source.GUID, garrison.GUID, this.TransferedUnitGuids, false);
                playerControllerRepositoryService.ActivePlayerController.PostOrder(transferOrder);
              }
            }
            else
            {
              // A tile with no mapped garrison gets a new army at that position, built from the
              // moved units.
              OrderTransferGarrisonToNewArmy newArmyOrder = new OrderTransferGarrisonToNewArmy(this.Source.Empire.Index, this.Source.GUID, this.TransferedUnitGuids, worldPosition, StaticString.Empty, false);
              playerControllerRepositoryService.ActivePlayerController.PostOrder(newArmyOrder);
            }
          }
          this.Back();
          break;
        }
        this.Back();
        break;
      default:
        break;
    }
  }

  /// <summary>
  /// Destroys every marker and empties the garrison map.
  /// </summary>
  protected virtual void DestroyHighlights()
  {
    for (int index = 0; index < this.gameObjects.Length; ++index)
      UnityEngine.Object.Destroy(this.gameObjects[index]);
    this.garrisonByWorldPosition.Clear();
  }

  /// <summary>
  /// Unsubscribing happens before Army is cleared, because removing the handler needs the army
  /// reference.
  /// </summary>
  protected virtual void OnCursorDeactivate()
  {
    this.DestroyHighlights();
    this.pathfindingContext = null;
    if (this.Cursor != null)
      this.Cursor.SetActive(false);
    this.movementRatio = 0.0f;

    if (this.Army != null)
      this.Army.EncounterChange -= new EventHandler<EventArgs>(this.Army_EncounterChange);
    this.Army = null;
  }

  /// <summary>
  /// Hides the arrow and removes the "ArmyActionValid" mouse key, then re-enables both only for the
  /// first highlighted target. HighlightedCursorTarget stays null when nothing is highlighted, so a
  /// later left click just backs out.
  /// </summary>
  protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
  {
    base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
    if (this.Cursor != null)
      this.Cursor.SetActive(false);
    this.RemoveMouseCursorKeyIFN((StaticString) "ArmyActionValid");
    this.HighlightedCursorTarget = null;
    for (int index = 0; index < cursorTargets.Length; ++index)
    {
      if (cursorTargets[index].Highlighted)
      {
        if (this.Cursor != null)
        {
          this.Cursor.SetActive(true);
          this.AddMouseCursorKey((StaticString) "ArmyActionValid");
          // The normalised vector from the arrow to the target becomes its forward axis, so the
          // arrow points at the destination tile.
          Vector3 direction = cursorTargets[index].transform.position - this.Cursor.transform.position;
          direction.Normalize();
          this.Cursor.transform.forward = direction;
        }
        this.HighlightedCursorTarget = cursorTargets[index];
        break;
      }
    }
  }

  protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
  {
    base.WorldViewTechniqueChange(technique);
    if (technique != null)
      this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
    else
      this.WorldEntityMappingService = null;
  }

  protected virtual void ResetHightlights()
  {
    this.DestroyHighlights();
    this.GenerateTargets();
  }

  /// <summary>
  /// A tile qualifies only at distance 1 with a passable tile and a passable step from the source.
  /// With a garrison there, the slots must fit: 2 new plus 3 current against a maximum of 5 passes,
  /// while 4 current fails; the kind filters and the one-hero rule follow. An empty tile needs
  /// terrain allowed, must be a tile the units can stop on, and either a hero transfer or at least
  /// one standard unit left behind in the source.
  /// </summary>
  protected bool IsTransferable(WorldPosition worldPosition)
  {
    // Compared as exact zero, meaning the group cannot move at all.
    if (this.movementRatio == 0.0)
      return false;
    bool canTransfer = false;

    if (this.WorldPositionningService.GetDistance(this.SourcePosition, worldPosition) == 1 && this.PathfindingService.IsTilePassable(worldPosition, this.pathfindingContext, 0, null) && this.PathfindingService.IsTransitionPassable(this.SourcePosition, worldPosition, this.pathfindingContext, 0, null))
    {
      if (this.garrisonByWorldPosition.ContainsKey(worldPosition))
      {
        IGarrison garrison = this.garrisonByWorldPosition[worldPosition];
        canTransfer = this.NewUnitSlotCount + garrison.CurrentUnitSlot <= garrison.MaximumUnitSlot;
        if (!this.allowArmy && garrison is Army)
          canTransfer = false;
        if (!this.allowCity && garrison is City)
          canTransfer = false;
        if (this.isHeroTransfer && garrison.Hero != null)
          canTransfer = false;
      }
      else if (this.TransferedUnitGuids.Length < this.Source.StandardUnits.Count || this.isHeroTransfer)
        canTransfer = this.allowTerrain && this.PathfindingService.IsTileStopable(worldPosition, this.pathfindingContext, 0, null);
    }
    return canTransfer;
  }

  /// <summary>
  /// Scans the six neighbours. When cities are allowed, a city's center district that is adjacent
  /// and reachable maps to its city. Friendly armies that are neither solitary nor HasCatspaw are
  /// added as well, and a tile already holding a city keeps the city.
  /// </summary>
  private void UpdateGarrisonByWorldPosition()
  {
    this.garrisonByWorldPosition.Clear();
    for (int index = 0; index < 6; ++index)
    {
      WorldPosition neighbourTile = this.WorldPositionningService.GetNeighbourTile(this.SourcePosition, (WorldOrientation) index, 1);

      if (this.allowCity)
      {
        District district = this.WorldPositionningService.GetDistrict(neighbourTile);
        // The checks use the district's own position, which is also the key added.
        if (district != null && district.Type == DistrictType.Center && (this.WorldPositionningService.GetDistance(this.SourcePosition, district.WorldPosition) == 1 && this.PathfindingService.IsTilePassable(district.WorldPosition, this.pathfindingContext, 0, null)) && this.PathfindingService.IsTransitionPassable(this.SourcePosition, district.WorldPosition, this.pathfindingContext, 0, null))
          this.garrisonByWorldPosition.Add(district.WorldPosition, district.City);
      }

      Army army = this.WorldPositionningService.GetArmyAtPosition(neighbourTile);
      if (army != null && army.Empire == this.Source.Empire && (!army.IsSolitary && !army.HasCatspaw))
      {
        if (this.garrisonByWorldPosition.ContainsKey(neighbourTile))
        {
          if (!this.allowCity)
            this.garrisonByWorldPosition[neighbourTile] = army;
        }
        else
          this.garrisonByWorldPosition.Add(neighbourTile, army);
      }
    }
  }

  /// <summary>
  /// Places or reuses a marker on each transferable neighbour and hides any existing marker
  /// elsewhere; the marker index equals the direction.
  /// </summary>
  private void GenerateTargets()
  {
    for (int index = 0; index < 6; ++index)
    {
      WorldPosition neighbourTile = this.WorldPositionningService.GetNeighbourTile(this.SourcePosition, (WorldOrientation) index, 1);
      if (this.IsTransferable(neighbourTile))
        this.GenerateTransferTarget(index, neighbourTile);
      else if (this.gameObjects[index] != null)
        this.gameObjects[index].SetActive(false);
    }
  }

  /// <summary>
  /// If instantiation returns null, that direction gets no marker. Otherwise the marker is parented
  /// to the tile's patch, its local transform is reset, and it moves to the tile's 3D position.
  /// </summary>
  private void GenerateTransferTarget(int index, WorldPosition worldPosition)
  {
    if (this.gameObjects[index] == null)
    {
      GameObject targetObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor.Destination", null);
      if (targetObject == null)
        return;
      this.gameObjects[index] = targetObject;
    }

    WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(worldPosition);
    Vector3 targetPosition = this.GlobalPositionningService.Get3DPosition(worldPosition);

    this.gameObjects[index].transform.parent = worldPatch.RootedTransform;
    this.gameObjects[index].transform.localPosition = Vector3.zero;
    this.gameObjects[index].transform.localRotation = Quaternion.identity;
    this.gameObjects[index].transform.position = targetPosition;

    this.gameObjects[index].SetActive(true);
  }

  /// <summary>
  /// Fired by the army; the cursor backs out only once the army is in an encounter.
  /// </summary>
  private void Army_EncounterChange(object sender, EventArgs args)
  {
    if (!this.Army.IsInEncounter)
      return;
    this.Back();
  }
}
