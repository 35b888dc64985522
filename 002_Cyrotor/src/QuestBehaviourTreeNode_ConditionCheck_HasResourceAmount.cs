/*
 * Quest condition node that succeeds when the empire of the triggering game event holds at least a
 * wanted amount of a named resource. Initialize fills in the resource name and the wanted amount
 * from quest variables when they were not set directly, meaning an empty name or an amount of -1.
 * For the name it tries a plain string variable, then a DroppableString. For the amount it tries a
 * QuestRegisterVariable, then a DroppableInteger. CheckCondition then reads the stock from the
 * empire's treasury agency and compares it with the amount.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;

public class QuestBehaviourTreeNode_ConditionCheck_HasResourceAmount : QuestBehaviourTreeNode_ConditionCheck
{
	public QuestBehaviourTreeNode_ConditionCheck_HasResourceAmount()
	{
		this.ResourceName = string.Empty;
		// -1 marks the amount as unresolved so that Initialize fetches it from
		// WantedAmountVarName; 0 is a real wanted amount that any stock satisfies.
		this.WantedAmount = -1;
	}

	[XmlAttribute("ResourceNameVarName")]
	public string ResourceNameVarName { get; set; }

	[XmlAttribute("WantedAmountVarName")]
	public string WantedAmountVarName { get; set; }

	[XmlElement]
	public string ResourceName { get; set; }

	[XmlElement]
	public int WantedAmount { get; set; }

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
	{
		// An empty name means no resource was resolved, and the check fails without querying the
		// treasury.
		if (!string.IsNullOrEmpty(this.ResourceName))
		{
			DepartmentOfTheTreasury agency = gameEvent.Empire.GetAgency<DepartmentOfTheTreasury>();
			if (agency != null)
			{
				float resourceStock;
				// The comparison is inclusive and done in float: with WantedAmount 50, a stock of
				// 50 succeeds and 49.5 fails. A failed stock lookup also gives Failure.
				if (agency.TryGetResourceStockValue(gameEvent.Empire.SimulationObject, this.ResourceName, out resourceStock, false) && resourceStock >= this.WantedAmount)
				{
					return Cyrotor.Unity.AI.BehaviourTree.State.Success;
				}
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		// A name set directly in XML wins; the variable is only read when the name is empty.
		if (string.IsNullOrEmpty(this.ResourceName))
		{
			string name;
			if (questBehaviour.TryGetQuestVariableValueByName(this.ResourceNameVarName, out name))
			{
				if (string.IsNullOrEmpty(name))
				{
					Diagnostics.LogError("Resource name is null or empty, quest variable (varname: '{0}')", new object[]
					{
						this.ResourceNameVarName
					});
					return false;
				}
				this.ResourceName = name;
			}
			else
			{
				// This is the fallback when the variable is not a plain string. It must hold a
				// DroppableString with a non-empty value, or Initialize fails.
				IDroppable droppable;
				if (questBehaviour.TryGetQuestVariableValueByName(this.ResourceNameVarName, out droppable))
				{
					DroppableString droppableString = droppable as DroppableString;
					if (droppableString == null || string.IsNullOrEmpty(droppableString.Value))
					{
						Diagnostics.LogError("Resource name is null or empty, quest variable (varname: '{0}')", new object[]
						{
							this.ResourceNameVarName
						});
						return false;
					}
					this.ResourceName = droppableString.Value;
				}
				else
				{
					Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[]
					{
						this.ResourceNameVarName
					});
					return false;
				}
			}
		}
		if (this.WantedAmount == -1)
		{
			QuestRegisterVariable questRegisterVariable;
			IDroppable droppable;
			// The register variable form is tried first; the droppable form is only read when that
			// lookup fails.
			if (questBehaviour.TryGetQuestVariableValueByName(this.WantedAmountVarName, out questRegisterVariable))
			{
				if (questRegisterVariable == null)
				{
					Diagnostics.LogError("QuestRegisterVariable is null, quest variable (varname: '{0}')", new object[]
					{
						this.WantedAmountVarName
					});
					return false;
				}
				this.WantedAmount = questRegisterVariable.Value;
			}
			else if (questBehaviour.TryGetQuestVariableValueByName(this.WantedAmountVarName, out droppable))
			{
				if (droppable == null)
				{
					Diagnostics.LogError("QuestDropListVariableDefinition is null, quest variable (varname: '{0}')", new object[]
					{
						this.WantedAmountVarName
					});
					return false;
				}
				// A droppable of any other type is rejected rather than converted.
				DroppableInteger droppableInteger = droppable as DroppableInteger;
				if (droppableInteger == null)
				{
					Diagnostics.LogError("QuestDropListVariableDefinition does not contains a DroppableInteger (varname: '{0}')", new object[]
					{
						this.WantedAmountVarName
					});
					return false;
				}
				this.WantedAmount = droppableInteger.Value;
			}
			else
			{
				Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[]
				{
					this.WantedAmountVarName
				});
				return false;
			}
		}
		// The base initializer runs only after both the name and the amount have been resolved.
		return base.Initialize(questBehaviour);
	}
}
