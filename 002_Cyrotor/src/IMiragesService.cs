/*
 * Answers mirage queries about armies, units and garrisons, and runs mirage generation for the
 * current season from a seed.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IMiragesService : IService
{
	bool GarrisonContainsMirageUnits(IGarrison garrison);

	int GetLastGeneratedTurn();

	MirageDefinition GetMirageDefinition(StaticString name);

	/// <summary>
	/// fallbackAtUnits exists only on the Army overload; the name and Unit overloads have no such
	/// option.
	/// </summary>
	MirageDefinition GetMirageDefinition(Army army, bool fallbackAtUnits);

	MirageDefinition GetMirageDefinition(Unit unit);

	bool IsMirageArmy(Army army);

	void RunMirageGenerationForCurrentSeason(int seed, bool killCurrentMirages);
}
