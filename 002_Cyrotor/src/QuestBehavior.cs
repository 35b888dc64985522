/*
 * Supplies the shared behavior-tree nodes for quest armies: picking a roaming border position,
 * pathing to it and moving, gathering visible enemy armies in the current roaming region, picking
 * the closest as main target, and switching to a neighbouring region after a set number of turns.
 * The nodes share state only through the QuestArmy. GatherArmiesAround fills TargetAround,
 * ChooseClosestMainTarget reads it and sets MainAttackableTarget. ChooseRoamingPosition sets
 * RoamingNextPosition, which ComputePathToRoamingPosition turns into PathToRoamingPosition for
 * MoveRoaming. Subclasses build the tree in InitializeRoot, and ConverterNode lets that QuestArmy
 * tree stand where the base class expects an ArmyWithTask tree.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public abstract class QuestBehavior : ArmyBehavior
{
    #region Behavior nodes
    /// <summary>
    /// Fails without touching the path when no roaming position is set or the army is already
    /// within 3 of it. A failed pathfind also clears the position, so the next tick chooses a fresh
    /// one.
    /// </summary>
    public BehaviorNodeReturnCode ComputePathToRoamingPosition(QuestArmy army)
    {
        if (!HasValidRoamingPosition(army))
        {
            return BehaviorNodeReturnCode.Failure;
        }
        army.PathToRoamingPosition = ComputePathToPosition(army, army.RoamingNextPosition, army.PathToRoamingPosition);
        if (army.PathToRoamingPosition == null)
        {
            army.RoamingNextPosition = WorldPosition.Invalid;
            return BehaviorNodeReturnCode.Failure;
        }
        return BehaviorNodeReturnCode.Success;
    }

    /// <summary>
    /// Sea monster objectives only accept border positions that pass the water filter; other
    /// objectives, or none, sample the whole border. An invalid result leaves the previous
    /// RoamingNextPosition unchanged.
    /// </summary>
    public BehaviorNodeReturnCode ChooseRoamingPosition(QuestArmy army)
    {
        WorldPosition position;
        if (army.Objective != null && army.Objective.BehaviourType == QuestArmyObjective.QuestBehaviourType.SeaMonsterRoaming)
        {
            position = GetRandomRoamingPositionForSeaMonster(army);
        }
        else
        {
            position = GetRandomRoamingPosition(army);
        }
        if (position.IsValid)
        {
            army.RoamingNextPosition = position;
            return BehaviorNodeReturnCode.Success;
        }
        return BehaviorNodeReturnCode.Failure;
    }

    public BehaviorNodeReturnCode GatherArmiesAround(QuestArmy army)
    {
        // Armies with seafaring units only look for naval targets.
        bool navalOnly = army.Army.HasSeafaringUnits();
        int targetEmpireIndex = -1;
        if (army.Objective != null)
        {
            targetEmpireIndex = army.Objective.TargetEmpireIndex;
        }
        // Clearing first means the list holds only this tick's results.
        army.TargetAround.Clear();
        Game game = gameService.Game as Game;
        // A valid target empire index narrows the search to that one empire, even if it is not a
        // major empire; otherwise every major empire except the army's own is scanned. Example:
        // with 4 empires, index 2 scans only empire 2, while index -1 or 7 scans all major empires
        // but its own.
        if (targetEmpireIndex >= 0 && targetEmpireIndex < game.Empires.Length)
        {
            FillArmiesAround(army, game.Empires[targetEmpireIndex], true, navalOnly);
        }
        else
        {
            for (int i = 0; i < game.Empires.Length; i++)
            {
                if (i == army.Army.Empire.Index)
                {
                    continue;
                }
                if (game.Empires[i] is MajorEmpire)
                {
                    FillArmiesAround(army, game.Empires[i], true, navalOnly);
                }
            }
        }
        if (army.TargetAround.Count > 0)
        {
            return BehaviorNodeReturnCode.Success;
        }
        return BehaviorNodeReturnCode.Failure;
    }

    public BehaviorNodeReturnCode FilterTargetForSeaMonster(QuestArmy army)
    {
        // Keeps only targets on heights below -1, the same test as the water filter in
        // GetRandomRoamingPositionForSeaMonster. It succeeds even if the list ends up empty,
        // leaving that case to ChooseClosestMainTarget.
        army.TargetAround.RemoveAll(match => worldPositionService.GetTerrainHeight(match.WorldPosition) >= -1);
        return BehaviorNodeReturnCode.Success;
    }

    public BehaviorNodeReturnCode ChooseClosestMainTarget(QuestArmy army)
    {
        if (army.TargetAround.Count == 0)
        {
            // Nothing to check
            return BehaviorNodeReturnCode.Failure;
        }
        // Choose best
        float closestDistance = float.MaxValue;
        IGarrisonWithPosition closestTarget = null;
        for (int i = 0; i < army.TargetAround.Count; i++)
        {
            // Entries without an empire are skipped, and the strict comparison keeps the first of
            // equally close targets.
            if (army.TargetAround[i] == null || army.TargetAround[i].Empire == null)
            {
                continue;
            }
            float distance = worldPositionService.GetDistance(army.Garrison.WorldPosition, army.TargetAround[i].WorldPosition);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestTarget = army.TargetAround[i];
            }
        }
        if (closestTarget == null)
        {
            return BehaviorNodeReturnCode.Failure;
        }
        army.MainAttackableTarget = closestTarget;
        // Clearing the roaming position makes the army pick a new one once it goes back to
        // roaming.
        army.RoamingNextPosition = WorldPosition.Invalid;
        return BehaviorNodeReturnCode.Success;
    }

    /// <summary>
    /// Moves the roaming region to the non-wasteland neighbour of the same kind (land or sea) whose
    /// barycenter is closest to the army. It succeeds even when no neighbour qualifies and then
    /// leaves the region unchanged, so a sequence that calls it is never stopped here.
    /// </summary>
    public BehaviorNodeReturnCode ChooseNewRoamingRegion(QuestArmy army)
    {
        float closestDistance = float.MaxValue;
        Region closestRegion = null;
        Region currentRegion = worldPositionService.GetRegion(army.CurrentRoamingRegionIndex);
        for (int i = 0; i < currentRegion.Borders.Length; i++)
        {
            Region.Border border = currentRegion.Borders[i];
            Region neighbourRegion = worldPositionService.GetRegion(border.NeighbourRegionIndex);
            // Not going and wasteland
            if (neighbourRegion.IsWasteland)
            {
                continue;
            }

            // Stay on the right continent (sea or land)
            if (neighbourRegion.IsLand != currentRegion.IsLand)
            {
                continue;
            }

            // keep the closest for the AI army only
            float distance = worldPositionService.GetDistance(army.Army.WorldPosition, neighbourRegion.Barycenter);
            if ((distance < closestDistance))
            {
                closestDistance = distance;
                closestRegion = neighbourRegion;
            }
        }
        if (closestRegion != null)
        {
            army.CurrentRoamingRegionIndex = closestRegion.Index;
        }
        return BehaviorNodeReturnCode.Success;
    }

    public BehaviorNodeReturnCode ResetRoamingTimer(QuestArmy army)
    {
        army.EnterRegionOnTurn = endTurnService.Turn;
        return BehaviorNodeReturnCode.Success;
    }

    public BehaviorNodeReturnCode ResetMainTarget(QuestArmy army)
    {
        army.MainAttackableTarget = null;
        return BehaviorNodeReturnCode.Success;
    }
    #endregion
    #region Helpers
    /// <summary>
    /// Appends to TargetAround rather than replacing it, so several empires can be gathered in one
    /// tick. For sea monster objectives, an empire whose SeaMonsterImmune value is above zero adds
    /// nothing. Each army must be in the current roaming region when regionOnly is set and naval
    /// when navalOnly is set, and it must be visible and not privateers.
    /// </summary>
    protected void FillArmiesAround(QuestArmy army, Empire empire, bool regionOnly, bool navalOnly)
    {
        if (army.Objective != null && army.Objective.BehaviourType == QuestArmyObjective.QuestBehaviourType.SeaMonsterRoaming)
        {
            if (empire.GetPropertyValue(SimulationProperties.SeaMonsterImmune) > 0f)
            {
                return;
            }
        }
        DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
        for (int i = 0; i < agency.Armies.Count; i++)
        {
            Army otherArmy = agency.Armies[i];
            int regionIndex = worldPositionService.GetRegionIndex(otherArmy.WorldPosition);
            if (regionOnly && regionIndex != army.CurrentRoamingRegionIndex)
            {
                continue;
            }
            if (navalOnly && !otherArmy.IsNaval)
            {
                continue;
            }
            if (!IsTargetVisible(army, otherArmy))
            {
                continue;
            }
            if (otherArmy.IsPrivateers)
            {
                continue;
            }
            army.TargetAround.Add(otherArmy);
        }
    }

    /// <summary>
    /// A position counts only while it is set and still 3 or more away; once the army is closer,
    /// the tree chooses a new one.
    /// </summary>
    public bool HasValidRoamingPosition(QuestArmy army)
    {
        if (!army.RoamingNextPosition.IsValid)
        {
            return false;
        }
        // Getting close to the arrival point so it's fine
        if (worldPositionService.GetDistance(army.Army.WorldPosition, army.RoamingNextPosition) < 3)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A target is dropped once it has no units, belongs to a non-major empire, or is out of sight.
    /// </summary>
    public bool HasValidMainTarget(QuestArmy army)
    {
        if (army.MainAttackableTarget == null)
        {
            return false;
        }
        if (army.MainAttackableTarget.UnitsCount == 0)
        {
            return false;
        }
        if (!(army.MainAttackableTarget.Empire is MajorEmpire))
        {
            return false;
        }
        if (!IsTargetVisible(army, army.MainAttackableTarget))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Adds the sea monster limits on top of HasValidMainTarget: the target must stay in the
    /// current roaming region, its empire must not be immune, and its tile must pass the water
    /// height test.
    /// </summary>
    public bool HasValidMainTargetForSeaMonster(QuestArmy army)
    {
        if (!HasValidMainTarget(army))
        {
            return false;
        }
        if (worldPositionService.GetRegionIndex(army.MainAttackableTarget.WorldPosition) != army.CurrentRoamingRegionIndex)
        {
            return false;
        }
        if (army.MainAttackableTarget.Empire.GetPropertyValue(SimulationProperties.SeaMonsterImmune) > 0f)
        {
            return false;
        }
        if (worldPositionService.GetTerrainHeight(army.MainAttackableTarget.WorldPosition) >= -1)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Example: entering on turn 10 with TurnBeforeLeavingRegion 5 gives false on turn 15
    /// (difference 5) and true from turn 16. A limit of 0 or less never triggers a change.
    /// </summary>
    public bool ShouldChangeRegionForSeaMonster(QuestArmy army)
    {
        if (army.Objective == null)
        {
            return false;
        }
        if (army.Objective.TurnBeforeLeavingRegion <= 0)
        {
            return false;
        }
        int diffTurn = endTurnService.Turn - army.EnterRegionOnTurn;
        if (diffTurn > army.Objective.TurnBeforeLeavingRegion)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the sampled border tile of the current roaming region that lies farthest from the
    /// army. The result is Invalid if no sampled tile passes the filter at a distance above zero.
    /// </summary>
    private WorldPosition GetRandomRoamingPosition(QuestArmy army, Func<WorldPosition, bool> whiteFilter = null)
    {
        int farthestDistance = 0;
        WorldPosition result = WorldPosition.Invalid;
        // The seed depends only on the army GUID and the region index, so the same army repeats
        // the same sampling each time it roams the same region.
        int seed = (int)(ulong)army.Garrison.GUID;
        System.Random random = new System.Random(seed + army.CurrentRoamingRegionIndex);
        Region region = worldPositionService.GetRegion(army.CurrentRoamingRegionIndex);
        for (int i = 0; i < region.Borders.Length; i++)
        {
            // Description says its better roaming like that
            int step = random.Next(3, 10);
            Region.Border border = region.Borders[i];
            for (int j = 0; j < border.WorldPositions.Length; j += step)
            {
                if (whiteFilter != null && !whiteFilter(border.WorldPositions[j]))
                {
                    continue;
                }
                int distance = worldPositionService.GetDistance(army.Garrison.WorldPosition, border.WorldPositions[j]);
                // farthestDistance starts at 0, so a tile at distance 0 is never chosen.
                if (farthestDistance < distance)
                {
                    farthestDistance = distance;
                    result = border.WorldPositions[j];
                }
            }
        }
        return result;
    }

    private WorldPosition GetRandomRoamingPositionForSeaMonster(QuestArmy army)
    {
        // is water?
        Func<WorldPosition, bool> whiteFilter = ((WorldPosition position) => worldPositionService.GetTerrainHeight(position) < -1);
        return GetRandomRoamingPosition(army, whiteFilter);
    }

    private bool IsTargetVisible(QuestArmy army, IGarrisonWithPosition target)
    {
        int distance = worldPositionService.GetDistance(army.Army.WorldPosition, target.WorldPosition);
        int lineOfSightVisionRange = army.Army.LineOfSightVisionRange;
        if (distance > lineOfSightVisionRange)
        {
            return false;
        }
        Army targetArmy = target as Army;
        // Camouflaged armies must also be within detection range. With vision 5 and detection 2, a
        // camouflaged army at distance 3 is not visible, while an uncamouflaged one is.
        if (targetArmy != null && targetArmy.IsCamouflaged && distance > army.Army.LineOfSightDetectionRange)
        {
            return false;
        }
        return true;
    }
    #endregion
    #region AI orders
    public Order MoveRoaming(QuestArmy army)
    {
        // Null means no order this tick. The path comes from ComputePathToRoamingPosition, which
        // runs earlier in the same sequence.
        if (!HasMovementLeft(army))
        {
            return null;
        }
        // Already have the following path
        return this.FollowPath(army, army.PathToRoamingPosition);
    }
    #endregion
    protected override BehaviorNode<ArmyWithTask> GenerateRoot()
    {
        // Wraps the subclass tree so the base behavior can run it with ArmyWithTask data.
        return new ConverterNode(InitializeRoot());
    }

    protected abstract BehaviorNode<QuestArmy> InitializeRoot();

    public class ConverterNode : BehaviorNode<ArmyWithTask>
    {
        private BehaviorNode<QuestArmy> questNode;

        public ConverterNode(BehaviorNode<QuestArmy> questNode)
        {
            this.questNode = questNode;
        }

        #region BehaviorNode implementation

        public override BehaviorNodeReturnCode Behave(ArmyWithTask behaviorData)
        {
            // The data is cast with as, so the quest tree receives null for an army that is not a
            // QuestArmy.
            return this.questNode.Behave(behaviorData as QuestArmy);
        }

        public override BehaviorNodeDebug DumpDebug()
        {
            return this.questNode.DumpDebug();
        }

        public override void Reset()
        {
            this.questNode.Reset();
        }
        #endregion
    }
}
