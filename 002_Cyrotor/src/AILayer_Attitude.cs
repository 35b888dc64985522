using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// How the AI of a major empire feels about each other major empire: one attitude a rival, whose
/// score (from -100 to 100) is made of modifiers the layer keeps while the facts behind them hold
/// (a common frontier...). Once a turn the scores move on by a turn and are reported to the
/// communication helper, which turns their changes into feedback to the players; the diplomatic
/// term agents read them to rate their terms.
/// </summary>
[Diagnostics.Tag("AI")]
public class AILayer_Attitude : AILayer, IXmlSerializable
{
	private Attitude[] attitudes;

	private global::Game game;

	private IDatabase<DiplomaticRelationScoreModifierDefinition> modifierDefinitionDatabase;

	private int lastUpdatedTurn = -1;

	public AILayer_Attitude()
	{
	}

	/// <summary>
	/// The attitude toward the other major empire; null toward the layer's own empire or an empire
	/// that is not a major one.
	/// </summary>
	public Attitude GetAttitude(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}

		if (this.attitudes == null || empire.Index < 0 || empire.Index >= this.attitudes.Length)
		{
			return null;
		}

		return this.attitudes[empire.Index];
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		this.game = gameService.Game as global::Game;
		Diagnostics.Assert(this.game != null);
		this.modifierDefinitionDatabase = Databases.GetDatabase<DiplomaticRelationScoreModifierDefinition>(false);
		this.attitudes = new Attitude[this.game.Empires.Length];
		for (int index = 0; index < this.game.Empires.Length; index++)
		{
			MajorEmpire majorEmpire = this.game.Empires[index] as MajorEmpire;
			if (majorEmpire != null && majorEmpire.Index != base.AIEntity.Empire.Index)
			{
				this.attitudes[index] = new Attitude(base.AIEntity.Empire, majorEmpire);
			}
		}

		base.AIEntity.RegisterPass(AIEntity.Passes.ComputeInfos.ToString(), "AILayer_Attitude_UpdateAttitudes", new AIEntity.AIAction(this.UpdateAttitudes), this, new StaticString[0]);
		yield break;
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState != AIPlayer.PlayerState.Dead;
	}

	/// <summary>
	/// The attitudes saved are read back into the attitude toward the same empire; an attitude
	/// toward an empire the game no longer has is skipped.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		int lastUpdatedTurn = reader.GetAttribute<int>("LastUpdatedTurn");
		base.ReadXml(reader);
		this.lastUpdatedTurn = lastUpdatedTurn;
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Attitudes");
		for (int index = 0; index < count; index++)
		{
			int otherEmpireIndex = reader.GetAttribute<int>("OtherEmpireIndex");
			Attitude attitude = (this.attitudes != null && otherEmpireIndex >= 0 && otherEmpireIndex < this.attitudes.Length) ? this.attitudes[otherEmpireIndex] : null;
			if (attitude == null)
			{
				reader.Skip("Attitude");
				continue;
			}

			reader.ReadElementSerializable<Attitude>("Attitude", ref attitude);
		}

		reader.ReadEndElement("Attitudes");
	}

	public override void Release()
	{
		base.Release();
		this.attitudes = null;
		this.game = null;
		this.modifierDefinitionDatabase = null;
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("LastUpdatedTurn", this.lastUpdatedTurn);
		base.WriteXml(writer);
		List<Attitude> written = new List<Attitude>();
		if (this.attitudes != null)
		{
			written.AddRange(Array.FindAll(this.attitudes, (Attitude match) => match != null));
		}

		writer.WriteStartElement("Attitudes");
		writer.WriteAttributeString<int>("Count", written.Count);
		for (int index = 0; index < written.Count; index++)
		{
			Attitude attitude = written[index];
			writer.WriteElementSerializable<Attitude>("Attitude", ref attitude);
		}

		writer.WriteEndElement();
	}

	/// <summary>
	/// Once a turn: the modifiers follow the facts, the scores move on by a turn, and every
	/// attitude is reported to the communication helper.
	/// </summary>
	protected void UpdateAttitudes(StaticString context, StaticString pass)
	{
		if (this.attitudes == null || this.game == null || this.lastUpdatedTurn == this.game.Turn)
		{
			return;
		}

		this.lastUpdatedTurn = this.game.Turn;
		ICommunicationAIHelper communicationAIHelper = AIScheduler.Services.GetService<ICommunicationAIHelper>();
		for (int index = 0; index < this.attitudes.Length; index++)
		{
			Attitude attitude = this.attitudes[index];
			if (attitude == null)
			{
				continue;
			}

			this.RefreshModifier(attitude, AILayer_Attitude.AttitudeScoreDefinitionReferences.CommonFrontier, this.HaveCommonFrontier(attitude.Empire, attitude.OtherEmpire));
			attitude.Score.EndTurnUpdate();
			if (communicationAIHelper != null)
			{
				communicationAIHelper.RegisterAttitudeChange(attitude.Empire as MajorEmpire, attitude.OtherEmpire as MajorEmpire, attitude);
			}
		}
	}

	/// <summary>
	/// Whether a region of one empire borders a region of the other.
	/// </summary>
	private bool HaveCommonFrontier(Empire empire, Empire otherEmpire)
	{
		World world = this.game.World;
		if (world == null || world.Regions == null)
		{
			return false;
		}

		for (int index = 0; index < world.Regions.Length; index++)
		{
			Region region = world.Regions[index];
			if (region == null || region.Owner == null || region.Owner.Index != empire.Index || region.Borders == null)
			{
				continue;
			}

			for (int borderIndex = 0; borderIndex < region.Borders.Length; borderIndex++)
			{
				int neighbourIndex = region.Borders[borderIndex].NeighbourRegionIndex;
				if (neighbourIndex < 0 || neighbourIndex >= world.Regions.Length)
				{
					continue;
				}

				Region neighbour = world.Regions[neighbourIndex];
				if (neighbour != null && neighbour.Owner != null && neighbour.Owner.Index == otherEmpire.Index)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Keeps one modifier of that name while the fact holds, and none once it no longer does. A
	/// name without definition in the database is left alone.
	/// </summary>
	private void RefreshModifier(Attitude attitude, StaticString modifierName, bool holds)
	{
		int count = attitude.Score.CountModifiers((DiplomaticRelationScoreModifier match) => match.Definition != null && match.Definition.Name == modifierName);
		if (!holds)
		{
			if (count > 0)
			{
				attitude.Score.RemoveModifiers((DiplomaticRelationScoreModifier match) => match.Definition != null && match.Definition.Name == modifierName);
			}

			return;
		}

		DiplomaticRelationScoreModifierDefinition definition;
		if (count == 0 && this.modifierDefinitionDatabase != null && this.modifierDefinitionDatabase.TryGetValue(modifierName, out definition))
		{
			attitude.Score.AddModifier(definition, 1f, 1f, null);
		}
	}

	/// <summary>
	/// The attitude of one empire toward another.
	/// </summary>
	public class Attitude : IXmlSerializable
	{
		public Attitude(Empire empire, Empire otherEmpire)
		{
			if (empire == null)
			{
				throw new ArgumentNullException("empire");
			}

			if (otherEmpire == null)
			{
				throw new ArgumentNullException("otherEmpire");
			}

			this.Empire = empire;
			this.OtherEmpire = otherEmpire;
			this.Score = new DiplomaticRelationScore(1f, -100f, 100f);
		}

		/// <summary>
		/// The empire whose AI holds the attitude.
		/// </summary>
		public Empire Empire { get; private set; }

		/// <summary>
		/// The empire the attitude is held toward.
		/// </summary>
		public Empire OtherEmpire { get; private set; }

		public DiplomaticRelationScore Score { get; private set; }

		public void ReadXml(XmlReader reader)
		{
			reader.ReadStartElement();
			DiplomaticRelationScore score = this.Score;
			reader.ReadElementSerializable<DiplomaticRelationScore>("Score", ref score);
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString<int>("OtherEmpireIndex", this.OtherEmpire.Index);
			DiplomaticRelationScore score = this.Score;
			writer.WriteElementSerializable<DiplomaticRelationScore>("Score", ref score);
		}

		public override string ToString()
		{
			return string.Format("Attitude of {0} toward {1}: {2}", this.Empire.Index, this.OtherEmpire.Index, this.Score.Value);
		}
	}

	/// <summary>
	/// Names of the attitude score modifier definitions. Saves that name the fortress modifier by
	/// its old name are read as the current one.
	/// </summary>
	public static class AttitudeScoreDefinitionReferences
	{
		public static readonly StaticString CommonFrontier = new StaticString("AttitudeScoreCommonFrontier");

		public static readonly StaticString FortressesOwnedInTheSameRegion = new StaticString("AttitudeScoreFortressesOwnedInTheSameRegion");

		public static readonly StaticString OldFortressesOwnedInTheSameRegion = new StaticString("AttitudeScoreFortressesOwnedInTheSameRegionOld");
	}
}
