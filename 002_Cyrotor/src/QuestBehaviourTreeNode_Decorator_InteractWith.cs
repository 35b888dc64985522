/*
 * Matches interact-with events against a target entity and writes details of the target and the
 * instigator into quest variables. Initialize gets the entity repository and quest management
 * services, resolves TargetEntityGUID from a variable name if it is unset, then rebuilds the
 * target and instigator variables from stored GUIDs. Execute accepts a matching event, stores both
 * GUIDs, refreshes the same variables, marks a point of interest as used by the current step, and
 * may push an XP instruction. The update helpers use questManagementService, which is set only in
 * Initialize, so Initialize must run before Execute.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_InteractWith : QuestBehaviourTreeNode_Decorator<EventInteractWith>
{
    [XmlElement]
    public ulong TargetEntityGUID { get; set; }

    [XmlAttribute]
    public string TargetEntityVarName { get; set; }

    [XmlAttribute]
    public string Output_InstigatorEmpireIndexVarName { get; set; }

    [XmlAttribute]
    public string Output_InstigatorGUIDVarName { get; set; }

    [XmlAttribute]
    public string Output_InstigatorSimObjectVarName { get; set; }

    [XmlAttribute]
    public string Output_InteractionTargetVarName { get; set; }

    [XmlAttribute]
    public string Output_InteractionTargetPosition { get; set; }

    [XmlAttribute]
    public bool Output_InteractionTargetIsGlobal { get; set; }

    /// <summary>
    /// When true, a point of interest already listing the current step in QuestStepsUsedBy is
    /// rejected. Execute adds that step on each accepted interaction.
    /// </summary>
    [XmlAttribute]
    public bool ForceDifferentTargets { get; set; }

    /// <summary>
    /// Set by Execute and serialized, so Initialize can restore the instigator variables
    /// afterwards.
    /// </summary>
    [XmlElement]
    public ulong InstigatorGUID { get; set; }

    private IQuestManagementService questManagementService;

    [Ancillary]
    protected IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

    public QuestBehaviourTreeNode_Decorator_InteractWith()
    {
        // Zero on both means no target and no instigator yet, and Initialize then skips their
        // repository lookups.
        this.InstigatorGUID = (ulong)GameEntityGUID.Zero;
        this.TargetEntityGUID = (ulong)GameEntityGUID.Zero;
    }

    protected override State Execute(QuestBehaviour questBehaviour, EventInteractWith e, params object[] parameters)
    {
        Diagnostics.Assert(e.Target != null);
        Diagnostics.Assert(e.Target.GUID.IsValid);

        var pointOfInterest = e.Target as PointOfInterest;

        // The current step is the last entry of StepStates. For example, 3 step states select
        // Steps[2].
        StaticString questStep = questBehaviour.Quest.QuestDefinition.Steps[questBehaviour.Quest.StepStates.Length - 1].Name;

        if (this.ForceDifferentTargets && pointOfInterest != null && pointOfInterest.QuestStepsUsedBy != null && pointOfInterest.QuestStepsUsedBy.Contains(questStep))
        {
            return State.Failure;
        }

        // An event is accepted if its target matches the stored GUID or no target variable is
        // named. With no name, any target passes and overwrites TargetEntityGUID, even one that
        // was set before.
        if (e.Target.GUID == (GameEntityGUID)this.TargetEntityGUID || string.IsNullOrEmpty(this.TargetEntityVarName))
        {
            // Storing both GUIDs lets Initialize rebuild the quest variables later without the
            // event.
            this.InstigatorGUID = (ulong)e.Instigator.GUID;
            this.TargetEntityGUID = (ulong)e.Target.GUID;

            //update target quest variable
            UpdateTargetQuestVariable(questBehaviour, e.Target);

            //update instigator quest variables
            UpdateInstigatorQuestVariable(questBehaviour, e.Instigator);

            // Recording the step here is what lets ForceDifferentTargets reject this point of
            // interest for the same step later.
            if (pointOfInterest != null)
            {
                pointOfInterest.QuestStepsUsedBy.Add(questStep);
            }

            // XP is granted only when the base conditions succeed, but the node returns Success
            // either way.
            if (CheckConditions(questBehaviour, e, parameters) == State.Success)
            {
                var instruction = new QuestInstruction_GainXp();
                instruction.ArmyGUID = e.Instigator.GUID;
                // The amount comes from the runtime registry, not from this node's data.
                instruction.GainedXp = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>((StaticString)"Gameplay/Quest/InteractGainedXp");
                questBehaviour.Push(instruction);
            }

            return State.Success;
        }

        return State.Failure;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();

        if (gameService == null)
        {
            Diagnostics.LogError("Failed to retrieve the game service.");
            return false;
        }

        // GameEntityRepositoryService resolves stored GUIDs back to entities, both below and in
        // subclasses.
        this.GameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        if (GameEntityRepositoryService == null)
        {
            Diagnostics.LogError("Failed to retrieve the game entity repository service.");
            return false;
        }

        questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
        if (questManagementService == null)
        {
            Diagnostics.LogError("Failed to retrieve the quest management service.");
            return false;
        }

        // Retrieve the entity.
        if ((GameEntityGUID)this.TargetEntityGUID == GameEntityGUID.Zero && !string.IsNullOrEmpty(this.TargetEntityVarName))
        {
            IGameEntity gameEntity = null;
            if (!questBehaviour.TryGetQuestVariableValueByName<IGameEntity>((StaticString)this.TargetEntityVarName, out gameEntity))
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[] { this.TargetEntityVarName });
                return false;
            }

            this.TargetEntityGUID = (ulong)gameEntity.GUID;
        }

        // A nonzero GUID must still exist in the repository, or initialization fails. The warning
        // names the output variable, not TargetEntityVarName.
        if ((GameEntityGUID)this.TargetEntityGUID != GameEntityGUID.Zero)
        {
            IGameEntity gameEntity;
            if (!GameEntityRepositoryService.TryGetValue((GameEntityGUID)this.TargetEntityGUID, out gameEntity))
            {
                Diagnostics.LogWarning("QuestBehaviourTreeNode_Decorator_InteractWith: target entity GUID is not valid (Variable name :'{0}')", new object[] { this.Output_InteractionTargetVarName });
                return false;
            }

            //update target quest variable
            UpdateTargetQuestVariable(questBehaviour, gameEntity);
        }

        //update instigator quest variables
        if ((GameEntityGUID)this.InstigatorGUID != GameEntityGUID.Zero)
        {
            IGameEntity instigatorEntity;
            if (GameEntityRepositoryService.TryGetValue((GameEntityGUID)this.InstigatorGUID, out instigatorEntity))
            {
                UpdateInstigatorQuestVariable(questBehaviour, instigatorEntity);
            }
            else
            {
                UpdateQuestVariable(questBehaviour, Output_InstigatorGUIDVarName, this.InstigatorGUID);
            }
        }

        return base.Initialize(questBehaviour);
    }

    private void UpdateTargetQuestVariable(QuestBehaviour questBehaviour, IGameEntity targetEntity)
    {
        // The global copy is keyed by the initiator's index and is written in addition to the
        // behaviour's own variable.
        if (Output_InteractionTargetIsGlobal)
        {
            var variable = new QuestVariable(Output_InteractionTargetVarName, targetEntity);
            questManagementService.State.AddGlobalVariable(questBehaviour.Initiator.Index, variable);
        }

        // The position is stored as a one-element WorldPosition array.
        if (targetEntity is IGameEntityWithWorldPosition)
        {
            UpdateQuestVariable(questBehaviour, Output_InteractionTargetPosition, new WorldPosition[] { (targetEntity as IGameEntityWithWorldPosition).WorldPosition });
        }

        UpdateQuestVariable(questBehaviour, Output_InteractionTargetVarName, targetEntity);
    }

    private void UpdateInstigatorQuestVariable(QuestBehaviour questBehaviour, IGameEntity instigatorEntity)
    {
        // The empire index is written only for garrisons and the simulation object only for
        // SimulationObjectWrapper, while the GUID variable is written for every instigator.
        if (instigatorEntity is IGarrison)
        {
            UpdateQuestVariable(questBehaviour, Output_InstigatorEmpireIndexVarName, (instigatorEntity as IGarrison).Empire.Index);
        }

        UpdateQuestVariable(questBehaviour, Output_InstigatorGUIDVarName, (ulong)instigatorEntity.GUID);

        if (instigatorEntity is SimulationObjectWrapper)
        {
            UpdateQuestVariable(questBehaviour, Output_InstigatorSimObjectVarName, instigatorEntity as SimulationObjectWrapper);
        }
    }
}
