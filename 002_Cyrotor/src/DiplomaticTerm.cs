/*
 * Represents one clause of a diplomatic contract: a definition plus the empires that propose,
 * provide and receive it. CanApply checks the term against its contract, and ApplyEffects pushes
 * the definition's ability changes and score modifiers into the foreign affairs agencies of both
 * empires. Two persistence paths exist: XML through ReadXml and WriteXml, and a binary form
 * through Pack and Unpack. Both resolve the definition by name from the constructible-element
 * database and the empires by index from the current game. A game with its empires must therefore
 * be available before a term is read.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Net;
using System.IO;
using UnityEngine;

public class DiplomaticTerm : IXmlSerializable, IDiplomaticTermManagement, IEquatable<DiplomaticTerm>
{
	/// <summary>
	/// Chooses which side's agency records an effect. On an ability change, None means fall back to
	/// the definition's method.
	/// </summary>
	public enum ApplicationMethod
	{
		ReceiverOnly,
		ProviderOnly,
		Symetric,
		None
	}

	public enum PropositionMethod
	{
		Declaration,
		Negotiation
	}

	/// <summary>
	/// Set once in the constructor from a tuple of the definition and the three empires. Pack and
	/// Unpack copy it as a raw value instead of recomputing it.
	/// </summary>
	private int hashCode = -1;

	public virtual IDiplomaticCost[] DiplomaticCosts
	{
		get
		{
			return this.Definition.DiplomaticCosts;
		}
	}

	public DiplomaticTermDefinition Definition
	{
		get;
		private set;
	}

	public Empire EmpireWhichProposes
	{
		get;
		private set;
	}

	public Empire EmpireWhichProvides
	{
		get;
		private set;
	}

	public Empire EmpireWhichReceives
	{
		get;
		private set;
	}

	/// <summary>
	/// The term's position within its contract, -1 until assigned. CanApply uses it to tell this
	/// term apart from an equal term at another position.
	/// </summary>
	public int Index
	{
		get;
		set;
	}

	public DiplomaticTerm(DiplomaticTermDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		this.Index = -1;
		this.Definition = definition;
		this.EmpireWhichProposes = empireWhichProposes;
		this.EmpireWhichProvides = empireWhichProvides;
		this.EmpireWhichReceives = empireWhichReceives;
		this.hashCode = (new Tuple<DiplomaticTermDefinition, Empire, Empire, Empire>(this.Definition, this.EmpireWhichProposes, this.EmpireWhichProvides, this.EmpireWhichReceives)).GetHashCode();
	}

	/// <summary>
	/// Passes only if all checks pass, in order. First, the definition's own prerequisites must
	/// pass through the foreign affairs department. Then, if the contract already has terms, the
	/// proposition method must match. Finally, no term at a different Index may be equal to this
	/// one.
	/// </summary>
	public virtual bool CanApply(IDiplomaticContract diplomaticContract, params string[] flags)
	{
		if (!DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(this.Definition, diplomaticContract, this.EmpireWhichProposes, this.EmpireWhichProvides, this.EmpireWhichReceives, flags))
		{
			return false;
		}
		Diagnostics.Assert(diplomaticContract.Terms != null);
		// An empty contract skips the proposition-method checks entirely.
		if (diplomaticContract.Terms.Count > 0)
		{
			Diagnostics.Assert(this.Definition != null);
			DiplomaticTerm.PropositionMethod propositionMethod = diplomaticContract.GetPropositionMethod();
			if (propositionMethod != this.Definition.PropositionMethod)
			{
				return false;
			}
			Diagnostics.Assert(diplomaticContract.Terms != null);
			// For declaration contracts that already hold terms, the term must already be among
			// them; a term equal to none of them is refused.
			if (propositionMethod == DiplomaticTerm.PropositionMethod.Declaration && !diplomaticContract.Terms.Contains(this))
			{
				return false;
			}
		}
		for (int i = 0; i < diplomaticContract.Terms.Count; i++)
		{
			DiplomaticTerm term = diplomaticContract.Terms[i];
			Diagnostics.Assert(term != null);
			// Example: with this term at Index 2 and an equal term at Index 0, the check fails.
			// The entry at Index 2 itself is skipped by the index test, so a term already in the
			// contract still passes.
			if (term.Index != this.Index && term.Equals(this))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns false when the definition or any of the three empires is missing. ReadXml leaves
	/// Definition null when the database lookup fails, so this catches that case.
	/// </summary>
	public virtual bool CheckTermDataValidity()
	{
		if (this.Definition == null)
		{
			return false;
		}
		if (this.EmpireWhichProposes == null || this.EmpireWhichProvides == null || this.EmpireWhichReceives == null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// agency belongs to the provider and foreignAffairsManagment to the receiver. Each ability
	/// change uses its own override unless that is None, in which case the definition's method
	/// applies.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects()
	{
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		IForeignAffairsManagment agency = this.EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		IForeignAffairsManagment foreignAffairsManagment = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		Diagnostics.Assert(agency != null && foreignAffairsManagment != null);
		Diagnostics.Assert(this.Definition != null);
		if (this.Definition.DiplomaticAbilityChanges != null)
		{
			for (int i = 0; i < this.Definition.DiplomaticAbilityChanges.Length; i++)
			{
				DiplomaticAbilityChange diplomaticAbilityChange = this.Definition.DiplomaticAbilityChanges[i];
				DiplomaticTerm.ApplicationMethod applicationMethodOverride = (diplomaticAbilityChange.ApplicationMethodOverride == DiplomaticTerm.ApplicationMethod.None ? this.Definition.ApplicationMethod : diplomaticAbilityChange.ApplicationMethodOverride);
				DiplomaticTerm.ApplicationMethod applicationMethod = applicationMethodOverride;
				switch (applicationMethod)
				{
					// ProviderOnly records the change on the receiver's agency, keyed by the
					// provider. ReceiverOnly records it on the provider's agency, keyed by the
					// receiver. Symetric does both, and None or any other value applies nothing.
					case DiplomaticTerm.ApplicationMethod.ProviderOnly:
					{
						foreignAffairsManagment.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichProvides, diplomaticAbilityChange);
						break;
					}
					case DiplomaticTerm.ApplicationMethod.ReceiverOnly:
					{
						agency.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichReceives, diplomaticAbilityChange);
						break;
					}
					case DiplomaticTerm.ApplicationMethod.Symetric:
					{
						agency.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichReceives, diplomaticAbilityChange);
						foreignAffairsManagment.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichProvides, diplomaticAbilityChange);
						break;
					}
				}
			}
		}
		// Score modifiers use only the definition's method, with no per-item override. The mapping
		// runs the other way from ability changes: ProviderOnly adds the modifier on the
		// provider's agency toward the receiver.
		StaticString diplomaticRelationScoreModifierReference = (StaticString)this.Definition.DiplomaticRelationScoreModifierReference;
		if (!StaticString.IsNullOrEmpty(diplomaticRelationScoreModifierReference))
		{
			switch (this.Definition.ApplicationMethod)
			{
				case DiplomaticTerm.ApplicationMethod.ProviderOnly:
				{
					agency.AddDiplomaticRelationScoreModifier(this.EmpireWhichReceives, diplomaticRelationScoreModifierReference);
					break;
				}
				case DiplomaticTerm.ApplicationMethod.ReceiverOnly:
				{
					foreignAffairsManagment.AddDiplomaticRelationScoreModifier(this.EmpireWhichProvides, diplomaticRelationScoreModifierReference);
					break;
				}
				case DiplomaticTerm.ApplicationMethod.Symetric:
				{
					agency.AddDiplomaticRelationScoreModifier(this.EmpireWhichReceives, diplomaticRelationScoreModifierReference);
					foreignAffairsManagment.AddDiplomaticRelationScoreModifier(this.EmpireWhichProvides, diplomaticRelationScoreModifierReference);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Two terms are equal when they share the definition name and the indexes of all three
	/// empires. Object identity and the term's Index play no part, so separately built copies of
	/// the same clause compare equal.
	/// </summary>
	public virtual bool Equals(DiplomaticTerm other)
	{
		if (other == null)
		{
			return false;
		}
		Diagnostics.Assert(this.Definition != null && other.Definition != null);
		if (this.Definition.Name != other.Definition.Name)
		{
			return false;
		}
		Diagnostics.Assert(this.EmpireWhichProposes != null && other.EmpireWhichProposes != null);
		if (this.EmpireWhichProposes.Index != other.EmpireWhichProposes.Index)
		{
			return false;
		}
		Diagnostics.Assert(this.EmpireWhichProvides != null && other.EmpireWhichProvides != null);
		if (this.EmpireWhichProvides.Index != other.EmpireWhichProvides.Index)
		{
			return false;
		}
		Diagnostics.Assert(this.EmpireWhichReceives != null && other.EmpireWhichReceives != null);
		if (this.EmpireWhichReceives.Index != other.EmpireWhichReceives.Index)
		{
			return false;
		}
		return true;
	}

	public override int GetHashCode()
	{
		return this.hashCode;
	}

	/// <summary>
	/// Binary layout: the definition name, then the proposer, provider and receiver indexes and the
	/// term Index, each passed through HostToNetworkOrder, then the cached hash without conversion.
	/// Unpack reads the same fields in this order, and subclasses append their own data after
	/// calling this.
	/// </summary>
	public virtual void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		Diagnostics.Assert(this.Definition != null && !StaticString.IsNullOrEmpty(this.Definition.Name));
		writer.Write(this.Definition.Name.ToString());
		Diagnostics.Assert(this.EmpireWhichProposes != null && this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		writer.Write(IPAddress.HostToNetworkOrder(this.EmpireWhichProposes.Index));
		writer.Write(IPAddress.HostToNetworkOrder(this.EmpireWhichProvides.Index));
		writer.Write(IPAddress.HostToNetworkOrder(this.EmpireWhichReceives.Index));
		writer.Write(IPAddress.HostToNetworkOrder(this.Index));
		writer.Write(this.hashCode);
	}

	/// <summary>
	/// Reads Index, DefinitionReference and the three empire indexes in the order WriteXml writes
	/// them. A definition missing from the database only logs a warning and leaves Definition null.
	/// No end element is read here, so subclasses can keep reading their own elements after calling
	/// the base.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
		this.Index = reader.ReadElementString<int>("Index");
		StaticString staticString = (StaticString)reader.ReadElementString<string>("DefinitionReference");
		IDatabase<DepartmentOfForeignAffairs.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false);
		Diagnostics.Assert(database != null);
		DepartmentOfForeignAffairs.ConstructibleElement constructibleElement;
		if (!database.TryGetValue(staticString, out constructibleElement))
		{
			Diagnostics.LogWarning("Can't retrieve term definition {0}.", new object[] { staticString });
		}
		this.Definition = constructibleElement as DiplomaticTermDefinition;
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		Game game = service.Game as Game;
		Diagnostics.Assert(game != null);
		Empire[] empires = game.Empires;
		Diagnostics.Assert(empires != null);
		int empireWhichProposesIndex = reader.ReadElementString<int>("EmpireWhichProposesIndex");
		int empireWhichProvidesIndex = reader.ReadElementString<int>("EmpireWhichProvidesIndex");
		int empireWhichReceivesIndex = reader.ReadElementString<int>("EmpireWhichReceivesIndex");
		this.EmpireWhichProposes = empires[empireWhichProposesIndex];
		this.EmpireWhichProvides = empires[empireWhichProvidesIndex];
		this.EmpireWhichReceives = empires[empireWhichReceivesIndex];
	}

	/// <summary>
	/// A missing empire prints as -1. Definition is read without a check, so it must be set.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0} Proposer: {1} Provider: {2} Receiver: {3}", new object[]
		{
			this.Definition.Name,
			(this.EmpireWhichProposes == null ? -1 : this.EmpireWhichProposes.Index),
			(this.EmpireWhichProvides == null ? -1 : this.EmpireWhichProvides.Index),
			(this.EmpireWhichReceives == null ? -1 : this.EmpireWhichReceives.Index)
		});
	}

	/// <summary>
	/// Mirrors Pack field by field. DiplomaticTermChange creates terms without running a
	/// constructor, so this method must set every property, including the hash. A missing
	/// definition logs an error. Each empire index is checked against the game's empire array, and
	/// an out-of-range value throws ArgumentOutOfRangeException.
	/// </summary>
	public virtual void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		StaticString definitionName = (StaticString)reader.ReadString();
		IDatabase<DepartmentOfForeignAffairs.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false);
		Diagnostics.Assert(database != null);
		DepartmentOfForeignAffairs.ConstructibleElement constructibleElement;
		if (!database.TryGetValue(definitionName, out constructibleElement))
		{
			Diagnostics.LogError("Can't retrieve diplomatic term definition {0} in database.", new object[] { definitionName });
		}
		this.Definition = constructibleElement as DiplomaticTermDefinition;
		Diagnostics.Assert(this.Definition != null);
		int empireWhichProposesIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		int empireWhichProvidesIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		int empireWhichReceivesIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		IGameService service = Services.GetService<IGameService>();
		Game game = service.Game as Game;
		Empire[] empires = game.Empires;
		Diagnostics.Assert(empireWhichProposesIndex >= 0 && empireWhichProposesIndex < empires.Length);
		if (empireWhichProposesIndex < 0 || empireWhichProposesIndex >= empires.Length)
		{
			throw new ArgumentOutOfRangeException("EmpireWhichProposes");
		}
		this.EmpireWhichProposes = empires[empireWhichProposesIndex];
		Diagnostics.Assert(empireWhichProvidesIndex >= 0 && empireWhichProvidesIndex < empires.Length);
		if (empireWhichProvidesIndex < 0 || empireWhichProvidesIndex >= empires.Length)
		{
			throw new ArgumentOutOfRangeException("EmpireWhichProvides");
		}
		this.EmpireWhichProvides = empires[empireWhichProvidesIndex];
		Diagnostics.Assert(empireWhichReceivesIndex >= 0 && empireWhichReceivesIndex < empires.Length);
		if (empireWhichReceivesIndex < 0 || empireWhichReceivesIndex >= empires.Length)
		{
			throw new ArgumentOutOfRangeException("EmpireWhichReceives");
		}
		this.EmpireWhichReceives = empires[empireWhichReceivesIndex];
		this.Index = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		this.hashCode = reader.ReadInt32();
	}

	/// <summary>
	/// Writes elements in the order ReadXml expects them. The cached hash is not part of the XML
	/// form.
	/// </summary>
	public virtual void WriteXml(XmlWriter writer)
	{
		Diagnostics.Assert(this.Definition != null && !StaticString.IsNullOrEmpty(this.Definition.Name));
		writer.WriteElementString<int>("Index", this.Index);
		writer.WriteElementString<string>("DefinitionReference", this.Definition.Name.ToString());
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichProposes != null && this.EmpireWhichReceives != null);
		writer.WriteElementString<int>("EmpireWhichProposesIndex", this.EmpireWhichProposes.Index);
		writer.WriteElementString<int>("EmpireWhichProvidesIndex", this.EmpireWhichProvides.Index);
		writer.WriteElementString<int>("EmpireWhichReceivesIndex", this.EmpireWhichReceives.Index);
	}
}
