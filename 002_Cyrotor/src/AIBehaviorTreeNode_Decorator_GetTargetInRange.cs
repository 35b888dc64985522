/*
 * Decorator node that asks the world positioning service for targets in range of the tree's
 * "$Army" and stores the result in a tree variable. Initialize fetches the service from the game's
 * services, so it must run before Execute. Execute first resolves optional empire and region
 * filters from tree variables and clears the reused targetList. It then runs the query and either
 * publishes the list and returns Running, or, when Inverted, fails with NoTargetFound when the
 * query succeeds.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AIBehaviorTreeNode_Decorator_GetTargetInRange : AIBehaviorTreeNode_Decorator
{
    #region Fields
    /// <summary>
    /// Assigned in Initialize from the game's service container; Execute dereferences it without a
    /// null check.
    /// </summary>
    private IWorldPositionningService worldPositionningService = null;
    /// <summary>
    /// One list is reused across Execute calls and is the instance stored in the output variable,
    /// so each later Execute clears and refills what that variable points to.
    /// </summary>
    private System.Collections.Generic.List<IWorldPositionable> targetList = new System.Collections.Generic.List<IWorldPositionable>();

    #endregion

    #region Constructors

    /// <summary>
    /// Empty strings mean no empire and no region filter; Output_TargetListVarName gets no default
    /// here.
    /// </summary>
    public AIBehaviorTreeNode_Decorator_GetTargetInRange()
    {
        Inverted = false;
        IncludePOI = true;
        this.TargetEmpireVarName = string.Empty;
        this.RegionRestriction = string.Empty;
    }
    #endregion


    #region Xml serialization
    [XmlAttribute]
    public bool IncludePOI { get; set; }
    [XmlAttribute]
    public bool Inverted { get; set; }
    [XmlAttribute]
    public string Output_TargetListVarName { get; set; }
    [XmlAttribute]
    public string RegionRestriction { get; set; }
    [XmlAttribute]
    public string TargetEmpireVarName { get; set; }
    #endregion

    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        Army selfArmy;
        // Any error code other than None from resolving "$Army" fails the node without setting
        // ErrorCode here.
        AIArmyMission.AIArmyMissionErrorCode errorCode = this.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out selfArmy);
        if (errorCode != AIArmyMission.AIArmyMissionErrorCode.None)
        {
            return State.Failure;
        }
        // Stays -1 when no empire variable name is set or the named variable is absent from the
        // tree.
        int targetEmpireIndex = -1;
        if (TargetEmpireVarName != string.Empty && aiBehaviorTree.Variables.ContainsKey(TargetEmpireVarName))
        {
            Empire empire = aiBehaviorTree.Variables[TargetEmpireVarName] as Empire;
            // A variable that exists but is not an Empire fails with TargetMissing instead of
            // falling back to -1.
            if (empire == null)
            {
                aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.TargetMissing;
                return State.Failure;
            }
            targetEmpireIndex = empire.Index;
        }

        int regionRestriction = -1;
        if (RegionRestriction != string.Empty)
        {
            // Unlike the empire lookup there is no ContainsKey check, and the value must unbox to
            // int, so the named variable must already hold one.
            regionRestriction = (int)aiBehaviorTree.Variables[RegionRestriction];
        }
        targetList.Clear();

        // Inverted mode: a false query result keeps the node Running, while a true result sets the
        // output variable to null and fails with NoTargetFound.
        if (Inverted)
        {
            if (!worldPositionningService.TryGetListOfTargetInRange(selfArmy, targetEmpireIndex, IncludePOI, regionRestriction, ref targetList))
            {
                return State.Running;
            }
            if (aiBehaviorTree.Variables.ContainsKey(this.Output_TargetListVarName))
            {
                aiBehaviorTree.Variables[this.Output_TargetListVarName] = null;
            }
            else
            {
                aiBehaviorTree.Variables.Add(this.Output_TargetListVarName, null);
            }
            aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.NoTargetFound;
            return State.Failure;
        }

        // The query's return value is not checked here; whatever it left in targetList is
        // published and the node reports Running.
        worldPositionningService.TryGetListOfTargetInRange(selfArmy, targetEmpireIndex, IncludePOI, regionRestriction, ref targetList);
        if (aiBehaviorTree.Variables.ContainsKey(this.Output_TargetListVarName))
        {
            aiBehaviorTree.Variables[this.Output_TargetListVarName] = targetList;
        }
        else
        {
            aiBehaviorTree.Variables.Add(this.Output_TargetListVarName, targetList);
        }
        return State.Running;
    }
    protected override bool Initialize(AIBehaviorTree questBehaviour)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(worldPositionningService != null);
        return base.Initialize(questBehaviour);
    }
}
