/*
 * Holds a city's state and keeps three views of it in step: its own lists, the simulation children
 * (AddChild/RemoveChild) and the world's districts map. A collection event is raised after each
 * change to the lists. Adding the center district also moves the city's world position to that
 * tile. Owner, siege, camp and administration changes raise their events only when the value
 * really changes. ReadXml rebuilds the city in the same order WriteXml saves it, passing each
 * loaded district and improvement through the same Add methods used during play.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A city: the garrison of its region's capital, with its districts (center, exploitations,
/// extensions...), its improvements, its militia and camp, its trade routes and roads, and its
/// siege state. Its population and production are properties of its simulation object.
/// </summary>
public class City : Garrison, IGarrison, IGarrisonWithPosition, IGameEntity, IGameEntityWithWorldPosition, IWorldPositionable, IPropertyEffectFeatureProvider, IXmlSerializable
{
	public static readonly StaticString ReadOnlyCategory = new StaticString("City");

	/// <summary>
	/// The descriptor (and tag) of a city to be razed or migrated at the next turn.
	/// </summary>
	public static readonly StaticString TagCityStatusRazed = new StaticString("CityStatusRazed");

	/// <summary>
	/// Kept in insertion order, which is the order districts are saved and searched.
	/// </summary>
	private readonly List<District> districts = new List<District>();

	private readonly List<CityImprovement> cityImprovements = new List<CityImprovement>();

	/// <summary>
	/// The list itself is exposed, so callers add and remove the armies on it directly.
	/// </summary>
	private readonly List<Army> besiegingSeafaringArmies = new List<Army>();

	private GameEntityGUID guid;

	private Empire besiegingEmpire;

	private StaticString administrationSpeciality = StaticString.Empty;

	private Camp camp;

	/// <summary>
	/// The simulation name is built from the GUID: "City#" followed by it.
	/// </summary>
	public City(GameEntityGUID guid) : base(new StaticString("City#" + guid))
	{
		this.guid = guid;
		this.WorldPosition = WorldPosition.Invalid;
		this.DryDockPosition = WorldPosition.Invalid;
		this.TradeRoutes = new List<TradeRoute>();
		this.CadastralMap = new CadastralMap();
		// The city has no owner shares until ReadXml or the setter fills the array.
		this.Ownership = new float[0];
	}

	/// <summary>
	/// This constructor leaves the GUID at its default; ReadXml sets it from the saved attribute.
	/// </summary>
	protected City()
	{
		this.WorldPosition = WorldPosition.Invalid;
		this.DryDockPosition = WorldPosition.Invalid;
		this.TradeRoutes = new List<TradeRoute>();
		this.CadastralMap = new CadastralMap();
		this.Ownership = new float[0];
	}

	public event EventHandler AdministrationSpecialityChange;

	public event EventHandler CityCadastralChange;

	public event CollectionChangeEventHandler CityDistrictCollectionChange;

	public event CollectionChangeEventHandler CityImprovementCollectionChange;

	public event EventHandler CityOwnerChange;

	public event EventHandler CitySiegeChange;

	public event Action OnCityCampChanged;

	public override GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	public StaticString AdministrationSpeciality
	{
		get
		{
			return this.administrationSpeciality;
		}
		set
		{
			// Setting the same value again raises nothing.
			if (this.administrationSpeciality != value)
			{
				this.administrationSpeciality = value;
				if (this.AdministrationSpecialityChange != null)
				{
					this.AdministrationSpecialityChange(this, EventArgs.Empty);
				}
			}
		}
	}

	/// <summary>
	/// The empire whose armies besiege the city, null when it is not besieged; setting it raises
	/// CitySiegeChange.
	/// </summary>
	public Empire BesiegingEmpire
	{
		get
		{
			return this.besiegingEmpire;
		}
		set
		{
			// Only a real change raises CitySiegeChange, so setting null on a city that is not
			// besieged stays silent.
			if (this.besiegingEmpire != value)
			{
				this.besiegingEmpire = value;
				this.OnCitySiegeChange();
			}
		}
	}

	public int BesiegingEmpireIndex
	{
		get
		{
			if (this.besiegingEmpire == null)
			{
				// -1 means no empire besieges the city.
				return -1;
			}
			return this.besiegingEmpire.Index;
		}
	}

	/// <summary>
	/// The naval armies bombarding the city from the sea.
	/// </summary>
	public List<Army> BesiegingSeafaringArmies
	{
		get
		{
			return this.besiegingSeafaringArmies;
		}
	}

	/// <summary>
	/// Holds the indexes of the city's roads in the cadaster; CadasterManager adds and removes them
	/// and calls NotifyCityCadastralChange.
	/// </summary>
	public CadastralMap CadastralMap { get; set; }

	public Camp Camp
	{
		get
		{
			return this.camp;
		}
		set
		{
			if (this.camp != value)
			{
				this.camp = value;
				if (this.OnCityCampChanged != null)
				{
					this.OnCityCampChanged();
				}
			}
		}
	}

	public ReadOnlyCollection<CityImprovement> CityImprovements
	{
		get
		{
			// A read-only view over the live list, not a copy: later additions show through it.
			return this.cityImprovements.AsReadOnly();
		}
	}

	public ReadOnlyCollection<District> Districts
	{
		get
		{
			return this.districts.AsReadOnly();
		}
	}

	public WorldPosition DryDockPosition { get; set; }

	/// <summary>
	/// Visibility bits of the empires whose spies infiltrate the city.
	/// </summary>
	public int EmpireInfiltrationBits { get; set; }

	/// <summary>
	/// How many times the city was extended.
	/// </summary>
	public int ExtensionCount { get; set; }

	public bool IsRoundingUp
	{
		get
		{
			// False while the city has no simulation object; otherwise true for as long as the
			// round-up status tag is on it.
			return base.SimulationObject != null && base.SimulationObject.Tags.Contains(DepartmentOfTheInterior.CityStatusRoundUpDescriptorName);
		}
	}

	public Militia Militia { get; set; }

	/// <summary>
	/// Share of the city each empire owns, indexed by empire index.
	/// </summary>
	public float[] Ownership { get; set; }

	public Region Region { get; set; }

	public bool ShouldInjureSpyOnRaze { get; set; }

	public bool ShouldRazeRegionBuildingWithSelf { get; set; }

	public List<TradeRoute> TradeRoutes { get; private set; }

	public int TurnWhenToProceedWithRazing { get; set; }

	public WorldPosition WorldPosition { get; set; }

	public override string LocalizedName
	{
		get
		{
			// A city takes the name of its region when it has one.
			if (this.Region != null)
			{
				return this.Region.LocalizedName;
			}
			return base.LocalizedName;
		}
	}

	public void AddDistrict(District district)
	{
		// Null and duplicate districts are ignored, so adding the same district twice raises one
		// event.
		if (district == null || this.districts.Contains(district))
		{
			return;
		}
		this.districts.Add(district);
		// The back-reference, the simulation child and the world map tile are all set before
		// listeners hear of the change.
		district.City = this;
		base.AddChild(district);
		City.SetWorldDistrict(district.WorldPosition, district, null);
		// Only the center district moves the city: WorldPosition becomes that district's tile.
		if (district.Type == DistrictType.Center)
		{
			this.WorldPosition = district.WorldPosition;
		}
		this.OnCityDistrictCollectionChange(CollectionChangeAction.Add, district);
	}

	public void RemoveDistrict(District district)
	{
		// A district the city does not hold is ignored, with no event.
		if (!this.districts.Remove(district))
		{
			return;
		}
		base.RemoveChild(district);
		City.SetWorldDistrict(district.WorldPosition, null, district);
		// The back-reference is cleared only if the district still points at this city.
		if (district.City == this)
		{
			district.City = null;
		}
		this.OnCityDistrictCollectionChange(CollectionChangeAction.Remove, district);
	}

	/// <summary>
	/// The world's districts map (what IWorldPositionningService.GetDistrict reads) holds the
	/// district on its tile; a removed one leaves it, unless another took the tile.
	/// </summary>
	private static void SetWorldDistrict(WorldPosition worldPosition, District district, District removedDistrict)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		Cyrotor.Utilities.Maps.GridMap<District> districts = (game != null && game.World != null) ? (game.World.Atlas.GetMap(WorldAtlas.Maps.Districts) as Cyrotor.Utilities.Maps.GridMap<District>) : null;
		// Without a game, a world or a districts map, or with a tile that is invalid or off the
		// map, nothing changes.
		if (districts == null || !worldPosition.IsValid || !districts.Contains(worldPosition.Row, worldPosition.Column))
		{
			return;
		}
		// Adding writes the district in any case; removing writes null only if the tile still
		// holds the removed district, so removing A from a tile that B has since taken leaves B
		// there.
		if (removedDistrict == null || districts.GetValue(worldPosition) == removedDistrict)
		{
			districts.SetValue(worldPosition, district);
		}
	}

	public void AddCityImprovement(CityImprovement cityImprovement)
	{
		// Null and duplicate improvements are ignored, with no event.
		if (cityImprovement == null || this.cityImprovements.Contains(cityImprovement))
		{
			return;
		}
		this.cityImprovements.Add(cityImprovement);
		base.AddChild(cityImprovement);
		if (this.CityImprovementCollectionChange != null)
		{
			this.CityImprovementCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, cityImprovement));
		}
	}

	public bool RemoveCityImprovement(CityImprovement cityImprovement)
	{
		// Returns false, with no event, when the improvement is not the city's.
		if (!this.cityImprovements.Remove(cityImprovement))
		{
			return false;
		}
		base.RemoveChild(cityImprovement);
		if (this.CityImprovementCollectionChange != null)
		{
			this.CityImprovementCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, cityImprovement));
		}
		return true;
	}

	/// <summary>
	/// Gives the city to another empire; CityOwnerChange tells the listeners.
	/// </summary>
	public void ChangeOwner(Empire empire)
	{
		// Giving the city to its current owner does nothing and raises no event.
		if (base.Empire == empire)
		{
			return;
		}
		base.Empire = empire;
		// The militia follows the city to its new empire.
		if (this.Militia != null)
		{
			this.Militia.Empire = empire;
		}
		if (this.CityOwnerChange != null)
		{
			this.CityOwnerChange(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Tells the listeners that the city's roads (its cadastral map) changed.
	/// </summary>
	public void NotifyCityCadastralChange()
	{
		if (this.CityCadastralChange != null)
		{
			this.CityCadastralChange(this, EventArgs.Empty);
		}
	}

	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}

	/// <summary>
	/// Looks for a land neighbour of one of the city tiles that is itself a district of the city,
	/// reachable from that tile by ground, stoppable for the army when one is given, and either
	/// empty or held by that same army.
	/// </summary>
	public District GetValidDistrictToTarget(Army army = null)
	{
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		IWorldPositionningService worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(worldPositionningService != null);
		IPathfindingService pathfindingService = service.Game.Services.GetService<IPathfindingService>();
		Diagnostics.Assert(pathfindingService != null);
		// Districts are tried in list order and, for each, the six orientations from 0 to 5; the
		// first neighbour that passes every test is returned, and null when none does.
		for (int index = 0; index < this.districts.Count; index++)
		{
			District district = this.districts[index];
			// Only city tiles are starting points; the neighbour itself may be any district of the
			// city.
			if (!District.IsACityTile(district))
			{
				continue;
			}
			for (int orientation = 0; orientation < 6; orientation++)
			{
				WorldPosition neighbourTile = worldPositionningService.GetNeighbourTile(district.WorldPosition, (WorldOrientation)orientation, 1);
				if (worldPositionningService.IsWaterTile(neighbourTile))
				{
					continue;
				}
				// Stoppability is tested only when an army is given; with none, any land neighbour
				// may pass this step.
				if (army != null && !pathfindingService.IsTileStopable(neighbourTile, army, PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl, null))
				{
					continue;
				}
				District neighbourDistrict = this.districts.Find((District match) => match.WorldPosition == neighbourTile);
				if (neighbourDistrict == null)
				{
					continue;
				}
				// The ground transition is checked from the neighbour into the city tile, ignoring
				// armies, diplomacy, fog, zones of control and sieges.
				if (pathfindingService.IsTransitionPassable(neighbourDistrict.WorldPosition, district.WorldPosition, PathfindingMovementCapacity.Ground, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnoreSieges))
				{
					Army armyAtPosition = worldPositionningService.GetArmyAtPosition(neighbourDistrict.WorldPosition);
					// The tile must be free or held by the given army; with no army given, only a
					// free tile qualifies.
					if (armyAtPosition == null || armyAtPosition == army)
					{
						return neighbourDistrict;
					}
				}
			}
		}
		return null;
	}

	public override void ReadXml(XmlReader reader)
	{
		// The reads follow WriteXml step for step, with the city's own attributes read before
		// base.ReadXml.
		this.guid = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
		this.administrationSpeciality = reader.GetAttribute("AdministrationSpeciality");
		this.ExtensionCount = reader.GetAttribute<int>("ExtensionCount");
		this.TurnWhenToProceedWithRazing = reader.GetAttribute<int>("TurnWhenToProceedWithRazing");
		base.ReadXml(reader);
		// If a center district is loaded below, AddDistrict sets this position again to that
		// district's tile.
		this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();
		this.DryDockPosition = reader.ReadElementSerializable<WorldPosition>();
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Districts");
		for (int index = 0; index < count; index++)
		{
			// Each child is built with the GUID read from its element before
			// ReadElementSerializable fills it in.
			District district = new District((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
			reader.ReadElementSerializable<District>(ref district);
			if (district != null)
			{
				// Loading goes through AddDistrict, so the world districts map, the simulation
				// children and the collection events are all updated as during play.
				this.AddDistrict(district);
			}
		}
		reader.ReadEndElement("Districts");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("CityImprovements");
		for (int index = 0; index < count; index++)
		{
			CityImprovement cityImprovement = new CityImprovement((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
			reader.ReadElementSerializable<CityImprovement>(ref cityImprovement);
			if (cityImprovement != null)
			{
				this.AddCityImprovement(cityImprovement);
			}
		}
		reader.ReadEndElement("CityImprovements");
		Militia militia = new Militia((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
		reader.ReadElementSerializable<Militia>(ref militia);
		this.Militia = militia;
		// The cadastral map is read into the existing instance, passed by reference.
		CadastralMap cadastralMap = this.CadastralMap;
		reader.ReadElementSerializable<CadastralMap>(ref cadastralMap);
		this.CadastralMap = cadastralMap;
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("TradeRoutes");
		// Trade routes are cleared before loading, so a reload does not add to the old ones.
		this.TradeRoutes.Clear();
		for (int index = 0; index < count; index++)
		{
			TradeRoute tradeRoute = new TradeRoute();
			reader.ReadElementSerializable<TradeRoute>(ref tradeRoute);
			if (tradeRoute != null)
			{
				this.TradeRoutes.Add(tradeRoute);
			}
		}
		reader.ReadEndElement("TradeRoutes");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Ownership");
		// The array is sized from the saved Count, with one Value per empire index.
		this.Ownership = new float[count];
		for (int index = 0; index < count; index++)
		{
			this.Ownership[index] = reader.ReadElementString<float>("Value");
		}
		reader.ReadEndElement("Ownership");
	}

	public override void WriteXml(XmlWriter writer)
	{
		// Attributes are written before base.WriteXml, in the order ReadXml reads them.
		writer.WriteAttributeString<ulong>("GUID", (ulong)this.GUID);
		writer.WriteAttributeString("AdministrationSpeciality", (string)this.administrationSpeciality);
		writer.WriteAttributeString<int>("ExtensionCount", this.ExtensionCount);
		writer.WriteAttributeString<int>("TurnWhenToProceedWithRazing", this.TurnWhenToProceedWithRazing);
		base.WriteXml(writer);
		IXmlSerializable worldPosition = this.WorldPosition;
		writer.WriteElementSerializable<IXmlSerializable>(ref worldPosition);
		IXmlSerializable dryDockPosition = this.DryDockPosition;
		writer.WriteElementSerializable<IXmlSerializable>(ref dryDockPosition);
		writer.WriteStartElement("Districts");
		// Each list is preceded by its Count, which ReadXml uses as its loop bound.
		writer.WriteAttributeString<int>("Count", this.districts.Count);
		for (int index = 0; index < this.districts.Count; index++)
		{
			IXmlSerializable district = this.districts[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref district);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("CityImprovements");
		writer.WriteAttributeString<int>("Count", this.cityImprovements.Count);
		for (int index = 0; index < this.cityImprovements.Count; index++)
		{
			IXmlSerializable cityImprovement = this.cityImprovements[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref cityImprovement);
		}
		writer.WriteEndElement();
		IXmlSerializable militia = this.Militia;
		writer.WriteElementSerializable<IXmlSerializable>(ref militia);
		IXmlSerializable cadastralMap = this.CadastralMap;
		writer.WriteElementSerializable<IXmlSerializable>(ref cadastralMap);
		writer.WriteStartElement("TradeRoutes");
		writer.WriteAttributeString<int>("Count", this.TradeRoutes.Count);
		for (int index = 0; index < this.TradeRoutes.Count; index++)
		{
			IXmlSerializable tradeRoute = this.TradeRoutes[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref tradeRoute);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("Ownership");
		writer.WriteAttributeString<int>("Count", this.Ownership.Length);
		for (int index = 0; index < this.Ownership.Length; index++)
		{
			writer.WriteElementString<float>("Value", this.Ownership[index]);
		}
		writer.WriteEndElement();
	}

	protected override void Dispose(bool disposing)
	{
		// The lists are cleared directly, so no collection events are raised and the world
		// districts map is not touched.
		this.districts.Clear();
		this.cityImprovements.Clear();
		this.besiegingSeafaringArmies.Clear();
		this.TradeRoutes.Clear();
		this.besiegingEmpire = null;
		this.camp = null;
		this.Region = null;
		this.Militia = null;
		base.Dispose(disposing);
	}

	private void OnCityDistrictCollectionChange(CollectionChangeAction action, District district)
	{
		if (this.CityDistrictCollectionChange != null)
		{
			this.CityDistrictCollectionChange(this, new CollectionChangeEventArgs(action, district));
		}
	}

	private void OnCitySiegeChange()
	{
		if (this.CitySiegeChange != null)
		{
			this.CitySiegeChange(this, EventArgs.Empty);
		}
	}
}
