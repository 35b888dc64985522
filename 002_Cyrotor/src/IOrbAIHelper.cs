/*
 * Gives the AI a list of orb spawn data, an array of need thresholds, an orb spawn lookup by
 * position, a unit switch check and a distance exponent.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public interface IOrbAIHelper : IService
{
	List<OrbSpawnInfo> OrbSpawns { get; }

	float[] EmpireOrbNeedThreshold { get; }

	bool TryGetOrbSpawnInfoAt(WorldPosition position, out OrbSpawnInfo orbSpawnInfo);
	bool MaySwitchUnit(int empireIndex);
	float GetOrbDistanceExponent(Empire empire);
}
