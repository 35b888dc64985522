using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;



public class AIBehaviorTreeNode_Include : BehaviourTreeNode
{
	/// <summary>
	/// Name of the sub tree to include.
	/// </summary>
	[XmlIgnore]
	public StaticString SubTreeName { get; set; }
	
	/// <summary>
	/// Custom Tree parameters.
	/// </summary>
    [XmlElement(ElementName = "StringConstant", Type = typeof(IncludeParameter_StringConstant))]
    [XmlElement(ElementName = "NumericConstant", Type = typeof(IncludeParameter_NumericConstant))]
    [XmlElement(ElementName = "VariableConverter", Type = typeof(IncludeParameter_VariableConverter))]
    public IncludeParameter[] SubTreeParameters { get; set; }

	/// <summary>
	/// Root of the sub tree this node has loaded.
	/// </summary>
	[XmlIgnore]
	public Cyrotor.Unity.AI.BehaviourTree.BehaviourTreeNode Root { get; set; }


	/// <summary>
	/// SubTree name, XML serialization.
	/// </summary>
	[XmlAttribute("SubTreeName")]
    public string XmlSerializableAIBehaviorSubTreeName
    {
        get { return this.SubTreeName; }
        set { this.SubTreeName = value; }
    }


    /// <summary>
    /// Ticks this node.
    /// </summary>
    /// <param name="behaviourTree">Behaviour tree</param>
    public override State Execute(Cyrotor.Unity.AI.BehaviourTree.BehaviourTree behaviourTree, params object[] parameters)
    {
		// Without a loaded sub-tree the node falls back to the base behaviour, so a failed include
		// does not stop the tree from ticking.
		if (this.Root == null)
			return base.Execute(behaviourTree, parameters);

		// Parameters need an AIBehaviorTree; for any other tree this cast yields null.
		AIBehaviorTree aiBehaviorTree = behaviourTree as AIBehaviorTree;
		
		if (this.SubTreeParameters != null)
		{
			// Parameters are written on every tick, in array order, before the sub-tree runs, so a
			// converter can read a variable set by an earlier entry and the sub-tree always starts
			// from these values.
			for (int i = 0; i < this.SubTreeParameters.Length; i++)
				this.SubTreeParameters[i].Apply(aiBehaviorTree);
		}

		return this.Root.Execute(behaviourTree, parameters);
    }



	/// <summary>
	/// Initializes the node and its subsequent nodes.
	/// This method also load the subtree to execute.
	/// </summary>
	/// <param name="behaviourTree">Behaviour tree.</param>
	/// <returns>True on success, false otherwise.</returns>
	public override bool Initialize(Cyrotor.Unity.AI.BehaviourTree.BehaviourTree behaviourTree)
	{
		IDatabase<AIArmyMissionDefinition> aiArmyMissions = Databases.GetDatabase<AIArmyMissionDefinition>(false);
		AIArmyMissionDefinition aiArmyMissionDefinition = aiArmyMissions.GetValue(this.SubTreeName);

		if (aiArmyMissionDefinition != null)
			this.Root = (BehaviourTreeNode)aiArmyMissionDefinition.Root.Clone();
		
		if (this.Root != null)
			this.Root.Initialize(behaviourTree);
		else
			Diagnostics.LogError("Cannot find the Include with name {0}", this.SubTreeName);
		// The sub-tree's Initialize result is ignored; a missing include is only logged, and the
		// return value comes from the base alone.
		return base.Initialize(behaviourTree);
	}



	/// <summary>
	/// Resets the node and its subsequent nodes.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		if (this.Root != null)
			this.Root.Reset();
	}



	/// <summary>
	/// Releases all resources of the node and all subsequent nodes.
	/// </summary>
	public override void Release()
	{
		base.Release();
		if (this.Root != null)
			this.Root.Release();
	}
}
