/*
 * Tutorial action that draws a highlight with localized text over one GUI element chosen in the
 * XML. Initialize rejects the node when neither PanelTypeName nor PanelName is set, or when the
 * type name does not resolve through Type.GetType. Execute tries the type first: once
 * PanelTypeName is set, PanelName is never consulted, even if the type lookup fails. When nothing
 * is found, an error is logged and the node returns Failure.
 */
#region Namespaces

using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Extensions;
using UnityEngine;

#endregion

public class QuestBehaviourTreeNode_Action_Tutorial_HighlightGuiPanel : BehaviourTreeNode
{
    #region Constructors

    public QuestBehaviourTreeNode_Action_Tutorial_HighlightGuiPanel()
    {
        this.Content = string.Empty;
        this.PanelTypeName = string.Empty;
        this.PanelName = string.Empty;
        // True unless the XML turns RectangularHighlight off.
        this.RectangularHighlight = true;
    }

    #endregion

    #region Properties

    [XmlAttribute("Content")]
    public string Content { get; set; }

    [XmlAttribute("RectangularHighlight")]
    public bool RectangularHighlight { get; set; }

    [XmlAttribute("PanelTypeName")]
    public string PanelTypeName { get; set; }

    [XmlAttribute("PanelName")]
    public string PanelName { get; set; }

    #endregion

    #region Methods

    public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
    {
        var guiService = Services.GetService<IGuiService>();
        if (guiService != null)
        {
            if (!string.IsNullOrEmpty(this.PanelTypeName))
            {
                GuiPanel[] guiPanels;
                // Type.GetType needs a namespace-qualified name for types in this assembly, or an
                // assembly-qualified name for others. Initialize has already rejected names that
                // resolve to null.
                if (guiService.TryGetGuiPanelByType(Type.GetType(this.PanelTypeName), out guiPanels))
                {
                    // With several instances, for example two open panels of the type, only
                    // guiPanels[0] is highlighted and the rest produce a warning.
                    if (guiPanels.Length > 1)
                        Diagnostics.LogWarning("Multiple instance of {0} found, only the first one will be highlighted", this.PanelTypeName);

                    // Content goes through the localizer before display, and the highlight is
                    // anchored on the panel's AgeTransform.
                    TutorialHighlightPanel.ShowHighlight(AgeLocalizer.Instance.LocalizeString(this.Content), guiPanels[0].AgeTransform, this.RectangularHighlight);

                    return State.Success;
                }
                else
                    Diagnostics.LogError("Can't find panel of type {0} to highlight", this.PanelTypeName);
            }
            else if (!string.IsNullOrEmpty(this.PanelName))
            {
                AgeTransform guiObject = null;

                GuiPanel panel;
                // Registered panels are matched by name first. Otherwise the GuiManager's
                // transform hierarchy is searched, so any named child object with an AgeTransform
                // can be highlighted.
                if (guiService.TryGetGuiPanelByName(this.PanelName, out panel))
                    guiObject = panel.AgeTransform;
                else
                {
                    var gameObject = (guiService as GuiManager).transform.Search(this.PanelName);
                    if (gameObject != null)
                        guiObject = gameObject.GetComponent<AgeTransform>();
                }

                if (guiObject != null)
                {
                    TutorialHighlightPanel.ShowHighlight(AgeLocalizer.Instance.LocalizeString(this.Content), guiObject, this.RectangularHighlight);

                    return State.Success;
                }
                else
                    Diagnostics.LogError("Can't find GUI object named {0} to highlight", this.PanelName);
            }
        }

        return State.Failure;
    }

    public override bool Initialize(BehaviourTree behaviourTree)
    {
        // At least one way of finding the element is required, so a node with neither is rejected
        // at load time.
        if (string.IsNullOrEmpty(this.PanelTypeName) && string.IsNullOrEmpty(this.PanelName))
        {
            Diagnostics.LogError("Panel type or name must be specified");
            return false;
        }

        if (!string.IsNullOrEmpty(this.PanelTypeName) && Type.GetType(this.PanelTypeName) == null)
        {
            Diagnostics.LogError("Panel type is unknown: {0}", this.PanelTypeName);
            return false;
        }

        return base.Initialize(behaviourTree);
    }

    #endregion
}
