using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// One concern of an AI entity (economy, exploration, defence...). A layer registers the passes it
/// runs each turn with its entity (AIEntity.RegisterPass) when it is initialized; the entity runs
/// the passes of its active layers, stage after stage (AIEntity.Passes). A layer is saved as an
/// element named after its type: ReadXml reads the element's start, the layer's own attributes
/// being read before and its content after.
/// </summary>
[Diagnostics.Tag("AI")]
public abstract class AILayer : IXmlSerializable
{
	protected AILayer()
	{
	}

	public AIEntity AIEntity { get; private set; }

	/// <summary>
	/// Raises a normalized value (0 to 1) toward 1 by a positive boost, or lowers it toward 0 by a
	/// negative one; the boost is taken between -1 and 1. For example, 0.5 boosted by 0.2 gives
	/// 0.6, and by -0.2 gives 0.4.
	/// </summary>
	public static float Boost(float value, float boost)
	{
		if (boost > 1f)
		{
			boost = 1f;
		}
		else if (boost < -1f)
		{
			boost = -1f;
		}

		if (boost >= 0f)
		{
			return value + (1f - value) * boost;
		}

		return value + value * boost;
	}

	public static void Log(string format, params object[] args)
	{
		Diagnostics.Log("[AI] " + format, args);
	}

	public static void LogError(string format, params object[] args)
	{
		Diagnostics.LogError("[AI] " + format, args);
	}

	public static void LogWarning(string format, params object[] args)
	{
		Diagnostics.LogWarning("[AI] " + format, args);
	}

	/// <summary>
	/// Whether the layer lets its entity end the turn; a layer waiting for something holds it.
	/// </summary>
	public virtual bool CanEndTurn()
	{
		return true;
	}

	/// <summary>
	/// Binds the layer to its entity; overrides call it first, then register their passes.
	/// </summary>
	public virtual IEnumerator Initialize(AIEntity aiEntity)
	{
		if (aiEntity == null)
		{
			throw new ArgumentNullException("aiEntity");
		}

		this.AIEntity = aiEntity;
		yield break;
	}

	/// <summary>
	/// Whether the passes of the layer run this turn.
	/// </summary>
	public virtual bool IsActive()
	{
		return this.AIEntity != null;
	}

	public virtual IEnumerator Load()
	{
		yield break;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
	}

	public virtual void Release()
	{
		this.AIEntity = null;
	}

	/// <summary>
	/// The layer's own attributes and content are written by the overrides; the element itself is
	/// written by the entity.
	/// </summary>
	public virtual void WriteXml(XmlWriter writer)
	{
	}

	/// <summary>
	/// Pass hooks: the overrides registered for a stage do its work and call the base first.
	/// </summary>
	protected virtual void CreateLocalNeeds(StaticString context, StaticString pass)
	{
	}

	protected virtual void EvaluateNeeds(StaticString context, StaticString pass)
	{
	}

	protected virtual void ExecuteNeeds(StaticString context, StaticString pass)
	{
	}

	protected virtual void RefreshObjectives(StaticString context, StaticString pass)
	{
	}
}
