/*
 * Service for AI queries over the world's regions. It covers exploration and colonization status
 * per empire, neighbours and connectivity, border sizes, safety data and per-empire AIRegionData.
 * Regions are addressed either as Region objects or as int indexes, and empires as Empire or int
 * indexes, with paired overloads for several checks. List results come back through ref List
 * parameters and counts through out ints.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;

public interface IWorldAtlasAIHelper : IService, ISimulationAIEvaluationHelper<Region>, IAIEvaluationHelper<Region, InterpreterContext>
{
	float AverageRegionSize { get; }

	Region[] Regions { get; }

	WorldParameters WorldParameters { get; }

	int ComputeBirdEyeDistanceBetweenRegionAndEmpire(Empire empire, Region region);

	void ComputeConnectedRegion(Empire empire, ref List<int> connectedRegions, Func<Region, bool> match = null);

	void ComputeConnectedRegionNotColonized(Empire empire, float explorationRatioToReach, ref List<int> regionNotColonized);

	/// <summary>
	/// explorationRatioToReach is a float threshold. The same kind of argument is passed to
	/// ComputeConnectedRegionNotColonized, GetRemainingRegionToExploreInContinent and the
	/// IsRegionExplored overloads.
	/// </summary>
	void ComputeConnectedRegionNotExplored(Empire empire, float explorationRatioToReach, ref List<int> regionNotExplored);

	/// <summary>
	/// Both counts are out parameters, so the implementation must assign them before returning and
	/// the caller needs no starting values.
	/// </summary>
	void ComputeContinentOccupation(Empire empire, int continentID, out int numberOfAlliesOnContinent, out int numberOfEnnemiesOnContinent);

	void ComputeNeighbourRegions(Region region, ref List<Region> neighbourRegions);

	void ComputeNeighbourRegions(int regionIndex, ref List<int> neighbourRegions);

	void ComputeRegionCandidateToColonization(Empire empire, ref List<int> listOfRegionToPacify);

	float GetBestColonizePreferenceInRegionData(int empireIndex);

	float GetCommonBorderRatio(Empire empire, Empire otherEmpire);

	int GetEmpireBorderSize(int empireIndex);

	StaticString GetRegionBiome(Region region);

	/// <summary>
	/// This overload returns the AIRegionData for one region index. The overload below returns a
	/// whole array for the empire index.
	/// </summary>
	AIRegionData GetRegionData(int empireIndex, int regionIndex);

	AIRegionData[] GetRegionData(int empireIndex);

	float GetRegionExplorationRatio(Empire empire, Region region);

	int GetRemainingFreeRegionInContinent(Empire empire, int continentIndex);

	int GetRemainingRegionToExploreInContinent(Empire empire, int continentIndex, float explorationRatio);

	AISafetyData GetSafetyData(Empire empire);

	float GetWorldColonizationRatio(Empire empire);

	float GetWorldExplorationRatio(Empire empire);

	bool IsContinentColonizedByEmpire(Empire empire, int continentID);

	bool IsRegionColonized(Empire empire, Region region);

	bool IsRegionColonizedBySomeone(Region region);

	bool IsRegionColonizedBySomeone(int regionIndex);

	bool IsRegionExplored(Empire empire, Region region, float explorationRatioToReach);

	bool IsRegionExplored(int empireIndex, int regionIndex, float explorationRatioToReach);

	bool IsRegionExploredBySomeone(Region region, float explorationRatioToReach);

	bool IsRegionPacified(Empire empire, Region region);

	bool IsRegionPacified(int empireIndex, int regionIndex);

	bool IsTileTaggedAsExplored(int empireIndex, int regionIndex, WorldPosition position);

	void RefreshColonizationPreference(int empireIndex, Region region, float preference);

	void ResetColonizePreferenceInRegionData(int empireIndex);

	void TagTileAsExplored(int empireIndex, int regionIndex, WorldPosition position);

	bool UpdateRegionDataPathes(AIRegionData regionData);
}
