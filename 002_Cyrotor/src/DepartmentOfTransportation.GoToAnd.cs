using System.Collections;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of transportation's processors of the go-to orders that do something at the end
/// of the journey: the server finds the path as for the go-to; each client gives the army the
/// instruction that, once the army stops at the destination, posts the attack, the colonization,
/// the merge, the terraforming, the army action or the resettlement.
/// </summary>
[OrderProcessor(typeof(OrderGoToAndAttack), "GoToAndAttack")]
[OrderProcessor(typeof(OrderGoToAndColonize), "GoToAndColonize")]
[OrderProcessor(typeof(OrderGoToAndMerge), "GoToAndMerge")]
[OrderProcessor(typeof(OrderGoToAndTerraform), "GoToAndTerraform")]
[OrderProcessor(typeof(OrderGoToAndExecute), "GoToAndExecute")]
[OrderProcessor(typeof(OrderGoToAndResettle), "GoToAndResettle")]
public partial class DepartmentOfTransportation
{
	private bool GoToAndAttackPreprocessor(OrderGoToAndAttack order)
	{
		return this.GoToPreprocessor(order);
	}

	private IEnumerator GoToAndAttackProcessor(OrderGoToAndAttack order)
	{
		return this.GoToProcessor(order, (Army army) => new ArmyGoToAndAttackInstruction(army.GUID, order.DefenderGUID));
	}

	private bool GoToAndColonizePreprocessor(OrderGoToAndColonize order)
	{
		return this.GoToPreprocessor(order);
	}

	private IEnumerator GoToAndColonizeProcessor(OrderGoToAndColonize order)
	{
		return this.GoToProcessor(order, (Army army) => new ArmyGoToAndColonizeInstruction(army, order.ArmyActionName));
	}

	private bool GoToAndMergePreprocessor(OrderGoToAndMerge order)
	{
		return this.GoToPreprocessor(order);
	}

	private IEnumerator GoToAndMergeProcessor(OrderGoToAndMerge order)
	{
		return this.GoToProcessor(order, (Army army) => new ArmyGoToAndMergeInstruction(army.GUID, order.DestinationGUID));
	}

	private bool GoToAndTerraformPreprocessor(OrderGoToAndTerraform order)
	{
		return this.GoToPreprocessor(order);
	}

	private IEnumerator GoToAndTerraformProcessor(OrderGoToAndTerraform order)
	{
		return this.GoToProcessor(order, (Army army) => new ArmyGoToAndTerraformInstruction(army, order.ArmyActionName, order.TerraformDeviceDefinitionName));
	}

	private bool GoToAndExecutePreprocessor(OrderGoToAndExecute order)
	{
		return this.GoToPreprocessor(order);
	}

	private IEnumerator GoToAndExecuteProcessor(OrderGoToAndExecute order)
	{
		return this.GoToProcessor(order, (Army army) => new ArmyGoToAndExecuteInstruction(army.GUID, order.ArmyActionName, order.TargetGUID));
	}

	private bool GoToAndResettlePreprocessor(OrderGoToAndResettle order)
	{
		return this.GoToPreprocessor(order);
	}

	private IEnumerator GoToAndResettleProcessor(OrderGoToAndResettle order)
	{
		return this.GoToProcessor(order, (Army army) => new ArmyGoToAndResettleInstruction(army, order.ArmyActionName));
	}
}
