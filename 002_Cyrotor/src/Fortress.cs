using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A citadel of the naval empire on an oceanic region, with the facilities that depend on it. A
/// major empire that takes it becomes its occupant; its orientation (north, south, east, west or
/// center of its region) places it among the region's fortresses.
/// </summary>
public class Fortress : MinorEmpireGarrison, IGarrison, IGarrisonWithPosition, IGameEntity, IGameEntityWithWorldPosition, IWorldPositionable, IXmlSerializable
{
	/// <summary>
	/// Point of interest types of a citadel and of a facility.
	/// </summary>
	public static readonly StaticString Citadel = new StaticString("Citadel");

	public static readonly StaticString Facility = new StaticString("Facility");

	/// <summary>
	/// Tag of a facility that has been revealed to the empires.
	/// </summary>
	public static readonly StaticString RevealedFacility = new StaticString("RevealedFacility");

	private MajorEmpire occupant;

	public Fortress(GameEntityGUID guid) : base("Fortress#" + guid.ToString(), guid)
	{
		this.Facilities = new List<PointOfInterest>();
		this.Orientation = Fortress.CardinalOrientation.Undefined;
		this.WorldPosition = WorldPosition.Invalid;
	}

	/// <summary>
	/// Raised when the occupant changes (NotifyOccupantChange).
	/// </summary>
	public event EventHandler OccupantChange;

	public enum CardinalOrientation
	{
		Undefined,
		Center,
		North,
		South,
		East,
		West
	}

	public List<PointOfInterest> Facilities { get; private set; }

	public bool IsOccupied
	{
		get
		{
			return this.occupant != null;
		}
	}

	public NavalEmpire NavalEmpire
	{
		get
		{
			if (this.Region != null && this.Region.NavalEmpire != null)
			{
				return this.Region.NavalEmpire;
			}
			return base.Empire as NavalEmpire;
		}
	}

	/// <summary>
	/// The major empire that holds the fortress, null when none.
	/// </summary>
	public MajorEmpire Occupant
	{
		get
		{
			return this.occupant;
		}
		set
		{
			this.occupant = value;
			if (value != null)
			{
				base.Empire = value;
			}
			else if (this.Region != null && this.Region.NavalEmpire != null)
			{
				base.Empire = this.Region.NavalEmpire;
			}
		}
	}

	public Fortress.CardinalOrientation Orientation { get; set; }

	public PointOfInterest PointOfInterest { get; set; }

	public Region Region { get; set; }

	public WorldPosition WorldPosition { get; set; }

	public override string LocalizedName
	{
		get
		{
			if (this.PointOfInterest != null && this.PointOfInterest.PointOfInterestDefinition != null)
			{
				return AgeLocalizer.Instance.LocalizeString("%" + this.PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName + "Title");
			}
			return base.LocalizedName;
		}
	}

	/// <summary>
	/// The orientation of the fortress seen from the position (its region's center): the axis on
	/// which it lies farthest, center when it stands on the position.
	/// </summary>
	public static Fortress.CardinalOrientation BestOrientation(Fortress fortress, WorldPosition worldPosition)
	{
		List<Fortress.CardinalOrientation> orientations = Fortress.BestOrientations(fortress, worldPosition);
		return orientations[0];
	}

	/// <summary>
	/// The orientations of the fortress seen from the position, best first: the axis of the larger
	/// offset, then the other axis; center only when both offsets are zero.
	/// </summary>
	public static List<Fortress.CardinalOrientation> BestOrientations(Fortress fortress, WorldPosition worldPosition)
	{
		List<Fortress.CardinalOrientation> orientations = new List<Fortress.CardinalOrientation>();
		int rowOffset = fortress.WorldPosition.Row - worldPosition.Row;
		int columnOffset = fortress.WorldPosition.Column - worldPosition.Column;
		if (rowOffset == 0 && columnOffset == 0)
		{
			orientations.Add(Fortress.CardinalOrientation.Center);
			return orientations;
		}
		Fortress.CardinalOrientation vertical = (rowOffset > 0) ? Fortress.CardinalOrientation.North : Fortress.CardinalOrientation.South;
		Fortress.CardinalOrientation horizontal = (columnOffset > 0) ? Fortress.CardinalOrientation.East : Fortress.CardinalOrientation.West;
		if (Math.Abs(rowOffset) >= Math.Abs(columnOffset))
		{
			orientations.Add(vertical);
			if (columnOffset != 0)
			{
				orientations.Add(horizontal);
			}
		}
		else
		{
			orientations.Add(horizontal);
			if (rowOffset != 0)
			{
				orientations.Add(vertical);
			}
		}
		orientations.Add(Fortress.CardinalOrientation.Center);
		return orientations;
	}

	/// <summary>
	/// Removes the garrison's units and hero from the game (they do not follow a change of
	/// occupant).
	/// </summary>
	public void ClearFortressUnits()
	{
		IGameEntityRepositoryService gameEntityRepositoryService = null;
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		}
		List<Unit> units = new List<Unit>(base.Units);
		for (int index = 0; index < units.Count; index++)
		{
			this.RemoveUnit(units[index]);
			if (gameEntityRepositoryService != null)
			{
				gameEntityRepositoryService.Unregister(units[index].GUID);
			}
			units[index].Dispose();
		}
	}

	public void NotifyOccupantChange()
	{
		if (this.OccupantChange != null)
		{
			this.OccupantChange(this, EventArgs.Empty);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		this.Orientation = (Fortress.CardinalOrientation)reader.GetAttribute<int>("Orientation");
		base.ReadXml(reader);
		this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("Orientation", (int)this.Orientation);
		base.WriteXml(writer);
		IXmlSerializable worldPosition = this.WorldPosition;
		writer.WriteElementSerializable<IXmlSerializable>(ref worldPosition);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		this.Facilities.Clear();
		this.occupant = null;
		this.PointOfInterest = null;
		this.Region = null;
	}

	/// <summary>
	/// Names of the facilities of which a single one exists in the world.
	/// </summary>
	public static class UniqueFacilityNames
	{
		public static readonly StaticString WeatherControl = new StaticString("FacilityUniqueWeatherControl");
	}
}
