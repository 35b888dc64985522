/*
 * Passes when a named diplomatic ability is present on the diplomatic relation between a providing
 * and a receiving empire, read from the provider's side, the receiver's side, or either, as
 * TargetRelation selects. The ability name comes from the XML element text and the direction from
 * an XML attribute. The base class's Inverted flag flips the final answer. The contract overload
 * ignores the contract and delegates to the two-empire Check.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

public class DiplomaticAbilityPrerequisite : DiplomaticPrerequisite, IDiplomaticRelationPrerequisite
{
	// Constructors
	public DiplomaticAbilityPrerequisite() : base()
	{
		// Set in the constructor so that an instance deserialized without a TargetRelation
		// attribute keeps ProviderToReceiver as its direction.
		this.TargetRelation = DiplomaticAbilityPrerequisite.PrerequisiteTargetRelation.ProviderToReceiver;
	}
	
	[XmlIgnoreAttribute]
	public virtual StaticString DiplomaticAbilityName { get; protected set; }
	
	/// <summary>
	/// XmlSerializer writes and reads this string in place of the StaticString, converting through
	/// explicit casts both ways.
	/// </summary>
	[XmlTextAttribute()]
	public string XmlSerializableDiplomaticAbilityName
	{
		get
		{
			return (string)this.DiplomaticAbilityName;
		}
		set
		{
			this.DiplomaticAbilityName = (StaticString)value;
		}
	}
	
	[XmlAttributeAttribute("TargetRelation")]
	public DiplomaticAbilityPrerequisite.PrerequisiteTargetRelation TargetRelation { get; set; }
	
	public bool Check(Empire empireWhichProvides, Empire empireWhichReceives)
	{
		Diagnostics.Assert(empireWhichProvides != null && empireWhichReceives != null);
		bool res = false;
		
		if (this.TargetRelation == DiplomaticAbilityPrerequisite.PrerequisiteTargetRelation.ProviderToReceiver)
		{
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
			Diagnostics.Assert(departmentOfForeignAffairs != null);
			// Each empire's foreign affairs agency holds its own relation toward the other empire,
			// so the two directions are separate objects whose abilities can differ; the assert
			// checks that owner and other indices match the requested direction.
			DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empireWhichReceives);
			Diagnostics.Assert(diplomaticRelation != null && 
			                   diplomaticRelation.OwnerEmpireIndex == empireWhichProvides.Index &&
			                   diplomaticRelation.OtherEmpireIndex == empireWhichReceives.Index);
			res = diplomaticRelation.HasAbility(this.DiplomaticAbilityName);
		}
		else if (this.TargetRelation == DiplomaticAbilityPrerequisite.PrerequisiteTargetRelation.ReceiverToProvider)
		{
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
			Diagnostics.Assert(departmentOfForeignAffairs != null);
			DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empireWhichProvides);
			Diagnostics.Assert(diplomaticRelation != null && 
			                   diplomaticRelation.OwnerEmpireIndex == empireWhichReceives.Index &&
			                   diplomaticRelation.OtherEmpireIndex == empireWhichProvides.Index);
			res = diplomaticRelation.HasAbility(this.DiplomaticAbilityName);
		}
		else if (this.TargetRelation == DiplomaticAbilityPrerequisite.PrerequisiteTargetRelation.Any)
		{
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
			Diagnostics.Assert(departmentOfForeignAffairs != null);
			DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empireWhichProvides);
			Diagnostics.Assert(diplomaticRelation != null && 
			                   diplomaticRelation.OwnerEmpireIndex == empireWhichReceives.Index &&
			                   diplomaticRelation.OtherEmpireIndex == empireWhichProvides.Index);
			// res starts false and both directions are ORed in, so the ability on either side's
			// relation is enough; for example, present only on the receiver's relation still gives
			// true.
			res |= diplomaticRelation.HasAbility(this.DiplomaticAbilityName);

			departmentOfForeignAffairs = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
			Diagnostics.Assert(departmentOfForeignAffairs != null);
			diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empireWhichReceives);
			Diagnostics.Assert(diplomaticRelation != null && 
			                   diplomaticRelation.OwnerEmpireIndex == empireWhichProvides.Index &&
			                   diplomaticRelation.OtherEmpireIndex == empireWhichReceives.Index);
			res |= diplomaticRelation.HasAbility(this.DiplomaticAbilityName);
		}
		else
		{
			// For any other enum value res stays false, so the result is just Inverted.
			Diagnostics.Assert("Invalid RelationTarget.");
		}
		// XOR applies inversion: found with Inverted set gives false, not found with Inverted set
		// gives true.
		return (this.Inverted ^ res);
	}
	
	public override bool Check(IDiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		return this.Check(empireWhichProvides, empireWhichReceives);
	}
	
	public enum PrerequisiteTargetRelation
{
ReceiverToProvider,
ProviderToReceiver,
Any
}
}
