using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The wars of a major empire's AI: one war record a rival. A rival the empire is at war with is
/// at war; one the diplomacy evaluation wants war with (its war term agent is critical enough) is
/// one the empire prepares war against. Each turn the layer posts on the blackboard the relation
/// state it wants toward every rival at war or in preparation, with its criticity; the war needs
/// of the strategy read its counts.
/// </summary>
[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_War")]
public class AILayer_War : AILayer, IXmlSerializable
{
	/// <summary>
	/// The war term criticity from which the empire prepares war against a rival.
	/// </summary>
	[InfluencedByPersonality]
	public float WantedWarThreshold = 0.6f;

	/// <summary>
	/// The truce term criticity from which an empire at war wants a truce.
	/// </summary>
	[InfluencedByPersonality]
	public float WantedTruceThreshold = 0.6f;

	private WarInfo[] warInfos;

	private global::Game game;

	public AILayer_War()
	{
	}

	public enum WarStatusType
	{
		None,
		Preparing,
		War
	}

	/// <summary>
	/// Rivals the empire prepares war against.
	/// </summary>
	public int NumberOfWantedWar { get; private set; }

	/// <summary>
	/// Rivals the empire is at war with.
	/// </summary>
	public int NumberOfWar { get; private set; }

	/// <summary>
	/// Whether the empire prepares war against at least one rival.
	/// </summary>
	public bool WantWarWithSomoeone()
	{
		return this.NumberOfWantedWar > 0;
	}

	public WarStatusType GetWarStatusWithEmpire(int empireIndex)
	{
		if (this.warInfos == null || empireIndex < 0 || empireIndex >= this.warInfos.Length || this.warInfos[empireIndex] == null)
		{
			return WarStatusType.None;
		}

		return this.warInfos[empireIndex].WarStatus;
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		this.game = gameService.Game as global::Game;
		Diagnostics.Assert(this.game != null);
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(base.AIEntity.Empire, this);
		this.warInfos = new WarInfo[this.game.Empires.Length];
		for (int index = 0; index < this.game.Empires.Length; index++)
		{
			if (this.game.Empires[index] is MajorEmpire && index != base.AIEntity.Empire.Index)
			{
				this.warInfos[index] = new WarInfo
				{
					EnnemyEmpireIndex = index,
					WarStatus = WarStatusType.None
				};
			}
		}

		base.AIEntity.RegisterPass(AIEntity.Passes.RefreshObjectives.ToString(), "AILayer_War_RefreshObjectives", new AIEntity.AIAction(this.RefreshObjectives), this, new StaticString[0]);
		yield break;
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("WarInfos");
		for (int index = 0; index < count; index++)
		{
			int empireIndex = reader.GetAttribute<int>("EnnemyEmpireIndex");
			WarInfo warInfo = (this.warInfos != null && empireIndex >= 0 && empireIndex < this.warInfos.Length) ? this.warInfos[empireIndex] : null;
			if (warInfo == null)
			{
				reader.Skip("WarInfo");
				continue;
			}

			reader.ReadElementSerializable<WarInfo>("WarInfo", ref warInfo);
		}

		reader.ReadEndElement("WarInfos");
		this.CountWars();
	}

	public override void Release()
	{
		base.Release();
		this.warInfos = null;
		this.game = null;
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		int count = (this.warInfos != null) ? Array.FindAll(this.warInfos, (WarInfo match) => match != null).Length : 0;
		writer.WriteStartElement("WarInfos");
		writer.WriteAttributeString<int>("Count", count);
		for (int index = 0; this.warInfos != null && index < this.warInfos.Length; index++)
		{
			WarInfo warInfo = this.warInfos[index];
			if (warInfo == null)
			{
				continue;
			}

			writer.WriteStartElement("WarInfo");
			writer.WriteAttributeString<int>("EnnemyEmpireIndex", index);
			warInfo.WriteXml(writer);
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}

	/// <summary>
	/// Each rival's status follows the relation state and the diplomacy evaluation, then the wanted
	/// relation states go to the blackboard.
	/// </summary>
	protected override void RefreshObjectives(StaticString context, StaticString pass)
	{
		base.RefreshObjectives(context, pass);
		if (this.warInfos == null)
		{
			return;
		}

		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.AIEntity.Empire.GetAgency<DepartmentOfForeignAffairs>();
		AIEntity_Amas entityAmas = base.AIEntity.AIPlayer.GetEntity<AIEntity_Amas>();
		AILayer_DiplomacyAmas diplomacyAmas = (entityAmas != null) ? entityAmas.GetLayer<AILayer_DiplomacyAmas>() : null;
		for (int index = 0; index < this.warInfos.Length; index++)
		{
			WarInfo warInfo = this.warInfos[index];
			if (warInfo == null)
			{
				continue;
			}

			Empire opponent = this.game.Empires[index];
			DiplomaticRelation diplomaticRelation = (departmentOfForeignAffairs != null) ? departmentOfForeignAffairs.GetDiplomaticRelation(opponent) : null;
			AgentGroup agentGroup = (diplomacyAmas != null) ? diplomacyAmas.GetAgentGroupForEmpire(opponent) : null;
			WarStatusType status = WarStatusType.None;
			if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name == DiplomaticRelationState.Names.War)
			{
				status = WarStatusType.War;
			}
			else if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name != DiplomaticRelationState.Names.Unknown && diplomaticRelation.State.Name != DiplomaticRelationState.Names.Dead && agentGroup != null && agentGroup.GetAgentCriticityMaxIntensity(AILayer_DiplomacyAmas.AgentNames.WarTermAgent) >= this.WantedWarThreshold)
			{
				status = WarStatusType.Preparing;
			}

			if (status == WarStatusType.War && warInfo.WarStatus != WarStatusType.War)
			{
				warInfo.WarBeginingTurn = this.game.Turn;
				warInfo.MPLostInWar = 0f;
				warInfo.MPKilledInWar = 0f;
			}
			else if (status != WarStatusType.War && warInfo.WarStatus == WarStatusType.War)
			{
				warInfo.WarBeginingTurn = -1;
			}

			warInfo.WarStatus = status;
			this.PostWantedDiplomaticRelationState(index, status, agentGroup);
		}

		this.CountWars();
	}

	private void CountWars()
	{
		this.NumberOfWar = 0;
		this.NumberOfWantedWar = 0;
		for (int index = 0; this.warInfos != null && index < this.warInfos.Length; index++)
		{
			if (this.warInfos[index] == null)
			{
				continue;
			}

			if (this.warInfos[index].WarStatus == WarStatusType.War)
			{
				this.NumberOfWar++;
			}
			else if (this.warInfos[index].WarStatus == WarStatusType.Preparing)
			{
				this.NumberOfWantedWar++;
			}
		}
	}

	/// <summary>
	/// One message a rival: in preparation the empire wants war, as critically as its war term; at
	/// war it wants a truce once its truce term is critical enough, or else war, as critically as
	/// the truce term is not. A rival with no war status has no message.
	/// </summary>
	private void PostWantedDiplomaticRelationState(int opponentIndex, WarStatusType status, AgentGroup agentGroup)
	{
		Blackboard blackboard = base.AIEntity.AIPlayer.Blackboard;
		WantedDiplomaticRelationStateMessage message = blackboard.FindFirst<WantedDiplomaticRelationStateMessage>(BlackboardLayerID.Empire, (WantedDiplomaticRelationStateMessage match) => match.OpponentEmpireIndex == opponentIndex);
		if (status == WarStatusType.None)
		{
			if (message != null)
			{
				blackboard.CancelMessage(message);
			}

			return;
		}

		if (message == null)
		{
			message = new WantedDiplomaticRelationStateMessage();
			message.OpponentEmpireIndex = opponentIndex;
			blackboard.AddMessage(message);
		}

		message.CurrentWarStatusType = status;
		if (status == WarStatusType.Preparing)
		{
			message.WantedDiplomaticRelationStateName = DiplomaticRelationState.Names.War;
			message.Criticity = (agentGroup != null) ? agentGroup.GetAgentCriticityMaxIntensity(AILayer_DiplomacyAmas.AgentNames.WarTermAgent) : 0f;
			return;
		}

		float truceIntensity = (agentGroup != null) ? agentGroup.GetAgentCriticityMaxIntensity(AILayer_DiplomacyAmas.AgentNames.TruceTermAgent) : 0f;
		if (truceIntensity >= this.WantedTruceThreshold)
		{
			message.WantedDiplomaticRelationStateName = DiplomaticRelationState.Names.Truce;
			message.Criticity = truceIntensity;
		}
		else
		{
			message.WantedDiplomaticRelationStateName = DiplomaticRelationState.Names.War;
			message.Criticity = 1f - truceIntensity;
		}
	}
}
