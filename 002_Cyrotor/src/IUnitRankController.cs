/*
 * Exposes a unit's current UnitRank and an integer level, both read-only.
 */
using Cyrotor;

public interface IUnitRankController
{
	UnitRank CurrentUnitRank { get; }
	int Level { get; }
}
