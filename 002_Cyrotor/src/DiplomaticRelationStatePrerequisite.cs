/*
 * Passes when the relation the providing empire holds toward the receiving empire is in the named
 * state. The inherited Inverted flag negates the comparison. The contract argument is not used.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;

public class DiplomaticRelationStatePrerequisite : DiplomaticPrerequisite, IDiplomaticRelationPrerequisite
{
	[XmlIgnore]
	public StaticString DiplomaticRelationState
	{
		get;
		protected set;
	}

	[XmlTextAttribute()]
	public string XmlSerializableDiplomaticRelationState
	{
		get
		{
			return (string)this.DiplomaticRelationState;
		}
		set
		{
			this.DiplomaticRelationState = (StaticString)value;
		}
	}

	public DiplomaticRelationStatePrerequisite()
	{
	}

	public bool Check(Empire empireWhichProvides, Empire empireWhichReceives)
	{
		Diagnostics.Assert(empireWhichProvides != null && empireWhichReceives != null);
		// The relation is looked up on the provider's agency, so the result reflects the
		// provider's side toward the receiver.
		DepartmentOfForeignAffairs agency = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		Diagnostics.Assert(agency != null);
		DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(empireWhichReceives);
		Diagnostics.Assert(diplomaticRelation != null && diplomaticRelation.OwnerEmpireIndex == empireWhichProvides.Index && diplomaticRelation.OtherEmpireIndex == empireWhichReceives.Index);
		// A relation with no state returns false whatever Inverted says.
		if (diplomaticRelation.State == null)
		{
			return false;
		}
		return base.Inverted != (diplomaticRelation.State.Name == this.DiplomaticRelationState);
	}

	public override bool Check(IDiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		return this.Check(empireWhichProvides, empireWhichReceives);
	}
}
