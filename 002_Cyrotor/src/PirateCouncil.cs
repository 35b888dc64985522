/*
 * Keeps an empire's fortresses, each a citadel point of interest plus the unowned facilities next
 * to it, and runs their per-turn rules. Fortresses come from regions' citadels in LoadFortresses
 * or from ReadXml, and pass through AttachFortress into a list sorted by GUID. OnInitialize must
 * run first, because it fetches the services and registers two turn passes. At turn begin,
 * facilities whose required era is reached are unlocked, which updates maluses on other major
 * empires and seeds stockpile countdowns that post booster orders; at turn end, garrisoned units
 * regenerate. OnLoadGame re-registers loaded entities and assigns cardinal orientations.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework.Modding;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Ticking;
using Cyrotor.Unity.Sound;
using Cyrotor.Utilities;
using Cyrotor.Utilities.Maps;
using Cyrotor.Extensions;

public class PirateCouncil : Agency, IXmlSerializable
{
	/// <summary>
	/// These hold the parsed tokens of the stockpile cooldown formula and the context they run in.
	/// Both are static, so the first StockpileCooldown call builds them and every PirateCouncil
	/// instance then shares them.
	/// </summary>
	private static object[] stockpilesFormulaTokens;

	private static InterpreterContext stockpilesInterpreterContext;

    public PirateCouncil(Empire empire): base(empire)
    {
		
	}

	/// <summary>
	/// This is null when the owning empire is not a NavalEmpire, yet LoadFortresses and
	/// ComputeCitadelsOrientation dereference it directly.
	/// </summary>
	public NavalEmpire NavalEmpire => Empire as NavalEmpire;

	/// <summary>
	/// RegisterFortress keeps this list sorted by fortress GUID with no duplicates, because
	/// RegisterFortress and RemoveFortress find entries by binary search; add or remove fortresses
	/// only through those methods.
	/// </summary>
	private List<Fortress> fortresses = new List<Fortress>();

	/// <summary>
	/// Maps a stockpile facility's GUID to the turns left before its next booster. Entries are
	/// added when such a facility is unlocked or first seen by UpdateFacilitiesStockpiles, and only
	/// entries whose facility is still in a fortress are saved.
	/// </summary>
	private IDictionary<ulong, int> stockPiles = new Dictionary<ulong, int>();

	public ReadOnlyCollection<Fortress> Fortresses => readonlyFortresses;

	/// <summary>
	/// Created in OnInitialize, so Fortresses returns null until then. It wraps the live list, so
	/// later inserts and removals show through it.
	/// </summary>
	private ReadOnlyCollection<Fortress> readonlyFortresses;

	public IDictionary<ulong, int> Stockpiles => stockPiles;

	/// <summary>
	/// Holds the turn on which UpdateFacilitiesStockpiles first ran, or -1 before that; stockpile
	/// countdowns do not advance on that turn.
	/// </summary>
	int loadingTurn = -1;

	#region IXmlSerializable

	public override void ReadXml(XmlReader reader)
    {
        // The base class reads its own data first, and WriteXml writes in the same order, so the
        // two must stay aligned.
        base.ReadXml(reader);

		// The loop runs Count times, once per Fortress element. An element that yields no fortress
		// is skipped by the null check below, so the loaded list can be shorter than Count.
		int count = reader.GetAttribute<int>("Count");

		reader.ReadStartElement("Fortresses");

		fortresses.Clear();

		for (int i = 0; i < count; i++)
		{
			// The GUID attribute is read before the element is consumed, so the Fortress is built
			// with its saved GUID and this empire before its content is read into it.
			GameEntityGUID guid = reader.GetAttribute<GameEntityGUID>("GUID");
			Fortress fortress = new Fortress(guid)
			{
				Empire = Empire as global::Empire
			};
			Fortress loadedFortress = fortress;
			reader.ReadElementSerializable(ref loadedFortress);
			if (loadedFortress != null)
			{
				for (int k = 0; k < loadedFortress.Facilities.Count; k++)
				{
					loadedFortress.Facilities[k].Empire = Empire as global::Empire;
				}
				// AttachFortress accepts the fortress because its Empire was set to this council's
				// empire at construction.
				AttachFortress(loadedFortress);
			}
		}

		reader.ReadEndElement("Fortresses");
		
		// The stockpile section is optional; when it is absent, stockPiles is not cleared and
		// keeps whatever it already held.
		if (reader.IsStartElement("StockpileFacilities"))
		{
			int stockpilesCount = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("StockpileFacilities");

			stockPiles.Clear();

			for (int i = 0; i < stockpilesCount; i++)
			{
				GameEntityGUID guid = reader.GetAttribute<GameEntityGUID>("GUID");
				reader.ReadStartElement("StockpileFacility");
				int cooldown = reader.ReadElementString<int>("Cooldown");

				// Each entry restores a facility's saved countdown; Dictionary.Add throws if the
				// same GUID appears twice.
				stockPiles.Add(guid, cooldown);

				reader.ReadEndElement();
			}

			reader.ReadEndElement("StockpileFacilities");
		}

		// An empty StockpilesCooldowns element, if present, is consumed and discarded, so the
		// reader ends past this object's data.
		if (reader.IsStartElement("StockpilesCooldowns"))
		{
			reader.ReadStartElement("StockpilesCooldowns");
			reader.ReadEndElement("StockpilesCooldowns");
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
	    base.WriteXml(writer);
		writer.WriteStartElement("Fortresses");
		// Count is the full list size. Occupied fortresses are written as null elements rather
		// than left out, so the number of elements still equals Count.
		writer.WriteAttributeString("Count", fortresses.Count);

		for (int i = 0; i < fortresses.Count; i++)
		{
			if (fortresses[i].IsOccupied)
			{
				IXmlSerializable value = null;
				writer.WriteElementSerializable(ref value);
			}
			else
			{
				IXmlSerializable value = fortresses[i];
				writer.WriteElementSerializable(ref value);
			}
		}

		writer.WriteEndElement();

		writer.WriteStartElement("StockpileFacilities");
		// Only entries whose facility still belongs to a fortress and has a FacilityImprovement
		// property are written below, so Count is the number of such entries, which matches the
		// number of StockpileFacility elements.
		int stockpilesCount = 0;
		for (int i = 0; i < fortresses.Count; i++)
		{
			for (int j = 0; j < fortresses[i].Facilities.Count; j++)
			{
				PointOfInterest facility = fortresses[i].Facilities[j];
				string gained;
				if (stockPiles.ContainsKey(facility.GUID) && facility.PointOfInterestDefinition.PointOfInterestTemplate.Properties.TryGetValue("FacilityImprovement", out gained))
				{
					stockpilesCount++;
				}
			}
		}
		writer.WriteAttributeString("Count", stockpilesCount);

		// This loop must apply exactly the same two conditions as the counting loop above, or the
		// Count attribute will disagree with the elements written. Stockpile entries for
		// facilities that are no longer in any fortress are dropped from the save.
		for (int i = 0; i < fortresses.Count; i++)
		{
			for (int j = 0; j < fortresses[i].Facilities.Count; j++)
			{
				PointOfInterest facility = fortresses[i].Facilities[j];

				int cooldown;

				if (!stockPiles.TryGetValue(facility.GUID, out cooldown)) continue;

				var pointOfInterestDefinition = facility.PointOfInterestDefinition;
				var pointOfInterestTemplate = pointOfInterestDefinition.PointOfInterestTemplate;

				string gained;

				if (!pointOfInterestTemplate.Properties.TryGetValue("FacilityImprovement", out gained)) continue;

				writer.WriteStartElement("StockpileFacility");
				writer.WriteAttributeString("GUID", facility.GUID);
				writer.WriteElementString("Cooldown", cooldown);
				writer.WriteEndElement();
			}
		}

		writer.WriteEndElement();
	}

    #endregion

#region Read-Only services

    private IEndTurnService EndTurnService { get; set; }

    private IEventService EventService { get; set; }

    private IGameService GameService { get; set; }

    private IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

	private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }
	#endregion

	/// <summary>
	/// Returns the first fortress, in GUID order, whose own position or one of whose facility
	/// positions equals worldPosition, or null when none matches.
	/// </summary>
	public Fortress GetFortressAt(WorldPosition worldPosition)
	{
		for (int i = 0; i < fortresses.Count; i++)
		{
			if (fortresses[i].WorldPosition == worldPosition)
			{
				return fortresses[i];
			}

			for (int j = 0; j < fortresses[i].Facilities.Count; j++)
			{
				if (fortresses[i].Facilities[j].WorldPosition == worldPosition)
				{
					return fortresses[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// A lazy iterator: the filtering runs while the caller enumerates, so list changes made during
	/// enumeration affect what it yields. Fortresses are matched by region index.
	/// </summary>
	public IEnumerable<Fortress> GetRegionFortresses(int regionIndex)
	{
		if (fortresses == null)
		{
			yield break;
		}
		for (int index = 0; index < fortresses.Count; index++)
		{
			if (fortresses[index].Region.Index == regionIndex)
			{
				yield return fortresses[index];
			}
		}
	}

	public List<Fortress> GetRegionFortresses(Region region)
	{
		List<Fortress> regionFortresses = new List<Fortress>();
		FillRegionFortresses(region, regionFortresses);
		return regionFortresses;
	}

	/// <summary>
	/// Appends matches to the caller's list without clearing it, so a reused list accumulates
	/// results; nothing is added when region is null.
	/// </summary>
	public void FillRegionFortresses(Region region, List<Fortress> regionFortresses)
	{
		if (fortresses == null || region == null)
		{
			return;
		}
		for (int i = 0; i < fortresses.Count; i++)
		{
			if (fortresses[i].Region.Index == region.Index)
			{
				regionFortresses.Add(fortresses[i]);
			}
		}
	}

	/// <summary>
	/// Returns true only for facilities tagged as revealed whose template FacilityImprovement is
	/// one of the three stockpile improvements. UnlockFacility and UpdateFacilitiesStockpiles test
	/// the same three strings.
	/// </summary>
	public bool IsStockpileFacility(PointOfInterest facility)
	{
		if (!facility.SimulationObject.Tags.Contains(Fortress.RevealedFacility)) return false;

		PointOfInterestTemplate pointOfInterestTemplate = facility.PointOfInterestDefinition.PointOfInterestTemplate;
		string facilityImprovement;
		if (!pointOfInterestTemplate.Properties.TryGetValue("FacilityImprovement", out facilityImprovement))
		{
			return false;
		}

		return facilityImprovement == "FacilityUnique4" || facilityImprovement == "FacilityUnique5" || facilityImprovement == "FacilityUnique6";
	}

	public void LoadFortresses(List<Region> regions)
	{
		GameEntityGUID guid = GameEntityRepositoryService.GenerateGUID();
		SimulationDescriptor valueClass = null;
		// A failed TryGetValue leaves the descriptor null, and it is still passed to AddDescriptor
		// below.
		SimulationDescriptorDatabase.TryGetValue("ClassFortress", out valueClass);
		SimulationDescriptor garrisonDescriptor = null;
		SimulationDescriptorDatabase.TryGetValue("NavalEmpireGarrison", out garrisonDescriptor);
		DepartmentOfIndustry departmentOfIndustry = Empire.GetAgency<DepartmentOfIndustry>();
		string poiType;
		SimulationDescriptor valueDefinition = SimulationDescriptorDatabase.GetValue("NavalEmpireFortress");
		for (int i = 0; i < regions.Count; i++)
		{
			for (int j = 0; j < regions[i].PointOfInterests.Length; j++)
			{
				// Only points of interest whose definition has Type equal to "Citadel" become
				// fortresses, and each one gets a fresh GUID.
				if (!regions[i].PointOfInterests[j].PointOfInterestDefinition.TryGetValue("Type", out poiType) || !(poiType == "Citadel"))
				{
					continue;
				}
				guid = GameEntityRepositoryService.GenerateGUID();
				Fortress fortress = new Fortress(guid)
				{
					Empire = Empire as global::Empire,
					Region = regions[i],
					PointOfInterest = regions[i].PointOfInterests[j],
					WorldPosition = regions[i].PointOfInterests[j].WorldPosition
				};
				Fortress attachedFortress = fortress;
				attachedFortress.AddDescriptor(valueClass, false);
				attachedFortress.AddDescriptor(garrisonDescriptor, false);
				attachedFortress.AddDescriptor(valueDefinition, false);
				// The citadel and its unowned neighbouring facilities are claimed before
				// AttachFortress, so AttachFortress's loop gives those facilities this empire too.
				AddCitadelAndFacilitiesToFortress(ref attachedFortress);
				
				AttachFortress(attachedFortress);
				// The industry queue is added only after the fortress has been attached.
				if (departmentOfIndustry != null)
				{
					departmentOfIndustry.AddQueueTo(attachedFortress);
				}
			}
		}
		// Starting units are generated once, after every citadel in every region has its fortress.
		NavalEmpire.GenerateStartingUnits();
	}

	/// <summary>
	/// Recomputes both empire-wide malus pairs from every facility of every fortress.
	/// UpdateFacilityMalus ignores facilities whose improvement does not match, so only
	/// FacilityUnique1 and FacilityUnique2 facilities change anything.
	/// </summary>
	public void UpdateFacilitiesMalus()
	{
		for (int i = 0; i < fortresses.Count; i++)
		{
			for (int j = 0; j < fortresses[i].Facilities.Count; j++)
			{
				PointOfInterest pointOfInterest = fortresses[i].Facilities[j];
				UpdateFacilityMalus(pointOfInterest, "FacilityUnique1", "DustAccumulator");
				UpdateFacilityMalus(pointOfInterest, "FacilityUnique2", "CenterOfInfluence");
			}
		}
	}

    /// <summary>
    /// Observers count the number of owned unique facilities.
    /// This function raises an event for each facility of the fortress, intended to update the count.
    /// </summary>
	public void UpdateUniqueFacilitiesOwned(Fortress fortress)
	{
		for (int i = 0; i < fortress.Facilities.Count; i++)
		{
			UpdateUniqueFacilitiesOwned(fortress.Facilities[i]);
		}

	}

	/// <summary>
	/// Observers count the number of owned unique facilities.
	/// This function raises an event, intended to update the count.
	/// </summary>
	public void UpdateUniqueFacilitiesOwned(PointOfInterest facility)
	{
		// Returns early for a null facility, an AI-controlled owner, a missing template, an
		// unrevealed facility, missing properties, or an IsUniqueFacility value other than the
		// exact string "true".
		if (facility == null || facility.Empire.IsControlledByAI)
			return;
		
		// Get PO template
		PointOfInterestTemplate fortressTemplate = facility.PointOfInterestDefinition.PointOfInterestTemplate;
		if (fortressTemplate == null || !facility.SimulationObject.Tags.Contains(Fortress.RevealedFacility))
			return;
		// Assure non null properties
		string unique;
		
		if (fortressTemplate.Properties == null || !fortressTemplate.Properties.TryGetValue("IsUniqueFacility", out unique))
			return;
		if (unique != "true")
			return;

		// This point of interest is tagged unique and has a revealed improvement
		EventUniqueFacilitiesUpdated eventUniqueFacilities = new EventUniqueFacilitiesUpdated(facility.Empire, facility);
		// The service is fetched on each call instead of using the cached EventService; when no
		// service is found, the event is dropped.
		var evtSrv = Services.GetService<IEventService>();
		if (evtSrv != null)
			evtSrv.Notify(eventUniqueFacilities);
	}

	internal void RegisterFortress(Fortress fortress)
	{
		if (fortress != null)
		{
			// The list is kept sorted by GUID so BinarySearch works; a negative result is the
			// bitwise complement of the insertion index, so ~index keeps the order. A duplicate GUID
			// is logged and not inserted.
			int index = fortresses.BinarySearch((Fortress match) => match.GUID.CompareTo(fortress.GUID));
			if (index >= 0)
			{
				Diagnostics.LogWarning("The pirate council was asked to add a fortress (guid #{0}) but it is already present in its list of fortresses.", new object[]
				{
					fortress.GUID
				});
			}
			else
			{
				fortresses.Insert(~index, fortress);
			}
		}
	}

	/// <summary>
	/// Does nothing when the GUID is not in the list. Otherwise the fortress leaves the list, the
	/// entity repository, the empire's children and the industry queues, in that order.
	/// </summary>
	internal void RemoveFortress(Fortress fortress)
	{
		int index = fortresses.BinarySearch((Fortress match) => match.GUID.CompareTo(fortress.GUID));
		if (index < 0)
		{
			return;
		}
		fortress.Region = null;
		fortresses.RemoveAt(index);
		GameEntityRepositoryService.Unregister(fortress);
		Empire.RemoveChild(fortress);
		
		DepartmentOfIndustry departmentOfIndustry = Empire.GetAgency<DepartmentOfIndustry>();
		if (departmentOfIndustry != null)
		{
			departmentOfIndustry.RemoveQueueFrom(fortress);
		}
	}
	protected override IEnumerator OnInitialize()
	{
		// Order matters here: readonlyFortresses is created in this method, and the repository
		// service comes from GameService.Game, which is used without a null check.
		SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
		Diagnostics.Assert(!(SimulationDescriptorDatabase == null));
		readonlyFortresses = fortresses.AsReadOnly();
		GameService = Services.GetService<IGameService>();
		EventService = Services.GetService<IEventService>();
		if (EventService == null)
		{
			Diagnostics.LogError("Failed to retrieve the event service.");
		}
		EndTurnService = Services.GetService<IEndTurnService>();
		if (EndTurnService == null)
		{
			Diagnostics.LogError("Failed to retrieve the end turn service.");
		}
		GameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();
		if (GameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Failed to retrieve the game entity repository service.");
		}
		// Registers the two per-turn passes: facility unlocks and stockpile countdowns at turn
		// begin, and unit regeneration at turn end.
		Empire.RegisterPass("GameClientState_Turn_Begin", "UpdateFortressesState", GameClientState_Turn_Begin_UpdateFortressesState);
		Empire.RegisterPass("GameClientState_Turn_End", "UnitHealthPerTurnGain", GameClientState_Turn_End_UnitHealthPerTurnGain);
		yield return base.OnInitialize();
	}
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);

		// Loaded fortresses and their garrisoned units are registered with the repository here,
		// after the base load. ReadXml only adds them to the list and to the empire.
		for (int i = 0; i < fortresses.Count; i++)
		{
			Fortress fortress = fortresses[i];
			GameEntityRepositoryService.Register(fortress);

			foreach (Unit unit in fortress.Units)
			{
				GameEntityRepositoryService.Register(unit);
			}
		}

		// Orientation uses each region's mean citadel position as its reference point.
		ComputeCitadelsOrientation(false);
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		// Each fortress is disposed and the list emptied, then the cached service and database
		// references are cleared.
		for (int i = 0; i < fortresses.Count; i++)
		{
			fortresses[i].Dispose();
		}
		fortresses.Clear();
		GameEntityRepositoryService = null;
		GameService = null;
		SimulationDescriptorDatabase = null;
	}

	private static int StockpileCooldown(PointOfInterest facility)
	{
		// One-time setup: the formula string is read from the runtime registry and turned from
		// infix into a token list, which all later calls reuse.
		if (stockpilesInterpreterContext == null)
		{
			stockpilesInterpreterContext = new InterpreterContext(null);
			string formula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Agencies/PirateCouncil/Facilities/StockpileCooldownFormula");
			stockpilesFormulaTokens = Interpreter.InfixTransform(formula);
		}

		// A facility with no owner gets the minimum cooldown of 1.
		if (facility.Empire == null)
		{
			return 1;
		}

		// The formula is evaluated against the owning empire's simulation object; the shared
		// context is overwritten on each call.
		stockpilesInterpreterContext.SimulationObject = facility.Empire.SimulationObject;
		float cooldown = (float)Interpreter.Execute(stockpilesFormulaTokens, stockpilesInterpreterContext);

		// The result is truncated toward zero and then clamped to at least 1, so 0.7 gives 1 and
		// 4.9 gives 4; a countdown is never shorter than one turn.
		return Mathf.Max(1, (int)cooldown);
	}

	private void AttachFortress(Fortress fortress)
	{
		// A fortress with no empire or with this council's empire is accepted; one bound to
		// another empire is logged and kept out of the list.
		if (fortress.Empire != null && fortress.Empire != Empire)
		{
			Diagnostics.LogError("The pirate council was asked to add a village (guid: {0}, empire: {1}) but it is still bound to another empire.", new object[]
			{
				fortress.GUID,
				fortress.Empire.Name
			});
			return;
		}

		// RegisterFortress ignores a GUID that is already present, but AddChild and the facility
		// loop below still run for that fortress.
		RegisterFortress(fortress);
		Empire.AddChild(fortress);

		for (int i = 0; i < fortress.Facilities.Count; i++)
		{
			fortress.Facilities[i].Empire = Empire as global::Empire;
		}
	}
	
	private void AddCitadelAndFacilitiesToFortress(ref Fortress fortress)
	{
		// Neighbours are the tiles next to the citadel, found using the world parameters. The
		// point-of-interest grid map shows what sits on them, and if that map is missing nothing
		// is added.
		List<WorldPosition> neighbours = fortress.WorldPosition.GetNeighbours((GameService.Game as Game).World.WorldParameters);
		var map = (GameService.Game as Game).World.Atlas.GetMap(WorldAtlas.Maps.PointOfInterest) as GridMap<PointOfInterest>;
		if(map == null)
			return;

		var po = map.GetValue(fortress.WorldPosition);

		// Add citadel to the fortress
		if (po != null && po.Type == Fortress.Citadel)
		{
			po.Empire = fortress.Empire;
			fortress.AddChild(po);
		}

		// Add facilities to the fortress
		for (int i = 0; i < neighbours.Count; i++)
		{
			po = map.GetValue(neighbours[i]);
			// Only unowned facilities are claimed, so a facility next to two citadels joins
			// whichever fortress is built first. Claiming sets its empire, which stops the second
			// fortress from taking it.
			if (po != null && po.Type == Fortress.Facility && po.Empire == null)
			{
				po.Empire = fortress.Empire;
				fortress.Facilities.Add(po);
				fortress.AddChild(po);
			}
		}
	}

	#region Cardinal orientations

	/// <summary>
	/// The first fortress's orientation works as a done marker: once it is defined, the whole
	/// method returns at once. An empty list also returns immediately.
	/// </summary>
	private void ComputeCitadelsOrientation(bool useRegionBarycenter = false)
	{
		if(fortresses == null || fortresses.Count == 0 || fortresses[0].Orientation != Fortress.CardinalOrientation.Undefined)
			return;

		IDictionary<Region, WorldPosition> initialRegionsWorldPositions = new Dictionary<Region, WorldPosition>(NavalEmpire.Regions.Count);

        // Compute initial positions
        for (int i = 0; i < NavalEmpire.Regions.Count; i++)
        {
            // Compute initial direction
            Region region = NavalEmpire.Regions[i];
            // Each region gets a reference point: its barycenter, or the mean of its citadel
            // positions. A region with no citadels gets no entry, so its fortresses stay Center
            // below.
            if (useRegionBarycenter)
            {
                initialRegionsWorldPositions.Add(region, region.Barycenter);
            }
            else
            {
                WorldPosition regionWorldPosition = new WorldPosition(0, 0);
                int citadelCount = 0;
                for (int j = 0; j < fortresses.Count; j++)
                {
                    Fortress fort = fortresses[j];
                    if (fort.Region == region)
                    {
                        regionWorldPosition.Row += fort.PointOfInterest.WorldPosition.Row;
                        regionWorldPosition.Column += fort.PointOfInterest.WorldPosition.Column;
                        citadelCount++;
                    }
                }

                if (citadelCount > 0)
                {
                    // The row and column sums are divided by the citadel count to get the mean
                    // position.
                    regionWorldPosition.Row = (short)Mathf.RoundToInt(regionWorldPosition.Row / citadelCount);
                    regionWorldPosition.Column = (short)Mathf.RoundToInt(regionWorldPosition.Column / citadelCount);
                    initialRegionsWorldPositions.Add(region, regionWorldPosition);
                }
            }
        }


        for (int i = 0; i < fortresses.Count; i++)
        {
            Fortress fortress = fortresses[i];
            // Each fortress starts as Center and keeps it when its region has no reference point;
            // otherwise Fortress.BestOrientation picks its orientation relative to that point.
            fortress.Orientation = Fortress.CardinalOrientation.Center;

            WorldPosition worldPosition;
            if (!initialRegionsWorldPositions.TryGetValue(fortress.Region, out worldPosition))
                continue;

            fortress.Orientation = Fortress.BestOrientation(fortress, worldPosition);
        }

        for (int i = 0; i < NavalEmpire.Regions.Count; i++)
        {
            Region region = NavalEmpire.Regions[i];

            // Check if several citadels have the same orientation in the region
            // If yes, order them from North to South and from East to West to determine west, north, east, and south (when possible)
            var dict = new Dictionary<Fortress.CardinalOrientation, List<Fortress>>(Enum.GetNames(typeof(Fortress.CardinalOrientation)).Length);
            for (int j = 0; j < fortresses.Count; j++)
            {
                Fortress fortress = fortresses[j];
                if (fortress.Region != region)
                    continue;

                if (!dict.ContainsKey(fortress.Orientation))
                {
                    var orientationFortresses = new List<Fortress>();
                    orientationFortresses.Add(fortress);
                    dict.Add(fortress.Orientation, orientationFortresses);
                }
                else
                {
                    List<Fortress> orientationFortresses;
                    if (dict.TryGetValue(fortress.Orientation, out orientationFortresses))
                    {
                        orientationFortresses.Add(fortress);
                        dict[fortress.Orientation] = orientationFortresses;
                    }
                }
            }

            foreach (var item in dict)
            {
                Fortress cardinalFortress = null;
                Fortress.CardinalOrientation cardinal = item.Key;

                // On each cardinal 
                for (int i2 = 0; i2 < item.Value.Count; i2++)
                {
                    Fortress fort = item.Value[i2];

                    // If there is no fortress, use current
                    if (cardinalFortress == null)
                    {
                        cardinalFortress = fort;
                        continue;
                    }

                    // Get the best
                    switch (cardinal)
                    {
                        case Fortress.CardinalOrientation.North:
                            WorldPosition fortxWorldPosition = fort.PointOfInterest.WorldPosition;
                            if (fortxWorldPosition.Row > cardinalFortress.PointOfInterest.WorldPosition.Row)
                            {
                                cardinalFortress = fort;
                            }
                            break;
                        case Fortress.CardinalOrientation.South:
                            {
                                if (fort.PointOfInterest.WorldPosition.Row < cardinalFortress.PointOfInterest.WorldPosition.Row)
                                {
                                    cardinalFortress = fort;
                                }
                            }
                            break;
                        case Fortress.CardinalOrientation.West:
                            {
                                if (fort.PointOfInterest.WorldPosition.Column < cardinalFortress.PointOfInterest.WorldPosition.Column)
                                {
                                    cardinalFortress = fort;
                                }
                            }
                            break;
                        case Fortress.CardinalOrientation.East:
                            {
                                if (fort.PointOfInterest.WorldPosition.Column > cardinalFortress.PointOfInterest.WorldPosition.Column)
                                {
                                    cardinalFortress = fort;
                                }
                            }
                            break;
                    }
                }

                // Try to move other citadels
                for (int i2 = 0; i2 < item.Value.Count; i2++)
                {
                    Fortress fort = item.Value[i2];
                    if (fort == cardinalFortress)
                        continue;

                    // Try to match available column/row
                    fort.Orientation = Fortress.CardinalOrientation.Center;
                    WorldPosition worldPosition = region.Barycenter;
                    initialRegionsWorldPositions.TryGetValue(region, out worldPosition);
                    List<Fortress.CardinalOrientation> associations = Fortress.BestOrientations(fort, worldPosition);

                    for (int i3 = 0; i3 < associations.Count; i3++)
                    {
                        if (!dict.ContainsKey(associations[i3]))
                        {
                            fort.Orientation = associations[i3];
                            break;
                        }
                    }
                }
            }
        }

        // Horizontal tore (row 15, column 0 -> row 15, column 31)
        Game game = GameService.Game as Game;
        // A region spans the horizontal wrap when one of its rows has tiles in both column 0 and
        // the last column. Its fortresses then swap West and East, and the break stops after the
        // first such row so they swap only once.
        for (int i = 0; i < NavalEmpire.Regions.Count; i++)
        {
            Region region = NavalEmpire.Regions[i];

            for (int currentRow = 0; currentRow < game.World.WorldParameters.Rows; currentRow++)
            {
                if (region.WorldPositions.Contains(new WorldPosition(currentRow, game.World.WorldParameters.Columns - 1))
                  && region.WorldPositions.Contains(new WorldPosition(currentRow, 0)))
                {
                    // Change citadels
                    for (int j = 0; j < fortresses.Count; j++)
                    {
                        Fortress fort = fortresses[j];
                        if (fort.Region == region)
                        {
                            if (fort.Orientation == Fortress.CardinalOrientation.West)
                            {
                                fort.Orientation = Fortress.CardinalOrientation.East;
                            }
                            else if (fort.Orientation == Fortress.CardinalOrientation.East)
                            {
                                fort.Orientation = Fortress.CardinalOrientation.West;
                            }
                        }
                    }
                    break;
                }
            }
        }
    }
    #endregion


    /// <summary>
    /// Turns a facility's template FacilityImprovement into a real improvement; a facility that
    /// already has an improvement is left alone.
    /// </summary>
    private void UnlockFacility(PointOfInterest facility)
    {
        if(facility.PointOfInterestImprovement != null)
            return;

        // some checks
        if(facility == null || facility.PointOfInterestDefinition == null|| facility.PointOfInterestDefinition.PointOfInterestTemplate == null)
            return;

        PointOfInterestTemplate facilityTemplate = facility.PointOfInterestDefinition.PointOfInterestTemplate;
        string value;
        if (!facilityTemplate.Properties.TryGetValue("FacilityImprovement", out value))
        {
            return;
        }
        DepartmentOfIndustry.ConstructibleElement constructibleElement;
        IDatabase<DepartmentOfIndustry.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(true);
        Diagnostics.Assert(!(database == null));
        // The FacilityImprovement value is the constructible element's name. An unknown name is
        // logged and the facility stays locked.
        if (!database.TryGetValue(value, out constructibleElement))
        {
            Diagnostics.LogWarning("The point of interest improvement '{0}' has not been found.", new object[]
            {
                value
            });
            return;
        }
        facility.SwapPointOfInterestImprovement(constructibleElement, null);
		facility.Refresh();

		// Maluses are recomputed across all fortresses after each unlock.
		UpdateFacilitiesMalus();
        
        // This test must run before the RevealPositionOnUnlock lookup below, which reuses value
        // and overwrites it. A newly unlocked stockpile facility starts with a full cooldown.
        if(value == "FacilityUnique4" || value == "FacilityUnique5" || value == "FacilityUnique6") {
            int cooldown = StockpileCooldown(facility);
            stockPiles.Add(facility.GUID, cooldown);
        }
		
		UpdateUniqueFacilitiesOwned(facility);


		if(facilityTemplate.Properties.TryGetValue("RevealPositionOnUnlock", out value))
        {
			// bool.Parse accepts only true or false, in any letter case, and throws on anything
			// else.
			bool reveal = bool.Parse(value);
			if (reveal)
			{
				// Reveal the position
				IVisibilityService visibilityService = GameService.Game.Services.GetService<IVisibilityService>();
				Diagnostics.Assert(!(visibilityService == null));

				// The facility's tile is marked explored for every major empire, and each one is
				// notified, so all of them see it, not only the owner.
				foreach (MajorEmpire major in (GameService.Game as Game).Empires.Where(e => e is MajorEmpire))
				{
					visibilityService.SetWorldPositionAsExplored(facility.WorldPosition, major, 0);
					visibilityService.NotifyVisibilityHasChanged(major);
				}
			}
		}
    }

    private void UpdateFacilitiesStockpiles()
    {
        Game game = GameService.Game as Game;

        // The first call records the current turn, and every call on that same turn returns early,
        // so countdowns begin on the following turn.
        if(loadingTurn == -1) {
            loadingTurn = game.Turn;
        }

        if(loadingTurn == game.Turn) { 
            // Skip update on load turn (Objects are not yet registered)
            return;
        }
        
        for (int i = 0; i < fortresses.Count; i++)
        {
            for (int j = 0; j < fortresses[i].Facilities.Count; j++)
            {
                PointOfInterest facility = fortresses[i].Facilities[j];

				
				if (!facility.SimulationObject.Tags.Contains(Fortress.RevealedFacility)) continue;

                PointOfInterestTemplate facilityTemplate = facility.PointOfInterestDefinition.PointOfInterestTemplate;
                string name;

                if (!facilityTemplate.Properties.TryGetValue("FacilityImprovement", out name)) continue;

                if (name != "FacilityUnique4" && name != "FacilityUnique5" && name != "FacilityUnique6") continue;

                // The cooldown is re-evaluated each turn and used both for new entries and for the
                // reset after a booster.
                int cooldown = StockpileCooldown(facility);
                int stockpile = cooldown;

                // Trace with a cooldown of 3: a new facility is stored at 3 and decremented to 2
                // this turn, then to 1 and 0 on later turns. At 0 a booster order is posted and
                // the countdown goes back to 3.
                if (!stockPiles.TryGetValue(facility.GUID, out stockpile))
                {
                    stockpile = cooldown;
                    stockPiles.Add(facility.GUID, cooldown);
                }

                stockpile--;

                if (stockpile <= 0)
                {
                    // Stockpiles recovery

                    if (facility.Empire is MajorEmpire)
                    {
                        string booster = string.Empty;

                        switch (name)
                        {
                            case "FacilityUnique4":
                                booster = "BoosterFood";
                                break;
                            case "FacilityUnique5":
                                booster = "BoosterIndustry";
                                break;
                            case "FacilityUnique6":
                                booster = "BoosterScience";
                                break;
                        }

                        // The order goes through the owner's server player controller. With no
                        // server controller nothing is posted, but the countdown still resets.
                        if (facility.Empire.PlayerControllers.Server != null)
                        {
                            OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(facility.Empire.Index, booster);
                            facility.Empire.PlayerControllers.Server.PostOrder(order);
                        }
                    }

                    stockpile = cooldown;
                }

                stockPiles[facility.GUID] = stockpile;
            }
        }
    }

	/// <summary>
	/// Sets the malus pair named from propertyBaseName, such as DustAccumulatorMalus and
	/// DustAccumulatorFlatMalus, on every major empire. The values come from one facility whose
	/// improvement equals facilityName.
	/// </summary>
	private void UpdateFacilityMalus(PointOfInterest facility, string facilityName, string propertyBaseName)
	{
		PointOfInterestTemplate template = facility.PointOfInterestDefinition.PointOfInterestTemplate;
		string facilityImprovement;
		if (!template.Properties.TryGetValue("FacilityImprovement", out facilityImprovement))
		{
			return;
		}
		if (facilityImprovement != facilityName)
		{
			return;
		}

		int fortressOccupiedCount = 0;
		// For a major owner, the count is its DepartmentOfTheInterior's occupied fortresses, or 0
		// without that agency. For any other owner, it is the number of this council's fortresses
		// that are not occupied.
		if (facility.Empire is MajorEmpire)
		{
			var doi = facility.Empire.GetAgency<DepartmentOfTheInterior>();

			if (doi != null)
				fortressOccupiedCount = doi.OccupiedFortresses.Count;
		}
		else
		{
			for (int i = 0; i < fortresses.Count; i++)
			{
				if (fortresses[i] != null && !fortresses[i].IsOccupied)
				{
					fortressOccupiedCount++;
				}
			}
		}

		float bonus = facility.GetPropertyValue(propertyBaseName + "Bonus");
		float flatBonus = facility.GetPropertyValue(propertyBaseName + "FlatBonus");
		// Only the percentage part scales with the count and is negated: bonus 0.05 with a count
		// of 3 gives -0.15. The flat bonus is copied unchanged.
		float malus = bonus * fortressOccupiedCount * -1f;
		float flatMalus = flatBonus;
		var game = GameService.Game as Game;
		for (int i = 0; i < game.Empires.Length; i++)
		{
			var empire = game.Empires[i];
			if (!(empire is MajorEmpire)) continue;
			
			float empireMalus;
			float empireFlatMalus;

			// The facility's owner gets both values set to 0, every other major empire gets the
			// malus, and each empire is refreshed.
			if (empire != facility.Empire)
			{
				empireMalus = malus;
				empireFlatMalus = flatMalus;
			}
			else
			{
				empireMalus = 0f;
				empireFlatMalus = 0f;
			}

			empire.SetPropertyBaseValue(propertyBaseName + "Malus", empireMalus);
			empire.SetPropertyBaseValue(propertyBaseName + "FlatMalus", empireFlatMalus);
			empire.Refresh();
		}
	}

	void UpdateFortressesState()
	{
		var game = GameService.Game as Game;
		// era ends as the highest CurrentEra among major empires, or 0 when there are none; for
		// example, eras 2 and 3 give 3.
		int era = 0;

		for (int i = 0; i < game.Empires.Length; i++)
		{
			if (!(game.Empires[i] is MajorEmpire)) continue;
			if (game.Empires[i].SimulationObject.GetPropertyValue(SimulationProperties.CurrentEra) <= era) continue;
			era = (int)game.Empires[i].SimulationObject.GetPropertyValue(SimulationProperties.CurrentEra);
		}

		for (int i = 0; i < Fortresses.Count; i++)
		{
			for (int j = 0; j < Fortresses[i].Facilities.Count; j++)
			{
				// Null facilities and facilities already tagged as revealed are skipped.
				if (Fortresses[i].Facilities[j] == null || Fortresses[i].Facilities[j].SimulationObject.Tags.Contains(Fortress.RevealedFacility))
				{
					continue;
				}

				if (Fortresses[i].Facilities[j] == null || Fortresses[i].Facilities[j].PointOfInterestDefinition == null || Fortresses[i].Facilities[j].PointOfInterestDefinition.PointOfInterestTemplate == null)
				{
					continue;
				}
				PointOfInterestTemplate pointOfInterestTemplate = Fortresses[i].Facilities[j].PointOfInterestDefinition.PointOfInterestTemplate;
				string eraRequired;

				if (!pointOfInterestTemplate.Properties.TryGetValue("EraRequired", out eraRequired))
				{
					continue;
				}

				// int.Parse throws on a non-numeric EraRequired. A facility that requires era 3
				// unlocks on the first turn any major empire is in era 3 or later.
				if (int.Parse(eraRequired) <= era)
				{
					UnlockFacility(Fortresses[i].Facilities[j]);

					// The reveal event goes to the active player's empire and is not raised while
					// the highest era is 1 or lower.
					if (era > 1)
					{
						var playerControllerRepositoryService = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
						Diagnostics.Assert(!(playerControllerRepositoryService == null));
						EventService.Notify(new EventFacilityRevealed(playerControllerRepositoryService.ActivePlayerController.Empire, Fortresses[i], Fortresses[i].Facilities[j]));
					}
				}
			}

			Fortresses[i].Refresh();
		}


		// Stockpile countdowns advance after this turn's unlocks and fortress refreshes.
		UpdateFacilitiesStockpiles();
	}

	/// <summary>
	/// Adds the empire's in-owned-region regen modifier to the fortress's garrison regen modifier;
	/// for example, 0.1 plus 0.25 gives 0.35.
	/// </summary>
	private float ComputeFortressRegenModifier(Fortress fortress)
	{
		float regenModifier = fortress.Empire.GetPropertyValue(SimulationProperties.InOwnedRegionUnitRegenModifier);
		float propertyValue = fortress.GetPropertyValue(SimulationProperties.InGarrisonRegenModifier);
		regenModifier += propertyValue;
		return regenModifier;
	}

	private IEnumerator GameClientState_Turn_Begin_UpdateFortressesState(string context, string name)
	{
		UpdateFortressesState();
		yield break;
	}

	/// <summary>
	/// At turn end every garrisoned unit regenerates using its fortress's modifier, then the
	/// fortress is refreshed and its garrison is cleaned up after encounters.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UnitHealthPerTurnGain(string context, string name)
	{
		DepartmentOfDefense defense = Empire.GetAgency<DepartmentOfDefense>();
		for (int i = 0; i < fortresses.Count; i++)
		{
			float regenModifier = ComputeFortressRegenModifier(fortresses[i]);

			foreach (Unit unit in fortresses[i].Units)
			{
				DepartmentOfDefense.RegenUnit(unit, regenModifier);
			}
			fortresses[i].Refresh();
			defense.CleanGarrisonAfterEncounter(fortresses[i]);
		}
		yield break;
	}
}
