using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A commander mission that asks for its army. While it has none (Pending), it posts on its empire's
/// blackboard an army request built from the power it needs (GetNeededArmyPower) and the turns it
/// can wait for it (GetNeededAvailabilityTime), and keeps that request alive; once the army layer
/// answers it with an army, the mission takes that army and starts (Initializing). A mission of a
/// commander with a forced army takes that army at once.
/// </summary>
public abstract class AICommanderMissionWithRequestArmy : AICommanderMission
{
	protected IIntelligenceAIHelper intelligenceAIHelper;

	protected RequestArmyMessage requestArmy;

	private ulong requestArmyMessageID;

	protected AICommanderMissionWithRequestArmy()
	{
		this.MinimumNeededArmyFulfillement = 1f;
	}

	/// <summary>
	/// The share of the needed power an army must reach to be given to the mission (1 is all of it).
	/// </summary>
	public float MinimumNeededArmyFulfillement { get; set; }

	/// <summary>
	/// Whether the army request with this blackboard ID is this mission's.
	/// </summary>
	public bool HasSentArmyRequestMessage(ulong requestMessageID)
	{
		return requestMessageID != 0UL && this.requestArmyMessageID == requestMessageID;
	}

	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
		this.intelligenceAIHelper = (AIScheduler.Services != null) ? AIScheduler.Services.GetService<IIntelligenceAIHelper>() : null;
	}

	public override void Load()
	{
		base.Load();
		this.requestArmy = this.FindRequestArmyMessage();
		if (this.requestArmy == null)
		{
			this.requestArmyMessageID = 0UL;
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		this.requestArmyMessageID = reader.GetAttribute<ulong>("RequestArmyMessageID");
		base.ReadXml(reader);
	}

	public override void Release()
	{
		this.CancelRequestArmy();
		base.Release();
		this.intelligenceAIHelper = null;
	}

	/// <summary>
	/// Hook to complete the army request (e.g. the region its army must come from) once it exists.
	/// </summary>
	public virtual void SetExtraArmyRequestInformation()
	{
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("RequestArmyMessageID", this.requestArmyMessageID);
		base.WriteXml(writer);
	}

	/// <summary>
	/// The power the army must have (or the strongest army possible), and whether each unit is
	/// weighed on its own.
	/// </summary>
	protected abstract void GetNeededArmyPower(out float minMilitaryPower, out bool isMaxPower, out bool perUnitTest);

	/// <summary>
	/// How many turns the mission can wait for its army.
	/// </summary>
	protected abstract int GetNeededAvailabilityTime();

	/// <summary>
	/// Takes the army that answered the request, or the commander's forced army; else posts the
	/// request (or keeps it alive) and waits for the next turn.
	/// </summary>
	protected override void Pending()
	{
		if (this.TryGetArmyData())
		{
			this.CancelRequestArmy();
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			return;
		}

		if (base.Commander != null && base.Commander.ForceArmyGUID.IsValid)
		{
			base.AIDataArmyGUID = base.Commander.ForceArmyGUID;
			if (this.TryGetArmyData())
			{
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
				return;
			}

			base.AIDataArmyGUID = GameEntityGUID.Zero;
		}

		RequestArmyMessage message = this.FindRequestArmyMessage();
		if (message != null && message.ArmyGUID.IsValid)
		{
			base.AIDataArmyGUID = message.ArmyGUID;
			if (this.TryGetArmyData())
			{
				message.State = BlackboardMessage.StateValue.Message_Success;
				message.TimeOut = 1;
				this.requestArmy = null;
				this.requestArmyMessageID = 0UL;
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
				return;
			}

			base.AIDataArmyGUID = GameEntityGUID.Zero;
			message.ArmyGUID = GameEntityGUID.Zero;
		}

		if (message == null || (message.State & BlackboardMessage.StateValue.Message_Failed) == BlackboardMessage.StateValue.Message_Failed)
		{
			message = this.PostRequestArmy();
		}
		else
		{
			message.Priority = (base.Commander != null) ? base.Commander.GetPriority(this) : 0f;
			message.FinalPosition = this.GetTargetPositionForTheArmy();
			message.TimeOut = 1;
		}

		this.requestArmy = message;
		this.SetExtraArmyRequestInformation();
		base.State = TickableState.NoTick;
	}

	private void CancelRequestArmy()
	{
		RequestArmyMessage message = this.FindRequestArmyMessage();
		if (message != null && (message.State & BlackboardMessage.StateValue.Message_Success) == 0)
		{
			message.Canceled();
		}

		this.requestArmy = null;
		this.requestArmyMessageID = 0UL;
	}

	private RequestArmyMessage FindRequestArmyMessage()
	{
		if (this.requestArmyMessageID == 0UL || base.Commander == null || base.Commander.AIPlayer == null || base.Commander.AIPlayer.Blackboard == null)
		{
			return null;
		}

		return base.Commander.AIPlayer.Blackboard.GetMessage(this.requestArmyMessageID) as RequestArmyMessage;
	}

	private RequestArmyMessage PostRequestArmy()
	{
		if (base.Commander == null || base.Commander.Empire == null || base.Commander.AIPlayer == null || base.Commander.AIPlayer.Blackboard == null || this.intelligenceAIHelper == null)
		{
			return null;
		}

		float minMilitaryPower;
		bool isMaxPower;
		bool perUnitTest;
		this.GetNeededArmyPower(out minMilitaryPower, out isMaxPower, out perUnitTest);
		int availabilityTime = this.GetNeededAvailabilityTime();
		ArmyPattern armyPattern = isMaxPower ? this.intelligenceAIHelper.GenerateMaxPowerArmyPattern(base.Commander.Empire, perUnitTest, availabilityTime, null) : this.intelligenceAIHelper.GenerateArmyPattern(base.Commander.Empire, minMilitaryPower, perUnitTest, availabilityTime, null);
		RequestArmyMessage message = new RequestArmyMessage(base.Commander.Empire.Index, armyPattern, base.Commander.GetPriority(this), base.Commander.Category);
		message.FinalPosition = this.GetTargetPositionForTheArmy();
		message.CanAcceptHero = true;
		this.requestArmyMessageID = base.Commander.AIPlayer.Blackboard.AddMessage(message);
		return message;
	}
}
