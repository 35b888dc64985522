/*
 * Quest behaviour-tree condition that succeeds once a count reaches a target, with both read from
 * quest variables. The XML attributes "VolcanoformedCount" and "VolcanoformTarget" hold variable
 * names, while the elements of the same property names hold resolved values. In both, -1 means
 * unresolved. Initialize resolves each value once by trying several variable shapes in turn.
 * CheckCondition re-reads only the count on every evaluation, so progress written to the count
 * variable is seen while the target stays fixed from Initialize.
 */
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_ConditionCheck_TilesTerraformed : QuestBehaviourTreeNode_ConditionCheck
{
	public QuestBehaviourTreeNode_ConditionCheck_TilesTerraformed()
	{
		VolcanoformedCount = -1;
		VolcanoformTarget = -1;
	}

	[XmlAttribute("VolcanoformedCount")]
	public string VolcanoformedCountVarName { get; set; }

	[XmlAttribute("VolcanoformTarget")]
	public string VolcanoformTargetVarName { get; set; }

	[XmlElement]
	public int VolcanoformedCount { get; set; }

	[XmlElement]
	public int VolcanoformTarget { get; set; }

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		// The count is looked up in order. First comes a quest variable of that name whose Object
		// is a register variable or a boxed int, then a register variable, then a droppable that
		// must be a DroppableInteger. The first match wins.
		if (this.VolcanoformedCount == -1)
		{
			IDroppable element;
			QuestRegisterVariable registerVelement;
			// The raw QuestVariables list is scanned by name before the typed lookups, so a plain
			// variable of that name takes priority.
			QuestVariable questVelement = questBehaviour.QuestVariables.Find((QuestVariable variable) => variable.Name == this.VolcanoformedCountVarName);
			if (questVelement != null)
			{
				// Object holds a register variable or a boxed int.
				VolcanoformedCount = (questVelement.Object is QuestRegisterVariable) ? ((QuestRegisterVariable)questVelement.Object).Value : (int)questVelement.Object;
			}
			else if (questBehaviour.TryGetQuestVariableValueByName(this.VolcanoformedCountVarName, out registerVelement))
			{
				// A lookup can succeed yet yield null, which is treated as a hard failure rather
				// than falling through to the droppable lookup.
				if (registerVelement == null)
				{
					Cyrotor.Diagnostics.LogError("QuestRegisterVariable is null, quest variable (varname: '{0}')", new object[] { this.VolcanoformedCountVarName });
					return false;
				}
				this.VolcanoformedCount = registerVelement.Value;
			}
			else if (questBehaviour.TryGetQuestVariableValueByName(this.VolcanoformedCountVarName, out element))
			{
				if (element == null)
				{
					Cyrotor.Diagnostics.LogError("QuestDropListVariableDefinition is null, quest variable (varname: '{0}')", new object[] { this.VolcanoformedCountVarName });
					return false;
				}

				// The "as" cast turns any other droppable type into null, so a non-integer
				// droppable logs an error and fails instead of throwing.
				var droppableInteger = element as DroppableInteger;
				if (droppableInteger == null)
				{
					Cyrotor.Diagnostics.LogError("QuestDropListVariableDefinition does not contains a DroppableInteger (varname: '{0}')", new object[] { this.VolcanoformedCountVarName });
					return false;
				}
				this.VolcanoformedCount = droppableInteger.Value;
			}
			else
			{
				Cyrotor.Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[] { this.VolcanoformedCountVarName });
				return false;
			}
		}
		// The target has no raw QuestVariables scan. It accepts only a register variable or a
		// DroppableInteger, in that order.
		if (this.VolcanoformTarget == -1)
		{
			IDroppable element;
			QuestRegisterVariable questVelement;
			// As with the count, a found but null register variable stops initialization rather
			// than trying the droppable form.
			if (questBehaviour.TryGetQuestVariableValueByName(this.VolcanoformTargetVarName, out questVelement))
			{
				if (questVelement == null)
				{
					Cyrotor.Diagnostics.LogError("QuestRegisterVariable is null, quest variable (varname: '{0}')", new object[] { this.VolcanoformTargetVarName });
					return false;
				}
				this.VolcanoformTarget = questVelement.Value;
			}
			else if (questBehaviour.TryGetQuestVariableValueByName(this.VolcanoformTargetVarName, out element))
			{
				if (element == null)
				{
					Cyrotor.Diagnostics.LogError("QuestDropListVariableDefinition is null, quest variable (varname: '{0}')", new object[] { this.VolcanoformTargetVarName });
					return false;
				}

				var droppableInteger = element as DroppableInteger;
				if (droppableInteger == null)
				{
					Cyrotor.Diagnostics.LogError("QuestDropListVariableDefinition does not contains a DroppableInteger (varname: '{0}')", new object[] { this.VolcanoformTargetVarName });
					return false;
				}
				this.VolcanoformTarget = droppableInteger.Value;
			}
			else
			{
				Cyrotor.Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[] { this.VolcanoformTargetVarName });
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, Cyrotor.Unity.Event.GameEvent gameEvent, params object[] parameters)
	{
		// This repeats the first lookup step of Initialize. If no variable has that name, the
		// count keeps the value Initialize stored.
		QuestVariable questVelement = questBehaviour.QuestVariables.Find((QuestVariable variable) => variable.Name == this.VolcanoformedCountVarName);
		if (questVelement != null)
		{
			VolcanoformedCount = (questVelement.Object is QuestRegisterVariable) ? ((QuestRegisterVariable)questVelement.Object).Value : (int)questVelement.Object;
		}

		// The comparison is inclusive. For example, a count of 3 against a target of 5 gives
		// Failure, and a count of 5 or more gives Success.
		if (VolcanoformedCount >= VolcanoformTarget)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}
}
