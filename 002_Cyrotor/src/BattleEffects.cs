/*
 * Groups battle effects deserialized from XML with their prerequisites, a probability and a target
 * filter. FilterTargets narrows candidate targets to those whose unit flags contain every
 * requested flag, returning duplicates rather than the given instances. The probability attribute
 * is evaluated once when set; GetProbability then reads it either as a fixed number or as a
 * property of the initiating unit.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class BattleEffects
{
	/// <summary>
	/// Holds the result of evaluating the Probability attribute, 1 by default; GetProbability
	/// handles a float or a StaticString and falls back to 1 for anything else.
	/// </summary>
	private object precomputedProbability;

	public BattleEffects()
	{
		this.precomputedProbability = 1f;
	}

	[XmlElement(ElementName = "BattleEffect_BattleActionUnit", Type = typeof(BattleEffect_BattleActionUnit))]
	[XmlElement(ElementName = "BattleEffect_BattleActionGround", Type = typeof(BattleEffect_BattleActionGround))]
	[XmlElement(ElementName = "BattleEffect_MindControl", Type = typeof(BattleEffect_MindControl))]
	[XmlElement(ElementName = "BattleEffect_ChangeSealedPropertyValue", Type = typeof(BattleEffect_ChangeSealedPropertyValue))]
	[XmlElement(ElementName = "BattleEffect_Void", Type = typeof(BattleEffect_Void))]
	[XmlElement(ElementName = "BattleEffect_UnitSimulation", Type = typeof(BattleEffect_UnitSimulation))]
	[XmlElement(ElementName = "BattleEffect_ChangeBattlePeriodDurationValue", Type = typeof(BattleEffect_ChangeBattlePeriodDurationValue))]
	[XmlElement(ElementName = "BattleEffect_UnitBehavior", Type = typeof(BattleEffect_UnitBehavior))]
	[XmlElement(ElementName = "BattleEffect_Teleport", Type = typeof(BattleEffect_Teleport))]
	[XmlElement(ElementName = "BattleEffect_CancelEffect", Type = typeof(BattleEffect_CancelEffect))]
	public BattleEffect[] BattleEffectList
	{
		get;
		set;
	}

	[XmlElement(ElementName = "InterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
	[XmlElement(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
	public Prerequisite[] Prerequisites
	{
		get;
		set;
	}

	[XmlAttribute]
	public string Probability
	{
		get
		{
			// Returns the evaluated value's text, not necessarily the string that was set.
			return this.precomputedProbability.ToString();
		}
		set
		{
			this.precomputedProbability = SimulationHelpers.Evaluate(value);
		}
	}

	[XmlAttribute]
	public BattleEffects.TargetFlags TargetsFilter
	{
		get;
		set;
	}

	/// <summary>
	/// Matching uses (flags &amp; filter) == filter, so All (0) accepts any unit; with filter
	/// SameGroup|Alive (65), a unit with flags 67 passes while one with 66 fails.
	/// </summary>
	public static BattleSimulationTarget[] FilterTargets(IEnumerable<BattleSimulationTarget> availableTargets, BattleEffects.TargetFlags targetsFilter, BattleSimulationUnit referenceUnit, BattleSimulationTarget[] currentTargets)
	{
		if (availableTargets == null)
		{
			throw new ArgumentNullException("availableTargets");
		}
		List<BattleSimulationTarget> filteredTargets = new List<BattleSimulationTarget>();
		if (currentTargets != null)
		{
			for (int i = 0; i < currentTargets.Length; i++)
			{
				BattleSimulationTarget currentTarget = currentTargets[i];
				// Current targets without a unit are kept without filtering.
				if (currentTarget.Unit == null)
				{
					filteredTargets.Add(currentTarget.Duplicate());
				}
				else if ((currentTarget.Unit.GetUnitFlags(referenceUnit, currentTargets) & targetsFilter) == targetsFilter)
				{
					filteredTargets.Add(currentTarget.Duplicate());
				}
			}
			foreach (BattleSimulationTarget target in availableTargets)
			{
				if (target.DynamicPosition.IsValid)
				{
					// Available targets at a position already in the result are skipped, and those
					// without a unit are dropped.
					if (filteredTargets.Find((BattleSimulationTarget match) => match.DynamicPosition == target.DynamicPosition) == null)
					{
						if (target.Unit != null)
						{
							if ((target.Unit.GetUnitFlags(referenceUnit, currentTargets) & targetsFilter) == targetsFilter)
							{
								filteredTargets.Add(target.Duplicate());
							}
						}
					}
				}
			}
		}
		else
		{
			foreach (BattleSimulationTarget target in availableTargets)
			{
				// Since currentTargets is null on this path, the first condition is always false
				// and only units passing the flag filter are kept.
				if ((target.DynamicPosition.IsValid && currentTargets != null && currentTargets.Any((BattleSimulationTarget currentTarget) => currentTarget.DynamicPosition == target.DynamicPosition && currentTarget.Unit == null)) || (target.Unit != null && (target.Unit.GetUnitFlags(referenceUnit, currentTargets) & targetsFilter) == targetsFilter))
				{
					filteredTargets.Add(target.Duplicate());
				}
			}
		}
		return filteredTargets.ToArray();
	}

	public float GetProbability(BattleSimulationUnit initiator)
	{
		if (this.precomputedProbability is StaticString)
		{
			// A StaticString is read as a property name on the initiator at each call, so the
			// probability follows that property's current value.
			return initiator.GetPropertyValue(this.precomputedProbability as StaticString);
		}
		if (this.precomputedProbability is float)
		{
			return (float)this.precomputedProbability;
		}
		return 1f;
	}

	[Flags]
	public enum TargetFlags
	{
		All = 0,
		SameGroup = 1,
		EnemyGroup = 2,
		SameClass = 4,
		Target = 8,
		Initiator = 16,
		Dead = 32,
		Alive = 64
	}
}
