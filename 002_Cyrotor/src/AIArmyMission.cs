using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;

/// <summary>
/// What one army does for a commander mission: the behaviour tree of an army mission definition,
/// run on a tick while it is Running. The tree's variables hold the army under "$Army" and the
/// mission's parameters under the names the definition gives them. When the tree fails, its error
/// code tells the commander mission whether to retry later or to give up.
/// </summary>
public class AIArmyMission
{
	public static readonly StaticString ArmyVarName = new StaticString("$Army");

	public AIArmyMission(AIArmyMissionDefinition definition, AICommander commander, Army army, IList<object> parameters)
	{
		this.Definition = definition;
		this.Army = army;
		this.BehaviorTree = new AIBehaviorTree((definition != null) ? definition.Root : null);
		this.BehaviorTree.AICommander = commander;
		this.BehaviorTree.Variables[AIArmyMission.ArmyVarName] = army;
		if (definition != null && definition.Parameters != null && parameters != null)
		{
			for (int index = 0; index < definition.Parameters.Length; index++)
			{
				AIArmyMissionDefinition.Parameter parameter = definition.Parameters[index];
				if (parameter.ParameterIndex >= 0 && parameter.ParameterIndex < parameters.Count && !string.IsNullOrEmpty(parameter.VarName))
				{
					this.BehaviorTree.Variables[parameter.VarName] = parameters[parameter.ParameterIndex];
				}
			}
		}

		this.Completion = AIArmyMission.AIArmyMissionCompletion.Running;
		this.ErrorCode = AIArmyMission.AIArmyMissionErrorCode.None;
	}

	public enum AIArmyMissionCompletion
	{
		Running,
		Success,
		Fail
	}

	/// <summary>
	/// The error code a tree node leaves in AIBehaviorTree.ErrorCode when it fails.
	/// </summary>
	public enum AIArmyMissionErrorCode
	{
		None = 0,
		InvalidMission = 1,
		InvalidPosition = 2,
		PathNotFound = 3,
		NoMovementPoint = 4,
		NotEnoughActionPoint = 5,
		RegionNotColonized = 6,
		RegionColonized = 7,
		ArmyActionPointsExhausted = 8,
		SelfMissing = 9,
		TargetMissing = 10,
		NoTargetFound = 11,
		DestinationNotReached = 12,
		NoSavingPosition = 13,
		TargetNotLocked = 16,
		TargetLocked = 17,
		TargetNotBesieging = 18,
		TargetBesieging = 19,
		HealthRegenerating = 26
	}

	public Army Army { get; private set; }

	public AIBehaviorTree BehaviorTree { get; private set; }

	public AIArmyMissionCompletion Completion { get; private set; }

	public AIArmyMissionDefinition Definition { get; private set; }

	public AIArmyMissionErrorCode ErrorCode { get; private set; }

	/// <summary>
	/// Initializes the tree's nodes; a mission whose tree can't run fails at once.
	/// </summary>
	public bool Initialize()
	{
		if (!this.BehaviorTree.Initialize())
		{
			this.Completion = AIArmyMission.AIArmyMissionCompletion.Fail;
			this.ErrorCode = AIArmyMission.AIArmyMissionErrorCode.InvalidMission;
			return false;
		}

		return true;
	}

	/// <summary>
	/// Runs the tree once while the mission is running: Success ends it, Failure or Invalid fail it
	/// with the tree's error code, anything else keeps it running.
	/// </summary>
	public void Tick()
	{
		if (this.Completion != AIArmyMission.AIArmyMissionCompletion.Running)
		{
			return;
		}

		State state = this.BehaviorTree.Execute(new object[0]);
		switch (state)
		{
		case State.Success:
			this.Completion = AIArmyMission.AIArmyMissionCompletion.Success;
			break;
		case State.Failure:
		case State.Invalid:
			this.Completion = AIArmyMission.AIArmyMissionCompletion.Fail;
			this.ErrorCode = (state == State.Invalid && this.BehaviorTree.ErrorCode == 0) ? AIArmyMission.AIArmyMissionErrorCode.InvalidMission : (AIArmyMission.AIArmyMissionErrorCode)this.BehaviorTree.ErrorCode;
			break;
		}
	}

	/// <summary>
	/// Starts the tree over; its variables are kept.
	/// </summary>
	public void Reset()
	{
		this.BehaviorTree.Reset();
		this.Completion = AIArmyMission.AIArmyMissionCompletion.Running;
		this.ErrorCode = AIArmyMission.AIArmyMissionErrorCode.None;
	}

	public void Release()
	{
		this.BehaviorTree.Release();
		this.Army = null;
	}
}
