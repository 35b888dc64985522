using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Takes the army in $Army to the position held by the destination variable: it succeeds once the
/// army stands there, runs while the army walks (after posting its move), and fails when the army
/// stopped short of it (NoMovementPoint: its movement of the turn is spent) or the move is refused
/// (PathNotFound), so that its mission tries again next turn.
/// </summary>
public class AIBehaviorTreeNode_Action_Move : AIBehaviorTreeNode_Action
{
	private bool isOrderPending;

	private bool isOrderRefused;

	private bool hasMoved;

	public AIBehaviorTreeNode_Action_Move()
	{
	}

	[XmlAttribute]
	public string DestinationVarName { get; set; }

	public override void Reset()
	{
		base.Reset();
		this.isOrderPending = false;
		this.isOrderRefused = false;
		this.hasMoved = false;
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		Army army;
		if (base.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army) != AIArmyMission.AIArmyMissionErrorCode.None)
		{
			return State.Failure;
		}

		object destination;
		if (!aiBehaviorTree.Variables.TryGetValue(this.DestinationVarName, out destination) || !(destination is WorldPosition) || !((WorldPosition)destination).IsValid)
		{
			aiBehaviorTree.LogError("${0} not set", new object[]
			{
				this.DestinationVarName
			});
			aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.InvalidPosition;
			return State.Failure;
		}

		if (army.WorldPosition == (WorldPosition)destination)
		{
			return State.Success;
		}

		if (this.isOrderRefused)
		{
			this.isOrderRefused = false;
			aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.PathNotFound;
			return State.Failure;
		}

		if (this.isOrderPending || army.IsMoving)
		{
			return State.Running;
		}

		if (this.hasMoved)
		{
			aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint;
			return State.Failure;
		}

		this.isOrderPending = true;
		this.hasMoved = true;
		Ticket ticket;
		army.Empire.PlayerControllers.AI.PostOrder(new OrderGoTo(army.Empire.Index, army.GUID, (WorldPosition)destination), out ticket, delegate(object sender, TicketRaisedEventArgs e)
		{
			this.isOrderPending = false;
			this.isOrderRefused = e.Result != PostOrderResponse.Processed;
		});
		return State.Running;
	}
}
