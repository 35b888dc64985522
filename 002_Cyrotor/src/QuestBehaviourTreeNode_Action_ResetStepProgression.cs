/*
 * Resets a quest step's progression counter to the start of its progression range by pushing a
 * register-variable update instruction onto the quest behaviour. Initialize rejects a missing
 * StepName. Execute then looks up the step in the quest definition and the quest variable with the
 * same name. It pushes the update only when both exist and the step has a progression range.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Instruction;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;

public class QuestBehaviourTreeNode_Action_ResetStepProgression : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_ResetStepProgression()
	{
		this.StepName = string.Empty;
	}

	[XmlAttribute("StepName")]
	public string StepName
	{
		get;
		set;
	}

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		this.ResetProgression(questBehaviour);
		// Success is returned even when ResetProgression only logged an error and pushed nothing.
		return State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (StaticString.IsNullOrEmpty(this.StepName))
		{
			Diagnostics.LogError("StepName is null or empty in quest definition '{0}'.", new object[]
			{
				questBehaviour.Quest.QuestDefinition.Name
			});
			return false;
		}
		return base.Initialize(questBehaviour);
	}

	protected void ResetProgression(QuestBehaviour questBehaviour)
	{
		if (!StaticString.IsNullOrEmpty(this.StepName))
		{
			// The step name also names the quest variable that holds the step's progress, which is
			// looked up further down.
			QuestStep questStep = questBehaviour.Quest.QuestDefinition.Steps.FirstOrDefault((QuestStep match) => match.Name == (StaticString)this.StepName);
			if (questStep == null)
			{
				Diagnostics.LogError("Wasn't able to find StepName '{1}' in quest definition '{0}'.", new object[]
				{
					questBehaviour.Quest.QuestDefinition.Name,
					this.StepName
				});
			}
			else if (questStep.ProgressionRange == null)
			{
				Diagnostics.LogError("Wasn't able to find a Progression range in Step '{1}' of quest definition '{0}'.", new object[]
				{
					questBehaviour.Quest.QuestDefinition.Name,
					this.StepName
				});
			}
			else
			{
				QuestVariable questVariable = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == this.StepName);
				if (questVariable == null)
				{
					Diagnostics.Assert("Step '{1}' in quest definition '{0}' has a valid progression range but we wasn't able to find the corresponding QuestVariable.", new object[]
					{
						questBehaviour.Quest.QuestDefinition.Name,
						this.StepName
					});
				}
				else
				{
					// Writes the range's StartValue into the variable named after the step, so a
					// range starting at 0 brings the counter back to 0.
					QuestInstruction_UpdateRegisterVariable instruction = new QuestInstruction_UpdateRegisterVariable(this.StepName, questStep.ProgressionRange.StartValue);
					questBehaviour.Push(instruction);
				}
			}
		}
	}
}
