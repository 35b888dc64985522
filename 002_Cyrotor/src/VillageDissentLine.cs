/*
 * Fills one village row. The select button gets the client as its target and the village as its
 * data. The region's localized name is always written. The minor faction's title, description and
 * small icon are written only when the village has a minor empire and its GUI element is found;
 * otherwise the label and image keep their earlier values.
 */
using UnityEngine;

public class VillageDissentLine : MonoBehaviour
{
	public AgeControlButton			SelectButton;
	public AgePrimitiveLabel		MinorFactionName;
	public AgePrimitiveImage		MinorFactionImage;
	public AgePrimitiveLabel		RegionName;

	public void RefreshContent(Village village, GameObject client)
	{
		SelectButton.OnActivateObject		= client;
		SelectButton.OnActivateDataObject	= village;

		// Get gui service
		Cyrotor.Unity.Gui.IGuiService guiService = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
		Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

		Cyrotor.Unity.Gui.GuiElement guiElement;

		// Faction
		if (village.MinorEmpire != null && guiPanelHelper.TryGetGuiElement(village.MinorEmpire.Faction.Name, out guiElement))
		{
			MinorFactionName.Text						= guiElement.Title;
			MinorFactionName.AgeTransform.AgeTooltip.Class	= string.Empty;
			MinorFactionName.AgeTransform.AgeTooltip.Content	= guiElement.Description;

			UnityEngine.Texture2D texture;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
			{
				MinorFactionImage.Image = texture;
				// The icon copies the name label's tooltip, so hovering either one shows the
				// faction description.
				MinorFactionImage.AgeTransform.AgeTooltip.Copy(MinorFactionName.AgeTransform.AgeTooltip);
			}
		}

		// Region
		RegionName.Text = village.Region.LocalizedName;
	}
}
