/*
 * Tutorial action that opens the instruction panel with the title, content, action text and
 * display options read from XML. Execute only decides whether the Next button shows, passes
 * everything to the static TutorialInstructionPanel.Show, and returns Success. Initialize warns
 * about an empty title or content and about action text combined with Blocker, but never rejects
 * the node.
 */
#region Namespaces

using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class QuestBehaviourTreeNode_Action_Tutorial_ShowInstructionPanel : BehaviourTreeNode
{
    #region Nested Types

    /// <summary>
    /// Default lets Blocker decide whether the Next button shows; the two forced values ignore
    /// Blocker.
    /// </summary>
    public enum ButtonVisibility
    {
        Default = 0,
        ForcedOff,
        ForcedOn
    }

    #endregion

    #region Constructors

    public QuestBehaviourTreeNode_Action_Tutorial_ShowInstructionPanel()
    {
        Title = string.Empty;
        Content = string.Empty;
        Action = string.Empty;
        // The Next button follows Blocker unless the XML forces it on or off.
        NextButtonVisibility = ButtonVisibility.Default;
        Placement = TutorialInstructionPlacement.SAME;
        WaitForPanelName = string.Empty;
        WaitForPanelTypeName = string.Empty;
    }

    #endregion

    #region Properties

    [XmlAttribute("Title")]
    public string Title { get; set; }

    [XmlAttribute("Content")]
    public string Content { get; set; }

    [XmlAttribute("Action")]
    public string Action { get; set; }
    
    /// <summary>
    /// Besides making the panel modal, Blocker decides the Next button under Default visibility.
    /// Initialize warns that Action text is not displayed while it is set.
    /// </summary>
    [XmlAttribute("Blocker")]
    public bool Blocker { get; set; }

    [XmlAttribute("WheelBlocker")]
    public bool WheelBlocker { get; set; }

    [XmlAttribute("NextButtonVisibility")]
    public ButtonVisibility NextButtonVisibility { get; set; }

    [XmlAttribute("Placement")]
    public TutorialInstructionPlacement Placement { get; set; }

    [XmlAttribute("OverNotifications")]
    public bool OverNotifications { get; set; }

    [XmlAttribute("OverModals")]
    public bool OverModals { get; set; }

    [XmlAttribute("WaitForPanelTypeName")]
    public string WaitForPanelTypeName { get; set; }

    [XmlAttribute("WaitForPanelName")]
    public string WaitForPanelName { get; set; }

    #endregion

    #region Methods

    public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
    {
        // Every named case overwrites this value; it only remains if the enum holds a number
        // outside the three named values.
        var showNextButton = true;
        switch (this.NextButtonVisibility)
        {
            // For example, with Default visibility, Blocker true shows the Next button and Blocker
            // false hides it.
            case ButtonVisibility.Default:
                showNextButton = Blocker;
                break;
            case ButtonVisibility.ForcedOff:
                showNextButton = false;
                break;
            case ButtonVisibility.ForcedOn:
                showNextButton = true;
                break;
        }

        // Every setting is forwarded unchanged except the resolved Next button flag.
        TutorialInstructionPanel.Show(
                this.Title, 
                this.Content, 
                this.Action, 
                this.Blocker, 
                this.WheelBlocker, 
                showNextButton, 
                this.OverNotifications, 
                this.OverModals, 
                this.WaitForPanelTypeName, 
                this.WaitForPanelName, 
                this.Placement);

        return State.Success;
    }

    public override bool Initialize(BehaviourTree behaviourTree)
    {
        // These checks only warn and never return false, so a node that is partly filled still
        // loads.
        if (string.IsNullOrEmpty(this.Title))
            Diagnostics.LogWarning("TutorialPanel title is empty");

        if (string.IsNullOrEmpty(this.Content))
            Diagnostics.LogWarning("TutorialPanel content is empty");

        if (!string.IsNullOrEmpty(this.Action) && this.Blocker == true)
            Diagnostics.LogWarning("Tutorial panel action text will not be displayed in modal mode ({0})", this.Action);

        return base.Initialize(behaviourTree);
    }

    #endregion
}
