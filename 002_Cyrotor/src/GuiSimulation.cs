/*
 * Lazily created singleton that holds a reusable list for filtering a region's resource deposits,
 * and five comma-separated lists of property names built once in Init.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;

public class GuiSimulation
{
	private static GuiSimulation instance;

	private List<PointOfInterest> filteredPOI;

	private string pointOfInterestType;

	public static GuiSimulation Instance
	{
		get
		{
			// Created and initialised on first access; the setter discards any value.
			if (instance == null)
			{
				instance = new GuiSimulation();
				instance.Init();
			}
			return instance;
		}
		private set
		{
		}
	}

	public string[] FIMSTooltipTotal
	{
		get;
		set;
	}

	public void Clear()
	{
		filteredPOI.Clear();
	}

	public ReadOnlyCollection<PointOfInterest> FilterRegionResources(Region region)
	{
		// The same list is cleared and refilled on each call, so a collection returned earlier
		// shows the new result, and Clear empties it as well.
		filteredPOI.Clear();
		PointOfInterest[] pointOfInterests = region.PointOfInterests;
		for (int i = 0; i < pointOfInterests.Length; i++)
		{
			// Keeps only points whose definition has a Type entry equal to ResourceDeposit.
			if (pointOfInterests[i].PointOfInterestDefinition.TryGetValue(new StaticString("Type"), out pointOfInterestType) && pointOfInterestType == "ResourceDeposit")
			{
				filteredPOI.Add(pointOfInterests[i]);
			}
		}
		return filteredPOI.AsReadOnly();
	}

	private void Init()
	{
		filteredPOI = new List<PointOfInterest>();
		FIMSTooltipTotal = new string[5];
		// Each of the first four entries joins five property names, the last one prefixed with
		// '!'; entry 4 joins four names with no such prefix.
		FIMSTooltipTotal[0] = string.Format("{0},{1},{2},{3},!{4}", SimulationProperties.WorkedFood, SimulationProperties.CityFood, SimulationProperties.CityGrowth, SimulationProperties.NetCityGrowth, SimulationProperties.CityGrowthUpkeep);
		FIMSTooltipTotal[1] = string.Format("{0},{1},{2},{3},!{4}", SimulationProperties.WorkedIndustry, SimulationProperties.CityIndustry, SimulationProperties.CityProduction, SimulationProperties.NetCityProduction, SimulationProperties.CityProductionUpkeep);
		FIMSTooltipTotal[2] = string.Format("{0},{1},{2},{3},!{4}", SimulationProperties.WorkedScience, SimulationProperties.CityScience, SimulationProperties.CityResearch, SimulationProperties.NetCityResearch, SimulationProperties.CityResearchUpkeep);
		FIMSTooltipTotal[3] = string.Format("{0},{1},{2},{3},!{4}", SimulationProperties.WorkedDust, SimulationProperties.CityDust, SimulationProperties.CityMoney, SimulationProperties.NetCityMoney, SimulationProperties.TotalCityMoneyUpkeep);
		FIMSTooltipTotal[4] = string.Format("{0},{1},{2},{3}", SimulationProperties.WorkedCityPoint, SimulationProperties.CityCityPoint, SimulationProperties.CityEmpirePoint, SimulationProperties.NetCityEmpirePoint);
	}
}
