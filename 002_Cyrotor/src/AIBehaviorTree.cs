using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

	
	
/// <summary>
/// AI behaviour tree whose nodes share Variables, an error code and an optional commander; its node
/// graph is read and written through QuestBehaviour.XmlSerializer.
/// </summary>
public partial class AIBehaviorTree : Cyrotor.Unity.AI.BehaviourTree.BehaviourTree, Cyrotor.Xml.Serialization.IXmlSerializable, IDatatableElement
{
	/// <summary>
	/// Behaviour Tree Constructor.
	/// </summary>
	public AIBehaviorTree()
	{
		this.Variables = new Dictionary<StaticString, object>();
		this.ErrorCode = 0;
		this.LastPathfindTargetPosition = WorldPosition.Zero;
	}




	/// <summary>
	/// Behaviour Tree Constructor.
	/// </summary>
	public AIBehaviorTree(Cyrotor.Unity.AI.BehaviourTree.BehaviourTreeNode root) : base(root, true)
	{
		this.Variables = new Dictionary<StaticString, object>();
		this.ErrorCode = 0;
		this.LastPathfindTargetPosition = WorldPosition.Zero;
	}
	
	
	
	
	#region Reinitialization Failure
	/// <summary>
	/// Failure code
	/// </summary>
	[XmlIgnore]
	public int ErrorCode { get; set; }
	#endregion

    #region AIBehaviourTree may now have a reference to the AICommander.
    [XmlIgnore]
    public AICommander AICommander { get; set; }
    #endregion


	/// <summary>
	/// Last target position used for pathfinding.
	/// </summary>
	[XmlIgnore]
	public WorldPosition LastPathfindTargetPosition { get; set; }


	/// <summary>
	/// Variables shared by the nodes of the tree.
	/// </summary>
	[XmlIgnore]
	public Dictionary<StaticString, object> Variables { get; private set; }


	/// <summary>
	/// Name of the Behaviour Tree, XML serialization.
	/// </summary>
	[XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return this.Name; }
        set { this.Name = value; }
    }


	/// <summary>
	/// Gets the Name.
	/// </summary>
	[XmlIgnore]
	public StaticString Name { get; private set; }
	
	


	/// <summary>
	/// The XML Serializer.
	/// </summary>
	public static XmlSerializer XmlSerializer { get; set; }




	/// <summary>
	/// Generating the custom XmlSerializer for the BehaviorTrees.
	/// </summary>
	/// <typeparam name="T">Datatable element type.</typeparam>
	/// <param name="rootMemberName">Name of the data member explicitly used for serialization.</param>
	/// <returns>XmlSerializer.</returns>
	public static XmlSerializer CreateXmlSerializer<T>(string rootMemberName) where T : IDatatableElement
	{
		// Returns null when no database of T is registered, so callers must check before using the
		// serializer.
		Database<T> database = Databases.GetDatabase<T>(false) as Database<T>;
		if (database != null)
		{
			XmlExtraType[] extraTypes = null;
			XmlAttributeOverride[] overrides = database.Overrides;
			Type[] types = new Type[0];

			// With no root member name, no extra types are known and only BehaviourTreeNode itself
			// is registered.
			if (!string.IsNullOrEmpty(rootMemberName))
				types = GenerateExtraTypes<T>(rootMemberName, extraTypes);

			XmlAttributeOverrides attribOverrides = GenerateOverrides<AIBehaviorTree>(overrides, extraTypes);
			// The root element is "Root" with no namespace, the same element WriteXml writes and
			// ReadXml skips when no serializer is set.
			XmlRootAttribute rootAttrib = new XmlRootAttribute() { ElementName = "Root", Namespace = string.Empty };

			return new XmlSerializer(typeof(BehaviourTreeNode), attribOverrides, types, rootAttrib, string.Empty);
		}
		return null;
	}



	/// <summary>
	/// IXmlSerializable, i.e. deserialization.
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
        // Consumes the tree's own element so the reader sits on the inner Root element.
        reader.ReadStartElement();

        if (QuestBehaviour.XmlSerializer != null)
        {
            this.Root = (BehaviourTreeNode)QuestBehaviour.XmlSerializer.Deserialize(reader.Reader);
        }
        else
        {
            // Steps over the Root element so the reader stays aligned for what follows; Root is
            // left unchanged.
            reader.Skip("Root");
        }
	}



	/// <summary>
	/// IXmlSerializable, i.e. serialization.
	/// </summary>
	public void WriteXml(XmlWriter writer)
	{
        if (QuestBehaviour.XmlSerializer != null)
        {
            QuestBehaviour.XmlSerializer.Serialize(writer.Writer, this.Root);
        }
        else
        {
            // Writes an empty Root element so the output keeps the shape ReadXml expects.
            writer.WriteStartElement("Root");
            writer.WriteEndElement();
        }
	}




	/// <summary>
	/// Generating Extra-types from <paramref name="rootMemberName"/>. Extra-types corresponding to the [XmlElementAttribute(Type = typeof(..)]
	/// of the <paramref name="rootMemberName"/> member.
	/// </summary>
	private static Type[] GenerateExtraTypes<T>(string rootMemberName, XmlExtraType[] extraTypes)
	{
		List<Type> generatedTypes = new List<Type>();
		// Only the first member found with this name is used, and non-public members count too.
		MemberInfo[] members = typeof(T).GetMember(rootMemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

		if (members != null && members.Length > 0)
		{
			object[] customAttributes = members[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
			if (customAttributes != null)
			{
				for (int i = 0; i < customAttributes.Length; i++)
				{
					Type t = ((XmlElementAttribute)customAttributes[i]).Type;
					generatedTypes.Add(t);
				}
			}
		}

		// Empty when the member does not exist or has no XmlElement attributes.
		return generatedTypes.ToArray();
	}




	/// <summary>
	/// Generating the XmlAttributeOverrides. This method only check for overrides where [XmlAttributeOverride.ExtraTypes] isn't null.
	/// For these overrides, it adds the declared elements of the member and one element per extra type. The element name is the
	/// [XmlTypeAttribute.TypeName] if exists, the extra type name otherwise, or the type name.
	/// </summary>
	private static XmlAttributeOverrides GenerateOverrides<U>(XmlAttributeOverride[] overrides, XmlExtraType[] extraTypes)
	{
		XmlAttributeOverrides attribOverrides = new XmlAttributeOverrides();
		XmlAttributes a = new XmlAttributes();
		string s = string.Empty;
		Type t = typeof(U);

		if (overrides != null)
		{
			for (int o = 0; o < overrides.Length; o++)
			{
				// Entries without a data type or member name cannot be mapped and are skipped.
				if (overrides[o].DataType == null)
					continue;
				if (string.IsNullOrEmpty(overrides[o].Name))
					continue;

				if (overrides[o].ExtraTypes != null)
				{
					a = new XmlAttributes();

					MemberInfo[] members = overrides[o].DataType.GetMember(overrides[o].Name);
					if (members != null && members.Length > 0)
					{
						object[] customAttributes = members[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
						if (customAttributes != null)
						{
							for (int m = 0; m < customAttributes.Length; m++)
							{
								// Declared elements come first, then one per extra type: a member
								// with 2 declared elements and 3 extra types ends up with 5.
								a.XmlElements.Add((XmlElementAttribute)customAttributes[m]);
							}
						}
					}

					for (int et = 0; et < overrides[o].ExtraTypes.Length; et++)
					{
						t = overrides[o].ExtraTypes[et].DataType;
						// The element name comes from XmlTypeAttribute.TypeName, else the extra
						// type's Name, else the CLR type name.
						XmlTypeAttribute xta = Attribute.GetCustomAttribute(t, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
						if (xta != null)
							s = xta.TypeName;
						else if (!string.IsNullOrEmpty(overrides[o].ExtraTypes[et].Name))
							s = overrides[o].ExtraTypes[et].Name;
						else
							s = t.Name;

						a.XmlElements.Add(new XmlElementAttribute(s, t));
					}

					// Adding the main type.
					t = overrides[o].DataType;
					s = overrides[o].Name;
					if (string.IsNullOrEmpty(s))
					{
						XmlTypeAttribute xta = Attribute.GetCustomAttribute(t, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
						if (xta != null)
							s = xta.TypeName;
						else
							s = t.Name;
					}
					attribOverrides.Add(t, s, a);


					// adding the declared XmlElements...
					if (members != null && members.Length > 0)
					{
						object[] customAttributes = members[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
						if (customAttributes != null)
						{
							for (int m = 0; m < customAttributes.Length; m++)
							{
								t = ((XmlElementAttribute)customAttributes[m]).Type;
								// The same attribute set is registered for every declared element
								// type under the same member name, so a member named s on any of
								// those types gets the same element list.
								attribOverrides.Add(t, s, a);
							}
						}
					}
				}
			}
		}

		return attribOverrides;
	}



	/// <summary>
	/// Releases the tree, its commander reference and its variables.
	/// </summary>
	public override void Release()
	{
		base.Release();
		// Drops the commander reference and empties the variables, but keeps the same dictionary
		// instance.
		this.AICommander = null;
		this.Variables.Clear();
	}



	/// <summary>
	/// Resets the tree and its failure code.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		// Only the failure code is cleared; Variables and LastPathfindTargetPosition survive a
		// reset.
		this.ErrorCode = 0;
	}
}
