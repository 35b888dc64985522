using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_ForceUnlockTechnology : QuestBehaviourTreeNode_Action
{
    [XmlAttribute("TechnologyDefinitionName")]
	public string TechnologyDefinitionName { get; set; }
	
	#region Constructors
	public QuestBehaviourTreeNode_Action_ForceUnlockTechnology()
	{
		// The name is empty by default, so XML that omits the attribute fails Initialize.
		this.TechnologyDefinitionName = string.Empty;
	}
	#endregion

	#region QuestBehaviourNode_Action
    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        // This repeats the guard in Initialize. With an empty name no order is posted, but the
        // node still reports Success.
        if (!string.IsNullOrEmpty(TechnologyDefinitionName))
        {
            OrderForceUnlockTechnology order = new OrderForceUnlockTechnology(questBehaviour.Initiator.Index, TechnologyDefinitionName);
            questBehaviour.Initiator.PlayerControllers.Server.PostOrder(order);
        }
        return State.Success;
    }
    
    /// <summary>
    /// Returns false for a null or empty name, which stops initialization before any order could be
    /// posted.
    /// </summary>
    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        if (string.IsNullOrEmpty(TechnologyDefinitionName))
        {
            Diagnostics.LogError("Action_ForceUnlockTechnology : TechnologyDefinitionName is null or empty", TechnologyDefinitionName);
		    return false;
        }

        return base.Initialize(questBehaviour);
    }
	#endregion
}
