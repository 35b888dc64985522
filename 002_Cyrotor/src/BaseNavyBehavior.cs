/*
 * Adapts navy behavior trees to the generic army tree. Subclasses build a root typed for
 * BaseNavyArmy, and GenerateRoot wraps it in a ConverterNode that forwards Behave, DumpDebug and
 * Reset to that root.
 */
using Cyrotor.Unity.AI.SimpleBehaviorTree;

public abstract class BaseNavyBehavior : ArmyBehavior
{
	public class ConverterNode : BehaviorNode<ArmyWithTask>
	{
		private BehaviorNode<BaseNavyArmy> navyArmyNode;

		public ConverterNode(BehaviorNode<BaseNavyArmy> navyArmyNode)
		{
			this.navyArmyNode = navyArmyNode;
		}

		public override BehaviorNodeReturnCode Behave(ArmyWithTask behaviorData)
		{
			// The as cast hands the navy node null when the army is not a BaseNavyArmy.
			return this.navyArmyNode.Behave(behaviorData as BaseNavyArmy);
		}

		public override BehaviorNodeDebug DumpDebug()
		{
			return this.navyArmyNode.DumpDebug();
		}

		public override void Reset()
		{
			this.navyArmyNode.Reset();
		}
	}

	protected abstract BehaviorNode<BaseNavyArmy> InitializeRoot();

	protected override BehaviorNode<ArmyWithTask> GenerateRoot()
	{
		return new ConverterNode(this.InitializeRoot());
	}
}
