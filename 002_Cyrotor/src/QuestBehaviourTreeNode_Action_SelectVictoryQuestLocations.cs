/*
 * Picks land regions that hold quest-location points of interest and publishes one random point
 * per region as numbered global quest variables for every major empire. Initialize validates the
 * serialized settings. Execute fills the shared region list, then takes a start region at or
 * nearest the map centre. It then calls PickNextRegion repeatedly, which ranks the remaining
 * regions using AreRegionsAdjacent and GetRegionsDistanceSum over that list. If the first numbered
 * variable already exists, Execute returns without selecting again.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class QuestBehaviourTreeNode_Action_SelectVictoryQuestLocations : QuestBehaviourTreeNode_Action
{
	private IGameService gameService;

	private IWorldPositionningService worldPositionningService;

	/// <summary>
	/// Filled by Execute before any PickNextRegion call and read there as the candidate pool.
	/// </summary>
	private List<Region> releventRegions;

	[XmlAttribute]
	public int QuestLocationCount
	{
		get;
		set;
	}

	/// <summary>
	/// Chooses a position in the candidate list sorted by ascending distance: 0 picks the closest,
	/// 1 the farthest. Initialize clamps values above 1.
	/// </summary>
	[XmlAttribute]
	public float RegionDistanceFactor
	{
		get;
		set;
	}

	/// <summary>
	/// Prefix for the output variables; a one-based index is appended, so "Poi" with five locations
	/// yields Poi1 to Poi5.
	/// </summary>
	[XmlAttribute]
	public string Output_PointOfInterestsGlobalVarName
	{
		get;
		set;
	}

	public QuestBehaviourTreeNode_Action_SelectVictoryQuestLocations()
	{
		this.QuestLocationCount = 5;
		this.RegionDistanceFactor = 0.5f;
		this.Output_PointOfInterestsGlobalVarName = string.Empty;
	}

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		this.gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(this.gameService != null && this.gameService.Game != null && this.gameService.Game is Game);
		IQuestManagementService questManagementService = this.gameService.Game.Services.GetService<IQuestManagementService>();
		Diagnostics.Assert(questManagementService != null);
		// The first numbered variable serves as a marker that selection already happened, so
		// repeated runs keep the earlier choice.
		StaticString variableName = this.Output_PointOfInterestsGlobalVarName + "1";
		if (questManagementService.GetQuestVariableByName(variableName) != null)
		{
			return State.Success;
		}
		// Collect relevant regions
		this.worldPositionningService = this.gameService.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.worldPositionningService != null);
		World world = ((this.gameService.Game as global::Game).World);
		Diagnostics.Assert(world != null);
		IViewService viewService = Services.GetService<IViewService>();
		Diagnostics.Assert(viewService != null);
		Diagnostics.Assert(viewService.CurrentView != null && viewService.CurrentView is WorldView);
		WorldController component = (viewService.CurrentView as WorldView).GetComponent<WorldController>();
		Diagnostics.Assert(component != null);
		this.releventRegions = (from region in world.Regions
			where this.IsRegionRelevent(region)
			select region).ToList<Region>();
		// The row comes from the height and the column from the width; a 40-high, 60-wide map
		// gives (20, 30).
		WorldPosition centerWorldPosition = new WorldPosition((int)(component.WorldMapHeight * 0.5f), (int)(component.WorldMapWidth * 0.5f));
		Region startRegion = this.worldPositionningService.GetRegion(centerWorldPosition);
		// When the centre region is not relevant, for example ocean, the relevant region whose
		// barycenter is nearest the centre is used instead. This requires at least one relevant
		// region.
		if (!this.releventRegions.Contains(startRegion))
		{
			startRegion = (from region in this.releventRegions
				orderby this.worldPositionningService.GetDistance(centerWorldPosition, region.Barycenter)
				select region).ElementAt(0);
		}
		// Try to fetch other locations to select
		List<Region> selectedRegions = new List<Region>();
		selectedRegions.Add(startRegion);
		// The start region counts as the first location, so QuestLocationCount - 1 more are
		// picked. Each pick excludes regions already selected.
		for (int index = 1; index < this.QuestLocationCount; index++)
        {
			selectedRegions.Add(this.PickNextRegion(selectedRegions));
		}
		IEnumerable<Empire> empires = from empire in (this.gameService.Game as global::Game).Empires
			where empire is MajorEmpire
			select empire;
		List<PointOfInterest> YourPointsOfInterest = new List<PointOfInterest>();
		for (int index = 0; index < selectedRegions.Count; index++)
		{
			List<PointOfInterest> pois = this.GetQuestPointsOfInterestFromRegion(selectedRegions[index]);
			// The integer overload of Random.Range excludes the upper bound, giving an index from
			// 0 to Count - 1. The list is non-empty because only relevant regions are selected.
			PointOfInterest poi = pois[UnityEngine.Random.Range(0, pois.Count)];
			YourPointsOfInterest.Add(poi);

			// The suffix is one-based to match the marker checked at the start of Execute.
			StaticString globalVarName = this.Output_PointOfInterestsGlobalVarName + (index + 1).ToString();
			foreach (Empire empire in empires)
			{
				// The same point is stored under each major empire's index.
				questManagementService.State.AddGlobalVariable(empire.Index, globalVarName, poi);
			}
		}
		Diagnostics.Log("[Quest] Set victory quest point of interests: " + string.Join(", ", YourPointsOfInterest.Select(poi => poi.Name + " (" + poi.WorldPosition + ", " + poi.Region.LocalizedName + ")").ToArray()));
		return State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// At least one location is required because Execute always selects the start region.
		if (this.QuestLocationCount <= 0)
		{
			Diagnostics.LogError("QuestBehaviourTreeNode_Action_SelectVictoryQuestLocations: QuestLocationCount should be higher than 0");
			return false;
		}
		if (string.IsNullOrEmpty(this.Output_PointOfInterestsGlobalVarName))
		{
			Diagnostics.LogError("QuestBehaviourTreeNode_Action_SelectVictoryQuestLocations: Output_PointOfInterestsGlobalVarName must be specified");
			return false;
		}
		if (this.RegionDistanceFactor > 1f)
		{
			Diagnostics.LogWarning("[Quest] Action_SelectVictoryQuestLocations: RegionDistanceFactor is a percantage and can't be higher than 1. Value {0} has been clamped", new object[] { RegionDistanceFactor });
			this.RegionDistanceFactor = 1f;
		}
		return true;
	}

	private bool AreRegionsAdjacent(Region left, Region right)
	{
		// Only the borders of left are inspected, matching each border's neighbour index against
		// right.
		return left.Borders.Any((Region.Border border) => border.NeighbourRegionIndex == right.Index);
	}

	private List<PointOfInterest> GetQuestPointsOfInterestFromRegion(Region region)
	{
		Diagnostics.Assert(region != null);

		List<PointOfInterest> pois = new List<PointOfInterest>();
		if (region.PointOfInterests != null && !region.IsOcean)
		{
			for (int index = 0; index < region.PointOfInterests.Length; index++)
			{
				// A point qualifies when any of its descriptors has a name containing
				// "QuestLocation"; descriptors that are null are skipped.
				if (region.PointOfInterests[index].SimulationObject.DescriptorHolders.FirstOrDefault((SimulationDescriptorHolder match) => match.Descriptor != null && match.Descriptor.Name.ToString().Contains("QuestLocation")) != null)
				{
					pois.Add(region.PointOfInterests[index]);
				}
			}
		}

		return pois;
	}

	/// <summary>
	/// Sums the barycenter-to-barycenter distances; a larger sum means the region lies farther from
	/// the whole current selection.
	/// </summary>
	private int GetRegionsDistanceSum(Region fromRegion, IEnumerable<Region> toRegions)
	{
		int distanceSum = 0;
		foreach (Region toRegion in toRegions)
		{
			distanceSum += this.worldPositionningService.GetDistance(fromRegion.Barycenter, toRegion.Barycenter);
		}
		return distanceSum;
	}

	private bool IsRegionRelevent(Region region)
	{
		return region.IsLand && GetQuestPointsOfInterestFromRegion(region).Count > 0;
	}

	private Region PickNextRegion(List<Region> selectedRegions)
	{
		// Already selected regions are removed so that no region is picked twice.
		Region[] availableRegions = this.releventRegions.Where((Region region) => !selectedRegions.Contains(region)).ToArray();

		Region[] availableNonAdjacentRegions = availableRegions
			.Where(region => !selectedRegions.Any(otherRegion => this.AreRegionsAdjacent(region, otherRegion)))
			.ToArray();
		// When every remaining region borders the selection, adjacency is ignored rather than
		// leaving no candidate.
		if (availableNonAdjacentRegions.Length == 0)
		{
			availableNonAdjacentRegions = availableRegions; // Fallback if no non-adjacent regions available
		}

		Region[] availableDistancedRegions = availableNonAdjacentRegions.OrderBy(region => this.GetRegionsDistanceSum(region, selectedRegions)).ToArray();
		// With 5 candidates and a factor of 0.5, RoundToInt(4 * 0.5) = 2 selects the middle
		// candidate. A factor of 1 gives 4, the farthest.
		int index = Mathf.RoundToInt((availableDistancedRegions.Length - 1) * RegionDistanceFactor);
		return availableDistancedRegions.ElementAt(index);
	}
}
