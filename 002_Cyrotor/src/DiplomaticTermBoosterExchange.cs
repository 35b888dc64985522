/*
 * Term that hands specific booster items from the providing empire's vault to the receiving
 * empire. It keeps its own copy of the booster GUIDs and a booster definition name. CanApply adds
 * a check that the provider still holds every GUID, and ApplyEffects moves ownership item by item.
 * Both binary and XML forms append the name and GUID list after the base term's fields.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using System.Collections.Generic;
using System.IO;

public class DiplomaticTermBoosterExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	public StaticString BoosterDefinitionName
	{
		get;
		private set;
	}

	public GameEntityGUID[] BoosterGUID
	{
		get;
		private set;
	}

	/// <summary>
	/// Copies the GUID array element by element, so later edits to the caller's array do not reach
	/// the term. A null array logs an error and leaves an empty list.
	/// </summary>
	public DiplomaticTermBoosterExchange(DiplomaticTermBoosterExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, GameEntityGUID[] boosterGUIDs, string boosterDefinitionName) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.BoosterDefinitionName = (StaticString)boosterDefinitionName;
		if (boosterGUIDs == null)
		{
			Diagnostics.LogError("DiplomaticTermBoosterExchange: boosterGUIDs is null.");
			this.BoosterGUID = new GameEntityGUID[0];
			return;
		}
		this.BoosterGUID = new GameEntityGUID[boosterGUIDs.Length];
		for (int i = 0; i < this.BoosterGUID.Length; i++)
		{
			this.BoosterGUID[i] = boosterGUIDs[i];
		}
	}

	/// <summary>
	/// Calls the base with an empty flag array, so flags passed in here never reach the
	/// prerequisite check. An empty GUID list passes the vault check.
	/// </summary>
	public override bool CanApply(IDiplomaticContract diplomaticContract, params string[] flags)
	{
		if (!base.CanApply(diplomaticContract, new string[0]))
		{
			return false;
		}
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		DepartmentOfEducation departmentOfEducation = this.EmpireWhichProvides.GetAgency<DepartmentOfEducation>();
		Diagnostics.Assert(departmentOfEducation != null);
		Diagnostics.Assert(this.BoosterGUID != null);
		for (int i = 0; i < this.BoosterGUID.Length; i++)
		{
			if (departmentOfEducation.FirstOrDefault(this.BoosterGUID[i]) == null)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Two booster exchanges are equal when their booster definition names match, regardless of
	/// empires, GUIDs or term definition. Any other term type is unequal. Through the base CanApply
	/// loop, a contract therefore refuses a second exchange of the same booster name.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermBoosterExchange diplomaticTermBoosterExchange = other as DiplomaticTermBoosterExchange;
		if (diplomaticTermBoosterExchange == null)
		{
			return false;
		}
		return this.BoosterDefinitionName == diplomaticTermBoosterExchange.BoosterDefinitionName;
	}

	void IDiplomaticTermManagement.ApplyEffects()
	{
		DiplomaticTermBoosterExchangeDefinition definition = this.Definition as DiplomaticTermBoosterExchangeDefinition;
		Diagnostics.Assert(definition != null);
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		DepartmentOfEducation departmentOfEducation = this.EmpireWhichProvides.GetAgency<DepartmentOfEducation>();
		Diagnostics.Assert(departmentOfEducation != null);
		for (int i = 0; i < this.BoosterGUID.Length; i++)
		{
			departmentOfEducation.SwapVaultItemOwner(this.BoosterGUID[i], this.EmpireWhichReceives);
		}
	}

	/// <summary>
	/// Appends the name and a GUID count after the base fields, then each GUID as a 64-bit value.
	/// The count is written without HostToNetworkOrder, unlike the base indexes, and Unpack reads
	/// it back as unsigned.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)this.BoosterDefinitionName);
		int boosterCount = (this.BoosterGUID == null ? 0 : this.BoosterGUID.Length);
		writer.Write(boosterCount);
		for (int i = 0; i < boosterCount; i++)
		{
			Diagnostics.Assert(this.BoosterGUID != null);
			writer.Write((ulong)this.BoosterGUID[i]);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.BoosterDefinitionName = (StaticString)reader.ReadElementString<string>("BoosterDefinitionName");
		// The Count attribute must be read before ReadStartElement moves past the BoosterGUIDs
		// tag, and it sizes the array.
		int boosterCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("BoosterGUIDs");
		this.BoosterGUID = new GameEntityGUID[boosterCount];
		for (int i = 0; i < boosterCount; i++)
		{
			this.BoosterGUID[i] = (GameEntityGUID)reader.ReadElementString<ulong>("BoosterGUID");
		}
		reader.ReadEndElement("BoosterGUIDs");
	}

	public override string ToString()
	{
		return string.Format("{0} BoosterDefinitionName: {1}", base.ToString(), this.BoosterDefinitionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.BoosterDefinitionName = (StaticString)reader.ReadString();
		uint boosterCount = reader.ReadUInt32();
		List<GameEntityGUID> boosterGUIDs = new List<GameEntityGUID>();
		for (long i = 0; i < boosterCount; i++)
		{
			boosterGUIDs.Add((GameEntityGUID)reader.ReadUInt64());
		}
		this.BoosterGUID = boosterGUIDs.ToArray();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<string>("BoosterDefinitionName", (string)this.BoosterDefinitionName);
		writer.WriteStartElement("BoosterGUIDs");
		int boosterCount = (this.BoosterGUID == null ? 0 : this.BoosterGUID.Length);
		writer.WriteAttributeString<int>("Count", boosterCount);
		for (int i = 0; i < boosterCount; i++)
		{
			writer.WriteElementString<ulong>("BoosterGUID", (ulong)this.BoosterGUID[i]);
		}
		writer.WriteEndElement();
	}
}
