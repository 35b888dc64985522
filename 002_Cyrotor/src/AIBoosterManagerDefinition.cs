/*
 * Describes a booster manager read from XML: its type's assembly-qualified name, a name exposed to
 * XML as a string attribute, and the prerequisites that decide whether it applies to an empire.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class AIBoosterManagerDefinition : IDatatableElement
{
	[XmlAttribute]
	public string BoosterManagerAssemblyQualifiedName { get; set; }

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return (string)this.Name;
		}
		set
		{
			this.Name = (StaticString)value;
		}
	}

	/// <summary>
	/// Tests prerequisites in order against one shared context for the empire and stops at the
	/// first failure; a null or empty array yields true.
	/// </summary>
	public bool CheckPrerequisites(Empire empire)
	{
		InterpreterContext context = new InterpreterContext(empire);
		if (this.Prerequisites != null)
		{
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				if (!this.Prerequisites[i].Check(context))
				{
					return false;
				}
			}
		}
		return true;
	}
}
