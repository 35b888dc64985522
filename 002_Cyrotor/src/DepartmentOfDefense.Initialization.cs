using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The department of defense's armies and its services: the armies are kept sorted by GUID (the
/// other pieces look them up by binary search), each is a child of the empire's simulation object
/// and is registered in the game's entity repository. Units are built from their unit design.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// Carried by a unit built only for a while (a preview, a clone), never added to a garrison.
	/// </summary>
	public static readonly StaticString TagTemporary = new StaticString("Temporary");

	/// <summary>
	/// The class descriptor of the armies.
	/// </summary>
	public static readonly StaticString ClassArmy = new StaticString("ClassArmy");

	private static IGameEntityRepositoryService gameEntityRepositoryServiceStatic;

	private static IPathfindingService pathfindingServiceStatic;

	private static IWorldPositionningService worldPositionningServiceStatic;

	private readonly List<Army> armies = new List<Army>();

	public DepartmentOfDefense(global::Empire empire) : base(empire)
	{
	}

	public ReadOnlyCollection<Army> Armies
	{
		get
		{
			return this.armies.AsReadOnly();
		}
	}

	private IEventService EventService { get; set; }

	private IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

	private IGameService GameService { get; set; }

	private IPathfindingService PathfindingService { get; set; }

	private IWorldPositionningService WorldPositionningService { get; set; }

	/// <summary>
	/// Builds a unit of the design (a copy of the design's simulation descriptors on a new
	/// simulation object); null when there is no design.
	/// </summary>
	internal static Unit CreateUnitByDesign(GameEntityGUID guid, UnitDesign unitDesign)
	{
		if (unitDesign == null)
		{
			return null;
		}
		Unit unit = new Unit(guid, unitDesign);
		foreach (SimulationDescriptor descriptor in unitDesign.GetDescriptors())
		{
			if (descriptor != null)
			{
				unit.AddDescriptor(descriptor, true);
			}
		}
		unit.Refresh(true);
		unit.SetPropertyBaseValue(SimulationProperties.Health, unit.GetPropertyValue(SimulationProperties.MaximumHealth));
		return unit;
	}

	/// <summary>
	/// Builds a unit of the empire's design of that name (outdated ones included); null when the
	/// empire has none.
	/// </summary>
	internal Unit CreateUnitByDesignName(GameEntityGUID guid, StaticString unitDesignName)
	{
		UnitDesign unitDesign;
		if (!((IUnitDesignDatabase)this).TryGetValue(unitDesignName, out unitDesign, true))
		{
			Diagnostics.LogWarning("Unable to find the unit design '{0}'.", new object[]
			{
				unitDesignName
			});
			return null;
		}
		return DepartmentOfDefense.CreateUnitByDesign(guid, unitDesign);
	}

	/// <summary>
	/// Builds an empty army of the empire (not yet listed: AddArmy does that), of the armies' class
	/// descriptor ("ClassArmy", of the simulation descriptors' database).
	/// </summary>
	internal Army CreateArmy(GameEntityGUID armyGUID, bool isPrivateers)
	{
		Army army = new Army(armyGUID);
		IDatabase<SimulationDescriptor> simulationDescriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor classArmy;
		if (simulationDescriptors != null && simulationDescriptors.TryGetValue(DepartmentOfDefense.ClassArmy, out classArmy))
		{
			army.AddDescriptor(classArmy, false);
		}
		army.Empire = base.Empire as global::Empire;
		if (isPrivateers)
		{
			army.SetPrivaters(true);
		}
		return army;
	}

	/// <summary>
	/// Lists the army (sorted by GUID), makes it a child of the empire and registers it.
	/// </summary>
	internal void AddArmy(Army army)
	{
		if (army == null)
		{
			throw new ArgumentNullException("army");
		}
		int index = this.armies.FindIndex((Army match) => match.GUID.CompareTo(army.GUID) >= 0);
		if (index >= 0 && this.armies[index].GUID == army.GUID)
		{
			return;
		}
		if (index < 0)
		{
			this.armies.Add(army);
		}
		else
		{
			this.armies.Insert(index, army);
		}
		army.Empire = base.Empire as global::Empire;
		base.Empire.AddChild(army);
		if (this.GameEntityRepositoryService != null)
		{
			this.GameEntityRepositoryService.Register(army);
		}
		this.OnArmiesCollectionChange(CollectionChangeAction.Add, army);
		base.Empire.Refresh(false);
	}

	/// <summary>
	/// Reads back the armies that WriteXml wrote, with their units: listed and registered as AddArmy does.
	/// </summary>
	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Armies");
		for (int index = 0; index < count; index++)
		{
			Army army = this.CreateArmy((GameEntityGUID)reader.GetAttribute<ulong>("GUID"), false);
			reader.ReadElementSerializable<Army>(ref army);
			if (army != null)
			{
				this.AddArmy(army);
				foreach (Unit unit in army.Units)
				{
					this.GameEntityRepositoryService.Register(unit);
				}
			}
		}
		reader.ReadEndElement("Armies");
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Armies");
		writer.WriteAttributeString<int>("Count", this.armies.Count);
		for (int index = 0; index < this.armies.Count; index++)
		{
			Cyrotor.Xml.Serialization.IXmlSerializable army = this.armies[index];
			writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref army);
		}
		writer.WriteEndElement();
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.GameService = Services.GetService<IGameService>();
		if (this.GameService != null && this.GameService.Game != null)
		{
			this.GameEntityRepositoryService = this.GameService.Game.Services.GetService<IGameEntityRepositoryService>();
			this.PathfindingService = this.GameService.Game.Services.GetService<IPathfindingService>();
			this.WorldPositionningService = this.GameService.Game.Services.GetService<IWorldPositionningService>();
			this.visibilityService = this.GameService.Game.Services.GetService<IVisibilityService>();
			DepartmentOfDefense.gameEntityRepositoryServiceStatic = this.GameEntityRepositoryService;
			DepartmentOfDefense.pathfindingServiceStatic = this.PathfindingService;
			DepartmentOfDefense.worldPositionningServiceStatic = this.WorldPositionningService;
		}
		this.EventService = Services.GetService<IEventService>();
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "RefillMovementAndActionPoints", this.GameClientState_Turn_Begin_RefillMovementAndActionPoints);
		base.Empire.RegisterPass("GameClientState_Turn_End", "UnitHealthPerTurnGain", this.GameClientState_Turn_End_UnitHealthPerTurnGain);
	}

	/// <summary>
	/// Once the game is there, the empire may use the unit bodies and designs of the databases whose
	/// prerequisites it meets.
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		this.UnlockUnitDesign();
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.armies.Clear();
		if (this.temporaryGarrison != null)
		{
			base.Empire.RemoveChild(this.temporaryGarrison);
			this.temporaryGarrison.Dispose();
			this.temporaryGarrison = null;
		}
		this.EventService = null;
		this.GameEntityRepositoryService = null;
		this.PathfindingService = null;
		this.WorldPositionningService = null;
		this.GameService = null;
	}
}
