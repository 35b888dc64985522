using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Holds the terraformation devices the empires placed on the map, keyed by GUID
/// (ITerraformDeviceRepositoryService), and answers where a device may stand (ITerraformDeviceService).
/// A device takes its charges, range and dismantle defense from its definition (on the
/// properties of the ClassTerraformDevice descriptor) and gains its charges each turn; when it has
/// enough, the server asks for its terraformation (OrderRunTerraformationForDevice), which turns
/// the tiles in its range into the terrain the TerraformState map gives them and spends the
/// device. An army that dismantles a device takes its charges away; when none are left, the
/// server asks for its end (OrderDismantleDeviceSucceed).
/// </summary>
public class TerraformDeviceManager : GameAncillary, ITerraformDeviceService, ITerraformDeviceRepositoryService, IXmlSerializable
{
	public static readonly StaticString ClassTerraformDevice = new StaticString("ClassTerraformDevice");

	private readonly Dictionary<ulong, TerraformDevice> devices = new Dictionary<ulong, TerraformDevice>();

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IVisibilityService visibilityService;

	private IWorldPositionningService worldPositionningService;

	private IWorldPositionSimulationEvaluatorService worldPositionSimulationEvaluatorService;

	private EventHandler<TerraformDeviceRepositoryChangeEventArgs> terraformDeviceRepositoryChange;

	public event EventHandler<TerraformDeviceRepositoryChangeEventArgs> TerraformDeviceRepositoryChange
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.terraformDeviceRepositoryChange += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.terraformDeviceRepositoryChange -= value;
		}
	}

	public int Count
	{
		get
		{
			return this.devices.Count;
		}
	}

	/// <summary>
	/// The device of the GUID; null when there is none (an army asks whether its target still
	/// stands).
	/// </summary>
	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			TerraformDevice device;
			return this.devices.TryGetValue(guid, out device) ? device : null;
		}
	}

	private int TurnWhenLastBegun { get; set; }

	public IEnumerable<TerraformDevice> AsEnumerable(int empireIndex)
	{
		return this.devices.Values.Where((TerraformDevice device) => device.EmpireIndex == empireIndex);
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.devices.ContainsKey(guid);
	}

	public bool TryGetValue(GameEntityGUID guid, out TerraformDevice gameEntity)
	{
		return this.devices.TryGetValue(guid, out gameEntity);
	}

	public IEnumerator<TerraformDevice> GetEnumerator()
	{
		return this.devices.Values.GetEnumerator();
	}

	IEnumerator<KeyValuePair<ulong, TerraformDevice>> IEnumerable<KeyValuePair<ulong, TerraformDevice>>.GetEnumerator()
	{
		return this.devices.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.devices.Values.GetEnumerator();
	}

	public void Register(TerraformDevice device)
	{
		if (device == null)
		{
			throw new ArgumentNullException("device");
		}
		this.devices.Add(device.GUID, device);
		this.OnTerraformDeviceRepositoryChange(TerraformDeviceRepositoryChangeAction.Add, device.GUID);
		this.gameEntityRepositoryService.Register(device);
	}

	public void Unregister(TerraformDevice device)
	{
		if (device == null)
		{
			throw new ArgumentNullException("device");
		}
		this.Unregister(device.GUID);
	}

	public void Unregister(IGameEntity gameEntity)
	{
		if (gameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}
		this.Unregister(gameEntity.GUID);
	}

	public void Unregister(GameEntityGUID guid)
	{
		if (this.devices.Remove(guid))
		{
			this.OnTerraformDeviceRepositoryChange(TerraformDeviceRepositoryChangeAction.Remove, guid);
		}
		this.gameEntityRepositoryService.Unregister(guid);
	}

	/// <summary>
	/// Places a device of the definition for the empire: it starts with no charge and charges from
	/// the next turn on.
	/// </summary>
	public TerraformDevice AddDevice(GameEntityGUID guid, TerraformDeviceDefinition terraformDeviceDefinition, WorldPosition position, Empire empire)
	{
		TerraformDevice device = this.CreateDevice(empire.Index, guid, position, terraformDeviceDefinition);
		device.Charges = 0f;
		device.LastTurnCharged = base.Game.Turn;
		this.Register(device);
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventEmpireTerraformDevicePlaced(empire, position));
		}
		this.worldPositionSimulationEvaluatorService.SetSomethingChangedOnRegion(this.worldPositionningService.GetRegionIndex(position));
		return device;
	}

	/// <summary>
	/// An army out of battle dismantles a device of another empire on its tile or next to it, that
	/// no other army dismantles.
	/// </summary>
	public bool CanExecuteDeviceDismantling(Army army, TerraformDevice device)
	{
		if (army == null || device == null || army.Empire == null || army.IsInEncounter || army.Empire.Index == device.EmpireIndex)
		{
			return false;
		}
		if (device.DismantlingArmyGUID.IsValid && device.DismantlingArmyGUID != army.GUID)
		{
			return false;
		}
		return this.worldPositionningService.GetDistance(army.WorldPosition, device.WorldPosition) <= 1;
	}

	/// <summary>
	/// The device leaves the map; the army that dismantled it stops.
	/// </summary>
	public void DestroyDevice(TerraformDevice device)
	{
		if (device == null)
		{
			return;
		}
		Army army = device.DismantlingArmy;
		if (army != null && army.Empire != null)
		{
			army.Empire.GetAgency<DepartmentOfDefense>().StopDismantelingDevice(army, device);
		}
		this.Unregister(device);
		this.worldPositionSimulationEvaluatorService.SetSomethingChangedOnRegion(this.worldPositionningService.GetRegionIndex(device.WorldPosition));
		device.Dispose();
	}

	/// <summary>
	/// The army dismantled the device: its empire and the device's are told, and the device leaves
	/// the map.
	/// </summary>
	public void DestroyDevice(TerraformDevice device, Army army)
	{
		if (device == null)
		{
			return;
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null && army != null)
		{
			eventService.Notify(new EventDismantleDeviceSucceed(army.Empire, army, device.WorldPosition));
			if (device.Empire != null)
			{
				eventService.Notify(new EventDismantleDeviceSuffered(device.Empire, army, device.WorldPosition));
			}
		}
		this.DestroyDevice(device);
	}

	public void DestroyDevice(WorldPosition position, Army army)
	{
		this.DestroyDevice(this.GetDeviceAtPosition(position), army);
	}

	public TerraformDevice GetDeviceAtPosition(WorldPosition position)
	{
		return this.devices.Values.FirstOrDefault((TerraformDevice device) => device.WorldPosition == position);
	}

	public ICollection<WorldPosition> GetDevicesPositions()
	{
		return this.devices.Values.Select((TerraformDevice device) => device.WorldPosition).ToList();
	}

	/// <summary>
	/// The range of the definition's terraformation; 0 for an unknown definition.
	/// </summary>
	public int GetRangeForDeviceDefinition(StaticString deviceDefinitionName)
	{
		IDatabase<TerraformDeviceDefinition> database = Databases.GetDatabase<TerraformDeviceDefinition>(false);
		TerraformDeviceDefinition definition;
		return (database != null && database.TryGetValue(deviceDefinitionName, out definition)) ? definition.TerraformRange : 0;
	}

	public bool HasDeviceInPosition(WorldPosition position)
	{
		return this.GetDeviceAtPosition(position) != null;
	}

	/// <summary>
	/// A device stands on a tile the empire sees, where a district could be built, with neither
	/// device nor pillar on it or next to it, and no city tile.
	/// </summary>
	public bool IsPositionValidForDevice(Cyrotor.Unity.Game.Empire empire, WorldPosition position)
	{
		if (!position.IsValid || this.worldPositionningService == null)
		{
			return false;
		}
		if (!this.visibilityService.IsWorldPositionVisibleFor(position, empire as Empire))
		{
			return false;
		}
		if (!this.worldPositionningService.IsConstructible(position, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0) || this.IsPositionNextToDevice(position))
		{
			return false;
		}
		IPillarService pillarService = base.Game.Services.GetService<IPillarService>();
		if (pillarService != null && pillarService.IsPositionOccupiedByAPillar(position))
		{
			return false;
		}
		District district = this.worldPositionningService.GetDistrict(position);
		return district == null || !District.IsACityTile(district);
	}

	/// <summary>
	/// Whether a device stands on the tile or next to it.
	/// </summary>
	public bool IsPositionNextToDevice(WorldPosition position)
	{
		return this.devices.Values.Any((TerraformDevice device) => this.worldPositionningService.GetDistance(device.WorldPosition, position) <= 1);
	}

	/// <summary>
	/// Called by the server as a turn begins: each device charges (or loses the charges its
	/// dismantling army takes); a device left with no charge is dismantled, one with enough charges
	/// runs its terraformation.
	/// </summary>
	public void OnBeginTurn()
	{
		if (base.Game.Turn <= this.TurnWhenLastBegun)
		{
			return;
		}
		this.TurnWhenLastBegun = base.Game.Turn;
		foreach (TerraformDevice device in this.devices.Values.ToArray())
		{
			device.OnBeginTurn();
			Army army = device.DismantlingArmy;
			if (army != null && device.Charges <= 0f)
			{
				army.Empire.PlayerControllers.Server.PostOrder(new OrderDismantleDeviceSucceed(army.Empire.Index, army.GUID, device.GUID));
			}
			else if (device.IsReadyToTerraform && device.Empire != null)
			{
				device.Empire.PlayerControllers.Server.PostOrder(new OrderRunTerraformationForDevice(device.GUID));
			}
		}
	}

	/// <summary>
	/// The tiles in the device's range that can be terraformed take the terrain the TerraformState
	/// map gives them (and can be terraformed no more); the districts on them take the new
	/// terrain's descriptors. The device is spent.
	/// </summary>
	public WorldPosition[] RunTerraformation(TerraformDevice device)
	{
		World world = base.Game.World;
		GridMap<byte> terrainMap = world.TerrainMap;
		GridMap<byte> terraformMap = world.Atlas.GetMap(WorldAtlas.Maps.TerraformState) as GridMap<byte>;
		List<WorldPosition> terraformed = new List<WorldPosition>();
		List<short> regions = new List<short>();
		foreach (WorldPosition position in device.GetTilesInRange())
		{
			TerrainTypeMapping terrainTypeMapping;
			if (!position.IsValid || !world.TryGetTerraformMapping(position, out terrainTypeMapping))
			{
				continue;
			}
			StaticString oldTerrainTypeName = this.worldPositionningService.GetTerrainTypeMappingName(terrainMap.GetValue(position));
			terrainMap.SetValue(position, terraformMap.GetValue(position));
			terraformMap.SetValue(position, 0);
			terraformed.Add(position);
			District district = this.worldPositionningService.GetDistrict(position);
			if (district != null)
			{
				DepartmentOfTheInterior.RemoveTerrainTypeDescriptor(district.SimulationObject, oldTerrainTypeName);
				DepartmentOfTheInterior.ApplyTerrainTypeDescriptor(district.SimulationObject, terrainTypeMapping.Name);
				district.Refresh(false);
			}
			short regionIndex = this.worldPositionningService.GetRegionIndex(position);
			if (!regions.Contains(regionIndex))
			{
				regions.Add(regionIndex);
			}
		}
		device.OnActivation();
		for (int index = 0; index < regions.Count; index++)
		{
			this.worldPositionSimulationEvaluatorService.SetSomethingChangedOnRegion(regions[index]);
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null && device.Empire != null)
		{
			eventService.Notify(new EventEmpireWorldTerraformed(device.Empire, terraformed.ToArray()));
		}
		this.DestroyDevice(device);
		return terraformed.ToArray();
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		yield return base.BindService<IGameEntityRepositoryService>(serviceContainer, delegate(IGameEntityRepositoryService service)
		{
			this.gameEntityRepositoryService = service;
		});
		yield return base.BindService<IVisibilityService>(serviceContainer, delegate(IVisibilityService service)
		{
			this.visibilityService = service;
		});
		yield return base.BindService<IWorldPositionningService>(serviceContainer, delegate(IWorldPositionningService service)
		{
			this.worldPositionningService = service;
		});
		yield return base.BindService<IWorldPositionSimulationEvaluatorService>(serviceContainer, delegate(IWorldPositionSimulationEvaluatorService service)
		{
			this.worldPositionSimulationEvaluatorService = service;
		});
		serviceContainer.AddService<ITerraformDeviceService>(this);
		serviceContainer.AddService<ITerraformDeviceRepositoryService>(this);
	}

	/// <summary>
	/// Mirrors WriteXml; a device whose definition is no longer known is skipped.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		IDatabase<TerraformDeviceDefinition> database = Databases.GetDatabase<TerraformDeviceDefinition>(false);
		this.TurnWhenLastBegun = reader.GetAttribute<int>("TurnWhenLastBegun");
		reader.ReadStartElement();
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("TerraformDevices");
		for (int index = 0; index < count; index++)
		{
			TerraformDeviceDefinition definition;
			if (database != null && database.TryGetValue(reader.GetAttribute("TerraformDeviceDefinitionName"), out definition))
			{
				WorldPosition position = new WorldPosition(reader.GetAttribute<short>("Row"), reader.GetAttribute<short>("Column"));
				TerraformDevice device = this.CreateDevice(reader.GetAttribute<int>("EmpireIndex"), (GameEntityGUID)reader.GetAttribute<ulong>("GUID"), position, definition);
				device.Charges = reader.GetAttribute<float>("Charges");
				device.LastTurnCharged = reader.GetAttribute<int>("LastTurnCharged");
				device.LastTurnDismantled = reader.GetAttribute<int>("LastTurnDismantled");
				device.DismantlingArmyGUID = (GameEntityGUID)reader.GetAttribute<ulong>("DismantlingArmyGUID");
				this.Register(device);
			}
			reader.ReadStartElement("TerraformDevice");
			reader.ReadEndElement("TerraformDevice");
		}
		reader.ReadEndElement("TerraformDevices");
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
		writer.WriteAttributeString<int>("TurnWhenLastBegun", this.TurnWhenLastBegun);
		writer.WriteStartElement("TerraformDevices");
		writer.WriteAttributeString<int>("Count", this.devices.Count);
		foreach (TerraformDevice device in this.devices.Values)
		{
			writer.WriteStartElement("TerraformDevice");
			writer.WriteAttributeString<int>("EmpireIndex", device.EmpireIndex);
			writer.WriteAttributeString<ulong>("GUID", device.GUID);
			writer.WriteAttributeString<short>("Row", device.WorldPosition.Row);
			writer.WriteAttributeString<short>("Column", device.WorldPosition.Column);
			writer.WriteAttributeString("TerraformDeviceDefinitionName", device.TerraformDeviceDefinition.Name);
			writer.WriteAttributeString<float>("Charges", device.Charges);
			writer.WriteAttributeString<int>("LastTurnCharged", device.LastTurnCharged);
			writer.WriteAttributeString<int>("LastTurnDismantled", device.LastTurnDismantled);
			writer.WriteAttributeString<ulong>("DismantlingArmyGUID", device.DismantlingArmyGUID);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.devices.Clear();
		this.gameEntityRepositoryService = null;
		this.visibilityService = null;
		this.worldPositionningService = null;
		this.worldPositionSimulationEvaluatorService = null;
	}

	/// <summary>
	/// A device with the properties of its class, set to the definition's values.
	/// </summary>
	private TerraformDevice CreateDevice(int empireIndex, GameEntityGUID guid, WorldPosition position, TerraformDeviceDefinition definition)
	{
		TerraformDevice device = new TerraformDevice(empireIndex, guid, position, definition);
		SimulationDescriptor classDescriptor;
		if (Databases.GetDatabase<SimulationDescriptor>(false).TryGetValue(TerraformDeviceManager.ClassTerraformDevice, out classDescriptor))
		{
			device.AddDescriptor(classDescriptor, false);
		}
		else
		{
			Diagnostics.LogError("Unable to retrieve the '{0}' simulation descriptor from the database.", TerraformDeviceManager.ClassTerraformDevice);
		}
		device.SetPropertyBaseValue(SimulationProperties.DeviceChargesPerTurn, definition.ChargesPerTurn);
		device.SetPropertyBaseValue(SimulationProperties.DeviceChargesToActivate, definition.ChargesToActivate);
		device.SetPropertyBaseValue(SimulationProperties.DeviceDismantleDefense, definition.DismantleDefense);
		device.SetPropertyBaseValue(SimulationProperties.DeviceRange, definition.TerraformRange);
		device.Refresh(true);
		return device;
	}

	private void OnTerraformDeviceRepositoryChange(TerraformDeviceRepositoryChangeAction action, ulong guid)
	{
		if (this.terraformDeviceRepositoryChange != null)
		{
			this.terraformDeviceRepositoryChange(this, new TerraformDeviceRepositoryChangeEventArgs(action, guid));
		}
	}
}
