using Cyrotor;
using Cyrotor.Unity.AI.Amas;

/// <summary>
/// Base of the agents that rate one diplomatic term of the AI empire toward another empire. The
/// agent's group holds the other empire (the one which receives the term) as its context, and the
/// group above it the AI player of the empire which proposes. On reset the agent fetches the
/// diplomatic relation between both and the attitude the AI holds toward the other empire; the
/// subclasses rate the term from them on the 0–1 scale.
/// </summary>
public abstract class DiplomaticTermAgent : Agent
{
	private AILayer_Attitude.Attitude attitude;

	protected DiplomaticTermAgent()
	{
	}

	/// <summary>
	/// The score of the attitude the AI empire holds toward the receiving empire (from -100 to 100).
	/// Null until the agent is reset.
	/// </summary>
	public DiplomaticRelationScore AttitudeScore
	{
		get
		{
			return (this.attitude != null) ? this.attitude.Score : null;
		}
	}

	/// <summary>
	/// The relation of the AI empire toward the receiving empire. Null until the agent is reset.
	/// </summary>
	public DiplomaticRelation DiplomaticRelation { get; private set; }

	/// <summary>
	/// The AI empire, which proposes the term.
	/// </summary>
	public Empire Empire { get; private set; }

	public Empire EmpireWhichReceives { get; private set; }

	/// <summary>
	/// The AI player comes from the grandparent group's context and the receiving empire from the
	/// parent group's context; a failed cast is logged and leaves the empires null.
	/// </summary>
	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
		base.Initialize(agentDefinition, parentGroup);
		Diagnostics.Assert(base.ParentGroup != null && base.ParentGroup.Parent != null);
		AIPlayer_MajorEmpire aiPlayer = base.ParentGroup.Parent.ContextObject as AIPlayer_MajorEmpire;
		if (aiPlayer == null)
		{
			Diagnostics.LogError("The agent's parent context object is not an ai player");
			return;
		}
		this.Empire = aiPlayer.MajorEmpire;
		if (this.Empire == null)
		{
			Diagnostics.LogError("The agent's parent context object is not an empire");
			return;
		}
		this.EmpireWhichReceives = base.ParentGroup.ContextObject as Empire;
		if (this.EmpireWhichReceives == null)
		{
			Diagnostics.LogError("The agent context object is not an empire");
			return;
		}
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.Empire, this);
	}

	public override void Release()
	{
		this.attitude = null;
		this.DiplomaticRelation = null;
		this.Empire = null;
		this.EmpireWhichReceives = null;
		base.Release();
	}

	/// <summary>
	/// Without the relation toward the receiving empire, the empire entity, its attitude layer or
	/// the attitude toward the receiving empire, the agent is disabled and base.Reset is skipped.
	/// </summary>
	public override void Reset()
	{
		if (this.Empire == null || this.EmpireWhichReceives == null)
		{
			base.Enable = false;
			return;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
		Diagnostics.Assert(departmentOfForeignAffairs != null);
		this.DiplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(this.EmpireWhichReceives);
		if (this.DiplomaticRelation == null)
		{
			Diagnostics.LogError("Can't retrieve the diplomatic relation.");
			base.Enable = false;
			return;
		}
		AIPlayer_MajorEmpire aiPlayer = base.ParentGroup.Parent.ContextObject as AIPlayer_MajorEmpire;
		Diagnostics.Assert(aiPlayer != null);
		AIEntity_Empire aiEntity = aiPlayer.GetEntity<AIEntity_Empire>();
		if (aiEntity == null)
		{
			Diagnostics.LogError("The ai player must have an ai entity empire.");
			base.Enable = false;
			return;
		}
		AILayer_Attitude aiLayer = aiEntity.GetLayer<AILayer_Attitude>();
		if (aiLayer == null)
		{
			Diagnostics.LogError("The ai player must have an ai layer attitude.");
			base.Enable = false;
			return;
		}
		this.attitude = aiLayer.GetAttitude(this.EmpireWhichReceives);
		if (this.attitude == null)
		{
			Diagnostics.LogError("Can't retrieve the attitude score.");
			base.Enable = false;
			return;
		}
		base.Reset();
	}

	/// <summary>
	/// Trade routes with the receiving empire are possible while the relation carries an active
	/// trade route ability.
	/// </summary>
	protected bool AreTradeRoutesPossibleWithEmpire()
	{
		Diagnostics.Assert(this.DiplomaticRelation != null);
		return this.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.TradeRoute);
	}

	/// <summary>
	/// The absolute value of the attitude modifiers of that name; 0 when the attitude holds none.
	/// </summary>
	protected float GetAbsAttitudeScoreByName(StaticString modifierName)
	{
		Diagnostics.Assert(this.AttitudeScore != null);
		return UnityEngine.Mathf.Abs(this.AttitudeScore.GetScoreByName(modifierName));
	}

	/// <summary>
	/// The whole attitude score toward the receiving empire, from -100 to 100.
	/// </summary>
	protected float GetValueFromAttitude()
	{
		Diagnostics.Assert(this.AttitudeScore != null);
		return this.AttitudeScore.Value;
	}

	/// <summary>
	/// True when the receiving empire's relation toward the AI empire keeps its borders closed.
	/// </summary>
	protected bool HasOtherEmpireClosedTheirBorders()
	{
		Diagnostics.Assert(this.Empire != null && this.EmpireWhichReceives != null);
		DepartmentOfForeignAffairs departmentOfForeignAffairs = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs == null)
		{
			return false;
		}
		DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(this.Empire);
		return diplomaticRelation != null && diplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.CloseBorders);
	}
}
