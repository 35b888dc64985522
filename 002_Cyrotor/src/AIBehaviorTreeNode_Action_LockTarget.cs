/*
 * Makes an army lock onto a target entity through a behavior-tree action that posts an order and
 * waits across ticks for it to finish. The first call checks the army and the target, posts an
 * OrderLockTarget and returns Running. Later calls return Running until the ticket callback sets
 * orderExecuted. The node then reports Failure if preprocessing failed, or Success otherwise, and
 * clears its state so it can run again.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml.Serialization;

public class AIBehaviorTreeNode_Action_LockTarget : AIBehaviorTreeNode_Action
{
	/// <summary>
	/// Set only by Order_TicketRaised; with ticket, it tracks the pending order between ticks.
	/// </summary>
	private bool orderExecuted;

	private Ticket ticket;

	public AIBehaviorTreeNode_Action_LockTarget()
	{
		TargetVarName = string.Empty;
	}

	[XmlAttribute]
	public string TargetVarName { get; set; }

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		// A non-null ticket means an order is already in flight, so no second order is posted.
		if (ticket != null)
		{
			if (orderExecuted)
			{
				if (ticket.PostOrderResponse == PostOrderResponse.PreprocessHasFailed)
				{
					orderExecuted = false;
					ticket = null;
					aiBehaviorTree.ErrorCode = 1;
					return State.Failure;
				}
				orderExecuted = false;
				ticket = null;
				return State.Success;
			}
			return State.Running;
		}
		Army army;
		AIArmyMission.AIArmyMissionErrorCode errorCode = GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army);
		if (errorCode != AIArmyMission.AIArmyMissionErrorCode.None)
		{
			return State.Failure;
		}
		if (!aiBehaviorTree.Variables.ContainsKey((StaticString)TargetVarName))
		{
			aiBehaviorTree.LogError("${0} not set", TargetVarName);
			return State.Failure;
		}
		IGameEntity gameEntity = aiBehaviorTree.Variables[(StaticString)TargetVarName] as IGameEntity;
		// A missing or non-positionable entity fails here without setting ErrorCode.
		if (!(gameEntity is IWorldPositionable))
		{
			return State.Failure;
		}
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(!(service == null));
		IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.Contains(gameEntity.GUID))
		{
			aiBehaviorTree.ErrorCode = 10;
			aiBehaviorTree.LogError("Target {0} not found", TargetVarName);
			return State.Failure;
		}
		orderExecuted = false;
		GameEntityGUID gUID = gameEntity.GUID;
		OrderLockTarget order = new OrderLockTarget(army.Empire.Index, army.GUID, gUID, true);
		// PostOrder fills ticket, which makes later calls take the waiting branch above.
		aiBehaviorTree.AICommander.Empire.PlayerControllers.AI.PostOrder(order, out ticket, Order_TicketRaised);
		return State.Running;
	}

	protected override bool Initialize(AIBehaviorTree aiBehaviorTree)
	{
		return base.Initialize(aiBehaviorTree);
	}

	private void Order_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		orderExecuted = true;
	}
}
