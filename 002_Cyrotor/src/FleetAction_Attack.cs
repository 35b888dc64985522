using Cyrotor;

/// <summary>
/// The attack of a fleet: the same rules as the land army's attack, for naval armies only.
/// </summary>
public class FleetAction_Attack : ArmyAction_Attack
{
	public static new readonly StaticString ReadOnlyName = "FleetActionAttack";

	public FleetAction_Attack()
	{
	}

	protected override bool IsArmyOfTheRightKind(Army army)
	{
		return army.IsNaval;
	}
}
