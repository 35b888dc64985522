/*
 * Wraps another diplomatic term that the providing empire offers to a third empire, picked from
 * the empires both parties know. Initialize looks up the allowed treaty names as definitions, gets
 * the current game, and re-picks the stored empire through ChangeEmpire. ChangeEmpire builds
 * ProposedTerm from the first allowed definition whose prerequisites pass, and wraps that term's
 * costs. Only ChosenEmpireIndex is serialized, so the proposed term is rebuilt from it after every
 * read. CanApply rebuilds a missing term and checks its prerequisites. Applying forwards to the
 * proposed term and then notifies a signed event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;

public class DiplomaticTermProposal : DiplomaticTerm, IDiplomaticTermManagement
{
	/// <summary>
	/// One slot per AllowedTreaties entry, in the same order. A slot stays null when the name
	/// lookup fails or the definition is negotiation-only, so every loop over this array skips null
	/// entries.
	/// </summary>
	private DiplomaticTermDefinition[] availableDiplomaticTermDefinition;

	private Game game;

	/// <summary>
	/// Replaced by ChangeEmpire with one DiplomaticCostProposal per cost of the proposed term. It
	/// is set to null when no term can be built, so DiplomaticCosts may return null.
	/// </summary>
	private IDiplomaticCost[] diplomaticCosts = new IDiplomaticCost[0];

	public DiplomaticTerm ProposedTerm { get; private set; }

	/// <summary>
	/// -1 means no empire is chosen. Any other value is an index into game.Empires.
	/// </summary>
	public int ChosenEmpireIndex { get; private set; }

	public Empire ChosenEmpire
	{
		get
		{
			if (ChosenEmpireIndex < 0)
			{
				return null;
			}
			return this.game.Empires[ChosenEmpireIndex];
		}
	}

	public override IDiplomaticCost[] DiplomaticCosts
	{
		get
		{
			return diplomaticCosts;
		}
	}

	public DiplomaticTermProposal(DiplomaticTermProposalDefinition proposalDefinition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives)
		: base(proposalDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		// Set before Initialize so that Initialize calls ChangeEmpire(null, null), which leaves no
		// term until an empire is picked below.
		ChosenEmpireIndex = -1;
		Initialize();
		// A new proposal names the first valid empire, the one the term line's drop list shows
		// first; with none, no empire is chosen.
		List<Empire> validEmpires = new List<Empire>();
		// With a non-null list, a true result means at least one empire was added, so
		// validEmpires[0] exists.
		if (this.game != null && this.availableDiplomaticTermDefinition != null && this.TryGetValidEmpires(null, ref validEmpires))
		{
			ChangeEmpire(null, validEmpires[0]);
		}
	}

	/// <summary>
	/// Used only by Clone. It takes the game and the resolved definitions directly and skips
	/// Initialize. Clone calls ChangeEmpire right after, which sets the index, the term and the
	/// costs.
	/// </summary>
	private DiplomaticTermProposal(DiplomaticTermProposalDefinition proposalDefinition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, Game game, DiplomaticTermDefinition[] availableDiplomaticTermDefinition)
		: base(proposalDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.game = game;
		this.availableDiplomaticTermDefinition = availableDiplomaticTermDefinition;
	}

	/// <summary>
	/// Does nothing and sends no event when ProposedTerm is null or does not implement
	/// IDiplomaticTermManagement.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects()
	{
		if (this.ProposedTerm is IDiplomaticTermManagement)
		{
			((IDiplomaticTermManagement)this.ProposedTerm).ApplyEffects();
			IEventService eventService = Services.GetService<IEventService>();
			eventService.Notify(new EventDiplomaticTermProposalSigned(this.ChosenEmpire, this));
		}
	}

	/// <summary>
	/// Two proposals count as equal when they have the same providing empire, whatever their
	/// definition or chosen empire.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermProposal diplomaticTermProposal = other as DiplomaticTermProposal;
		if (diplomaticTermProposal == null)
		{
			return false;
		}
		return diplomaticTermProposal.EmpireWhichProvides == this.EmpireWhichProvides;
	}

	public override bool CanApply(IDiplomaticContract diplomaticContract, params string[] flags)
	{
		if (!base.CanApply(diplomaticContract, flags))
		{
			return false;
		}
		// Rebuilds a missing term, this time against the real contract. If no definition passes,
		// ChangeEmpire resets the index to -1 and the term stays null, so the next check returns
		// false.
		if (ProposedTerm == null && ChosenEmpireIndex != -1)
		{
			ChangeEmpire(diplomaticContract, this.game.Empires[ChosenEmpireIndex]);
		}
		if (ProposedTerm == null)
		{
			return false;
		}
		// The check uses the proposed term's own definition and empires: the provider is both
		// proposer and provider, and the chosen empire receives.
		if (!DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(ProposedTerm.Definition, diplomaticContract, ProposedTerm.EmpireWhichProposes, ProposedTerm.EmpireWhichProvides, ProposedTerm.EmpireWhichReceives, flags))
		{
			return false;
		}
		return true;
	}

	public override bool CheckTermDataValidity()
	{
		if (!base.CheckTermDataValidity())
		{
			return false;
		}
		// Having no proposed term counts as valid. Otherwise the proposed term's own check
		// decides.
		return ProposedTerm == null || ProposedTerm.CheckTermDataValidity();
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Only the index follows the base data. Unpack reads it back in the same order and
		// rebuilds the term.
		writer.Write(this.ChosenEmpireIndex);
	}

	public override void ReadXml(XmlReader reader)
	{
		// Read before the base content, matching WriteXml, which writes the attribute first.
		this.ChosenEmpireIndex = reader.GetAttribute<int>("ChosenEmpireIndex");
		base.ReadXml(reader);
		// Runs after base.ReadXml so that Definition is set. It resolves the definitions and
		// rebuilds the term from the index read above.
		this.Initialize();
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ChosenEmpireIndex = reader.ReadInt32();
		this.Initialize();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("ChosenEmpireIndex", this.ChosenEmpireIndex);
		base.WriteXml(writer);
	}

	/// <summary>
	/// A candidate is any empire, other than the provider and the receiver, with which both of them
	/// have a relation that is neither Unknown nor Dead. It must also pass the prerequisites of at
	/// least one allowed definition, with the provider as proposer and provider and the candidate
	/// as receiver. A null list returns at the first match. A list gets each match added once and
	/// is never cleared.
	/// </summary>
	public bool TryGetValidEmpires(IDiplomaticContract diplomaticContract, ref List<Empire> empires)
	{
		DepartmentOfForeignAffairs providerForeignAffairs = this.EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		DepartmentOfForeignAffairs receiverForeignAffairs = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		bool result = false;
		for (int i = 0; i < providerForeignAffairs.DiplomaticRelations.Count; i++)
		{
			if (providerForeignAffairs.DiplomaticRelations[i] != null && providerForeignAffairs.DiplomaticRelations[i].State != null && providerForeignAffairs.DiplomaticRelations[i].State.Name != DiplomaticRelationState.Names.Unknown && providerForeignAffairs.DiplomaticRelations[i].State.Name != DiplomaticRelationState.Names.Dead)
			{
				// OtherEmpireIndex is used directly as an index into game.Empires.
				Empire empire = this.game.Empires[providerForeignAffairs.DiplomaticRelations[i].OtherEmpireIndex];
				if (!(EmpireWhichProvides.Index == empire.Index) && !(EmpireWhichReceives.Index == empire.Index))
				{
					DiplomaticRelation diplomaticRelation = receiverForeignAffairs.GetDiplomaticRelation(empire);
					if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name != DiplomaticRelationState.Names.Unknown && diplomaticRelation.State.Name != DiplomaticRelationState.Names.Dead)
					{
						for (int j = 0; j < this.availableDiplomaticTermDefinition.Length; j++)
						{
							if (this.availableDiplomaticTermDefinition[j] != null && DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(this.availableDiplomaticTermDefinition[j], diplomaticContract, this.EmpireWhichProvides, this.EmpireWhichProvides, empire))
							{
								result = true;
								if (empires != null)
								{
									empires.Add(empire);
									// Stops at the first definition that passes, so an empire
									// matching two definitions is still added only once.
									break;
								}
								return true;
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Only a MajorEmpire can be chosen. A null empire, a non-major empire, or no passing
	/// definition clears the term, sets the index to -1 and sets the costs to null. Otherwise the
	/// first passing definition in AllowedTreaties order wins.
	/// </summary>
	public void ChangeEmpire(IDiplomaticContract diplomaticContract, Empire chosenEmpire)
	{
		DiplomaticTermDefinition diplomaticTermDefinition = null;
		if (chosenEmpire is MajorEmpire)
		{
			for (int i = 0; i < this.availableDiplomaticTermDefinition.Length; i++)
			{
				if (this.availableDiplomaticTermDefinition[i] != null && DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(this.availableDiplomaticTermDefinition[i], diplomaticContract, this.EmpireWhichProvides, this.EmpireWhichProvides, chosenEmpire))
				{
					diplomaticTermDefinition = this.availableDiplomaticTermDefinition[i];
					break;
				}
			}
		}
		if (diplomaticTermDefinition != null)
		{
			this.ProposedTerm = this.GetValidProposedTermFromDefinition(diplomaticTermDefinition, chosenEmpire);
			this.ChosenEmpireIndex = chosenEmpire.Index;
			// The costs are wrapped one-to-one, in the proposed term's order.
			this.diplomaticCosts = new IDiplomaticCost[this.ProposedTerm.DiplomaticCosts.Length];
			for (int j = 0; j < this.diplomaticCosts.Length; j++)
			{
				this.diplomaticCosts[j] = new DiplomaticCostProposal(this.ProposedTerm.DiplomaticCosts[j]);
			}
		}
		else
		{
			this.ProposedTerm = null;
			this.ChosenEmpireIndex = -1;
			this.diplomaticCosts = null;
		}
	}

	/// <summary>
	/// The copy gets a freshly built proposed term for the same chosen empire. When ChosenEmpire is
	/// null, ChangeEmpire leaves the copy with nothing chosen.
	/// </summary>
	public DiplomaticTermProposal Clone()
	{
		DiplomaticTermProposal diplomaticTermProposal = new DiplomaticTermProposal(this.Definition as DiplomaticTermProposalDefinition, this.EmpireWhichProposes, this.EmpireWhichProvides, this.EmpireWhichReceives, this.game, this.availableDiplomaticTermDefinition);
		diplomaticTermProposal.ChangeEmpire(null, this.ChosenEmpire);
		return diplomaticTermProposal;
	}

	private void Initialize()
	{
		// Without a definition, the method returns before the game and the definitions are set.
		if (base.Definition == null)
		{
			return;
		}
		DiplomaticTermProposalDefinition diplomaticTermProposalDefinition = base.Definition as DiplomaticTermProposalDefinition;
		if (diplomaticTermProposalDefinition != null)
		{
			this.availableDiplomaticTermDefinition = new DiplomaticTermDefinition[diplomaticTermProposalDefinition.AllowedTreaties.Length];
			IDatabase<DepartmentOfForeignAffairs.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>();
			for (int i = 0; i < this.availableDiplomaticTermDefinition.Length; i++)
			{
				// A name is looked up in the ConstructibleElement database. A missing name or a
				// negotiation definition is logged and leaves its slot null.
				if (!database.TryGetValue(diplomaticTermProposalDefinition.AllowedTreaties[i].Name, out DepartmentOfForeignAffairs.ConstructibleElement constructibleElement))
				{
					Diagnostics.LogWarning("Couldn't find diplomatic term definition.");
				}
				else if ((constructibleElement as DiplomaticTermDefinition).PropositionMethod == PropositionMethod.Negotiation)
				{
					Diagnostics.LogWarning("You tried to build a proposal with a negotiation diplomatic term definition.");
				}
				else
				{
					this.availableDiplomaticTermDefinition[i] = (constructibleElement as DiplomaticTermDefinition);
				}
			}
		}
		IGameService gameService = Services.GetService<IGameService>();
		// The game is taken from the game service on every call.
		this.game = (gameService.Game as Game);
		// Re-checks the stored empire without a contract. If no definition passes any more, the
		// index drops to -1.
		if (ChosenEmpireIndex >= 0)
		{
			ChangeEmpire(null, this.game.Empires[ChosenEmpireIndex]);
		}
		else
		{
			ChangeEmpire(null, null);
		}
	}

	/// <summary>
	/// Relation-state definitions get the specialized term and all others a plain DiplomaticTerm.
	/// Both are built with the provider as proposer and provider and the chosen empire as receiver.
	/// </summary>
	private DiplomaticTerm GetValidProposedTermFromDefinition(DiplomaticTermDefinition selectedProposedTerm, Empire chosenEmpire)
	{
		DiplomaticTermDiplomaticRelationStateDefinition diplomaticTermDiplomaticRelationStateDefinition = selectedProposedTerm as DiplomaticTermDiplomaticRelationStateDefinition;
		if (diplomaticTermDiplomaticRelationStateDefinition != null)
		{
			return new DiplomaticTermDiplomaticRelationState(diplomaticTermDiplomaticRelationStateDefinition, EmpireWhichProvides, EmpireWhichProvides, chosenEmpire);
		}
		return new DiplomaticTerm(selectedProposedTerm, EmpireWhichProvides, EmpireWhichProvides, chosenEmpire);
	}
}
