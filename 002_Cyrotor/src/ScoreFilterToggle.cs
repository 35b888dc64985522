/*
 * Binds a toggle to one game score definition. The title and tooltip come from the GuiElement
 * matching the definition's name, and keep their previous contents when none matches. Switching
 * calls the client's OnSwitchScoreFilterCB with the definition as data.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ScoreFilterToggle : MonoBehaviour
{
	public AgeControlToggle Toggle;
	public AgePrimitiveLabel Title;

	public void RefreshContent(IGuiPanelHelper helper, GameScoreDefinition gameScoreDefinition, GameObject client)
	{
		GuiElement guiElement;
		if (helper.TryGetGuiElement(gameScoreDefinition.Name, out guiElement))
		{
			this.Title.Text = guiElement.Title;
			this.Toggle.AgeTransform.AgeTooltip.Content = guiElement.Description;
		}
		this.Toggle.OnSwitchMethod = "OnSwitchScoreFilterCB";
		this.Toggle.OnSwitchObject = client;
		this.Toggle.OnSwitchDataObject = gameScoreDefinition;
	}
}
