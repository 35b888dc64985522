using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A village of a minor faction: the garrison of one of its region's points of interest. A major
/// empire may pacify it (by bribe, parley or quest), convert it or make it dissent; its garrison
/// grows by one unit at regular turns until it is full.
/// </summary>
public class Village : MinorEmpireGarrison, IGarrison, IGarrisonWithPosition, IGameEntity, IGameEntityWithWorldPosition, IWorldPositionable, IXmlSerializable
{
	public static readonly StaticString ConvertedVillage = new StaticString("ConvertedVillage");

	public static readonly StaticString DissentedVillage = new StaticString("DissentedVillage");

	public static readonly StaticString PacifiedVillage = new StaticString("PacifiedVillage");

	public static readonly StaticString TagConversionTrait = new StaticString("FactionTraitConversion");

	/// <summary>
	/// Turns between two units spawned in the village's garrison, when the registry names none.
	/// </summary>
	public const int DefaultUnitSpawnPeriod = 10;

	public Village(GameEntityGUID guid) : base("Village#" + guid.ToString(), guid)
	{
	}

	/// <summary>
	/// The major empire that converted the village, null when none.
	/// </summary>
	public MajorEmpire Converter { get; set; }

	public bool HasBeenConverted
	{
		get
		{
			return this.Converter != null;
		}
	}

	public MajorEmpire HasBeenConvertedBy
	{
		get
		{
			return this.Converter;
		}
	}

	public bool HasBeenPacified
	{
		get
		{
			return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Village.PacifiedVillage);
		}
	}

	/// <summary>
	/// The turn a unit last spawned in the garrison.
	/// </summary>
	public int LastUnitSpawnTurn { get; set; }

	public MinorEmpire MinorEmpire
	{
		get
		{
			return base.Empire as MinorEmpire;
		}
	}

	public PointOfInterest PointOfInterest { get; set; }

	public Region Region { get; set; }

	public WorldPosition WorldPosition
	{
		get
		{
			if (this.PointOfInterest == null)
			{
				return WorldPosition.Invalid;
			}
			return this.PointOfInterest.WorldPosition;
		}
	}

	public override string LocalizedName
	{
		get
		{
			if (this.MinorEmpire != null)
			{
				return this.MinorEmpire.LocalizedName;
			}
			return base.LocalizedName;
		}
	}

	/// <summary>
	/// Turns left before the next unit spawns in the garrison, counted from the turn of the last
	/// spawn (0 when one is due).
	/// </summary>
	public float GetRemainingTurnBeforeUnitSpawn(int turn)
	{
		int period = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("Gameplay/MinorEmpire/UnitSpawnPeriod", Village.DefaultUnitSpawnPeriod);
		return Math.Max(0, this.LastUnitSpawnTurn + period - turn);
	}

	public override void ReadXml(XmlReader reader)
	{
		this.LastUnitSpawnTurn = reader.GetAttribute<int>("LastUnitSpawnTurn");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("LastUnitSpawnTurn", this.LastUnitSpawnTurn);
		base.WriteXml(writer);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		this.Converter = null;
		this.PointOfInterest = null;
		this.Region = null;
	}
}
