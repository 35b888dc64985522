/*
 * Returns a captured hero: the providing empire holds the hero as a prisoner, and applying the
 * term releases it to the receiving empire through DepartmentOfEducation. The hero's GUID is the
 * only data the term adds, and it is carried in both the binary and XML forms.
 */
using Cyrotor;
using Cyrotor.Xml;
using System;
using System.IO;
using System.Linq;

public class DiplomaticTermPrisonerExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	/// <summary>
	/// Unit id of the hero; it must appear in the provider's Prisoners and in the receiver's Heroes
	/// for the term to apply.
	/// </summary>
	public GameEntityGUID HeroGuid { get; set; }

	public DiplomaticTermPrisonerExchange(DiplomaticTermPrisonerExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, GameEntityGUID heroGuid) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.HeroGuid = heroGuid;
	}

	void IDiplomaticTermManagement.ApplyEffects()
	{
		DiplomaticTermPrisonerExchangeDefinition diplomaticTermPrisonerExchangeDefinition = this.Definition as DiplomaticTermPrisonerExchangeDefinition;
		Diagnostics.Assert(diplomaticTermPrisonerExchangeDefinition != null);
		DepartmentOfEducation.ReleaseCapturedHero(this.HeroGuid, this.EmpireWhichProvides, this.EmpireWhichReceives, true);
	}

	/// <summary>
	/// The caller's flags are ignored; the result is the base check plus both lookups by HeroGuid,
	/// and either lookup failing returns false.
	/// </summary>
	public override bool CanApply(IDiplomaticContract diplomaticContract, params string[] flags)
	{
		if (!base.CanApply(diplomaticContract, new string[0]))
		{
			return false;
		}
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		Diagnostics.Assert(this.EmpireWhichProvides.Index != this.EmpireWhichReceives.Index);
		DepartmentOfEducation providerEducation = this.EmpireWhichProvides.GetAgency<DepartmentOfEducation>();
		DepartmentOfEducation receiverEducation = this.EmpireWhichReceives.GetAgency<DepartmentOfEducation>();
		Diagnostics.Assert(providerEducation != null && receiverEducation != null);
		return providerEducation.Prisoners.Exists((Prisoner match) => match.UnitGuid == this.HeroGuid) && receiverEducation.Heroes.Any((Unit match) => match.GUID == this.HeroGuid);
	}

	/// <summary>
	/// Terms are equal when they concern the same hero, whatever empires they involve.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermPrisonerExchange diplomaticTermPrisonerExchange = other as DiplomaticTermPrisonerExchange;
		return diplomaticTermPrisonerExchange != null && diplomaticTermPrisonerExchange.HeroGuid == this.HeroGuid;
	}

	/// <summary>
	/// Written after the base data as a ulong, matching the read order in Unpack.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.HeroGuid);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.HeroGuid = reader.ReadElementString<ulong>("HeroGuid");
	}

	public override string ToString()
	{
		return string.Format("{0} UnitGuid: {1}", base.ToString(), this.HeroGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGuid = reader.ReadUInt64();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<ulong>("HeroGuid", this.HeroGuid);
	}
}
