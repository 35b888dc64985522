using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// One tile of a city (its center, an exploitation, an extension, an improvement or a camp): a
/// simulation object on a world position, with a type and a level.
/// </summary>
public class District : SimulationObjectWrapper, IGameEntity, IWorldPositionable, IXmlSerializable
{
	private GameEntityGUID guid;

	public District(GameEntityGUID guid) : base(new StaticString("District#" + guid))
	{
		this.guid = guid;
		this.WorldPosition = WorldPosition.Invalid;
	}

	protected District()
	{
		this.WorldPosition = WorldPosition.Invalid;
	}

	/// <summary>
	/// Raised when SetLevel changes the level.
	/// </summary>
	public event EventHandler LevelChange;

	public GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	/// <summary>
	/// The city the district belongs to (also set on a camp's districts).
	/// </summary>
	public City City { get; set; }

	public Empire Empire
	{
		get
		{
			if (this.City == null)
			{
				return null;
			}
			return this.City.Empire;
		}
	}

	public DistrictType Type { get; set; }

	public WorldPosition WorldPosition { get; set; }

	public int Level
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.Level);
		}
	}

	/// <summary>
	/// A city tile is a built tile of the city (its center, an extension, an improvement or a camp);
	/// exploitations are the surrounding tiles it works.
	/// </summary>
	public static bool IsACityTile(District district)
	{
		return district != null && District.IsACityTile(district.Type);
	}

	/// <summary>
	/// Every district type but the exploitations covers a tile of the city itself.
	/// </summary>
	public static bool IsACityTile(DistrictType districtType)
	{
		return districtType != DistrictType.Exploitation;
	}

	/// <summary>
	/// Sets the district's level; LevelChange is raised when the level changes and silent is false.
	/// </summary>
	public void SetLevel(int level, bool silent)
	{
		int lastLevel = (int)this.GetPropertyBaseValue(SimulationProperties.Level);
		base.SetPropertyBaseValue(SimulationProperties.Level, level);
		if (lastLevel != level && !silent && this.LevelChange != null)
		{
			this.LevelChange(this, EventArgs.Empty);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		this.guid = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
		this.Type = (DistrictType)reader.GetAttribute<int>("Type");
		base.ReadXml(reader);
		this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GUID", (ulong)this.GUID);
		writer.WriteAttributeString<int>("Type", (int)this.Type);
		base.WriteXml(writer);
		IXmlSerializable worldPosition = this.WorldPosition;
		writer.WriteElementSerializable<IXmlSerializable>(ref worldPosition);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		this.City = null;
	}
}
