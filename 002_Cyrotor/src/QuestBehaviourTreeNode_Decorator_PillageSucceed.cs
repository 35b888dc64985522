/*
 * A quest decorator that waits for a successful pillage and publishes the pillaged point of
 * interest and the pillaging army as quest variables. Initialize resolves the target GUID from a
 * variable and republishes target and instigator outputs from stored GUIDs. Execute filters
 * events, stores both GUIDs and writes the outputs through the two private helpers. Each success
 * tags the point of interest with the current step name, so with ForceDifferentTargets later
 * events for that step skip it.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_PillageSucceed : QuestBehaviourTreeNode_Decorator<EventPillageSucceed>
{
    [XmlElement]
    public ulong TargetEntityGUID { get; set; }

    [XmlAttribute]
    public string TargetEntityVarName { get; set; }

    [XmlAttribute]
    public string  Output_InstigatorEmpireIndexVarName { get; set; }

    [XmlAttribute]
    public string Output_InstigatorGUIDVarName { get; set; }

    [XmlAttribute]
    public string Output_InstigatorSimObjectVarName { get; set; }

    [XmlAttribute]
    public string Output_TargetSimObjectVarName { get; set; }

    [XmlAttribute]
    public string Output_TargetVarName { get; set; }

    [XmlAttribute]
    public string Output_TargetPositionVarName { get; set; }

    [XmlAttribute]
    public string Output_TargetEmpireIndexVarName { get; set; }

    /// <summary>
    /// When true, a point of interest already tagged with the current step's name is ignored.
    /// </summary>
    [XmlAttribute]
    public bool ForceDifferentTargets { get; set; }

    /// <summary>
    /// GUID of the last instigating army. Execute sets it, and it is serialized so Initialize can
    /// republish the instigator outputs.
    /// </summary>
    [XmlElement]
    public ulong InstigatorGUID { get; set; }

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, EventPillageSucceed e, params object[] parameters)
    {
        PointOfInterest pointOfInterest = e.PointOfInterest;
        // Name of the step at index StepStates.Length - 1; with three step states this is
        // Steps[2]. It serves as the tag checked by ForceDifferentTargets.
        StaticString staticString = questBehaviour.Quest.QuestDefinition.Steps[questBehaviour.Quest.StepStates.Length - 1].Name;
        if (this.ForceDifferentTargets && pointOfInterest != null && pointOfInterest.QuestStepsUsedBy != null && pointOfInterest.QuestStepsUsedBy.Contains(staticString))
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Running;
        }
        // When a target variable is named, only the GUID resolved in Initialize matches. Without
        // one, any pillage passes.
        if (e.PointOfInterest.GUID != (GameEntityGUID)this.TargetEntityGUID && !string.IsNullOrEmpty(this.TargetEntityVarName))
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Running;
        }
        // Storing both GUIDs lets Initialize rebuild the outputs later.
        this.InstigatorGUID = (ulong)e.Instigator.GUID;
        this.TargetEntityGUID = (ulong)e.PointOfInterest.GUID;
        this.UpdateInstigatorQuestVariable(questBehaviour, e.Instigator);
        this.UpdateTargetQuestVariable(questBehaviour, e.PointOfInterest);
        // Tag the target with this step so ForceDifferentTargets rejects it next time. The tag is
        // added whether or not ForceDifferentTargets is set.
        if (pointOfInterest != null)
        {
            pointOfInterest.QuestStepsUsedBy.Add(staticString);
        }
        return Cyrotor.Unity.AI.BehaviourTree.State.Success;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService == null)
        {
            Diagnostics.LogError("Failed to retrieve the game service.");
            return false;
        }
        IGameEntityRepositoryService entityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        if (entityRepositoryService == null)
        {
            Diagnostics.LogError("Failed to retrieve the game entity repository service.");
            return false;
        }
        // A configured GUID takes precedence, and the variable is read only when none was set. A
        // variable that cannot be read fails initialization.
        if (this.TargetEntityGUID == (ulong)GameEntityGUID.Zero && !string.IsNullOrEmpty(this.TargetEntityVarName))
        {
            IGameEntity gameEntity;
            if (!questBehaviour.TryGetQuestVariableValueByName<IGameEntity>(this.TargetEntityVarName, out gameEntity))
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[]
                    {
                        this.TargetEntityVarName
                    });
                return false;
            }
            this.TargetEntityGUID = (ulong)gameEntity.GUID;
        }
        // A stored GUID that cannot be found fails initialization. An entity that is not a point
        // of interest is skipped without error.
        if (this.TargetEntityGUID != 0UL)
        {
            IGameEntity targetEntity;
            if (!entityRepositoryService.TryGetValue((GameEntityGUID)this.TargetEntityGUID, out targetEntity))
            {
                Diagnostics.LogWarning("QuestBehaviourTreeNode_Decorator_PillageSucceed: target entity GUID is not valid (PointOfInterest VarName :'{0}')", new object[]
                    {
                        this.Output_TargetVarName
                    });
                return false;
            }
            PointOfInterest pointOfInterest = targetEntity as PointOfInterest;
            if (pointOfInterest != null)
            {
                this.UpdateTargetQuestVariable(questBehaviour, pointOfInterest);
            }
        }
        // Same for the instigator, which is republished only when it resolves to an Army.
        if (this.InstigatorGUID != 0UL)
        {
            IGameEntity instigatorEntity;
            if (!entityRepositoryService.TryGetValue((GameEntityGUID)this.InstigatorGUID, out instigatorEntity))
            {
                Diagnostics.LogWarning("QuestBehaviourTreeNode_Decorator_PillageSucceed: instigator entity GUID is not valid (PointOfInterest VarName :'{0}')", new object[]
                    {
                        this.Output_TargetVarName
                    });
                return false;
            }
            Army army = instigatorEntity as Army;
            if (army != null)
            {
                this.UpdateInstigatorQuestVariable(questBehaviour, army);
            }
        }
        return base.Initialize(questBehaviour);
    }

    /// <summary>
    /// The target empire index is written only when the target's region has a city, using that
    /// city's empire. The position is wrapped in a one-element array. The point of interest is
    /// written under both the sim-object name and the target name.
    /// </summary>
    private void UpdateTargetQuestVariable(QuestBehaviour questBehaviour, PointOfInterest pointOfInterest)
    {
        if (pointOfInterest.Region.City != null)
        {
            this.UpdateQuestVariable(questBehaviour, this.Output_TargetEmpireIndexVarName, pointOfInterest.Region.City.Empire.Index);
        }
        this.UpdateQuestVariable(questBehaviour, this.Output_TargetPositionVarName, new WorldPosition[]
            {
                pointOfInterest.WorldPosition
            });
        this.UpdateQuestVariable(questBehaviour, this.Output_TargetSimObjectVarName, pointOfInterest);
        this.UpdateQuestVariable(questBehaviour, this.Output_TargetVarName, pointOfInterest);
    }

    /// <summary>
    /// Writes the army's empire index, its GUID as a ulong and the army itself under the three
    /// instigator output names.
    /// </summary>
    private void UpdateInstigatorQuestVariable(QuestBehaviour questBehaviour, Army army)
    {
        this.UpdateQuestVariable(questBehaviour, this.Output_InstigatorEmpireIndexVarName, army.Empire.Index);
        this.UpdateQuestVariable(questBehaviour, this.Output_InstigatorGUIDVarName, (ulong)army.GUID);
        this.UpdateQuestVariable(questBehaviour, this.Output_InstigatorSimObjectVarName, army);
    }
}
