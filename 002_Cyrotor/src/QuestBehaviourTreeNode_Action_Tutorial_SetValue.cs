/*
 * Tutorial action that stores a boolean under Key in the running game's tutorial service and can
 * then ask panels to refresh. It only acts while the tutorial is activated and the game service
 * holds a Game; otherwise, or without a tutorial service, it returns Failure. When
 * RefreshPanelType names a GUI type, every registered panel of that type has a refresh method
 * invoked by name. Initialize requires a non-empty Key and a resolvable panel type name.
 */
#region Namespaces

using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using UnityEngine;

#endregion

public class QuestBehaviourTreeNode_Action_Tutorial_SetValue : BehaviourTreeNode
{
    #region Fields

    /// <summary>
    /// Names of the panel methods invoked after a value is stored; the Key prefix decides which one
    /// is used.
    /// </summary>
    private static readonly StaticString RefreshContentFunctionName = new StaticString("RefreshContent");
    private static readonly StaticString RefreshActionFunctionName = new StaticString("RefreshActions");

    #endregion

    #region Constructors

    public QuestBehaviourTreeNode_Action_Tutorial_SetValue()
    {
        this.Key = string.Empty;
    }

    #endregion

    #region Properties

    [XmlAttribute("Key")]
    public string Key { get; set; }

    [XmlAttribute("Value")]
    public bool Value { get; set; }

    [XmlAttribute("RefreshPanelType")]
    public string RefreshPanelType { get; set; }

    #endregion

    #region Methods

    public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
    {
        if (TutorialManager.IsActivated)
        {
            var gameService = Services.GetService<IGameService>();
            if (gameService != null && gameService.Game != null && gameService.Game is Game)
            {
                var tutorialService = (gameService.Game as Game).Services.GetService<ITutorialService>();
                if (tutorialService != null)
                {
                    // Once the value is stored the node counts as successful. A missing GUI
                    // service is ignored, and a missing panel only logs a warning.
                    tutorialService.SetValue<bool>(this.Key, this.Value);

                    if (!string.IsNullOrEmpty(this.RefreshPanelType))
                    {
                        var guiService = Services.GetService<IGuiService>();
                        if (guiService != null)
                        {
                            if (!string.IsNullOrEmpty(this.RefreshPanelType))
                            {
                                GuiPanel[] guiPanels;
                                if (guiService.TryGetGuiPanelByType(Type.GetType(this.RefreshPanelType), out guiPanels))
                                {
                                    // A key such as "ArmyAction_Move" invokes RefreshActions; any
                                    // other key, such as "ShowHints", invokes RefreshContent.
                                    var funcName = this.Key.StartsWith("ArmyAction_") ? RefreshActionFunctionName : RefreshContentFunctionName;
                                    // Every instance of the type is refreshed, not just the first.
                                    foreach (var guiPanel in guiPanels)
                                        guiPanel.Invoke(funcName, 0.0f);
                                }
                                else
                                    Diagnostics.LogWarning("Can't find panel of type {0} to refresh", this.RefreshPanelType);
                            }
                        }
                    }

                    return State.Success;
                }
            }
        }

        return State.Failure;
    }

    public override bool Initialize(BehaviourTree behaviourTree)
    {
        // Without a key there is nothing to store the value under, so the node is rejected at load
        // time.
        if (string.IsNullOrEmpty(this.Key))
        {
            Diagnostics.LogError("QuestBehaviourTreeNode_Action_Tutorial_SetValue: Key cannot be null or empty");
            return false;
        }

        // Resolving the type here turns a misspelled panel type into a load-time error instead of
        // a warning at run time.
        if (!string.IsNullOrEmpty(this.RefreshPanelType) && Type.GetType(this.RefreshPanelType) == null)
        {
            Diagnostics.LogError("Panel type is unknown: {0}", this.RefreshPanelType);
            return false;
        }

        return base.Initialize(behaviourTree);
    }

    #endregion
}
