/*
 * Ties an evaluable message to a unit design, keeping the design's model number so the design can
 * be found again after loading. Only the model number and the wanted turn are saved, so after
 * ReadXml UnitDesign stays null until Load resolves it.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Mathematics.Geometry;

#endregion

[Cyrotor.Diagnostics.Tag("AI")]
public class EvaluableMessageWithUnitDesign : EvaluableMessage
{
	// Member Fields
	UnitDesign unitDesign;
	/// <summary>
	/// Copied from UnitDesign.Model whenever a non-null design is set; setting null leaves the last
	/// model in place, which Load relies on.
	/// </summary>
	uint unitModel;

	// Constructors
	public EvaluableMessageWithUnitDesign()
		: base(BlackboardLayerID.Empire)
	{
	}

	public EvaluableMessageWithUnitDesign(HeuristicValue globalMotivation, HeuristicValue localOpportunity, UnitDesign unitDesign, int wantedTurn, int timeout, StaticString accountTag)
		: base(BlackboardLayerID.Empire, timeout, accountTag)
	{
		this.UnitDesign = unitDesign;
		this.WantedTurn = wantedTurn;
		// Refresh sets the timeout and the interest from the two scores right away.
		this.Refresh(globalMotivation, localOpportunity);
	}

	// Properties
	public UnitDesign UnitDesign
	{
		get
		{
			return this.unitDesign;
		}
		protected set
		{
			this.unitDesign = value;
			if (this.unitDesign != null)
			{
				this.unitModel = this.UnitDesign.Model;
			}
		}
	}
	public int WantedTurn { get; protected set; }

	// Methods

	public virtual void Load(Empire empire, IUnitDesignDatabase unitDesignDatabase)
	{
		// The design is cleared first, so a model of 0 leaves it null; otherwise
		// DepartmentOfDefense.GetClosestUnitDesign looks up the stored model in the given
		// database.
		this.UnitDesign = null;
		if (this.unitModel != 0)
		{
			this.UnitDesign = DepartmentOfDefense.GetClosestUnitDesign(unitDesignDatabase, this.unitModel);
		}
	}

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();

		this.unitModel = reader.GetAttribute<uint>("UnitModel");
		this.WantedTurn = reader.GetAttribute<int>("WantedTurn");

		base.ReadXml(reader);

		// The optional UnitConstructionPosition element is read so the reader moves past it; its
		// value is not kept.
		if (reader.IsStartElement("UnitConstructionPosition"))
		{
			WorldPosition _wp = reader.ReadElementSerializable<WorldPosition>("UnitConstructionPosition");
		}
	}

	public void Refresh(float globalMotivation, float localOpportunity)
	{
		Refresh(new HeuristicValue(globalMotivation), new HeuristicValue(localOpportunity));
	}

	public void Refresh(HeuristicValue globalMotivation, HeuristicValue localOpportunity)
	{
		// Base Refresh sets the timeout unless Obtained, and an obtained message also keeps its
		// interest unchanged.
		Refresh();
		if (EvaluationState != EvaluableMessageState.Obtained)
			SetInterest(globalMotivation, localOpportunity);
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		int version = writer.WriteVersionAttribute(3);

		// A null design is saved as model 0, which Load then leaves unresolved.
		writer.WriteAttributeString<uint>("UnitModel", (this.UnitDesign == null) ? 0 : this.UnitDesign.Model);
		writer.WriteAttributeString<int>("WantedTurn", this.WantedTurn);

		base.WriteXml(writer);
	}
}
