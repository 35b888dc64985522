/*
 * Keeps the roads of the world in a list of index slots and builds them on demand. Connect walks
 * every city of every empire. For each one it either reuses a road already linking the two regions
 * with the same capacity, or asks the pathfinding service for a path and registers a new road in
 * the first empty slot. Disconnect undoes this through the indexes that the cities' cadastral maps
 * hold. Register and Unregister raise the road events, and loading from XML registers each saved
 * road again under its own index. BindServices must run first, since Connect uses the pathfinding
 * service it binds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The cadaster of the world (ICadasterService): the roads between the cities, each kept under
/// its index (the cities' cadastral maps list the indexes of their roads). A city connected for a
/// movement capacity (by its roads, its docks, ...) gets a road of that capacity to every other
/// city connected for it, along the path between the two cities; disconnecting it takes its roads
/// of that capacity away from both ends.
/// </summary>
public class CadasterManager : GameAncillary, ICadasterService, IXmlSerializable
{
	/// <summary>
	/// Roads follow the terrain alone: armies, fog of war, other empires' districts and diplomacy
	/// do not bend the path.
	/// </summary>
	private const PathfindingFlags RoadPathfindingFlags = PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy;

	/// <summary>
	/// Slot i holds the road of index i, or null once it is unregistered; slots are never removed
	/// during play, so the indexes held in the cadastral maps keep pointing at the same slots.
	/// </summary>
	private readonly List<Road> roads = new List<Road>();

	private IPathfindingService pathfindingService;

	public event EventHandler<RoadEventArgs> RoadRegistered;

	public event EventHandler<RoadEventArgs> RoadUnregistered;

	public event EventHandler<RoadEventArgs> RoadModified;

	/// <summary>
	/// The number of road slots; an unregistered road leaves its slot empty.
	/// </summary>
	public int Count
	{
		get
		{
			return this.roads.Count;
		}
	}

	public Road this[ushort index]
	{
		get
		{
			return this.GetRoadByIndex(index);
		}
	}

	public ushort[] Connect(City city, PathfindingMovementCapacity movementCapacity, bool proxied)
	{
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}
		List<ushort> indexes = new List<ushort>();
		foreach (City other in this.GetCities())
		{
			// A road links only cities of two different regions, both having a region, and only
			// when the other city is connected for at least one bit of the capacity (a bitwise
			// AND).
			if (other == city || other.Region == null || city.Region == null || other.Region == city.Region || (other.CadastralMap.ConnectedMovementCapacity & movementCapacity) == PathfindingMovementCapacity.None)
			{
				continue;
			}
			// One road serves both directions: a road from the other region to this one, with
			// exactly the same capacity, is reused rather than a second one being built.
			int index = this.roads.FindIndex((Road road) => road != null && road.PathfindingMovementCapacity == movementCapacity && ((road.FromRegion == city.Region.Index && road.ToRegion == other.Region.Index) || (road.FromRegion == other.Region.Index && road.ToRegion == city.Region.Index)));
			if (index < 0)
			{
				// The path is searched for the capacity only, with a context tied to no entity
				// (GUID zero).
				PathfindingContext pathfindingContext = new PathfindingContext(GameEntityGUID.Zero, null, movementCapacity);
				pathfindingContext.RefreshProperties(1f, 1f, false, false, 1f, 1f);
				PathfindingResult path = this.pathfindingService.FindPath(pathfindingContext, city.WorldPosition, other.WorldPosition, PathfindingManager.RequestMode.Default, null, CadasterManager.RoadPathfindingFlags, null);
				// A city the path cannot reach gets no road and no index in the result.
				if (path == null)
				{
					continue;
				}
				// The first empty slot is reused, else the road goes at the end; for example slots
				// [r0, null, r2] give index 1, and [r0, r1] give index 2.
				index = this.roads.IndexOf(null);
				if (index < 0)
				{
					index = this.roads.Count;
				}
				this.Register((ushort)index, new Road
				{
					FromRegion = (short)city.Region.Index,
					ToRegion = (short)other.Region.Index,
					PathfindingMovementCapacity = movementCapacity,
					WorldPositions = path.GetCompletePath().ToArray()
				});
				// The map's list is created along with its first road.
				if (other.CadastralMap.Roads == null)
				{
					other.CadastralMap.Roads = new List<ushort>();
				}
				// Only the other city's map gets the index here; the connected city's roads go
				// back to the caller as the returned indexes.
				other.CadastralMap.Roads.Add((ushort)index);
				other.NotifyCityCadastralChange();
			}
			// Both reused and new roads are returned, one index per reachable other city.
			indexes.Add((ushort)index);
		}
		return indexes.ToArray();
	}

	/// <summary>
	/// The city's roads of the capacity leave the cadaster and the cadastral maps of both their
	/// ends (the city's own map is left alone when the city is about to be destroyed).
	/// </summary>
	public void Disconnect(City city, PathfindingMovementCapacity movementCapacity, bool cityAboutToBeDestroyed)
	{
		if (city == null || city.CadastralMap.Roads == null)
		{
			return;
		}
		// Iterates over a copy, since the loop removes indexes from this same list.
		foreach (ushort index in city.CadastralMap.Roads.ToArray())
		{
			Road road = this.GetRoadByIndex(index);
			// An index with no road behind it is not skipped: its slot is already empty, but it is
			// still taken out of every map.
			if (road != null && road.PathfindingMovementCapacity != movementCapacity)
			{
				continue;
			}
			this.Unregister(index);
			// Every city is scanned, as a road records regions and not cities; only the cities
			// whose map held the index are notified.
			foreach (City other in this.GetCities())
			{
				if (other != city && other.CadastralMap.Roads != null && other.CadastralMap.Roads.Remove(index))
				{
					other.NotifyCityCadastralChange();
				}
			}
			// When the city is about to be destroyed, its own map and its notification are left
			// alone.
			if (!cityAboutToBeDestroyed)
			{
				city.CadastralMap.Roads.Remove(index);
			}
		}
		if (!cityAboutToBeDestroyed)
		{
			city.NotifyCityCadastralChange();
		}
	}

	public Road GetRoadByIndex(ushort index)
	{
		// An index past the end gives null, the same as an empty slot, rather than throwing.
		return (index < this.roads.Count) ? this.roads[index] : null;
	}

	public void Register(ushort index, Road road)
	{
		if (road == null)
		{
			throw new ArgumentNullException("road");
		}
		// The list grows with empty slots up to the index: registering index 5 into 3 slots adds
		// slots 3, 4 and 5.
		while (this.roads.Count <= index)
		{
			this.roads.Add(null);
		}
		Road previous = this.roads[index];
		this.roads[index] = road;
		// Filling an empty slot counts as a registration; replacing a road counts as a
		// modification.
		EventHandler<RoadEventArgs> eventHandler = (previous == null) ? this.RoadRegistered : this.RoadModified;
		if (eventHandler != null)
		{
			eventHandler(this, new RoadEventArgs(index, road));
		}
	}

	/// <summary>
	/// Tells the listeners of every road again, as the cities' maps hold them.
	/// </summary>
	public void RefreshCadasterMap()
	{
		// Empty slots are skipped, and each road keeps its slot index in the event.
		for (int index = 0; index < this.roads.Count; index++)
		{
			if (this.roads[index] != null && this.RoadModified != null)
			{
				this.RoadModified(this, new RoadEventArgs((ushort)index, this.roads[index]));
			}
		}
	}

	public void Unregister(ushort index)
	{
		Road road = this.GetRoadByIndex(index);
		if (road == null)
		{
			return;
		}
		// The slot is emptied, not removed, so later indexes do not shift and Count stays the
		// same.
		this.roads[index] = null;
		if (this.RoadUnregistered != null)
		{
			this.RoadUnregistered(this, new RoadEventArgs(index, road));
		}
	}

	public void DumpAsText(StringBuilder content, string indent = "")
	{
		for (int index = 0; index < this.roads.Count; index++)
		{
			Road road = this.roads[index];
			if (road != null)
			{
				// One line per road: the indent, the index, the two regions, the capacity, then
				// its tiles separated by spaces.
				content.AppendFormat("{0}#{1} {2} -> {3} ({4}): {5}\r\n", indent, index, road.FromRegion, road.ToRegion, road.PathfindingMovementCapacity, string.Join(" ", road.WorldPositions.Select((WorldPosition position) => position.ToString()).ToArray()));
			}
		}
	}

	public byte[] DumpAsBytes()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				// Each road takes 16 bytes: its index, capacity and tile count as 4-byte ints and
				// its two regions as 2-byte shorts; the tiles themselves are not written.
				for (int index = 0; index < this.roads.Count; index++)
				{
					Road road = this.roads[index];
					if (road == null)
					{
						continue;
					}
					writer.Write(index);
					writer.Write(road.FromRegion);
					writer.Write(road.ToRegion);
					writer.Write((int)road.PathfindingMovementCapacity);
					writer.Write(road.WorldPositions.Length);
				}
			}
			// MemoryStream.ToArray still works after the writer has closed the stream, and
			// disposing the writer has flushed its bytes.
			return stream.ToArray();
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		// The base bindings run first, and the cadaster offers itself as ICadasterService only
		// after it has its pathfinding service.
		yield return base.BindServices(serviceContainer);
		yield return base.BindService<IPathfindingService>(serviceContainer, delegate(IPathfindingService service)
		{
			this.pathfindingService = service;
		});
		serviceContainer.AddService<ICadasterService>(this);
	}

	/// <summary>
	/// Mirrors WriteXml: each road under its index, with its tiles.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		// Loading replaces all roads, and each Register below raises RoadRegistered since every
		// slot starts empty.
		this.roads.Clear();
		reader.ReadStartElement();
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Roads");
		for (int index = 0; index < count; index++)
		{
			// The attributes are read while the reader still stands on the Road element, before
			// ReadStartElement moves past it.
			ushort roadIndex = reader.GetAttribute<ushort>("Index");
			Road road = new Road
			{
				FromRegion = reader.GetAttribute<short>("FromRegion"),
				ToRegion = reader.GetAttribute<short>("ToRegion"),
				PathfindingMovementCapacity = (PathfindingMovementCapacity)reader.GetAttribute<int>("PathfindingMovementCapacity")
			};
			// Tiles are "a,b" pairs separated by spaces, the first number written from Row; "3,4
			// 3,5" gives two tiles, and a missing attribute gives none.
			string[] tiles = (reader.GetAttribute("WorldPositions") ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			road.WorldPositions = tiles.Select((string tile) => new WorldPosition(short.Parse(tile.Split(',')[0]), short.Parse(tile.Split(',')[1]))).ToArray();
			this.Register(roadIndex, road);
			reader.ReadStartElement("Road");
			reader.ReadEndElement("Road");
		}
		reader.ReadEndElement("Roads");
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
		writer.WriteStartElement("Roads");
		// Count covers only the filled slots, matching the number of Road elements the loop
		// writes; gaps between slots survive through the Index attribute.
		writer.WriteAttributeString<int>("Count", this.roads.Count((Road road) => road != null));
		for (int index = 0; index < this.roads.Count; index++)
		{
			Road road = this.roads[index];
			if (road == null)
			{
				continue;
			}
			writer.WriteStartElement("Road");
			writer.WriteAttributeString<ushort>("Index", (ushort)index);
			writer.WriteAttributeString<short>("FromRegion", road.FromRegion);
			writer.WriteAttributeString<short>("ToRegion", road.ToRegion);
			writer.WriteAttributeString<int>("PathfindingMovementCapacity", (int)road.PathfindingMovementCapacity);
			writer.WriteAttributeString("WorldPositions", string.Join(" ", road.WorldPositions.Select((WorldPosition position) => position.Row + "," + position.Column).ToArray()));
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	protected override void Releasing()
	{
		base.Releasing();
		// Roads are dropped here without RoadUnregistered events.
		this.roads.Clear();
		this.pathfindingService = null;
	}

	private IEnumerable<City> GetCities()
	{
		// Cities come empire by empire in index order; an empire without a DepartmentOfTheInterior
		// adds none.
		for (int empireIndex = 0; empireIndex < base.Game.Empires.Length; empireIndex++)
		{
			DepartmentOfTheInterior departmentOfTheInterior = base.Game.Empires[empireIndex].GetAgency<DepartmentOfTheInterior>();
			if (departmentOfTheInterior == null)
			{
				continue;
			}
			foreach (City city in departmentOfTheInterior.Cities)
			{
				yield return city;
			}
		}
	}
}
