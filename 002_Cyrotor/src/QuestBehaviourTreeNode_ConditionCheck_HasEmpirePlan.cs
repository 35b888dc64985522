/*
 * Condition that succeeds when an empire's current plan of a given class has at least a given
 * level. Class and level come from the XML or, when left empty or at -1, from the quest variables
 * named by the two VarName properties, read in Initialize as a droppable string and a droppable
 * integer. CheckCondition asks the planification department for the current plan definition of
 * that class and compares its level. The empire is the one carried by the event, or the quest
 * initiator when there is no event.
 */
#region Namespaces

using System;
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

/// <summary>
/// Condition check for checking if the initiator has an empire plan of the given type and level
/// </summary>
public class QuestBehaviourTreeNode_ConditionCheck_HasEmpirePlan : QuestBehaviourTreeNode_ConditionCheck
{
    #region Constructors

	public QuestBehaviourTreeNode_ConditionCheck_HasEmpirePlan()
	{
        this.EmpirePlanClass = string.Empty;
        // -1 marks the level as unset: Initialize reads it from the quest variables, and
        // CheckCondition fails for as long as it stays -1.
        this.EmpirePlanLevel = -1;
	}

	#endregion

    #region Properties

    // the name of the empire plan class
    [XmlAttribute("EmpirePlanClassVarName")]
    public string EmpirePlanClassVarName { get; set; }

    // level of the empire plan
    [XmlAttribute("EmpirePlanLevelVarName")]
    public string EmpirePlanLevelVarName { get; set; }
    
    // the name of the empire plan class
    [XmlElement]
    public string EmpirePlanClass { get; set; }

    // level of the empire plan
    [XmlElement]
    public Int32 EmpirePlanLevel { get; set; }
    #endregion

    #region Methods

    public override State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
    {
		// Both values must be resolved; otherwise the condition fails without looking at any
		// empire.
		if (!string.IsNullOrEmpty(this.EmpirePlanClass) && this.EmpirePlanLevel != -1)
		{
		    DepartmentOfPlanificationAndDevelopment department;

            // if we have an event, use the event's empire
            if (gameEvent != null)
                department = gameEvent.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
            else
                department = questBehaviour.Initiator.GetAgency<DepartmentOfPlanificationAndDevelopment>();

		    // A missing department, or no current plan of that class, gives Failure.
		    if (department != null)
		    {
		        EmpirePlanDefinition planDefinition = department.GetCurrentEmpirePlanDefinition(this.EmpirePlanClass);
		        if (planDefinition != null)
		        {
		            // For example, a required level of 2 succeeds with a current plan at level 2
		            // or 3 and fails at level 1.
		            if (planDefinition.EmpirePlanLevel >= this.EmpirePlanLevel)
		            {
		                return State.Success;
		            }
		        }
		    }
		}
        return State.Failure;
    }

    public override bool Initialize(QuestBehaviour questBehaviour)
    {
        // If no value is set statically via the XML, the value is read from the quest variables.
        if (string.IsNullOrEmpty(this.EmpirePlanClass))
        {
            IDroppable empirePlanClassParam;
            if (questBehaviour.TryGetQuestVariableValueByName(this.EmpirePlanClassVarName, out empirePlanClassParam))
            {
                // The variable must hold a DroppableString; any other droppable type is reported
                // as null or empty.
                var empirePlanClass = empirePlanClassParam as DroppableString;
                if (empirePlanClass == null || string.IsNullOrEmpty(empirePlanClass.Value))
                {
                    Diagnostics.LogError("empirePlanClass is null or empty, quest variable (varname: '{0}')", this.EmpirePlanClassVarName);
                    return false;
                }

                this.EmpirePlanClass = empirePlanClass.Value;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", this.EmpirePlanClassVarName);
                return false;
            }
        }

        if (this.EmpirePlanLevel == -1)
        {
            IDroppable empirePlanLevelVar;
            if (questBehaviour.TryGetQuestVariableValueByName(this.EmpirePlanLevelVarName, out empirePlanLevelVar))
            {
                // Only a DroppableInteger is accepted, and its value is taken as is, with no range
                // check.
                var empirePlanLevelParam = empirePlanLevelVar as DroppableInteger;
                if (empirePlanLevelParam == null)
                {
                    Diagnostics.LogError("empirePlanLevel is null or empty, quest variable (varname: '{0}')", this.EmpirePlanLevelVarName);
                    return false;
                }

                this.EmpirePlanLevel = empirePlanLevelParam.Value;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", this.EmpirePlanLevelVarName);
                return false;
            }
        }

        // Reached only when both class and level have been resolved.
        return base.Initialize(questBehaviour);
    }
    #endregion
}
