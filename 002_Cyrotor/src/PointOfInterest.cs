/*
 * A point of interest as a simulation object that the game saves and loads. The constructor that
 * takes a definition names the simulation object after the GUID. The parameterless one serves
 * loading: ReadXml then rebuilds the GUID, the definition (template name, position and overrides)
 * and the improvement, resolving names through the databases. Swapping or removing the improvement
 * moves that constructible's descriptors on or off the simulation object, marks line of sight
 * dirty and refreshes. The line-of-sight values are simulation properties rounded to whole
 * numbers.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A point of interest of a region (resource deposit, village, ruins, quest location, facility...),
/// placed from its definition (a template and its overrides): its type comes from the definition's
/// "Type" property. It may hold an improvement (an extractor, a facility), belong to an empire, be
/// pillaged by an army and be used by quest steps.
/// </summary>
public class PointOfInterest : SimulationObjectWrapper, IGameEntity, IGameEntityWithWorldPosition, IWorldPositionable, ILineOfSightEntity, IPropertyEffectFeatureProvider, IXmlSerializable
{
	public static readonly StaticString ReadOnlyCategory = new StaticString("PointOfInterest");

	private GameEntityGUID guid;

	/// <summary>
	/// Written directly by ReadXml, so loading a save raises no OnUntappedDustDepositsChange.
	/// </summary>
	private bool untappedDustDeposits;

	/// <summary>
	/// With a GUID of 7, for example, the simulation object is named "PointOfInterest#7".
	/// LineOfSightDirty starts true so the first visibility pass computes this point's sight.
	/// </summary>
	public PointOfInterest(PointOfInterestDefinition pointOfInterestDefinition, GameEntityGUID guid, Region region) : base(new StaticString("PointOfInterest#" + guid))
	{
		this.guid = guid;
		this.PointOfInterestDefinition = pointOfInterestDefinition;
		this.Region = region;
		this.Interaction = new PointOfInterestInteraction();
		this.QuestStepsUsedBy = new List<StaticString>();
		this.ArmyPillaging = GameEntityGUID.Zero;
		this.LineOfSightActive = true;
		this.LineOfSightDirty = true;
	}

	/// <summary>
	/// GUID and definition stay unset until ReadXml fills them, and Region stays null until
	/// something sets it.
	/// </summary>
	public PointOfInterest() : base(new StaticString("PointOfInterest"))
	{
		this.Interaction = new PointOfInterestInteraction();
		this.QuestStepsUsedBy = new List<StaticString>();
		this.ArmyPillaging = GameEntityGUID.Zero;
		this.LineOfSightActive = true;
		this.LineOfSightDirty = true;
	}

	public event EventHandler OnUntappedDustDepositsChange;

	public GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	/// <summary>
	/// The army pillaging the point of interest (zero when none).
	/// </summary>
	public GameEntityGUID ArmyPillaging { get; private set; }

	/// <summary>
	/// The empire that owns the point of interest (its improvement's builder, the occupant of its
	/// fortress...), null when none.
	/// </summary>
	public Empire Empire { get; set; }

	public PointOfInterestInteraction Interaction { get; private set; }

	public PointOfInterestDefinition PointOfInterestDefinition { get; private set; }

	/// <summary>
	/// The improvement built on the point of interest, null when none.
	/// </summary>
	public DepartmentOfIndustry.ConstructibleElement PointOfInterestImprovement { get; private set; }

	public List<StaticString> QuestStepsUsedBy { get; private set; }

	public Region Region { get; set; }

	/// <summary>
	/// The point of interest's type, the "Type" property of its definition (ResourceDeposit,
	/// Village, QuestLocation...).
	/// </summary>
	public StaticString Type
	{
		get
		{
			string type;
			// Empty when there is no definition or the definition gives no "Type" value.
			if (this.PointOfInterestDefinition != null && this.PointOfInterestDefinition.TryGetValue("Type", out type))
			{
				return type;
			}
			return StaticString.Empty;
		}
	}

	/// <summary>
	/// A dust deposit not yet tapped; setting it raises OnUntappedDustDepositsChange.
	/// </summary>
	public bool UntappedDustDeposits
	{
		get
		{
			return this.untappedDustDeposits;
		}
		set
		{
			// Setting the same value does nothing, so handlers only see real changes.
			if (this.untappedDustDeposits != value)
			{
				this.untappedDustDeposits = value;
				if (this.OnUntappedDustDepositsChange != null)
				{
					this.OnUntappedDustDepositsChange(this, EventArgs.Empty);
				}
			}
		}
	}

	public WorldPosition WorldPosition
	{
		get
		{
			// Without a definition there is no position, and Invalid is returned.
			if (this.PointOfInterestDefinition == null)
			{
				return WorldPosition.Invalid;
			}
			return this.PointOfInterestDefinition.WorldPosition;
		}
	}

	public int EmpireInfiltrationBits
	{
		get
		{
			return 0;
		}
	}

	public bool IgnoreFog
	{
		get
		{
			return this.GetPropertyValue("IgnoreFog") > 0f;
		}
	}

	public bool LineOfSightActive { get; set; }

	public LineOfSightData LineOfSightData { get; set; }

	public bool LineOfSightDirty { get; set; }

	public int LineOfSightDetectionRange
	{
		get
		{
			// Math.Round rounds halves to the even number by default: 2.5 gives 2 and 3.5 gives 4.
			return (int)Math.Round(this.GetPropertyValue(SimulationProperties.DetectionRange));
		}
	}

	public int LineOfSightVisionHeight
	{
		get
		{
			return (int)Math.Round(this.GetPropertyValue(SimulationProperties.VisionHeight));
		}
	}

	public int LineOfSightVisionRange
	{
		get
		{
			return (int)Math.Round(this.GetPropertyValue(SimulationProperties.VisionRange));
		}
	}

	public VisibilityController.VisibilityAccessibility VisibilityAccessibilityLevel
	{
		get
		{
			return VisibilityController.VisibilityAccessibility.StandardVisibilityIndependent;
		}
	}

	public void SetArmyPillaging(GameEntityGUID armyGuid)
	{
		// Zero clears it; the GUID is not checked against any army.
		this.ArmyPillaging = armyGuid;
	}

	/// <summary>
	/// Replaces the improvement: the former one's descriptors leave the simulation object and the
	/// new one's join it; the empire, when given, becomes the owner.
	/// </summary>
	public void SwapPointOfInterestImprovement(DepartmentOfIndustry.ConstructibleElement constructibleElement, Empire empire)
	{
		// The old descriptors come off before the new ones go on, so swapping to the same element
		// ends with one copy of its descriptors. A null element just leaves no improvement.
		this.RemovePointOfInterestImprovement();
		this.PointOfInterestImprovement = constructibleElement;
		if (constructibleElement != null && constructibleElement.Descriptors != null)
		{
			for (int index = 0; index < constructibleElement.Descriptors.Length; index++)
			{
				base.AddDescriptor(constructibleElement.Descriptors[index], false);
			}
		}
		// A null empire keeps the current owner rather than clearing it.
		if (empire != null)
		{
			this.Empire = empire;
		}
		// The added descriptors can change the properties that line of sight reads, so sight is
		// recomputed. The refresh runs once, after every descriptor is in place.
		this.LineOfSightDirty = true;
		this.Refresh(false);
	}

	public void RemovePointOfInterestImprovement()
	{
		// With no improvement nothing changes and no refresh runs.
		if (this.PointOfInterestImprovement == null)
		{
			return;
		}
		if (this.PointOfInterestImprovement.Descriptors != null)
		{
			for (int index = 0; index < this.PointOfInterestImprovement.Descriptors.Length; index++)
			{
				base.RemoveDescriptor(this.PointOfInterestImprovement.Descriptors[index]);
			}
		}
		// Empire is kept, so the point stays owned after its improvement is gone.
		this.PointOfInterestImprovement = null;
		this.LineOfSightDirty = true;
		this.Refresh(false);
	}

	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}

	public override void ReadXml(XmlReader reader)
	{
		// Every attribute of this element is read here, while the reader is still on it, before
		// base.ReadXml and the Overrides element.
		this.guid = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
		this.ArmyPillaging = (GameEntityGUID)reader.GetAttribute<ulong>("ArmyPillaging");
		this.untappedDustDeposits = reader.GetAttribute<bool>("UntappedDustDeposits");
		string templateName = reader.GetAttribute("PointOfInterestTemplateName");
		short row = reader.GetAttribute<short>("Row");
		short column = reader.GetAttribute<short>("Column");
		string improvementName = reader.GetAttribute("PointOfInterestImprovement");
		base.ReadXml(reader);
		this.PointOfInterestDefinition = new PointOfInterestDefinition();
		this.PointOfInterestDefinition.PointOfInterestTemplateName = templateName;
		this.PointOfInterestDefinition.WorldPosition = new WorldPosition(row, column);
		IDatabase<PointOfInterestTemplate> templates = Databases.GetDatabase<PointOfInterestTemplate>(false);
		PointOfInterestTemplate template;
		// If the database is missing or the name is unknown, the template stays unset and only the
		// overrides describe the point.
		if (templates != null && !string.IsNullOrEmpty(templateName) && templates.TryGetValue(templateName, out template))
		{
			this.PointOfInterestDefinition.PointOfInterestTemplate = template;
		}
		// Count is read from the Overrides element before entering it, and the loop then reads
		// exactly that many Override elements, as WriteXml writes them. Key is read before
		// ReadElementString consumes each element.
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Overrides");
		for (int index = 0; index < count; index++)
		{
			StaticString key = reader.GetAttribute("Key");
			this.PointOfInterestDefinition.Overrides[key] = reader.ReadElementString("Override");
		}
		reader.ReadEndElement("Overrides");
		// The improvement is set directly, without adding its descriptors as
		// SwapPointOfInterestImprovement does; an unknown name leaves it null.
		if (!string.IsNullOrEmpty(improvementName))
		{
			IDatabase<DepartmentOfIndustry.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false);
			DepartmentOfIndustry.ConstructibleElement constructibleElement;
			if (database != null && database.TryGetValue(improvementName, out constructibleElement))
			{
				this.PointOfInterestImprovement = constructibleElement;
			}
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		// The order mirrors ReadXml: attributes first, then the base data, then Overrides. A
		// definition must be present, since its template name and overrides are read without a
		// check.
		writer.WriteAttributeString<ulong>("GUID", (ulong)this.GUID);
		writer.WriteAttributeString<ulong>("ArmyPillaging", (ulong)this.ArmyPillaging);
		writer.WriteAttributeString<bool>("UntappedDustDeposits", this.untappedDustDeposits);
		writer.WriteAttributeString("PointOfInterestTemplateName", (string)this.PointOfInterestDefinition.PointOfInterestTemplateName);
		writer.WriteAttributeString<short>("Row", this.WorldPosition.Row);
		writer.WriteAttributeString<short>("Column", this.WorldPosition.Column);
		// When there is no improvement the attribute is left out, and ReadXml then finds no name
		// and sets none.
		if (this.PointOfInterestImprovement != null)
		{
			writer.WriteAttributeString("PointOfInterestImprovement", (string)this.PointOfInterestImprovement.Name);
		}
		base.WriteXml(writer);
		writer.WriteStartElement("Overrides");
		writer.WriteAttributeString<int>("Count", this.PointOfInterestDefinition.Overrides.Count);
		foreach (KeyValuePair<StaticString, string> pair in this.PointOfInterestDefinition.Overrides)
		{
			writer.WriteStartElement("Override");
			writer.WriteAttributeString("Key", (string)pair.Key);
			writer.WriteString(pair.Value);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	protected override void Dispose(bool disposing)
	{
		// Dropping the region and empire references and clearing the quest step list runs after
		// the base object is disposed.
		base.Dispose(disposing);
		this.Region = null;
		this.Empire = null;
		this.QuestStepsUsedBy.Clear();
	}
}
