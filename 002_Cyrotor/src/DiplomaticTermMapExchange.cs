/*
 * Shares the providing empire's exploration map with the receiving empire when applied. It carries
 * no data beyond the base term, so its binary and XML forms are just the base ones.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using System.IO;

public class DiplomaticTermMapExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	public DiplomaticTermMapExchange(DiplomaticTermMapExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
	}

	/// <summary>
	/// Goes through the game's visibility service; if that service cannot be found, nothing is
	/// shared and no error is logged.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects()
	{
		DiplomaticTermMapExchangeDefinition diplomaticTermMapExchangeDefinition = this.Definition as DiplomaticTermMapExchangeDefinition;
		Diagnostics.Assert(diplomaticTermMapExchangeDefinition != null);
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		Diagnostics.Assert(service.Game != null);
		Diagnostics.Assert(service.Game.Services != null);
		IVisibilityService visibilityService = service.Game.Services.GetService<IVisibilityService>();
		if (visibilityService != null)
		{
			visibilityService.ShareExplorationMapBetweenEmpire(this.EmpireWhichProvides, this.EmpireWhichReceives);
		}
	}

	/// <summary>
	/// Beyond the base rules it only asserts two distinct empires; the caller's flags are dropped.
	/// </summary>
	public override bool CanApply(IDiplomaticContract diplomaticContract, params string[] flags)
	{
		if (!base.CanApply(diplomaticContract, new string[0]))
		{
			return false;
		}
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		Diagnostics.Assert(this.EmpireWhichProvides.Index != this.EmpireWhichReceives.Index);
		return true;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
	}

	public override string ToString()
	{
		// Unlike the other terms, this text leaves out the base description.
		return string.Format("Map exchange between {0} and {1}", this.EmpireWhichProvides, this.EmpireWhichReceives);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
	}
}
