/*
 * Writes values into a behaviour tree's shared Variables dictionary. The include node applies
 * these before running its sub tree. Each subclass targets ToVariableName: a float constant, a
 * string constant, or whatever another variable currently holds. Missing entries are added and
 * existing ones overwritten.
 */
using System.Xml.Serialization;

using Cyrotor;



public abstract class IncludeParameter
{

	/// <summary>
	/// Target Variable name.
	/// </summary>
	[XmlIgnore]
	public StaticString ToVariableName { get; set; }


	/// <summary>
	/// Target Variable name, XML serialization.
	/// </summary>
	[XmlAttribute("ToVariable")]
	public string XmlSerializableToVariableName
	{
		get { return this.ToVariableName; }
		set { this.ToVariableName = value; }
	}

	
	
	/// <summary>
	/// Commit the parameter.
	/// </summary>
	public abstract void Apply(AIBehaviorTree aiBehaviorTree);
}

public class IncludeParameter_NumericConstant : IncludeParameter
{

    /// <summary>
    /// Constant value.
    /// </summary>
    [XmlAttribute]
    public float Value { get; set; }


	
	
	public override void Apply(AIBehaviorTree aiBehaviorTree)
	{
		// The value is boxed as a float, so nodes reading it back must unbox it as float, not int
		// or double.
		if (!aiBehaviorTree.Variables.ContainsKey(this.ToVariableName))
			aiBehaviorTree.Variables.Add(this.ToVariableName, this.Value);
		else
			aiBehaviorTree.Variables[this.ToVariableName] = this.Value;
	}
}

public class IncludeParameter_StringConstant : IncludeParameter
{

    /// <summary>
    /// Constant value.
    /// </summary>
    [XmlAttribute]
    public string Value { get; set; }


    
    
    public override void Apply(AIBehaviorTree aiBehaviorTree)
    {
		if (!aiBehaviorTree.Variables.ContainsKey(this.ToVariableName))
			aiBehaviorTree.Variables.Add(this.ToVariableName, this.Value);
		else
			aiBehaviorTree.Variables[this.ToVariableName] = this.Value;
    }
}

public class IncludeParameter_VariableConverter : IncludeParameter
{
	/// <summary>
    /// Source variable name.
    /// </summary>
	[XmlIgnore]
    public StaticString FromVariableName { get; set; }




    /// <summary>
    /// Source variable name, XML serialization.
    /// </summary>
    [XmlAttribute("FromVariable")]
	public string XmlSerializableFromVariableName
	{
        get { return this.FromVariableName; }
        set { this.FromVariableName = value; }
	}
	
	
	
	
	public override void Apply(AIBehaviorTree aiBehaviorTree)
	{
		// If the source variable is absent, the target keeps any earlier value rather than being
		// cleared.
		if (!aiBehaviorTree.Variables.ContainsKey(this.FromVariableName))
			return;

		// Stores the same object held under the source name, so a reference-type value is shared
		// between both names.
		if (!aiBehaviorTree.Variables.ContainsKey(this.ToVariableName))
			aiBehaviorTree.Variables.Add(this.ToVariableName, aiBehaviorTree.Variables[this.FromVariableName]);
		else
			aiBehaviorTree.Variables[this.ToVariableName] = aiBehaviorTree.Variables[this.FromVariableName];
	}
}
