/*
 * XML-mapped attitude feedback entry: a category, range triggers on the category value, trend,
 * value and named context variables, diplomatic prerequisites, an occurrence cap that defaults to
 * 1 and a probability bonus that defaults to 0. Each trigger is an inclusive float range that
 * accepts any value by default.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;
using Cyrotor;
using UnityEngine;

[XmlTypeAttribute("AttitudeFeedback"), XmlRootAttribute("AttitudeFeedback")]
public class AttitudeFeedbackDefinition : DatatableElement
{
	[XmlElementAttribute(Type = typeof(AttitudeRangeTrigger), ElementName = "CategoryValueRangeTrigger")]
	public AttitudeRangeTrigger[] CategoryValueRangeTriggers { get; set; }

	[XmlElement(Type = typeof(ContextRangeTrigger), ElementName = "ContextValueRangeTrigger")]
	public ContextRangeTrigger[] ContextValueRangeTriggers { get; set; }

	[XmlElement(Type = typeof(DiplomaticRelationStatePrerequisite), ElementName = "DiplomaticRelationStatePrerequisite")]
	[XmlElement(Type = typeof(DiplomaticAbilityPrerequisite), ElementName = "DiplomaticAbilityPrerequisite")]
	public DiplomaticPrerequisite[] DiplomaticPrerequisites { get; set; }

	[XmlAttributeAttribute]
	public int MaximumOccurrenceCount { get; set; }

	[XmlIgnore]
	public virtual StaticString Category { get; protected set; }

	[XmlAttributeAttribute]
	public float ProbabilityBonus { get; set; }

	[XmlElement(Type = typeof(AttitudeRangeTrigger), ElementName = "TrendRangeTrigger")]
	public AttitudeRangeTrigger[] TrendRangeTriggers { get; set; }

	[XmlElement(Type = typeof(AttitudeRangeTrigger), ElementName = "ValueRangeTrigger")]
	public AttitudeRangeTrigger[] ValueRangeTriggers { get; set; }


	/// <summary>
	/// XML bridge for Category: the attribute string converts to and from the StaticString
	/// property; the nested triggers bridge their names the same way.
	/// </summary>
	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category;
		}
		set
		{
			this.Category = value;
		}
	}

	public AttitudeFeedbackDefinition()
	{
		this.MaximumOccurrenceCount = 1;
		this.ProbabilityBonus = 0f;
	}

	/// <summary>
	/// Pairs a range with a ModifierName read from the XML attribute of that name; its constructor
	/// sets the same infinite bounds as the base.
	/// </summary>
	public class AttitudeRangeTrigger : RangeTrigger
	{
		[XmlIgnore]
		public virtual StaticString ModifierName
		{
			get;
			protected set;
		}

		[XmlAttribute("ModifierName")]
		public string XmlSerializableModifierName
		{
			get
			{
				return this.ModifierName;
			}
			set
			{
				this.ModifierName = value;
			}
		}

		public AttitudeRangeTrigger() 
		{
			MaximumValue = Mathf.Infinity;
			MinimumValue = Mathf.NegativeInfinity;
		}
	}

	/// <summary>
	/// Pairs a range with a context variable name read from the VariableName attribute.
	/// </summary>
	public class ContextRangeTrigger : RangeTrigger
	{
		[XmlIgnore]
		public virtual StaticString VariableName { get; protected set; }

		[XmlAttribute("VariableName")]
		public string XmlSerializableContextVariable
		{
			get
			{
				return this.VariableName;
			}
			set
			{
				this.VariableName = value;
			}
		}

		public ContextRangeTrigger()
		{
			this.MaximumValue = Mathf.Infinity;
			this.MinimumValue = Mathf.NegativeInfinity;
		}
	}

	/// <summary>
	/// Both bounds start infinite, so a trigger missing either XML attribute stays open on that
	/// side.
	/// </summary>
	public class RangeTrigger
	{
		[XmlAttributeAttribute]
		public float MaximumValue { get; set; }

		[XmlAttributeAttribute]
		public float MinimumValue { get; set; }

		public RangeTrigger() {
			MaximumValue = Mathf.Infinity;
			MinimumValue = Mathf.NegativeInfinity;
		}

		/// <summary>
		/// Inclusive at both ends: with minimum 0 and maximum 10, the values 0 and 10 pass and 10.5
		/// fails; NaN always fails because every comparison with it is false.
		/// </summary>
		public bool Check(float value)
		{
			return value <= this.MaximumValue && value >= this.MinimumValue;
		}
	}
}
