/*
 * Describes an army mission that can be read from and written to XML: a name, a list of parameters
 * that pair an index with a variable name, and a behaviour tree root. The XML element name of the
 * root decides which node type it deserializes as.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.AI.BehaviourTree.Specialized;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Xml.Serialization;

public class AIArmyMissionDefinition : IDatatableElement
{
	/// <summary>
	/// The serializer skips this property and goes through XmlSerializableName, which converts
	/// between string and StaticString in both directions.
	/// </summary>
	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	public AIArmyMissionDefinition.Parameter[] Parameters { get; set; }

	/// <summary>
	/// Only these four element names fill Root; for example, a Controller_Loop element becomes a
	/// BehaviourTreeNode_Loop.
	/// </summary>
	[XmlElement(Type = typeof(BehaviourTreeNode_Sequence), ElementName = "Controller_Sequence")]
	[XmlElement(Type = typeof(BehaviourTreeNode_Selector), ElementName = "Controller_Selector")]
	[XmlElement(Type = typeof(BehaviourTreeNode_Parallel), ElementName = "Controller_Parallel")]
	[XmlElement(Type = typeof(BehaviourTreeNode_Loop), ElementName = "Controller_Loop")]
	public BehaviourTreeNode Root { get; set; }

	public class Parameter
	{
		[XmlAttribute]
		public int ParameterIndex { get; set; }

		[XmlAttribute]
		public string VarName { get; set; }
	}
}
