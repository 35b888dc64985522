using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A contract between two empires: the terms one empire proposes to the other. It is drafted in
/// negotiation (terms added, refreshed or removed by index), then proposed; the receiver signs,
/// refuses or ignores it. A declaration (e.g. of war) needs no answer: it is signed by its proposer.
/// The empire which initiated the contract stays the same; the one which proposes it changes when
/// the receiver takes a proposed contract back into negotiation to answer it.
/// </summary>
public class DiplomaticContract : IGameEntity, IDiplomaticContract, IDiplomaticContractManagement, IXmlSerializable
{
	private readonly List<DiplomaticTerm> terms = new List<DiplomaticTerm>();

	private int nextTermIndex;

	public DiplomaticContract()
	{
		this.GUID = GameEntityGUID.Zero;
		this.State = DiplomaticContractState.Negotiation;
	}

	public DiplomaticContract(GameEntityGUID guid, Empire empireWhichInitiated, Empire empireWhichReceives)
		: this()
	{
		if (empireWhichInitiated == null)
		{
			throw new ArgumentNullException("empireWhichInitiated");
		}

		if (empireWhichReceives == null)
		{
			throw new ArgumentNullException("empireWhichReceives");
		}

		this.GUID = guid;
		this.EmpireWhichInitiated = empireWhichInitiated;
		this.EmpireWhichProposes = empireWhichInitiated;
		this.EmpireWhichReceives = empireWhichReceives;
	}

	public Empire EmpireWhichInitiated { get; private set; }

	public Empire EmpireWhichProposes { get; private set; }

	public Empire EmpireWhichReceives { get; private set; }

	public GameEntityGUID GUID { get; private set; }

	/// <summary>
	/// Grows at each change of the terms, so that a view knows it must refresh.
	/// </summary>
	public int ContractRevisionNumber { get; private set; }

	public DiplomaticContractState State { get; private set; }

	public ReadOnlyCollection<DiplomaticTerm> Terms
	{
		get
		{
			return this.terms.AsReadOnly();
		}
	}

	/// <summary>
	/// Adds a term (which gets the next free index), refreshes the term of an index with a new one,
	/// or removes the term of an index. Terms change only while the contract is in negotiation.
	/// </summary>
	public void ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange)
	{
		if (diplomaticTermChange == null)
		{
			throw new ArgumentNullException("diplomaticTermChange");
		}

		if (this.State != DiplomaticContractState.Negotiation)
		{
			Diagnostics.LogWarning("Can't change the terms of contract {0}: it is {1}.", this.GUID, this.State);
			return;
		}

		switch (diplomaticTermChange.Action)
		{
		case CollectionChangeAction.Add:
		{
			Diagnostics.Assert(diplomaticTermChange.Term != null);
			diplomaticTermChange.Term.Index = this.nextTermIndex++;
			this.terms.Add(diplomaticTermChange.Term);
			break;
		}

		case CollectionChangeAction.Refresh:
		{
			int index = this.terms.FindIndex((DiplomaticTerm term) => term.Index == diplomaticTermChange.Index);
			if (index < 0)
			{
				Diagnostics.LogWarning("Contract {0} has no term of index {1} to refresh.", this.GUID, diplomaticTermChange.Index);
				return;
			}

			diplomaticTermChange.Term.Index = diplomaticTermChange.Index;
			this.terms[index] = diplomaticTermChange.Term;
			break;
		}

		case CollectionChangeAction.Remove:
		{
			if (this.terms.RemoveAll((DiplomaticTerm term) => term.Index == diplomaticTermChange.Index) == 0)
			{
				Diagnostics.LogWarning("Contract {0} has no term of index {1} to remove.", this.GUID, diplomaticTermChange.Index);
				return;
			}

			break;
		}
		}

		this.ContractRevisionNumber++;
	}

	/// <summary>
	/// The contract's terms are all declarations or all negotiated (a term of the other kind can't
	/// be added); an empty contract is negotiated.
	/// </summary>
	public DiplomaticTerm.PropositionMethod GetPropositionMethod()
	{
		if (this.terms.Count == 0 || this.terms[0].Definition == null)
		{
			return DiplomaticTerm.PropositionMethod.Negotiation;
		}

		return this.terms[0].Definition.PropositionMethod;
	}

	/// <summary>
	/// A contract in negotiation can be proposed when it has terms that all apply (a declaration is
	/// signed at once instead), or dropped (ignored). A proposed contract can be signed when its
	/// terms still apply, refused, ignored, or taken back into negotiation. Signed, refused and
	/// ignored contracts are over.
	/// </summary>
	public bool IsTransitionPossible(DiplomaticContractState destinationState)
	{
		switch (this.State)
		{
		case DiplomaticContractState.Negotiation:
			switch (destinationState)
			{
			case DiplomaticContractState.Proposed:
				return this.GetPropositionMethod() == DiplomaticTerm.PropositionMethod.Negotiation && this.AreTermsApplicable();
			case DiplomaticContractState.Signed:
				return this.GetPropositionMethod() == DiplomaticTerm.PropositionMethod.Declaration && this.AreTermsApplicable();
			case DiplomaticContractState.Ignored:
				return true;
			default:
				return false;
			}

		case DiplomaticContractState.Proposed:
			switch (destinationState)
			{
			case DiplomaticContractState.Signed:
				return this.AreTermsApplicable();
			case DiplomaticContractState.Negotiation:
			case DiplomaticContractState.Refused:
			case DiplomaticContractState.Ignored:
				return true;
			default:
				return false;
			}

		default:
			return false;
		}
	}

	public virtual void ReadXml(XmlReader reader)
	{
		this.GUID = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
		this.State = (DiplomaticContractState)reader.GetAttribute<int>("State");
		this.nextTermIndex = reader.GetAttribute<int>("NextTermIndex");
		Empire[] empires = DiplomaticContract.GetEmpires();
		this.EmpireWhichInitiated = DiplomaticContract.GetEmpire(empires, reader.GetAttribute<int>("EmpireWhichInitiated"));
		this.EmpireWhichProposes = DiplomaticContract.GetEmpire(empires, reader.GetAttribute<int>("EmpireWhichProposes"));
		this.EmpireWhichReceives = DiplomaticContract.GetEmpire(empires, reader.GetAttribute<int>("EmpireWhichReceives"));
		int count = reader.GetAttribute<int>("TermCount");
		reader.ReadStartElement();
		this.terms.Clear();
		for (int index = 0; index < count; index++)
		{
			string typeName = System.Xml.XmlConvert.DecodeName(reader.LocalName);
			Type type = typeof(DiplomaticTerm).Assembly.GetType(typeName, false);
			if (type == null || !typeof(DiplomaticTerm).IsAssignableFrom(type))
			{
				Diagnostics.LogWarning("No diplomatic term of type '{0}', the xml node has been skipped.", typeName);
				reader.Skip();
				continue;
			}

			DiplomaticTerm term = (DiplomaticTerm)FormatterServices.GetUninitializedObject(type);
			reader.ReadElementSerializable<DiplomaticTerm>(ref term);
			this.terms.Add(term);
		}
	}

	/// <summary>
	/// Sets the contract's state; taking a proposed contract back into negotiation makes its
	/// receiver the one which proposes it.
	/// </summary>
	public void SetDiplomaticState(DiplomaticContractState destinationState)
	{
		if (this.State == DiplomaticContractState.Proposed && destinationState == DiplomaticContractState.Negotiation)
		{
			Empire empireWhichProposes = this.EmpireWhichProposes;
			this.EmpireWhichProposes = this.EmpireWhichReceives;
			this.EmpireWhichReceives = empireWhichProposes;
		}

		this.State = destinationState;
	}

	public override string ToString()
	{
		return string.Format("Contract {0:X8} ({1}) {2} -> {3}, {4} term(s)", (ulong)this.GUID, this.State, (this.EmpireWhichProposes != null) ? this.EmpireWhichProposes.Index : -1, (this.EmpireWhichReceives != null) ? this.EmpireWhichReceives.Index : -1, this.terms.Count);
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GUID", (ulong)this.GUID);
		writer.WriteAttributeString<int>("State", (int)this.State);
		writer.WriteAttributeString<int>("NextTermIndex", this.nextTermIndex);
		writer.WriteAttributeString<int>("EmpireWhichInitiated", (this.EmpireWhichInitiated != null) ? this.EmpireWhichInitiated.Index : -1);
		writer.WriteAttributeString<int>("EmpireWhichProposes", (this.EmpireWhichProposes != null) ? this.EmpireWhichProposes.Index : -1);
		writer.WriteAttributeString<int>("EmpireWhichReceives", (this.EmpireWhichReceives != null) ? this.EmpireWhichReceives.Index : -1);
		writer.WriteAttributeString<int>("TermCount", this.terms.Count);
		for (int index = 0; index < this.terms.Count; index++)
		{
			IXmlSerializable term = this.terms[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref term);
		}
	}

	private static Empire GetEmpire(Empire[] empires, int index)
	{
		if (empires == null || index < 0 || index >= empires.Length)
		{
			return null;
		}

		return empires[index];
	}

	private static Empire[] GetEmpires()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		return (game != null) ? game.Empires : null;
	}

	private bool AreTermsApplicable()
	{
		if (this.terms.Count == 0)
		{
			return false;
		}

		for (int index = 0; index < this.terms.Count; index++)
		{
			if (!this.terms[index].CheckTermDataValidity() || !this.terms[index].CanApply(this))
			{
				return false;
			}
		}

		return true;
	}
}
