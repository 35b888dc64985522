/*
 * Tutorial action that hides the TutorialInstructionPanel found through the GUI service. It has no
 * settings, and Success means the panel was found and hidden.
 */
#region Namespaces

using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class QuestBehaviourTreeNode_Action_Tutorial_HideInstructionPanel : BehaviourTreeNode
{
    #region Constructors

    public QuestBehaviourTreeNode_Action_Tutorial_HideInstructionPanel()
    {
    }

    #endregion

    #region Methods

    public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
    {
        var guiService = Services.GetService<IGuiService>();
        // A missing GUI service or panel yields Failure with no log, so the surrounding tree
        // decides how to react.
        if (guiService != null)
        {
            var tutorialInstructionPanel = guiService.GetGuiPanel<TutorialInstructionPanel>();
            if (tutorialInstructionPanel != null)
            {
                tutorialInstructionPanel.Hide(false);

                return State.Success;
            }
        }

        return State.Failure;
    }

    #endregion
}
