/*
 * Tutorial quest condition that succeeds while a GUI element is visible, identified by a panel
 * type name, a panel name, or both. Two static helpers do the visibility tests against the GUI
 * service and can be called without a node instance. CheckCondition tries the type first and then
 * the name, and fails when no GUI service is registered. Initialize rejects nodes that give
 * neither value or whose type name does not resolve through Type.GetType.
 */
using Cyrotor.Extensions;

using System;
using System.Linq;
using System.Xml.Serialization;

using UnityEngine;

public class QuestBehaviourTreeNode_ConditionCheck_Tutorial_IsGuiElementVisible : QuestBehaviourTreeNode_ConditionCheck
{
	public QuestBehaviourTreeNode_ConditionCheck_Tutorial_IsGuiElementVisible()
	{
		PanelName = string.Empty;
		PanelTypeName = string.Empty;
	}

	[XmlAttribute("PanelTypeName")]
	public string PanelTypeName { get; set; }

	[XmlAttribute("PanelName")]
	public string PanelName { get; set; }

	/// <summary>
	/// A panel of the type counts only while it is visible and not in the middle of hiding. An
	/// empty name, no panels, or all hidden panels give false.
	/// </summary>
	public static bool IsPanelTypeVisible(string panelTypeName, Cyrotor.Unity.Gui.IGuiService guiService)
	{
		if (!string.IsNullOrEmpty(panelTypeName))
		{
			Cyrotor.Unity.Gui.GuiPanel[] panels;
			if (guiService.TryGetGuiPanelByType(Type.GetType(panelTypeName), out panels))
			{
				if (panels.Any((panel) => panel.IsVisible && !panel.IsHiding))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// A registered panel is found by name first. With lookForNonPanel, the fallback searches the
	/// GUI manager's transform hierarchy for that name and uses its AgeTransform.
	/// </summary>
	public static bool IsPanelVisible(string panelName, bool lookForNonPanel, Cyrotor.Unity.Gui.IGuiService guiService)
	{
		if (!string.IsNullOrEmpty(panelName))
		{
			AgeTransform ageTransform = null;

			Cyrotor.Unity.Gui.GuiPanel guiPanel;
			if (guiService.TryGetGuiPanelByName(panelName, out guiPanel))
			{
				ageTransform = guiPanel.AgeTransform;
			}
			else if (lookForNonPanel)
			{
				Transform transform = (guiService as GuiManager).transform.Search(panelName);
				if (transform != null)
				{
					ageTransform = transform.gameObject.GetComponent<AgeTransform>();
				}
			}

			// Visibility here is the AgeTransform's Visible flag only, without the hiding test
			// used for panel types.
			if (ageTransform != null && ageTransform.Visible)
			{
				return true;
			}
		}

		return false;
	}

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, Cyrotor.Unity.Event.GameEvent gameEvent, params object[] parameters)
	{
		Cyrotor.Unity.Gui.IGuiService guiService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
		if (guiService != null)
		{
			// The name check runs only when the type check fails, and it always allows the
			// non-panel hierarchy search.
			if (IsPanelTypeVisible(PanelTypeName, guiService))
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Success;
			}

			if (IsPanelVisible(PanelName, true, guiService))
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Success;
			}
		}

		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (string.IsNullOrEmpty(PanelTypeName) && string.IsNullOrEmpty(PanelName))
		{
			Cyrotor.Diagnostics.LogError("Panel type or name must be specified");
			return false;
		}
		// A type name is resolved here so that an unresolvable name fails at initialization rather
		// than silently at every check.
		if (!string.IsNullOrEmpty(PanelTypeName) && Type.GetType(PanelTypeName) == null)
		{
			Cyrotor.Diagnostics.LogError("Panel type is unknown: {0}", PanelTypeName);
			return false;
		}

		return base.Initialize(questBehaviour);
	}
}
