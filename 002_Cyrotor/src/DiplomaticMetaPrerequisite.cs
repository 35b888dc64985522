/*
 * Combines several child diplomatic prerequisites into one result. Check runs every child against
 * the same contract and empires, counts how many pass, and turns that count into a verdict with
 * the chosen operator before applying the inherited Inverted flag. A child may itself be a meta
 * prerequisite, so conditions can nest to any depth.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

public class DiplomaticMetaPrerequisite : DiplomaticPrerequisite
{
	public enum OperatorType
	{
		OR,
		XOR,
		NOR,
		AND,
		NAND
	}

	[XmlAttribute("Operator")]
	public OperatorType Operator
	{
		get;
		private set;
	}

	[XmlElement(Type = typeof(DiplomaticRelationStateEmpirePrerequisite), ElementName = "DiplomaticRelationStateEmpirePrerequisite")]
	[XmlElement(Type = typeof(DiplomaticMetaPrerequisite), ElementName = "DiplomaticMetaPrerequisite")]
	[XmlElement(Type = typeof(DiplomaticRelationStatePrerequisite), ElementName = "DiplomaticRelationStatePrerequisite")]
	[XmlElement(Type = typeof(DiplomaticContractContainsTermPrerequisite), ElementName = "DiplomaticContractContainsTermPrerequisite")]
	[XmlElement(Type = typeof(DiplomaticAbilityPrerequisite), ElementName = "DiplomaticAbilityPrerequisite")]
	public DiplomaticPrerequisite[] Prerequisites
	{
		get;
		private set;
	}

	public DiplomaticMetaPrerequisite()
	{
	}

	/// <summary>
	/// Every child is evaluated with no early exit, because XOR and NAND need the full count.
	/// Example with three children of which one passes: OR true, XOR true, NOR false, AND false,
	/// NAND true.
	/// </summary>
	public override bool Check(IDiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		Diagnostics.Assert(this.Prerequisites != null && this.Prerequisites.Length > 0);
		int passedCount = 0;
		DiplomaticPrerequisite[] prerequisites = this.Prerequisites;
		for (int i = 0; i < prerequisites.Length; i++)
		{
			if (prerequisites[i].Check(diplomaticContract, empireWhichProvides, empireWhichReceives))
			{
				passedCount++;
			}
		}
		bool result = false;
		switch (this.Operator)
		{
			case OperatorType.OR:
			{
				result = passedCount > 0;
				break;
			}
			case OperatorType.XOR:
			{
				result = passedCount == 1;
				break;
			}
			case OperatorType.NOR:
			{
				result = passedCount == 0;
				break;
			}
			case OperatorType.AND:
			{
				// With an empty array, 0 equals 0, so AND would pass and NAND would fail. The
				// assertion above guards against that.
				result = passedCount == this.Prerequisites.Length;
				break;
			}
			case OperatorType.NAND:
			{
				result = passedCount < this.Prerequisites.Length;
				break;
			}
			default:
			{
				throw new ArgumentOutOfRangeException("Operator");
			}
		}
		// When Inverted is false the result is returned unchanged. When it is true the result is
		// negated.
		return base.Inverted != result;
	}
}
