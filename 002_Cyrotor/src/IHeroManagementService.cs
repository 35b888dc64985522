/*
 * Declares hero calls on Unit objects, two read-only counters and GUID lookups.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IHeroManagementService : IService
{
	int GenerationNumber { get; }

	int TurnWhenLastRefilled { get; }

	void AssignNewUserDefinedName(Unit unit);

	bool TryAllocateSkillPoints(Unit unit);

	/// <summary>
	/// Both TryPick overloads return a bool and hand back the unit through an out parameter. The
	/// second overload also takes Tags.
	/// </summary>
	bool TryPick(GameEntityGUID gameEntityGUID, out Unit unit);

	bool TryPick(GameEntityGUID gameEntityGUID, out Unit unit, Tags tags);
}
