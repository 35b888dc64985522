using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// The department of the interior's cities: their creation (center district, militia, free
/// improvements), their list (sorted by GUID, the first one being the main city), their
/// population and growth, their ownership and their sieges; and the department's services and
/// turn passes.
/// </summary>
public partial class DepartmentOfTheInterior
{
	/// <summary>
	/// The registry values the department reads (formulas in the interpreter's infix syntax).
	/// </summary>
	private const string GrowthFormulaRegistryPath = "Gameplay/Agencies/DepartmentOfTheInterior/GrowthFormula";

	private const string AssimilationFormulaRegistryPath = "Gameplay/Agencies/DepartmentOfTheInterior/AssimilationFormula";

	private const string OwnershipGainRegistryPath = "Gameplay/Agencies/DepartmentOfTheInterior/OwnershipGainPerTurn";

	private const string RazingDestroysRegionBuildingRegistryPath = "Gameplay/Agencies/DepartmentOfTheInterior/RazingDestroysRegionBuilding";

	private static readonly StaticString[] WorkerPopulationNames = new StaticString[]
	{
		SimulationProperties.FoodPopulation,
		SimulationProperties.IndustryPopulation,
		SimulationProperties.SciencePopulation,
		SimulationProperties.DustPopulation,
		SimulationProperties.CityPointPopulation
	};

	public ReadOnlyCollection<City> Cities
	{
		get
		{
			if (this.readOnlyCities == null)
			{
				this.readOnlyCities = this.cities.AsReadOnly();
			}
			return this.readOnlyCities;
		}
	}

	public ReadOnlyCollection<Faction> AssimilatedFactions
	{
		get
		{
			if (this.readOnlyAssimilatedFactions == null)
			{
				this.readOnlyAssimilatedFactions = this.assimilatedFactions.AsReadOnly();
			}
			return this.readOnlyAssimilatedFactions;
		}
	}

	/// <summary>
	/// The empire's first city (its capital); when it is lost, the next city of the list.
	/// </summary>
	public City MainCity
	{
		get
		{
			return this.mainCity;
		}
	}

	public GameEntityGUID MainCityGUID
	{
		get
		{
			return this.mainCityGUID;
		}
	}

	/// <summary>
	/// Whether the district previews show the terrain a terraformation would give.
	/// </summary>
	public bool ShowTerraformFIDSI { get; set; }

	public int TurnWhenMilitiaWasLastUpdated { get; private set; }

	/// <summary>
	/// Whether razing a city also destroys the region's building (the registry says so, true by
	/// default).
	/// </summary>
	private bool DoesRazingDetroyRegionBuilding
	{
		get
		{
			if (Cyrotor.Unity.Runtime.Runtime.Registry == null)
			{
				return true;
			}
			return Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<bool>(DepartmentOfTheInterior.RazingDestroysRegionBuildingRegistryPath, true);
		}
	}

	private IEventService EventService { get; set; }

	private IDatabase<Faction> FactionDatabase { get; set; }

	private IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

	private IGameService GameService { get; set; }

	private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }

	private IVisibilityService VisibilityService { get; set; }

	private IWorldPositionningService WorldPositionningService { get; set; }

	/// <summary>
	/// The growth stock a city needs to hold that population: the registry's growth formula,
	/// evaluated on the simulation object with $(Population) set to the population.
	/// </summary>
	public static float ComputeGrowthLimit(SimulationObject simulationObject, float population)
	{
		if (DepartmentOfTheInterior.growthFormulaTokens == null)
		{
			string formula = (Cyrotor.Unity.Runtime.Runtime.Registry == null) ? null : Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.GrowthFormulaRegistryPath);
			if (string.IsNullOrEmpty(formula))
			{
				Diagnostics.LogError("The registry has no city growth formula ('{0}').", new object[]
				{
					DepartmentOfTheInterior.GrowthFormulaRegistryPath
				});
				return 0f;
			}
			DepartmentOfTheInterior.growthFormulaTokens = Interpreter.InfixTransform(formula);
			DepartmentOfTheInterior.growthInterpreterContext = new InterpreterContext(null);
		}
		DepartmentOfTheInterior.growthInterpreterContext.SimulationObject = simulationObject;
		DepartmentOfTheInterior.growthInterpreterContext.Register("Population", population);
		return Convert.ToSingle(Interpreter.Execute(DepartmentOfTheInterior.growthFormulaTokens, DepartmentOfTheInterior.growthInterpreterContext));
	}

	/// <summary>
	/// The empire points the empire pays to assimilate one more minor faction: the registry's
	/// assimilation formula with $(AssimilatedFactionCount) set to the number of factions already
	/// assimilated plus the offset (-1 when the new faction takes the slot of an assimilated one).
	/// </summary>
	public static float GetAssimilationCost(global::Empire empire, int offset)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		if (DepartmentOfTheInterior.assimilationFormulaTokens == null)
		{
			string formula = (Cyrotor.Unity.Runtime.Runtime.Registry == null) ? null : Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.AssimilationFormulaRegistryPath);
			if (string.IsNullOrEmpty(formula))
			{
				Diagnostics.LogError("The registry has no assimilation formula ('{0}').", new object[]
				{
					DepartmentOfTheInterior.AssimilationFormulaRegistryPath
				});
				return 0f;
			}
			DepartmentOfTheInterior.assimilationFormulaTokens = Interpreter.InfixTransform(formula);
			DepartmentOfTheInterior.assimilationInterpreterContext = new InterpreterContext(null);
		}
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		int count = (agency == null) ? 0 : agency.assimilatedFactions.Count;
		DepartmentOfTheInterior.assimilationInterpreterContext.SimulationObject = empire.SimulationObject;
		DepartmentOfTheInterior.assimilationInterpreterContext.Register("AssimilatedFactionCount", (float)Math.Max(0, count + offset));
		return Convert.ToSingle(Interpreter.Execute(DepartmentOfTheInterior.assimilationFormulaTokens, DepartmentOfTheInterior.assimilationInterpreterContext));
	}

	/// <summary>
	/// What making the village rise against its converter costs the empire, paid at once in
	/// influence: the village's bribe cost, as the empire's "Dissent" cost multipliers make it,
	/// rounded down.
	/// </summary>
	public static ConstructionCost[] GetDissentionCost(Cyrotor.Unity.Game.Empire empire, Village village)
	{
		if (empire == null || village == null)
		{
			return null;
		}
		float bribeCost = village.GetPropertyValue(SimulationProperties.BribeCost);
		float cost = (float)Math.Floor(DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpirePoint, "Dissent", bribeCost, empire));
		return new ConstructionCost[]
		{
			new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpirePoint, cost, true, false)
		};
	}

	public bool CanAffordAssimilation()
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury == null)
		{
			return false;
		}
		float cost = DepartmentOfTheInterior.GetAssimilationCost(base.Empire as global::Empire, 0);
		return departmentOfTheTreasury.CanAfford(cost, DepartmentOfTheTreasury.Resources.EmpirePoint);
	}

	/// <summary>
	/// A region can be colonized from the position when it is a land region with no city, and the
	/// tile can hold a city center for the empire.
	/// </summary>
	public bool CanColonizeRegion(WorldPosition worldPosition, ArmyAction armyAction, bool silent)
	{
		Region region = this.WorldPositionningService.GetRegion(worldPosition);
		if (region == null || !region.IsLand)
		{
			if (!silent)
			{
				Diagnostics.LogWarning("The position {0} is not in a land region.", new object[]
				{
					worldPosition
				});
			}
			return false;
		}
		if (region.City != null)
		{
			if (!silent)
			{
				Diagnostics.LogWarning("The region {0} already has a city.", new object[]
				{
					region.Index
				});
			}
			return false;
		}
		return this.CanConstructAtWorldPosition(worldPosition, base.Empire.Index);
	}

	public bool CanConstructAtWorldPosition(WorldPosition worldPosition, int empireIndex)
	{
		return this.WorldPositionningService.IsConstructible(worldPosition, WorldPositionning.PreventsDistrictTypeCenterConstruction, 1 << empireIndex);
	}

	public City GetCity(GameEntityGUID guid)
	{
		int index = this.cities.BinarySearch((City match) => match.GUID.CompareTo(guid));
		if (index < 0)
		{
			return null;
		}
		return this.cities[index];
	}

	/// <summary>
	/// The minor factions whose villages the empire pacified in its cities' regions or converted,
	/// each once.
	/// </summary>
	public void GetAssimilableMinorFactions(ref List<MinorFaction> minorFactions)
	{
		if (minorFactions == null)
		{
			minorFactions = new List<MinorFaction>();
		}
		foreach (MinorFaction minorFaction in this.EnumerateVillageFactions())
		{
			if (!minorFactions.Exists((MinorFaction match) => match.Name == minorFaction.Name))
			{
				minorFactions.Add(minorFaction);
			}
		}
	}

	/// <summary>
	/// How many villages of the faction the empire pacified in its cities' regions (and, with
	/// includeConvertedVillages, converted).
	/// </summary>
	public int GetNumberOfConvertedOrPacifiedVillage(MinorFaction minorFaction, bool includeConvertedVillages)
	{
		if (minorFaction == null)
		{
			return 0;
		}
		int count = 0;
		for (int index = 0; index < this.cities.Count; index++)
		{
			Region region = this.cities[index].Region;
			if (region == null || region.MinorEmpire == null || region.MinorEmpire.MinorFaction == null || region.MinorEmpire.MinorFaction.Name != minorFaction.Name)
			{
				continue;
			}
			BarbarianCouncil barbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
			if (barbarianCouncil == null)
			{
				continue;
			}
			count += barbarianCouncil.Villages.Count((Village village) => village != null && village.HasBeenPacified);
		}
		MajorEmpire majorEmpire = base.Empire as MajorEmpire;
		if (includeConvertedVillages && majorEmpire != null && majorEmpire.ConvertedVillages != null)
		{
			count += majorEmpire.ConvertedVillages.Count((Village village) => village != null && village.MinorEmpire != null && village.MinorEmpire.Faction.Name == minorFaction.Name);
		}
		return count;
	}

	public bool IsAssimilated(Faction faction)
	{
		return faction != null && this.assimilatedFactions.Exists((Faction match) => match.Name == faction.Name);
	}

	/// <summary>
	/// The growth stock the empire's cities need to hold that population.
	/// </summary>
	public float GetGrowthLimit(float population)
	{
		return DepartmentOfTheInterior.ComputeGrowthLimit(base.Empire.SimulationObject, population);
	}

	/// <summary>
	/// The growth stock below which a city of that population shrinks, and the one from which it
	/// grows.
	/// </summary>
	public void GetGrowthLimits(float population, out float decreaseGrowthLimit, out float increaseGrowthLimit)
	{
		decreaseGrowthLimit = this.GetGrowthLimit(population);
		increaseGrowthLimit = this.GetGrowthLimit(population + 1f);
	}

	/// <summary>
	/// Ends the land siege of the city when no army of the besieging empire besieges it any more
	/// from the city's region.
	/// </summary>
	public bool NeedToStopSiege(City city)
	{
		if (city == null || city.BesiegingEmpire == null)
		{
			return false;
		}
		DepartmentOfDefense departmentOfDefense = city.BesiegingEmpire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			return true;
		}
		for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
		{
			Army army = departmentOfDefense.Armies[index];
			if (army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName) && this.WorldPositionningService.GetRegion(army.WorldPosition) == city.Region)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Starts the land siege of the city by the army's empire: the city and the army get their
	/// siege statuses, the armies of the city's owner in the region their defender status.
	/// </summary>
	public void StartSiege(City city, Army besieger)
	{
		if (city == null || besieger == null)
		{
			throw new ArgumentNullException((city == null) ? "city" : "besieger");
		}
		this.AddDescriptorByName(besieger, DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);
		besieger.Refresh(false);
		if (city.BesiegingEmpire == besieger.Empire)
		{
			return;
		}
		city.BesiegingEmpire = besieger.Empire;
		this.AddDescriptorByName(city, DepartmentOfTheInterior.CityStatusSiegeDescriptorName);
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
			{
				Army defender = departmentOfDefense.Armies[index];
				if (this.WorldPositionningService.GetRegion(defender.WorldPosition) == city.Region)
				{
					this.AddDescriptorByName(defender, DepartmentOfTheInterior.ArmyStatusDefenderDescriptorName);
					defender.Refresh(false);
				}
			}
		}
		city.Refresh(false);
	}

	/// <summary>
	/// Ends the land siege: every status of the siege leaves the city, the besiegers and the
	/// defenders.
	/// </summary>
	public void StopSiege(City city)
	{
		if (city == null || city.BesiegingEmpire == null)
		{
			return;
		}
		DepartmentOfDefense besiegerDefense = city.BesiegingEmpire.GetAgency<DepartmentOfDefense>();
		if (besiegerDefense != null)
		{
			for (int index = 0; index < besiegerDefense.Armies.Count; index++)
			{
				Army army = besiegerDefense.Armies[index];
				if (army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName) && this.WorldPositionningService.GetRegion(army.WorldPosition) == city.Region)
				{
					army.RemoveDescriptorByName(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);
					army.Refresh(false);
				}
			}
		}
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
			{
				Army army = departmentOfDefense.Armies[index];
				if (army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusDefenderDescriptorName))
				{
					army.RemoveDescriptorByName(DepartmentOfTheInterior.ArmyStatusDefenderDescriptorName);
					army.Refresh(false);
				}
			}
		}
		city.RemoveDescriptorByName(DepartmentOfTheInterior.CityStatusSiegeDescriptorName);
		city.BesiegingEmpire = null;
		city.Refresh(false);
	}

	/// <summary>
	/// Adds the army to the ships bombarding the city; the first one puts the city under naval
	/// siege.
	/// </summary>
	public void StartNavalSiege(City city, Army army)
	{
		if (city == null || army == null || city.BesiegingSeafaringArmies.Contains(army))
		{
			return;
		}
		city.BesiegingSeafaringArmies.Add(army);
		this.AddDescriptorByName(army, DepartmentOfTheInterior.ArmyStatusSeafaringBesiegerDescriptorName);
		army.Refresh(false);
		if (city.BesiegingSeafaringArmies.Count == 1)
		{
			this.AddDescriptorByName(city, DepartmentOfTheInterior.CityStatusNavalSiegeDescriptorName);
		}
		city.Refresh(false);
	}

	/// <summary>
	/// Takes the army out of the ships bombarding the city; the last one ends the naval siege.
	/// </summary>
	public void StopNavalSiege(City city, Army army)
	{
		if (city == null || army == null || !city.BesiegingSeafaringArmies.Remove(army))
		{
			return;
		}
		if (army.SimulationObject != null)
		{
			army.RemoveDescriptorByName(DepartmentOfTheInterior.ArmyStatusSeafaringBesiegerDescriptorName);
			army.Refresh(false);
		}
		if (city.BesiegingSeafaringArmies.Count == 0)
		{
			city.RemoveDescriptorByName(DepartmentOfTheInterior.CityStatusNavalSiegeDescriptorName);
		}
		city.Refresh(false);
	}

	/// <summary>
	/// Makes the faction's villages pacified in the city's region part of the city (and those
	/// converted there by other empires), and gives the city the faction's pacification bonus
	/// once one village at least is pacified.
	/// </summary>
	internal void BindMinorFactionToCity(City city, MinorEmpire minorEmpire)
	{
		if (city == null || minorEmpire == null)
		{
			return;
		}
		BarbarianCouncil barbarianCouncil = minorEmpire.GetAgency<BarbarianCouncil>();
		if (barbarianCouncil == null)
		{
			return;
		}
		int pacifiedVillagesCount = 0;
		for (int index = 0; index < barbarianCouncil.Villages.Count; index++)
		{
			Village village = barbarianCouncil.Villages[index];
			if (village == null || village.PointOfInterest == null)
			{
				continue;
			}
			if (village.HasBeenPacified)
			{
				pacifiedVillagesCount++;
				if (!city.SimulationObject.Children.Contains(village.PointOfInterest.SimulationObject))
				{
					city.AddChild(village.PointOfInterest);
				}
				village.PointOfInterest.Empire = base.Empire as global::Empire;
			}
			else if (village.HasBeenConverted && village.Converter.Index != base.Empire.Index && village.PointOfInterest.Region == city.Region)
			{
				if (!city.SimulationObject.Children.Contains(village.PointOfInterest.SimulationObject))
				{
					city.AddChild(village.PointOfInterest);
				}
			}
		}
		if (pacifiedVillagesCount > 0 && minorEmpire.MinorFaction != null)
		{
			SimulationDescriptor cityPacificationDescriptor;
			if (this.SimulationDescriptorDatabase.TryGetValue((StaticString)minorEmpire.MinorFaction.CityPacificationDescriptor, out cityPacificationDescriptor) && !city.SimulationObject.Tags.Contains(cityPacificationDescriptor.Name))
			{
				city.AddDescriptor(cityPacificationDescriptor, false);
			}
		}
		city.Refresh(false);
	}

	/// <summary>
	/// Builds a city of the empire on the position: its center district, its militia and its
	/// ownership (all the empire's). It is neither listed nor registered (AddCity does that).
	/// </summary>
	internal City CreateCity(GameEntityGUID guid, WorldPosition worldPosition, GameEntityGUID districtGUID, GameEntityGUID militiaGUID, StaticString terrainTypeName, StaticString biomeTypeName, StaticString anomalyTypeName, StaticString riverTypeName)
	{
		City city = new City(guid);
		city.Empire = base.Empire as global::Empire;
		city.WorldPosition = worldPosition;
		city.Region = this.WorldPositionningService.GetRegion(worldPosition);
		SimulationDescriptor classCityDescriptor;
		if (this.SimulationDescriptorDatabase.TryGetValue((StaticString)"ClassCity", out classCityDescriptor))
		{
			city.AddDescriptor(classCityDescriptor, false);
		}
		else
		{
			Diagnostics.LogError("Unable to retrieve the 'ClassCity' simulation descriptor from the database.");
		}
		District center = this.CreateDistrict(districtGUID, worldPosition, DistrictType.Center, terrainTypeName, biomeTypeName, anomalyTypeName, riverTypeName);
		city.AddDistrict(center);
		if (militiaGUID != GameEntityGUID.Zero)
		{
			Militia militia = new Militia(militiaGUID);
			militia.Empire = base.Empire as global::Empire;
			militia.WorldPosition = worldPosition;
			city.Militia = militia;
			city.AddChild(militia);
		}
		Game game = (this.GameService == null) ? null : (this.GameService.Game as Game);
		int empireCount = (game == null || game.Empires == null) ? (base.Empire.Index + 1) : Math.Max(game.Empires.Length, base.Empire.Index + 1);
		city.Ownership = new float[empireCount];
		city.Ownership[base.Empire.Index] = 1f;
		city.SetPropertyBaseValue(SimulationProperties.Ownership, 1f);
		city.SetPropertyBaseValue(SimulationProperties.RoundUpProgress, -1f);
		return city;
	}

	/// <summary>
	/// Lists the city (sorted by GUID), makes it a child of the empire and the city of its
	/// region; the first city becomes the main city. With notify, the listeners are told.
	/// </summary>
	internal void AddCity(City city, bool notify)
	{
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}
		int index = this.cities.BinarySearch((City match) => match.GUID.CompareTo(city.GUID));
		if (index >= 0)
		{
			Diagnostics.LogWarning("The department of the interior was asked to add a city (guid: {0}) but it is already present in its list of cities.", new object[]
			{
				city.GUID
			});
			return;
		}
		this.cities.Insert(~index, city);
		city.Empire = base.Empire as global::Empire;
		if (city.Militia != null)
		{
			city.Militia.Empire = city.Empire;
		}
		base.Empire.AddChild(city);
		if (city.Region != null)
		{
			city.Region.City = city;
		}
		if (this.mainCity == null)
		{
			this.mainCity = city;
			this.mainCityGUID = city.GUID;
		}
		base.Empire.Refresh(false);
		if (notify && this.CitiesCollectionChanged != null)
		{
			this.CitiesCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, city));
		}
	}

	/// <summary>
	/// Reads back the cities that WriteXml wrote: each of the empire, in the region of its position,
	/// listed as AddCity does and registered with its districts and militia as the city's creation does.
	/// </summary>
	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Cities");
		for (int index = 0; index < count; index++)
		{
			City city = new City((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
			city.Empire = base.Empire as global::Empire;
			reader.ReadElementSerializable<City>(ref city);
			if (city != null)
			{
				city.Region = this.WorldPositionningService.GetRegion(city.WorldPosition);
				this.AddCity(city, false);
				this.GameEntityRepositoryService.Register(city);
				for (int districtIndex = 0; districtIndex < city.Districts.Count; districtIndex++)
				{
					this.GameEntityRepositoryService.Register(city.Districts[districtIndex]);
				}
				if (city.Militia != null)
				{
					city.AddChild(city.Militia);
					this.GameEntityRepositoryService.Register(city.Militia);
				}
			}
		}
		reader.ReadEndElement("Cities");
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Cities");
		writer.WriteAttributeString<int>("Count", this.cities.Count);
		for (int index = 0; index < this.cities.Count; index++)
		{
			Cyrotor.Xml.Serialization.IXmlSerializable city = this.cities[index];
			writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref city);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Takes the city out of the list and of the empire; the next city becomes the main city
	/// when it was the main one.
	/// </summary>
	internal void RemoveCity(City city, bool notify)
	{
		if (city == null || !this.cities.Remove(city))
		{
			return;
		}
		base.Empire.RemoveChild(city);
		if (city.Region != null && city.Region.City == city)
		{
			city.Region.City = null;
		}
		if (this.mainCity == city)
		{
			this.mainCity = (this.cities.Count > 0) ? this.cities[0] : null;
			this.mainCityGUID = (this.mainCity != null) ? this.mainCity.GUID : GameEntityGUID.Zero;
		}
		base.Empire.Refresh(false);
		if (notify && this.CitiesCollectionChanged != null)
		{
			this.CitiesCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, city));
		}
	}

	/// <summary>
	/// Builds a city improvement of the definition (with the definition's descriptors); null when
	/// the element is no city improvement.
	/// </summary>
	internal CityImprovement CreateCityImprovement(ConstructibleElement constructibleElement, GameEntityGUID guid)
	{
		CityImprovementDefinition cityImprovementDefinition = constructibleElement as CityImprovementDefinition;
		if (cityImprovementDefinition == null)
		{
			Diagnostics.LogError("The constructible element '{0}' is not a city improvement.", new object[]
			{
				(constructibleElement == null) ? "null" : constructibleElement.Name.ToString()
			});
			return null;
		}
		CityImprovement cityImprovement = new CityImprovement(guid);
		cityImprovement.CityImprovementDefinition = cityImprovementDefinition;
		if (cityImprovementDefinition.Descriptors != null)
		{
			for (int index = 0; index < cityImprovementDefinition.Descriptors.Length; index++)
			{
				if (cityImprovementDefinition.Descriptors[index] != null)
				{
					cityImprovement.AddDescriptor(cityImprovementDefinition.Descriptors[index], false);
				}
			}
		}
		return cityImprovement;
	}

	/// <summary>
	/// Gives the city the improvement and registers it.
	/// </summary>
	internal void AddCityImprovement(City city, CityImprovement cityImprovement)
	{
		if (city == null || cityImprovement == null)
		{
			return;
		}
		cityImprovement.City = city;
		city.AddCityImprovement(cityImprovement);
		if (this.GameEntityRepositoryService != null && !this.GameEntityRepositoryService.Contains(cityImprovement.GUID))
		{
			this.GameEntityRepositoryService.Register(cityImprovement);
		}
	}

	/// <summary>
	/// Builds a camp of the city on the position (not yet registered).
	/// </summary>
	internal Camp CreateCamp(GameEntityGUID campGUID, GameEntityGUID cityGUID, global::Empire empire, WorldPosition worldPosition)
	{
		Camp camp = new Camp(campGUID, cityGUID);
		camp.Empire = empire;
		camp.WorldPosition = worldPosition;
		SimulationDescriptor classCampDescriptor;
		if (this.SimulationDescriptorDatabase.TryGetValue(Camp.ClassCampDescriptor, out classCampDescriptor))
		{
			camp.AddDescriptor(classCampDescriptor, false);
		}
		City city = this.GetCity(cityGUID);
		if (city != null)
		{
			city.AddChild(camp);
		}
		return camp;
	}

	/// <summary>
	/// Sets the city's growth stock to the limit of its current population plus the offset, so
	/// that the city neither grows nor shrinks at once.
	/// </summary>
	internal void ForceGrowthToCurrentPopulation(City city, float offset)
	{
		float population = city.GetPropertyValue(SimulationProperties.Population);
		float limit = DepartmentOfTheInterior.ComputeGrowthLimit(city.SimulationObject, population);
		city.SetPropertyBaseValue(SimulationProperties.CityGrowthStock, limit + offset);
		city.Refresh(false);
	}

	/// <summary>
	/// Grows the city by one population for each growth limit its stock reaches, and shrinks it
	/// (never below one) for each limit its stock falls under; a city of one keeps at least the
	/// stock of its limit.
	/// </summary>
	internal void ComputeCityPopulation(City city, bool refresh)
	{
		float population = Math.Max(1f, (float)Math.Floor(city.GetPropertyValue(SimulationProperties.Population)));
		float stock = city.GetPropertyValue(SimulationProperties.CityGrowthStock);
		float initialPopulation = population;
		float nextLimit = DepartmentOfTheInterior.ComputeGrowthLimit(city.SimulationObject, population + 1f);
		while (stock >= nextLimit)
		{
			float limit = nextLimit;
			population += 1f;
			nextLimit = DepartmentOfTheInterior.ComputeGrowthLimit(city.SimulationObject, population + 1f);
			if (nextLimit <= limit)
			{
				break;
			}
		}
		while (population > 1f && stock < DepartmentOfTheInterior.ComputeGrowthLimit(city.SimulationObject, population))
		{
			population -= 1f;
		}
		if (population <= 1f)
		{
			float minimumStock = DepartmentOfTheInterior.ComputeGrowthLimit(city.SimulationObject, 1f);
			if (stock < minimumStock)
			{
				city.SetPropertyBaseValue(SimulationProperties.CityGrowthStock, minimumStock);
			}
		}
		if (population != initialPopulation || population != city.GetPropertyBaseValue(SimulationProperties.Population))
		{
			city.SetPropertyBaseValue(SimulationProperties.Population, population);
		}
		if (refresh)
		{
			city.Refresh(false);
		}
	}

	/// <summary>
	/// Keeps the workers equal to the population: a missing worker goes to food, a worker too
	/// many leaves the last specialty that has one (city points, dust, science, industry, food).
	/// </summary>
	internal void VerifyOverallPopulation(City city)
	{
		if (city == null)
		{
			return;
		}
		float population = (float)Math.Floor(city.GetPropertyValue(SimulationProperties.Population));
		float workers = 0f;
		for (int index = 0; index < DepartmentOfTheInterior.WorkerPopulationNames.Length; index++)
		{
			workers += city.GetPropertyBaseValue(DepartmentOfTheInterior.WorkerPopulationNames[index]);
		}
		if (workers < population)
		{
			float food = city.GetPropertyBaseValue(SimulationProperties.FoodPopulation);
			city.SetPropertyBaseValue(SimulationProperties.FoodPopulation, food + (population - workers));
		}
		else if (workers > population)
		{
			float excess = workers - population;
			for (int index = DepartmentOfTheInterior.WorkerPopulationNames.Length - 1; index >= 0 && excess > 0f; index--)
			{
				float value = city.GetPropertyBaseValue(DepartmentOfTheInterior.WorkerPopulationNames[index]);
				float removed = Math.Min(value, excess);
				if (removed > 0f)
				{
					city.SetPropertyBaseValue(DepartmentOfTheInterior.WorkerPopulationNames[index], value - removed);
					excess -= removed;
				}
			}
		}
		else
		{
			return;
		}
		city.Refresh(false);
		if (this.PopulationRepartitionChanged != null)
		{
			this.PopulationRepartitionChanged(this, new PopulationRepartitionEventArgs(city));
		}
	}

	/// <summary>
	/// One turn of ownership: the owner's share of the city grows by the registry's gain (at
	/// most 1), the other empires' shares shrink by as much (at least 0); the city's Ownership
	/// property is the owner's share.
	/// </summary>
	internal void ComputeOwnership(City city)
	{
		if (city == null || city.Empire == null)
		{
			return;
		}
		int ownerIndex = city.Empire.Index;
		if (city.Ownership == null || city.Ownership.Length <= ownerIndex)
		{
			float[] ownership = new float[ownerIndex + 1];
			if (city.Ownership != null)
			{
				Array.Copy(city.Ownership, ownership, city.Ownership.Length);
			}
			city.Ownership = ownership;
		}
		float gain = (Cyrotor.Unity.Runtime.Runtime.Registry == null) ? 0f : Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(DepartmentOfTheInterior.OwnershipGainRegistryPath, 0f);
		for (int index = 0; index < city.Ownership.Length; index++)
		{
			if (index == ownerIndex)
			{
				city.Ownership[index] = Math.Min(1f, city.Ownership[index] + gain);
			}
			else
			{
				city.Ownership[index] = Math.Max(0f, city.Ownership[index] - gain);
			}
		}
		city.SetPropertyBaseValue(SimulationProperties.Ownership, city.Ownership[ownerIndex]);
		city.Refresh(false);
	}

	/// <summary>
	/// At the end of a turn a besieged city loses its defense points' loss per turn (down to 0);
	/// a city at peace recovers its defense, as much as its fortification power (scaled by the
	/// ownership curve when set), up to its maximum.
	/// </summary>
	internal void UpdateSiegeAtEndTurn(City city)
	{
		float defense = city.GetPropertyBaseValue(SimulationProperties.CityDefensePoint);
		float maximum = city.GetPropertyValue(SimulationProperties.MaximumCityDefensePoint);
		if (city.BesiegingEmpire != null || city.BesiegingSeafaringArmies.Count > 0)
		{
			float loss = city.GetPropertyValue(SimulationProperties.CityDefensePointLossPerTurn);
			defense = Math.Max(0f, defense - loss);
		}
		else
		{
			float recovery = city.GetPropertyValue(SimulationProperties.FortificationPower);
			if (DepartmentOfTheInterior.FortificationRecoverByOwnershipCurve != null && city.Empire != null && city.Ownership != null && city.Ownership.Length > city.Empire.Index)
			{
				recovery *= DepartmentOfTheInterior.FortificationRecoverByOwnershipCurve.Evaluate(city.Ownership[city.Empire.Index]);
			}
			defense = Math.Min(maximum, defense + recovery);
		}
		city.SetPropertyBaseValue(SimulationProperties.CityDefensePoint, defense);
		city.Refresh(false);
	}

	/// <summary>
	/// Levels up the extension and its neighbouring extensions of the city that are surrounded by
	/// enough city tiles, up to the city's maximum district level.
	/// </summary>
	internal void UpdateDistrictLevel(City city, District extension)
	{
		List<District> candidates = new List<District>();
		candidates.Add(extension);
		for (int orientation = 0; orientation < DepartmentOfTheInterior.MaximumNumberOfNeighbourTiles; orientation++)
		{
			WorldPosition neighbourPosition = this.WorldPositionningService.GetNeighbourTile(extension.WorldPosition, (WorldOrientation)orientation, 1);
			District neighbour = city.Districts.FirstOrDefault((District district) => district.WorldPosition == neighbourPosition);
			if (neighbour != null && neighbour.Type == DistrictType.Extension)
			{
				candidates.Add(neighbour);
			}
		}
		int maximumDistrictLevel = (int)city.GetPropertyValue(SimulationProperties.MaximumDistrictLevel);
		for (int index = 0; index < candidates.Count; index++)
		{
			District district = candidates[index];
			int cityTileNeighbours = 0;
			for (int orientation = 0; orientation < DepartmentOfTheInterior.MaximumNumberOfNeighbourTiles; orientation++)
			{
				WorldPosition neighbourPosition = this.WorldPositionningService.GetNeighbourTile(district.WorldPosition, (WorldOrientation)orientation, 1);
				if (city.Districts.Any((District match) => match.WorldPosition == neighbourPosition && District.IsACityTile(match)))
				{
					cityTileNeighbours++;
				}
			}
			int targetLevel = (cityTileNeighbours >= DepartmentOfTheInterior.MinimumNumberOfExtensionNeighbourForLevelUp) ? 1 : 0;
			targetLevel = Math.Min(targetLevel, maximumDistrictLevel);
			if (district.Level >= targetLevel)
			{
				continue;
			}
			for (int level = district.Level + 1; level <= targetLevel; level++)
			{
				SimulationDescriptor levelDescriptor;
				if (this.SimulationDescriptorDatabase.TryGetValue((StaticString)("DistrictLevel" + level), out levelDescriptor))
				{
					district.AddDescriptor(levelDescriptor, false);
				}
			}
			district.SetLevel(targetLevel, false);
			district.Refresh(false);
		}
		city.Refresh(false);
	}

	/// <summary>
	/// The best improvement the city may build on the point of interest: the last one of the
	/// available improvements of its template whose technology the empire has; null when it is
	/// the one the point of interest has already. Each template offered is added to unlockedContent.
	/// </summary>
	internal PointOfInterestImprovementDefinition GetBestImprovementDefinition(City city, PointOfInterest pointOfInterest, PointOfInterestImprovementDefinition improvementDefinition, List<StaticString> unlockedContent)
	{
		if (pointOfInterest == null || pointOfInterest.PointOfInterestDefinition == null)
		{
			return null;
		}
		PointOfInterestImprovementDefinition best = improvementDefinition;
		DepartmentOfIndustry industry = base.Empire.GetAgency<DepartmentOfIndustry>();
		if (industry != null)
		{
			ConstructibleElement[] elements = industry.ConstructibleElementDatabase.GetAvailableConstructibleElements(PointOfInterestImprovementDefinition.ReadOnlyCategory);
			for (int index = 0; index < elements.Length; index++)
			{
				PointOfInterestImprovementDefinition candidate = elements[index] as PointOfInterestImprovementDefinition;
				if (candidate != null && candidate.PointOfInterestTemplateName == pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Empire, candidate, ConstructionFlags.Technology))
				{
					best = candidate;
				}
			}
		}
		if (best == null || best == pointOfInterest.PointOfInterestImprovement)
		{
			return null;
		}
		if (unlockedContent != null && !unlockedContent.Contains(best.PointOfInterestTemplateName))
		{
			unlockedContent.Add(best.PointOfInterestTemplateName);
		}
		return best;
	}

	/// <summary>
	/// Builds the improvement on the point of interest, which becomes the empire's and part of
	/// the city.
	/// </summary>
	internal void BuildPointOfInterestImprovement(City city, PointOfInterest pointOfInterest, PointOfInterestImprovementDefinition improvementDefinition)
	{
		pointOfInterest.SwapPointOfInterestImprovement(improvementDefinition, base.Empire as global::Empire);
		if (!city.SimulationObject.Children.Contains(pointOfInterest.SimulationObject))
		{
			city.AddChild(pointOfInterest);
		}
		this.VerifyOverallPopulation(city);
		city.Refresh(false);
	}

	/// <summary>
	/// Builds, free of charge, the best improvement the empire may build on the point of
	/// interest; false when there is none.
	/// </summary>
	internal bool BuildFreePointOfInterestImprovement(City city, PointOfInterest pointOfInterest, out ConstructibleElement constructibleElement)
	{
		PointOfInterestImprovementDefinition improvementDefinition = this.GetBestImprovementDefinition(city, pointOfInterest, null, null);
		constructibleElement = improvementDefinition;
		if (improvementDefinition == null)
		{
			return false;
		}
		this.BuildPointOfInterestImprovement(city, pointOfInterest, improvementDefinition);
		return true;
	}

	/// <summary>
	/// Builds the free improvements on the points of interest under the city's tiles (its
	/// districts other than exploitations).
	/// </summary>
	internal void UpdatePointOfInterestImprovement(City city)
	{
		if (city == null || city.Region == null || city.Region.PointOfInterests == null)
		{
			return;
		}
		for (int index = 0; index < city.Districts.Count; index++)
		{
			District district = city.Districts[index];
			if (district.Type == DistrictType.Exploitation)
			{
				continue;
			}
			this.UpdatePointOfInterestImprovementAt(city, district.WorldPosition);
		}
	}

	/// <summary>
	/// Builds the free improvements on the points of interest under the camp's districts.
	/// </summary>
	internal void UpdatePointOfInterestImprovement(Camp camp)
	{
		if (camp == null || camp.City == null)
		{
			return;
		}
		for (int index = 0; index < camp.Districts.Count; index++)
		{
			this.UpdatePointOfInterestImprovementAt(camp.City, camp.Districts[index].WorldPosition);
		}
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		this.FactionDatabase = Databases.GetDatabase<Faction>(false);
		DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic = this.SimulationDescriptorDatabase;
		DepartmentOfTheInterior.TerrainTypeMappingDatabaseStatic = Databases.GetDatabase<TerrainTypeMapping>(false);
		DepartmentOfTheInterior.AnomalyTypeMappingDatabaseStatic = Databases.GetDatabase<AnomalyTypeMapping>(false);
		DepartmentOfTheInterior.BiomeTypeMappingDatabaseStatic = Databases.GetDatabase<BiomeTypeMapping>(false);
		DepartmentOfTheInterior.RiverTypeMappingDatabaseStatic = Databases.GetDatabase<RiverTypeMapping>(false);
		this.EventService = Services.GetService<IEventService>();
		this.endTurnService = Services.GetService<IEndTurnService>();
		this.GameService = Services.GetService<IGameService>();
		if (this.GameService != null && this.GameService.Game != null)
		{
			Cyrotor.Unity.Framework.IServiceProvider gameServices = this.GameService.Game.Services;
			this.GameEntityRepositoryService = gameServices.GetService<IGameEntityRepositoryService>();
			this.WorldPositionningService = gameServices.GetService<IWorldPositionningService>();
			this.VisibilityService = gameServices.GetService<IVisibilityService>();
			this.playerControllerRepositoryService = gameServices.GetService<IPlayerControllerRepositoryService>();
			this.seasonService = gameServices.GetService<ISeasonService>();
			DepartmentOfTheInterior.Game = this.GameService.Game as Game;
			DepartmentOfTheInterior.GameEntityRepositoryServiceStatic = this.GameEntityRepositoryService;
			DepartmentOfTheInterior.WorldPositionningServiceStatic = this.WorldPositionningService;
			DepartmentOfTheInterior.WorldEffectServiceStatic = gameServices.GetService<IWorldEffectService>();
			DepartmentOfTheInterior.PathfindingServiceStatic = gameServices.GetService<IPathfindingService>();
		}
		this.departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
		this.AddConstructionChangeEventHandlers();
		this.departmentOfIntelligence = base.Empire.GetAgency<DepartmentOfIntelligence>();
		this.departmentOfScience = base.Empire.GetAgency<DepartmentOfScience>();
		this.departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
		this.assimilatedFactionSimulationObject = new SimulationObject("AssimilatedFactions");
		if (this.VisibilityService != null)
		{
			this.VisibilityService.VisibilityRefreshed += this.VisibilityService_VisibilityRefreshed;
		}
		if (this.endTurnService != null)
		{
			this.endTurnService.RegisterValidator(this.EndTurnValidator);
		}
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "UpdateOwnership", this.GameClientState_Turn_Begin_UpdateOwnership);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "UpdateMilitia", this.GameClientState_Turn_Begin_UpdateMilitia);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeCityPopulation", this.GameClient_Turn_End_ComputeCityPopulation);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeCityDefensePoint", this.GameClient_Turn_End_ComputeCityDefensePoint);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeRoundUpProgress", this.GameClient_Turn_End_ComputeRoundUpProgress);
		base.Empire.RegisterPass("GameClientState_Turn_End", "PopulationBuyoutCooldown", this.GameClientState_Turn_End_PopulationBuyoutCooldown);
		base.Empire.RegisterPass("GameClientState_Turn_End", "UnitExperiencePerTurnGain", this.GameClientState_Turn_End_UnitExperiencePerTurnGain);
		base.Empire.RegisterPass("GameClientState_Turn_End", "UnitHealthPerTurnGain", this.GameClientState_Turn_End_UnitHealthPerTurnGain);
		base.Empire.RegisterPass("GameServerState_Turn_Ended", "CheckRoundUpExecution", this.GameServer_Turn_Ended_CheckRoundUpExecution);
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "UpdateMilitia", (string context, string name) => this.UpdateMilitia());
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		if (this.VisibilityService != null)
		{
			this.VisibilityService.VisibilityRefreshed -= this.VisibilityService_VisibilityRefreshed;
		}
		if (this.endTurnService != null)
		{
			this.endTurnService.UnregisterValidator(this.EndTurnValidator);
		}
		for (int index = 0; index < this.cities.Count; index++)
		{
			this.cities[index].Dispose();
		}
		this.cities.Clear();
		this.occupiedFortresses.Clear();
		this.occupiedOceanRegions.Clear();
		this.assimilatedFactions.Clear();
		this.factionTraitReferenceCount.Clear();
		this.pendingExtensions.Clear();
		this.pendingDistrictConstructions.Clear();
		this.mainCity = null;
		this.mainCityGUID = GameEntityGUID.Zero;
		if (this.assimilatedFactionSimulationObject != null)
		{
			this.assimilatedFactionSimulationObject.Dispose();
			this.assimilatedFactionSimulationObject = null;
		}
		this.EventService = null;
		this.GameEntityRepositoryService = null;
		this.GameService = null;
		this.VisibilityService = null;
		this.WorldPositionningService = null;
		this.endTurnService = null;
		this.playerControllerRepositoryService = null;
		this.seasonService = null;
	}

	/// <summary>
	/// Removes from the simulation object the descriptors that the layer's samples name (as
	/// ApplySimulationLayerDescriptors added them).
	/// </summary>
	private static void RemoveSimulationLayerDescriptors(SimulationObject districtProxy, SimulationLayer simulationLayer)
	{
		SimulationDescriptor simulationDescriptor;
		for (int sampleIndex = 0; sampleIndex < simulationLayer.Samples.Length; sampleIndex++)
		{
			if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(simulationLayer.Samples[sampleIndex].Value, out simulationDescriptor))
			{
				districtProxy.RemoveDescriptor(simulationDescriptor);
			}
		}
	}

	private void AddDescriptorByName(SimulationObjectWrapper wrapper, StaticString descriptorName)
	{
		SimulationDescriptor descriptor;
		if (wrapper.SimulationObject.Tags.Contains(descriptorName))
		{
			return;
		}
		if (this.SimulationDescriptorDatabase != null && this.SimulationDescriptorDatabase.TryGetValue(descriptorName, out descriptor))
		{
			wrapper.AddDescriptor(descriptor, false);
		}
		else
		{
			Diagnostics.LogWarning("Unable to retrieve the '{0}' simulation descriptor from the database.", new object[]
			{
				descriptorName
			});
		}
	}

	/// <summary>
	/// The minor factions of the villages pacified in the empire's cities' regions and of the
	/// villages it converted.
	/// </summary>
	private IEnumerable<MinorFaction> EnumerateVillageFactions()
	{
		for (int index = 0; index < this.cities.Count; index++)
		{
			Region region = this.cities[index].Region;
			if (region == null || region.MinorEmpire == null || region.MinorEmpire.MinorFaction == null)
			{
				continue;
			}
			BarbarianCouncil barbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
			if (barbarianCouncil != null && barbarianCouncil.HasAtLeastOneVillagePacified)
			{
				yield return region.MinorEmpire.MinorFaction;
			}
		}
		MajorEmpire majorEmpire = base.Empire as MajorEmpire;
		if (majorEmpire != null && majorEmpire.ConvertedVillages != null)
		{
			for (int index = 0; index < majorEmpire.ConvertedVillages.Count; index++)
			{
				Village village = majorEmpire.ConvertedVillages[index];
				if (village != null && village.MinorEmpire != null && village.MinorEmpire.MinorFaction != null)
				{
					yield return village.MinorEmpire.MinorFaction;
				}
			}
		}
	}

	private void UpdatePointOfInterestImprovementAt(City city, WorldPosition worldPosition)
	{
		Region region = this.WorldPositionningService.GetRegion(worldPosition);
		if (region == null || region.PointOfInterests == null)
		{
			return;
		}
		for (int index = 0; index < region.PointOfInterests.Length; index++)
		{
			PointOfInterest pointOfInterest = region.PointOfInterests[index];
			if (pointOfInterest.WorldPosition != worldPosition || pointOfInterest.PointOfInterestImprovement != null)
			{
				continue;
			}
			if (!DepartmentOfTheInterior.IsPointOfInterestVisible(base.Empire, pointOfInterest))
			{
				continue;
			}
			ConstructibleElement constructibleElement;
			this.BuildFreePointOfInterestImprovement(city, pointOfInterest, out constructibleElement);
		}
	}
}
