/*
 * Builds and drives the diplomacy-evaluation AMAS for one AI major empire. The constructor looks
 * up the DiplomacyEvaluationAmas and RelationAgentGroup definitions in the AgentGroupDefinition
 * database and creates the AMAS for the player. It then adds one relation child group per other
 * major empire, with that empire as its context. A failed lookup is logged and leaves either no
 * AMAS or an AMAS without children. Initialize then initializes and loads the AMAS, Run resets and
 * runs it, and Release releases the AMAS and the relation definition.
 */
using System.Collections;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;

public class DiplomacyEvaluationAmas
{
	public DiplomacyEvaluationAmas(AIPlayer_MajorEmpire player, Empire[] majorEmpires)
	{
		if (player == null)
		{
			throw new System.ArgumentNullException("player");
		}
		this.AIPlayer = player;
		IDatabase<AgentGroupDefinition> database = Databases.GetDatabase<AgentGroupDefinition>(false);
		Cyrotor.Diagnostics.Assert(database != null);
		AgentGroupDefinition agentGroupDefinition;
		if (!database.TryGetValue((Cyrotor.StaticString)"DiplomacyEvaluationAmas", out agentGroupDefinition))
		{
			Cyrotor.Diagnostics.LogError("Can't found the DiplomacyEvaluationAmas definition.");
			return;
		}
		AmasDefinition amasDefinition = agentGroupDefinition as AmasDefinition;
		if (amasDefinition == null)
		{
			Cyrotor.Diagnostics.LogError("DiplomacyEvaluationAmas is not an AMAS definition.");
			return;
		}
		this.amas = new Amas(amasDefinition, player);
		if (!database.TryGetValue((Cyrotor.StaticString)"RelationAgentGroup", out agentGroupDefinition))
		{
			Cyrotor.Diagnostics.LogError("Can't found the RelationAgentGroup definition.");
			return;
		}
		this.relationAgentGroupDefinition = agentGroupDefinition;
		for (int i = 0; i < majorEmpires.Length; i++)
		{
			Empire empire = majorEmpires[i];
			// Empires are compared by Index, so the player's own empire gets no relation group.
			if (player.MajorEmpire.Index != empire.Index)
			{
				this.amas.AddChild(this.relationAgentGroupDefinition, empire);
			}
		}
	}

	~DiplomacyEvaluationAmas()
	{
	}

	public AIPlayer_MajorEmpire AIPlayer { get; private set; }

	public Amas AMAS
	{
		get
		{
			return this.amas;
		}
	}

	public IEnumerator Initialize()
	{
		// Does nothing when construction failed before creating the AMAS.
		if (this.amas == null)
		{
			yield break;
		}
		yield return this.amas.Initialize();
		yield return this.amas.Load();
		yield break;
	}

	public void Release()
	{
		if (this.amas != null)
		{
			this.amas.Release();
		}
		if (this.relationAgentGroupDefinition != null)
		{
			this.relationAgentGroupDefinition.Release();
		}
		this.AIPlayer = null;
	}

	public void Run()
	{
		Cyrotor.Diagnostics.Assert(this.amas != null);
		// The reset comes before each run, and Run asserts that the AMAS exists.
		this.amas.Reset();
		this.amas.Run(-1);
	}

	private readonly Amas amas;

	private readonly AgentGroupDefinition relationAgentGroupDefinition;
}
