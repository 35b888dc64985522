/*
 * Represents an empire that owns a list of world regions, saves them to XML as region indices, and
 * fills the fortresses of its PirateCouncil agency with starting units of one naval design.
 * OnInitialize fetches the PirateCouncil and DepartmentOfDefense agencies added in CreateAgencies
 * and then picks a unit design. GenerateStartingUnits and FindUnitDesign use those agencies, so
 * they depend on initialization having run. Loading also points each listed region's NavalEmpire
 * back at this instance.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
public class NavalEmpire : Empire, IXmlSerializable
{
	/// <summary>
	/// Pairs an army with the turn number on which it was targeted.
	/// </summary>
	private struct EnemyTarget
	{
		public Army Target;

		public int TargetedTurn;

		public EnemyTarget(Army army, int targetedTurn)
		{
			this.Target = army;
			this.TargetedTurn = targetedTurn;
		}
	}

	private PirateCouncil pirateCouncil;

	private DepartmentOfDefense defense;

	private UnitDesign unitDesign;

	private List<Region> regions = new List<Region>();

	/// <summary>
	/// This empire type always reports zero bits.
	/// </summary>
	public override int Bits
	{
		get
		{
			return 0;
		}
	}

	public override string LocalizedName
	{
		get
		{
			// Throws instead of returning null, so callers need Faction assigned first.
			if (this.Faction == null)
			{
				throw new NullReferenceException("Faction must be set before getting the naval empire's localized name.");
			}
			return this.Faction.LocalizedName;
		}
	}

	public List<Region> Regions
	{
		get
		{
			return this.regions;
		}
		set
		{
			this.regions = value;
		}
	}

	public int AlreadyEncounteredEmpires
	{
		get;
		set;
	}

	public NavalEmpire(StaticString name, Faction faction, int colorIndex) : base(name, faction, colorIndex)
	{
	}

	protected NavalEmpire()
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		Diagnostics.Assert(gameService.Game != null);
		Game game = gameService.Game as Game;
		Diagnostics.Assert(game != null);
		Diagnostics.Assert(game.World != null);
		Diagnostics.Assert(game.World.Regions != null);
		// Read before base.ReadXml, mirroring WriteXml, which writes it before the base data.
		this.AlreadyEncounteredEmpires = reader.GetAttribute<int>("AlreadyEncounteredEmpires");
		base.ReadXml(reader);
		// RegionCount is an attribute of the Regions element, so it is read before
		// ReadStartElement moves past it.
		int regionCount = reader.GetAttribute<int>("RegionCount");
		this.Regions = new List<Region>();
		reader.ReadStartElement("Regions");
		for (int i = 0; i < regionCount; i++)
		{
			int regionIndex = reader.ReadElementString<int>("RegionIndex");
			// Each stored index points into game.World.Regions. For example, a count of 2 with
			// indices 4 and 9 links those two regions to this empire and lists them in that order.
			game.World.Regions[regionIndex].NavalEmpire = this;
			this.Regions.Add(game.World.Regions[regionIndex]);
		}
		reader.ReadEndElement("Regions");
		// Data older than version 2 gets its naval color index checked once the regions are
		// restored.
		if (version < 2)
		{
			this.CheckNavalColorIndex();
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		// The write order must match ReadXml: version, AlreadyEncounteredEmpires, base data, then
		// Regions with its count and one RegionIndex per region.
		writer.WriteVersionAttribute(1);
		writer.WriteAttributeString<int>("AlreadyEncounteredEmpires", this.AlreadyEncounteredEmpires);
		base.WriteXml(writer);
		writer.WriteStartElement("Regions");
		writer.WriteAttributeString<int>("RegionCount", this.Regions.Count);
		for (int i = 0; i < this.Regions.Count; i++)
		{
			writer.WriteStartElement("RegionIndex");
			writer.WriteString<int>(this.Regions[i].Index);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	public void GenerateStartingUnits()
	{
		if (this.unitDesign == null)
		{
			this.FindUnitDesign();
		}
		// If no design passes the naval check, a warning is logged and no units are created.
		if (this.unitDesign == null)
		{
			Diagnostics.LogWarning("The naval empire {0} {1} has not found a valid unit design.", new object[]
			{
				base.Faction.Name,
				base.Index
			});
			this.FindUnitDesign();
			return;
		}
		// With the default of 2 and three fortresses, six units are created, and each garrison's
		// capacity is set to 8.
		int unitsPerFortress = Runtime.Registry.GetValue<int>("Gameplay/NavalEmpire/GarrisonInitialSize", 2);
		for (int i = 0; i < this.pirateCouncil.Fortresses.Count; i++)
		{
			this.pirateCouncil.Fortresses[i].MaximumNumberOfUnitsInGarrison = 8;
			this.GenerateUnits(unitsPerFortress, this.pirateCouncil.Fortresses[i], true);
		}
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		// Base initialization runs first; these agencies are the ones registered in
		// CreateAgencies.
		this.pirateCouncil = base.GetAgency<PirateCouncil>();
		this.defense = base.GetAgency<DepartmentOfDefense>();
		if (this.unitDesign == null)
		{
			this.FindUnitDesign();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.pirateCouncil = null;
		this.defense = null;
		this.unitDesign = null;
	}

	protected override void CreateAgencies()
	{
		base.CreateAgencies();
		base.AddAgency(new DepartmentOfDefense(this));
		base.AddAgency(new DepartmentOfIndustry(this));
		base.AddAgency(new DepartmentOfTheTreasury(this));
		base.AddAgency(new DepartmentOfTransportation(this));
		base.AddAgency(new PirateCouncil(this));
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		this.Regions = null;
	}

	/// <summary>
	/// Takes the first design, in enumeration order, that passes the "Naval" prerequisite check. If
	/// none passes, unitDesign keeps its previous value.
	/// </summary>
	private void FindUnitDesign()
	{
		IEnumerable<UnitDesign> availableUnitDesignsAsEnumerable = ((IUnitDesignDatabase)this.defense).GetAvailableUnitDesignsAsEnumerable();
		foreach (UnitDesign availableUnitDesign in availableUnitDesignsAsEnumerable)
		{
			if (DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this, availableUnitDesign, new string[]
			{
				"Naval"
			}))
			{
				this.unitDesign = availableUnitDesign;
				break;
			}
		}
	}

	private void GenerateUnits(int unitNumber, IGarrison garrison, bool atLeastOne)
	{
		if (this.unitDesign == null)
		{
			return;
		}
		// Builds one array with unitNumber copies of the design name, so every unit is created in
		// a single call. A unitNumber of zero passes an empty array.
		StaticString[] unitDesignNames = new StaticString[unitNumber];
		for (int i = 0; i < unitNumber; i++)
		{
			unitDesignNames[i] = this.unitDesign.Name;
		}
		this.defense.CreateUnitInGarrison(unitDesignNames, garrison);
	}
}
