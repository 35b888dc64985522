/*
 * Tutorial action that clears the highlight shown by TutorialHighlightPanel. It calls a static
 * method, needs no settings or services, and always returns Success.
 */
#region Namespaces

using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class QuestBehaviourTreeNode_Action_Tutorial_HideHighlightPanel : BehaviourTreeNode
{
    #region Constructors

    public QuestBehaviourTreeNode_Action_Tutorial_HideHighlightPanel()
    {
    }

    #endregion

    #region Methods

    public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
    {
        TutorialHighlightPanel.HideHighlight();
        return State.Success;
    }

    #endregion
}
