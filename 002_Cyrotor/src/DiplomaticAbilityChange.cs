/*
 * Describes, for XML deserialization, a change that adds or removes a diplomatic ability named by
 * reference, guarded by prerequisites, and that can override the term's application method.
 */
using System;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq.Expressions;

public class DiplomaticAbilityChange
{
	public DiplomaticAbilityChange()
	{
		ApplicationMethodOverride = DiplomaticTerm.ApplicationMethod.None;
	}
	[XmlAttribute("ApplicationMethodOverride")]
	public DiplomaticTerm.ApplicationMethod ApplicationMethodOverride { get; set; }
	/// <summary>
	/// With DefaultValue(Add), the serializer omits the attribute when the value is Add, and a
	/// missing attribute leaves Add, the enum's first value.
	/// </summary>
	[DefaultValue(AbilityOperation.Add)]
	[XmlAttribute("Operation")]
	public AbilityOperation Operation { get; set; }
	[XmlIgnore]
	public Cyrotor.StaticString DiplomaticAbilityReference { get; private set; }
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }
	/// <summary>
	/// String face of DiplomaticAbilityReference, because the XML attribute binds here rather than
	/// to the StaticString property.
	/// </summary>
	[XmlAttribute("DiplomaticAbilityReference")]
	public string XmlSerializableDiplomaticAbilityReference
	{
		get
		{
			return DiplomaticAbilityReference;
		}
		set
		{
			DiplomaticAbilityReference = value;
		}
	}
	public enum AbilityOperation
	{
		Add,
		Remove
	}
}
