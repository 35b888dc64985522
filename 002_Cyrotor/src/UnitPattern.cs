/*
 * Links a unit design and a unit's AI data to a wanted pattern category, and saves them as XML by
 * reference: the unit as its GUID and the design as its model number. ReadXml looks the unit up
 * through the AI data repository service but keeps only the model number. Load must run afterwards
 * with a design database to resolve UnitDesign to the closest design.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class UnitPattern : IXmlSerializable
{
	public UnitDesign UnitDesign { get; set; }

	public AIData_Unit UnitData { get; set; }

	public StaticString WantedUnitPatternCategory { get; set; }

	/// <summary>
	/// Model number from the last read. Zero makes Load do nothing, and WriteXml falls back to this
	/// value while UnitDesign is null.
	/// </summary>
	private uint unitModel;

	public UnitPattern()
	{
		WantedUnitPatternCategory = StaticString.Empty;
	}

	public void Load(IUnitDesignDatabase unitDesignDatabase)
	{
		if (unitModel != 0)
		{
			UnitDesign = DepartmentOfDefense.GetClosestUnitDesign(unitDesignDatabase, unitModel);
		}
	}

	public void ReadXml(XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();
		if (version >= 3)
		{
			WantedUnitPatternCategory = reader.GetAttribute("UnitPatternDefinition");
		}
		GameEntityGUID unitGUID = (GameEntityGUID)reader.GetAttribute<ulong>("UnitGuid");
		if (unitGUID.IsValid)
		{
			IAIDataRepositoryAIHelper service = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
			AIData_Unit aIData_Unit;
			if (service.TryGetAIData(unitGUID, out aIData_Unit))
			{
				UnitData = aIData_Unit;
			}
		}
		unitModel = reader.GetAttribute<uint>("UnitDesignModel");
		reader.ReadStartElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		int version = writer.WriteVersionAttribute(3);
		if (version >= 3)
		{
			writer.WriteAttributeString("UnitPatternDefinition", WantedUnitPatternCategory);
		}
		if (UnitData == null || UnitData.Unit == null)
		{
			writer.WriteAttributeString("UnitGuid", 0uL);
		}
		else
		{
			writer.WriteAttributeString("UnitGuid", (ulong)UnitData.Unit.GUID);
		}
		writer.WriteAttributeString("UnitDesignModel", (UnitDesign == null) ? unitModel : UnitDesign.Model);
	}
}
