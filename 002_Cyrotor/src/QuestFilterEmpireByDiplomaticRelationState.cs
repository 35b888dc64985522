/*
 * Tests whether a major empire's diplomatic relation with another empire is in one configured
 * state. Check asks the major empire's DepartmentOfForeignAffairs agency for the relation toward
 * empireToCheck. It then compares that relation's State with DiplomaticRelationStateToCheck, which
 * comes from an XML attribute.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;


public class QuestFilterEmpireByDiplomaticRelationState
{
	#region Serializable properties

	[XmlAttribute("DiplomaticRelationStateToCheck")]
	public DiplomaticRelationState DiplomaticRelationStateToCheck
	{
		get;
		set;
	}

	#endregion

	#region Methods

	public bool Check(MajorEmpire currentMajorEmpire, Empire empireToCheck)
	{
		Diagnostics.Assert(currentMajorEmpire != null);
		Diagnostics.Assert(empireToCheck != null);

		DepartmentOfForeignAffairs departmentOfForeignAffairs = currentMajorEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Diagnostics.Assert(departmentOfForeignAffairs != null);

		DiplomaticRelationState diplomaticRelationState = departmentOfForeignAffairs.GetDiplomaticRelation(empireToCheck).State;
		return diplomaticRelationState == this.DiplomaticRelationStateToCheck;
	}

	#endregion
}
