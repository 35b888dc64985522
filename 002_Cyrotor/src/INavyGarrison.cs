/*
 * Links a navy garrison to its commander, unit ratio limit, role and size state, with calls that
 * update state and role and assign a commander.
 */
using Cyrotor.Unity.Framework;

public interface INavyGarrison
{
	/// <summary>
	/// Commander is read-only here, so assigning a commander goes through AssignCommander.
	/// </summary>
	BaseNavyCommander Commander { get; }
	ArmyRatioLimit UnitRatioLimit { get; set; }
	IGarrisonWithPosition Garrison { get; }
	BaseNavyArmy.ArmyRole Role { get; }
	BaseNavyArmy.ArmyState ArmySize { get; }

	void UpdateState();
	void UpdateRole();
	void AssignCommander(BaseNavyCommander commander);
}
