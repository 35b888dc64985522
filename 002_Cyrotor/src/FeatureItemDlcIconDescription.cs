/*
 * Fills a DLC feature row by looking up the content's GUI element by its name, setting the small
 * icon if one resolves, then building a multi-line label from the localized title, the activation
 * text, the description and the title for the content type.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class FeatureItemDlcIconDescription : MonoBehaviour
{
	public AgePrimitiveLabel Title;

	public AgePrimitiveImage Icon;

	public void SetContent(DownloadableContent downloadableContent)
	{
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement = null;
		// If the helper is null or no element matches the content name, nothing is set, so Icon
		// and Title keep their previous content.
		if (guiPanelHelper != null && guiPanelHelper.TryGetGuiElement(downloadableContent.Name, out guiElement))
		{
			Texture2D image;
			// If no small texture resolves, the old image stays, but the text below is still
			// rebuilt.
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.Icon.Image = image;
			}
			this.Title.Text = "#57BCE6#" + AgeLocalizer.Instance.LocalizeString(guiElement.Title) + " ";
			this.Title.Text += AgeLocalizer.Instance.LocalizeString("%DlcActivatedTitle");
			AgePrimitiveLabel expr_A8 = this.Title;
			expr_A8.Text = expr_A8.Text + "\n" + AgeLocalizer.Instance.LocalizeString(guiElement.Description);
			AgePrimitiveLabel expr_DD = this.Title;
			// The key is built from the type's name, so each content type needs its own
			// %DownloadableContentType...Title entry.
			expr_DD.Text = expr_DD.Text + "\n#57BCE6#" + AgeLocalizer.Instance.LocalizeString("%DownloadableContentType" + downloadableContent.Type.ToString() + "Title");
		}
	}
}
