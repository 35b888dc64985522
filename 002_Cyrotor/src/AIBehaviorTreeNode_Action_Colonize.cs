using System;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The settler army in $Army founds a city where it stands, through the colonization army action:
/// it runs until the server answers, and succeeds when the city is founded; a refused order fails
/// (RegionColonized when the region has a city already).
/// </summary>
public class AIBehaviorTreeNode_Action_Colonize : AIBehaviorTreeNode_Action
{
	private bool isOrderPending;

	private PostOrderResponse? orderResponse;

	public AIBehaviorTreeNode_Action_Colonize()
	{
	}

	public override void Reset()
	{
		base.Reset();
		this.isOrderPending = false;
		this.orderResponse = null;
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		if (this.orderResponse != null)
		{
			if (this.orderResponse.Value == PostOrderResponse.Processed)
			{
				return State.Success;
			}

			aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.RegionColonized;
			return State.Failure;
		}

		if (this.isOrderPending)
		{
			return State.Running;
		}

		Army army;
		if (base.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army) != AIArmyMission.AIArmyMissionErrorCode.None)
		{
			return State.Failure;
		}

		IDatabase<ArmyAction> armyActionDatabase = Databases.GetDatabase<ArmyAction>(false);
		ArmyAction armyAction = (armyActionDatabase != null) ? Array.Find(armyActionDatabase.GetValues(), (ArmyAction match) => match is ArmyAction_Colonization) : null;
		if (armyAction == null)
		{
			aiBehaviorTree.LogError("No colonization army action.", new object[0]);
			aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.InvalidMission;
			return State.Failure;
		}

		this.isOrderPending = true;
		Ticket ticket;
		army.Empire.PlayerControllers.AI.PostOrder(new OrderColonize(army.Empire.Index, army.GUID, armyAction.Name), out ticket, delegate(object sender, TicketRaisedEventArgs e)
		{
			this.isOrderPending = false;
			this.orderResponse = e.Result;
		});
		return State.Running;
	}
}
