/*
 * Shows a bailiff report notification. After the base panel validates its parameters, it takes the
 * title from the GUI element of the raised event. It then fills a scrollable description with a
 * localized header followed by one line per auction instruction. BuildString builds each line by
 * choosing a localized template from the instruction's priority and filling its $Quantity, $Item
 * and $Parent placeholders. The auto-popup toggle reads and writes its own bailiff report setting
 * in the notification settings service, and the base class keeps the toggle's tooltip in step.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelBailiffReport : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	/// <summary>
	/// Loads the toggle from the stored bailiff report setting; the base call updates the tooltip
	/// text.
	/// </summary>
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationBailiffReport;
	}

	/// <summary>
	/// Stores the toggle's new state first, then reuses the base tooltip update so the on/off
	/// description follows the state just saved.
	/// </summary>
	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationBailiffReport = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// The base coroutine may hide the panel instead of setting guiNotification and
		// notificationItem, so both are checked again here.
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			// Any other notification type leaves the panel contents as they were.
			GuiNotificationBailiffReport guiNotificationBailiffReport = guiNotification as GuiNotificationBailiffReport;
			if (guiNotificationBailiffReport != null)
			{
				GuiElement guiElement = default(GuiElement);
				// Nothing is filled when the raised event has no GUI element registered under its
				// name.
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationBailiffReport.RaisedEvent.EventName, out guiElement))
				{
					Title.Text = guiElement.Description;
					string descriptionText = AgeLocalizer.Instance.LocalizeString("%NotificationBailiffReportLongDescription");
					// Each instruction adds a line break and then its line, so two instructions
					// give the header, a newline, line one, a newline and line two; with no
					// instructions only the header is shown.
					for (int instructionIndex = 0; instructionIndex < guiNotificationBailiffReport.Instructions.Count; instructionIndex++)
					{
						AuctionInstruction instruction = guiNotificationBailiffReport.Instructions[instructionIndex];
						descriptionText = descriptionText + "\n" + BuildString(instruction, base.GuiService);
					}
					Description.Text = descriptionText;
					// The label is at least the viewport height and grows to fit its text; ResetUp
					// then scrolls the view back to the top for the new content.
					Description.AgeTransform.Height = Mathf.Max(DescriptionSW.Viewport.Height, Description.Font.LineHeight * Description.TextLines.Count);
					DescriptionSW.ResetUp();
				}
			}
		}
	}

	/// <summary>
	/// Builds one localized line for an auction instruction. Most cases look up the item name as a
	/// GUI element and use its localized title for $Item, falling back to the raw item name when no
	/// element is found; a priority with no case returns an empty string.
	/// </summary>
	private static string BuildString(AuctionInstruction instruction, IGuiService guiService)
	{
		string text = string.Empty;
		// For Resource and Booster, $Quantity gets the quantity's ToString, so a quantity of 3
		// becomes "3".
		switch (instruction.Priority)
		{
		case AuctionInstruction.AuctionType.Resource:
		case AuctionInstruction.AuctionType.Booster:
		{
			text = AgeLocalizer.Instance.LocalizeString("%ResourceAuctionTitle");
			text = text.Replace("$Quantity", instruction.Quantity.ToString());
			GuiElement guiElement = null;
			if (guiService.GuiPanelHelper.TryGetGuiElement(instruction.ItemName, out guiElement))
			{
				text = text.Replace("$Item", AgeLocalizer.Instance.LocalizeString(guiElement.Title));
				break;
			}
			text = text.Replace("$Item", instruction.ItemName);
			break;
		}
		// City puts the raw item name in $Item, with no GUI element lookup.
		case AuctionInstruction.AuctionType.City:
		{
			text = AgeLocalizer.Instance.LocalizeString("%CityAuctionTitle");
			text = text.Replace("$Item", instruction.ItemName);
			break;
		}
		case AuctionInstruction.AuctionType.Hero:
			// The action selects the template: Sell picks the sell text, and any other action
			// picks the destroy text.
			if (instruction.Action == AuctionInstruction.AuctionAction.Sell)
			{
				text = AgeLocalizer.Instance.LocalizeString("%SellHeroAuctionTitle");
			}
			else
			{
				text = AgeLocalizer.Instance.LocalizeString("%DestroyHeroAuctionTitle");
			}
			GuiElement heroGuiElement;
			if (guiService.GuiPanelHelper.TryGetGuiElement((StaticString)instruction.ItemName, out heroGuiElement))
			{
				text = text.Replace("$Item", AgeLocalizer.Instance.LocalizeString(heroGuiElement.Title));
			}
			else
			{
				text = text.Replace("$Item", instruction.ItemName);
			}
			break;
		case AuctionInstruction.AuctionType.Improvement:
		{
			text = AgeLocalizer.Instance.LocalizeString("%CityImprovementAuctionTitle");
			GuiElement guiElement = null;
			if (guiService.GuiPanelHelper.TryGetGuiElement(instruction.ItemName, out guiElement))
			{
				text = text.Replace("$Item", AgeLocalizer.Instance.LocalizeString(guiElement.Title));
			}
			else
			{
				text = text.Replace("$Item", instruction.ItemName);
			}
			// The improvement template also names its parent through $Parent.
			text = text.Replace("$Parent", instruction.Parent);
			break;
		}
		case AuctionInstruction.AuctionType.Unit:
			// As with heroes, Sell picks the sell template and any other action the destroy
			// template; $Parent is filled afterwards.
			if (instruction.Action == AuctionInstruction.AuctionAction.Sell)
			{
				text = AgeLocalizer.Instance.LocalizeString("%SellUnitAuctionTitle");
			}
			else
			{
				text = AgeLocalizer.Instance.LocalizeString("%DestroyUnitAuctionTitle");
			}
			GuiElement unitGuiElement;
			if (guiService.GuiPanelHelper.TryGetGuiElement((StaticString)instruction.ItemName, out unitGuiElement))
			{
				text = text.Replace("$Item", AgeLocalizer.Instance.LocalizeString(unitGuiElement.Title));
			}
			else
			{
				text = text.Replace("$Item", instruction.ItemName);
			}
			text = text.Replace("$Parent", instruction.Parent);
			break;
		case AuctionInstruction.AuctionType.Army:
		{
			text = AgeLocalizer.Instance.LocalizeString("%ReleaseCatspawArmyAuctionTitle");
			GuiElement guiElement = null;
			if (guiService.GuiPanelHelper.TryGetGuiElement(instruction.ItemName, out guiElement))
			{
				text = text.Replace("$Item", AgeLocalizer.Instance.LocalizeString(guiElement.Title));
			}
			else
			{
				text = text.Replace("$Item", instruction.ItemName);
			}
			break;
		}
		// Both $Quantity and $Parent take the item name here, and no GUI element lookup is made.
		case AuctionInstruction.AuctionType.Population:
		{
			text = AgeLocalizer.Instance.LocalizeString("%PopulationAuctionTitle");
			text = text.Replace("$Quantity", instruction.ItemName);
			text = text.Replace("$Parent", instruction.ItemName);
			break;
		}
		}
		// Replace leaves a template unchanged where a placeholder is absent, so templates without
		// some of these placeholders pass through as they are.
		return text;
	}
}
