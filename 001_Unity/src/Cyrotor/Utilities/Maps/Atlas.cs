namespace Cyrotor.Utilities.Maps
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Cyrotor.IO;

	/// <summary>
	/// The maps and tables of a world, by ID. Each ID is registered with the type of its map; a
	/// map is written to (and read from) the archive entry named after its ID.
	/// </summary>
	public class Atlas
	{
		private readonly Dictionary<StaticString, Type> mapTypes = new Dictionary<StaticString, Type>();

		private readonly Dictionary<StaticString, IMap> maps = new Dictionary<StaticString, IMap>();

		public IEnumerable<IMap> Maps
		{
			get
			{
				return this.maps.Values;
			}
		}

		public void RegisterMapType<T>(StaticString mapID) where T : IMap
		{
			if (StaticString.IsNullOrEmpty(mapID))
			{
				throw new ArgumentNullException("mapID");
			}

			this.mapTypes[mapID] = typeof(T);
		}

		public bool IsMapIDRegistered(StaticString mapID)
		{
			return !StaticString.IsNullOrEmpty(mapID) && this.mapTypes.ContainsKey(mapID);
		}

		/// <summary>
		/// The map of this ID, or null if none has been added or read.
		/// </summary>
		public IMap GetMap(StaticString mapID)
		{
			IMap map;
			if (StaticString.IsNullOrEmpty(mapID) || !this.maps.TryGetValue(mapID, out map))
			{
				return null;
			}

			return map;
		}

		/// <summary>
		/// Adds a map under its ID, which must be registered with the map's type; replaces the
		/// map already there.
		/// </summary>
		public void AddMap(IMap map)
		{
			if (map == null)
			{
				throw new ArgumentNullException("map");
			}

			Type type;
			if (!this.mapTypes.TryGetValue(map.ID, out type))
			{
				throw new ArgumentException(string.Format("The map ID '{0}' is not registered.", map.ID), "map");
			}

			if (!type.IsInstanceOfType(map))
			{
				throw new ArgumentException(string.Format("The map '{0}' is a {1}, and its ID is registered for {2}.", map.ID, map.GetType(), type), "map");
			}

			this.maps[map.ID] = map;
		}

		public bool RemoveMap(StaticString mapID)
		{
			return this.maps.Remove(mapID);
		}

		/// <summary>
		/// Writes the map of this ID to the archive entry of the same name.
		/// </summary>
		public void Serialize(Archive archive, StaticString mapID)
		{
			IMap map = this.GetMap(mapID);
			if (map == null)
			{
				Diagnostics.LogError("Cannot save the map '{0}': the atlas holds none.", mapID);
				return;
			}

			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
				{
					map.Serialize(writer);
				}

				archive.Add(mapID, stream);
			}
		}

		/// <summary>
		/// Reads the map of this ID from the archive entry of the same name, as the type it is
		/// registered with, and adds it. False if the archive has no such entry.
		/// </summary>
		public bool Deserialize(Archive archive, StaticString mapID)
		{
			Type type;
			if (!this.mapTypes.TryGetValue(mapID, out type))
			{
				throw new ArgumentException(string.Format("The map ID '{0}' is not registered.", mapID), "mapID");
			}

			MemoryStream stream;
			if (!archive.TryGet(mapID, out stream))
			{
				return false;
			}

			using (stream)
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					IMap map = (IMap)Activator.CreateInstance(type, true);
					map.ID = mapID;
					map.Deserialize(reader);
					this.maps[mapID] = map;
				}
			}

			return true;
		}

		/// <summary>
		/// Reads every registered map that the archive holds.
		/// </summary>
		public void Deserialize(Archive archive)
		{
			foreach (StaticString mapID in new List<StaticString>(this.mapTypes.Keys))
			{
				this.Deserialize(archive, mapID);
			}
		}
	}
}
