/*
 * Moves two empires into the relation state named by its definition, setting it on both sides at
 * once so that neither empire's foreign affairs disagree. It adds no serialized data of its own,
 * and any two terms of this type compare equal.
 */
using Cyrotor;
using Cyrotor.Xml;

public class DiplomaticTermDiplomaticRelationState : DiplomaticTerm, IDiplomaticTermManagement
{
	public DiplomaticTermDiplomaticRelationState(DiplomaticTermDiplomaticRelationStateDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
	}

	/// <summary>
	/// Each side's foreign-affairs agency records the state toward the other empire; dropping
	/// either call would leave the relation one-sided.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects()
	{
		DiplomaticTermDiplomaticRelationStateDefinition diplomaticTermDiplomaticRelationStateDefinition = this.Definition as DiplomaticTermDiplomaticRelationStateDefinition;
		Diagnostics.Assert(diplomaticTermDiplomaticRelationStateDefinition != null);
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		IForeignAffairsManagment providerForeignAffairs = this.EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		IForeignAffairsManagment receiverForeignAffairs = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		Diagnostics.Assert(providerForeignAffairs != null && receiverForeignAffairs != null);
		providerForeignAffairs.SetDiplomaticRelationState(this.EmpireWhichReceives, diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference, true);
		receiverForeignAffairs.SetDiplomaticRelationState(this.EmpireWhichProvides, diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference, true);
	}

	/// <summary>
	/// Checks only the base rules; the caller's flags are replaced by an empty array.
	/// </summary>
	public override bool CanApply(IDiplomaticContract diplomaticContract, params string[] flags)
	{
		return base.CanApply(diplomaticContract, new string[0]);
	}

	/// <summary>
	/// Matches any other relation-state term whatever its target state, so Equals cannot tell two
	/// of them apart.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		return other as DiplomaticTermDiplomaticRelationState != null;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
	}

	public override string ToString()
	{
		DiplomaticTermDiplomaticRelationStateDefinition diplomaticTermDiplomaticRelationStateDefinition = this.Definition as DiplomaticTermDiplomaticRelationStateDefinition;
		// Appends the target state taken from the definition to the base description.
		return string.Format("{0} DestinationState: {1}", base.ToString(), diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
	}
}
