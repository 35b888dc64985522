/*
 * Base for diplomatic notifications. It holds the empire on the other side and builds a
 * description from the GUI element the subclass names; GetSpecificLocalizationKey is empty unless
 * overridden.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;

public class GuiNotificationDiplomaticInteraction : GuiNotification
{
	#region Constructor

	public GuiNotificationDiplomaticInteraction()
	{
	}
	#endregion

	#region GuiNotificationDiplomaticInteraction public properties

	public GuiEmpire OtherGuiEmpire
	{
		get;
		protected set;
	}

	public virtual string Description
	{
		get
		{
			GuiElement guiElement;
         
			// When no element matches, a placeholder containing the missing name is returned
			// instead of throwing.
			if (!this.GuiService.GuiPanelHelper.TryGetGuiElement(this.GetGuiElementName(), out guiElement)) {
				return string.Format("Missing GuiElement {0}", this.GetGuiElementName());
			}

			return String.Format(AgeLocalizer.Instance.LocalizeString(guiElement.Description), this.OtherGuiEmpire.GetColorizedLocalizedName(PlayerEmpire, false));
		}
	}

	#endregion

	#region Public methods
	public virtual string GetSpecificLocalizationKey()
	{
		return string.Empty;
	}
	#endregion
}
