/*
 * Wraps a quest-controlled army with its objective and the roaming state that the quest behaviors
 * read and update: the region it roams, the turn it entered that region, the next roaming position
 * with its path, and the armies found nearby. The constructor and every Assign call record the
 * current turn and the army's present region, so the region timer restarts with each new task.
 * ValidateMainTask picks the task from the objective and drops any task when there is no
 * objective. Only the region index, the entry turn and the objective are saved to XML; position,
 * path and targets start fresh.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Communication.Entry;
using Cyrotor.Unity.AI.Player.Brain;

public class QuestArmy : ArmyWithTask, IXmlSerializable
{
    private IEndTurnService endTurnService;
    private IWorldPositionningService worldPositionningService;

    /// <summary>
    /// Garrison and Army receive the same army, and RoamingNextPosition starts invalid so the first
    /// behavior tick has to choose a roaming position.
    /// </summary>
    public QuestArmy(Army army, QuestArmyObjective objective) {
        Garrison = army;
        Objective = objective;
        Army = army;

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);

        endTurnService = Services.GetService<IEndTurnService>();
        worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        EnterRegionOnTurn = endTurnService.Turn;
        CurrentRoamingRegionIndex = worldPositionningService.GetRegionIndex(Army.WorldPosition);
        TargetAround = new List<IGarrisonWithPosition>();
        RoamingNextPosition = WorldPosition.Invalid;
    }

    public int EnterRegionOnTurn { get; set; }

    #region Task related data
    public WorldPosition RoamingNextPosition { get; internal set; }
    public int CurrentRoamingRegionIndex { get; set; }
    public WorldPath PathToRoamingPosition { get; internal set; }
    public List<IGarrisonWithPosition> TargetAround { get; set; }
    #endregion
    #region Serialization
    public virtual void ReadXml(XmlReader reader)
    {
        // Attributes are read before ReadStartElement moves past the start tag; the objective is
        // then read as the child element.
        CurrentRoamingRegionIndex = reader.GetAttribute<int>("CurrentRoamingRegionIndex");
        EnterRegionOnTurn = reader.GetAttribute<int>("EnterRegionOnTurn");
        reader.ReadStartElement();
        Objective = reader.ReadElementSerializable<QuestArmyObjective>();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        // A missing army is written as the zero GUID.
        writer.WriteAttributeString<ulong>("ArmyGUID", (ulong)((Army != null) ? Army.GUID : GameEntityGUID.Zero));
        writer.WriteAttributeString<int>("CurrentRoamingRegionIndex", CurrentRoamingRegionIndex);
        writer.WriteAttributeString<int>("EnterRegionOnTurn", EnterRegionOnTurn);
        IXmlSerializable objective = Objective;
        writer.WriteElementSerializable<IXmlSerializable>(ref objective);
    }
    #endregion

    #region Quest Army
    public QuestArmyObjective Objective {  get; set; }
    public Army Army { get; set; }
    #endregion
    #region ArmyWithTask
    /// <summary>
    /// Returns true only when the task changed: unassigned for a missing objective, or newly
    /// assigned for sea monster roaming. A sea monster army that already has its task, or any other
    /// objective type, keeps its current task.
    /// </summary>
    public override bool ValidateMainTask()
    {
        if (Objective == null)
        {
            // Needs a non null objective to live
            if (CurrentMainTask != null)
            {
                Unassign();
                return true;
            }
        }
        else if (Objective.BehaviourType == QuestArmyObjective.QuestBehaviourType.SeaMonsterRoaming)
        {
            if (CurrentMainTask is QuestTask_SeaMonsterRoaming)
            {
                // We keep the same behaviour for the whole game atm
                // No need to change behaviour
                return false;
            }
            else
            {
                Assign(new QuestTask_SeaMonsterRoaming(), new HeuristicValue(1.0f));
                return true;
            }
        }
        return false;
    }

    public override void Assign(ArmyTask task, HeuristicValue fitness)
    {
        base.Assign(task, fitness);

        // Resetting the entry turn here makes ShouldChangeRegionForSeaMonster count turns from the
        // latest assignment, in the region where the army stands now.
        EnterRegionOnTurn = endTurnService.Turn;
        CurrentRoamingRegionIndex = worldPositionningService.GetRegionIndex(Army.WorldPosition);
    }

    protected override ArmyBehavior GetDefaultBehavior()
    {
        return new QuestBehavior_Roaming();
    }
    #endregion
}
