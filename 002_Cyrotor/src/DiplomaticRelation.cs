/*
 * Describes one direction only, the owner toward the other empire; DiplomacyManager reaches the
 * reverse direction through the other empire's DepartmentOfForeignAffairs and sets it separately.
 * All the category score properties read from the one DiplomaticRelationScore, whose modifiers are
 * added and removed through thin wrapper methods here. The current turn comes from the game
 * service, or is 0 without a game, and it stamps both the start of a state and the activation
 * check of abilities. AddDiplomaticAbility activates an ability at once if its turn has come, and
 * EndTurnUpdate activates the rest later. WriteXml writes the attributes, then the ability
 * elements, then the score, and ReadXml reads them back in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// How one empire (the owner) stands with another: the relation state (unknown, war, peace...),
/// since which turn, the diplomatic abilities the owner holds toward the other (an ability is
/// active when its activation turn has come), and the relation score, whose categories are the
/// affinity and the chaos scores the diplomatic terms weigh.
/// </summary>
public class DiplomaticRelation : IDiplomaticRelationManagment, IXmlSerializable
{
	/// <summary>
	/// AddDiplomaticAbility keeps one ability per name, while ReadXml fills this list from the save
	/// directly.
	/// </summary>
	private readonly List<DiplomaticAbility> diplomaticAbilities = new List<DiplomaticAbility>();

	public DiplomaticRelation(int ownerEmpireIndex, int otherEmpireIndex)
	{
		this.OwnerEmpireIndex = ownerEmpireIndex;
		this.OtherEmpireIndex = otherEmpireIndex;
		// ReadXml falls back to a score built with these same three arguments when the save yields
		// none.
		this.Score = new DiplomaticRelationScore(1f, -100f, 100f);
	}

	public float AffinityScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.Affinity);
		}
	}

	public float BlackSpotChaosScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.BlackSpotChaos);
		}
	}

	public float BordersChaosScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.BordersChaos);
		}
	}

	public float CommercialChaosScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.CommercialChaos);
		}
	}

	public ReadOnlyCollection<DiplomaticAbility> DiplomaticAbilities
	{
		get
		{
			return this.diplomaticAbilities.AsReadOnly();
		}
	}

	public float DiscussionChaosScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.DiscussionChaos);
		}
	}

	public float ForceRelationStateChaosScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.ForceStatusChaos);
		}
	}

	public float MarketBanChaosScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.MarketBanChaos);
		}
	}

	public int OtherEmpireIndex { get; private set; }

	public int OwnerEmpireIndex { get; private set; }

	/// <summary>
	/// How many turns the relation has been in its state.
	/// </summary>
	public int RelationDuration
	{
		get
		{
			int turn = DiplomaticRelation.GetCurrentTurn();
			// The result is clamped at 0, so a current turn earlier than the stored one, such as 0
			// without a game, never gives a negative duration. For example, a state that began on
			// turn 12 gives 3 on turn 15.
			return (turn > this.TurnAtTheBeginningOfTheState) ? (turn - this.TurnAtTheBeginningOfTheState) : 0;
		}
	}

	public float RelationStateChaosScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.RelationStateChaos);
		}
	}

	public float ResearchChaosScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.ResearchChaos);
		}
	}

	public DiplomaticRelationScore Score { get; private set; }

	public DiplomaticRelationState State { get; private set; }

	public int TurnAtTheBeginningOfTheState { get; private set; }

	public float VisionChaosScore
	{
		get
		{
			return this.Score.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.VisionChaos);
		}
	}

	public void AddDiplomaticAbility(DiplomaticAbilityDefinition diplomaticAbilityDefinition)
	{
		if (diplomaticAbilityDefinition == null)
		{
			throw new ArgumentNullException("diplomaticAbilityDefinition");
		}

		// The current turn is passed to the new ability; whether it starts active is decided by
		// the overload below.
		this.AddDiplomaticAbility(new DiplomaticAbility(diplomaticAbilityDefinition, DiplomaticRelation.GetCurrentTurn()));
	}

	/// <summary>
	/// Gives the owner an ability toward the other empire; an ability it already holds is kept.
	/// </summary>
	public void AddDiplomaticAbility(DiplomaticAbility diplomaticAbility)
	{
		if (diplomaticAbility == null)
		{
			throw new ArgumentNullException("diplomaticAbility");
		}

		// Abilities are matched by name only, so a second ability with that name is ignored even
		// if its activation turn differs; the first one keeps its own.
		if (this.HasAbility(diplomaticAbility.Name))
		{
			return;
		}

		// For example, on turn 5 an ability with activation turn 7 starts inactive, and
		// EndTurnUpdate turns it on once the turn reaches 7. With an activation turn of 5 or less,
		// it is active at once.
		diplomaticAbility.IsActive = diplomaticAbility.ActivationTurn <= DiplomaticRelation.GetCurrentTurn();
		this.diplomaticAbilities.Add(diplomaticAbility);
	}

	public int AddScoreModifier(DiplomaticRelationScoreModifierDefinition definition, float multiplier = 1f)
	{
		// Only the definition and the multiplier vary; the other two arguments to
		// Score.AddModifier are always 1f and null.
		return this.Score.AddModifier(definition, multiplier, 1f, null);
	}

	/// <summary>
	/// At the end of a turn, the abilities whose activation turn has come become active and the
	/// score moves on.
	/// </summary>
	public void EndTurnUpdate()
	{
		int turn = DiplomaticRelation.GetCurrentTurn();
		for (int index = 0; index < this.diplomaticAbilities.Count; index++)
		{
			// Here an ability only goes from inactive to active. Nothing in this class turns one
			// off; RemoveDiplomaticAbility drops it instead.
			if (!this.diplomaticAbilities[index].IsActive && this.diplomaticAbilities[index].ActivationTurn <= turn)
			{
				this.diplomaticAbilities[index].IsActive = true;
			}
		}

		// Abilities are brought up to date before the score takes its own end-of-turn step.
		this.Score.EndTurnUpdate();
	}

	public int GetNumberOfScoreModifiersOfType(StaticString modifierName)
	{
		// Modifiers without a definition never match, so they are never counted here.
		return this.Score.CountModifiers((DiplomaticRelationScoreModifier modifier) => modifier.Definition != null && modifier.Definition.Name == modifierName);
	}

	/// <summary>
	/// Whether the owner holds the ability toward the other empire, active or not yet.
	/// </summary>
	public bool HasAbility(StaticString diplomaticAbilityName)
	{
		return this.diplomaticAbilities.Exists((DiplomaticAbility ability) => ability.Name == diplomaticAbilityName);
	}

	/// <summary>
	/// Whether the owner holds the ability toward the other empire and it is active.
	/// </summary>
	public bool HasActiveAbility(StaticString diplomaticAbilityName)
	{
		return this.diplomaticAbilities.Exists((DiplomaticAbility ability) => ability.IsActive && ability.Name == diplomaticAbilityName);
	}

	public void ReadXml(XmlReader reader)
	{
		this.OwnerEmpireIndex = reader.GetAttribute<int>("OwnerEmpireIndex");
		this.OtherEmpireIndex = reader.GetAttribute<int>("OtherEmpireIndex");
		this.TurnAtTheBeginningOfTheState = reader.GetAttribute<int>("TurnAtTheBeginningOfTheState");
		string stateName = reader.GetAttribute("State");
		// State is reset first, so a missing or unknown name leaves the relation with no state
		// rather than with the one it had before.
		this.State = null;
		if (!string.IsNullOrEmpty(stateName))
		{
			IDatabase<DiplomaticRelationState> database = Databases.GetDatabase<DiplomaticRelationState>(false);
			DiplomaticRelationState state;
			if (database != null && database.TryGetValue(stateName, out state))
			{
				this.State = state;
			}
			else
			{
				Diagnostics.LogError("Can't retrieve the diplomatic relation state {0}.", stateName);
			}
		}

		// The count must be read while the reader is still on the element's attributes, before
		// ReadStartElement moves past them.
		int count = reader.GetAttribute<int>("AbilityCount");
		reader.ReadStartElement();
		this.diplomaticAbilities.Clear();
		for (int index = 0; index < count; index++)
		{
			DiplomaticAbility diplomaticAbility = new DiplomaticAbility();
			reader.ReadElementSerializable<DiplomaticAbility>("DiplomaticAbility", ref diplomaticAbility);
			// An ability whose definition did not resolve is dropped, so fewer abilities than
			// AbilityCount may be loaded.
			if (diplomaticAbility != null && diplomaticAbility.Definition != null)
			{
				this.diplomaticAbilities.Add(diplomaticAbility);
			}
		}

		DiplomaticRelationScore score = this.Score;
		reader.ReadElementSerializable<DiplomaticRelationScore>("Score", ref score);
		// If reading yields null, a fresh score with the constructor's arguments takes its place.
		this.Score = score ?? new DiplomaticRelationScore(1f, -100f, 100f);
	}

	public bool RemoveDiplomaticAbility(DiplomaticAbilityDefinition diplomaticAbilityDefinition)
	{
		// Unlike AddDiplomaticAbility, a null definition returns false here rather than throwing.
		if (diplomaticAbilityDefinition == null)
		{
			return false;
		}

		// Removes every ability with that name, and returns true when at least one was removed.
		return this.diplomaticAbilities.RemoveAll((DiplomaticAbility ability) => ability.Name == diplomaticAbilityDefinition.Name) > 0;
	}

	public int RemoveModifiers(Predicate<DiplomaticRelationScoreModifier> match)
	{
		return this.Score.RemoveModifiers(match);
	}

	public bool RemoveScoreModifier(int modifierId)
	{
		return this.Score.RemoveModifier(modifierId);
	}

	public int RemoveScoreModifiersByType(StaticString modifierName)
	{
		return this.Score.RemoveModifiers((DiplomaticRelationScoreModifier modifier) => modifier.Definition != null && modifier.Definition.Name == modifierName);
	}

	/// <summary>
	/// Moves the relation to a new state from this turn on; the same state again changes nothing.
	/// </summary>
	public void SetDiplomaticRelationState(DiplomaticRelationState diplomaticRelationState)
	{
		if (diplomaticRelationState == null)
		{
			throw new ArgumentNullException("diplomaticRelationState");
		}

		// Setting the same state again keeps TurnAtTheBeginningOfTheState, so RelationDuration
		// keeps counting from the original start.
		if (this.State != null && this.State.Name == diplomaticRelationState.Name)
		{
			return;
		}

		this.State = diplomaticRelationState;
		this.TurnAtTheBeginningOfTheState = DiplomaticRelation.GetCurrentTurn();
	}

	public override string ToString()
	{
		return string.Format("{0} -> {1}: {2}", this.OwnerEmpireIndex, this.OtherEmpireIndex, (this.State != null) ? this.State.Name : StaticString.Empty);
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("OwnerEmpireIndex", this.OwnerEmpireIndex);
		writer.WriteAttributeString<int>("OtherEmpireIndex", this.OtherEmpireIndex);
		writer.WriteAttributeString<int>("TurnAtTheBeginningOfTheState", this.TurnAtTheBeginningOfTheState);
		// A relation with no state writes no State attribute, and ReadXml reads it back as null.
		if (this.State != null)
		{
			writer.WriteAttributeString("State", this.State.Name.ToString());
		}

		writer.WriteAttributeString<int>("AbilityCount", this.diplomaticAbilities.Count);
		for (int index = 0; index < this.diplomaticAbilities.Count; index++)
		{
			IXmlSerializable diplomaticAbility = this.diplomaticAbilities[index];
			writer.WriteElementSerializable<IXmlSerializable>("DiplomaticAbility", ref diplomaticAbility);
		}

		IXmlSerializable score = this.Score;
		writer.WriteElementSerializable<IXmlSerializable>("Score", ref score);
	}

	private static int GetCurrentTurn()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		// Without a game the turn is 0, so new abilities start active only if their activation
		// turn is 0 or less.
		return (game != null) ? game.Turn : 0;
	}
}
