/*
 * Fills a category panel's title and small icon from a GUI element found through the context or
 * the content. It then appends the localized title of a sub-category in parentheses, if the
 * context provides one. The text is built up in the format field and assigned to Title before the
 * base OnShow runs.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class PanelFeatureCategory : GuiPanelFeature
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public override StaticString InternalName
	{
		get
		{
			return new StaticString("Category");
		}
		protected set
		{
		}
	}

	private string format = string.Empty;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.format = string.Empty;
		GuiElement guiElement = null;
		// The lookup order is: the ICategoryProvider's Category first, then the context's own Gui
		// if it is an IGuiEntity, and last the content string.
		if (!(this.context is ICategoryProvider) || !base.GuiService.GuiPanelHelper.TryGetGuiElement((this.context as ICategoryProvider).Category, out guiElement))
		{
			if (this.context != null && this.context is IGuiEntity)
			{
				guiElement = (this.context as IGuiEntity).Gui;
			}
			else if (!base.GuiService.GuiPanelHelper.TryGetGuiElement(this.content, out guiElement))
			{
			}
		}
		if (guiElement != null)
		{
			this.format = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			Texture2D texture2D;
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
			{
				this.Icon.Image = texture2D;
			}
		}
		else
		{
			// With no element found, the content itself is localized as the title, and Icon keeps
			// whatever image it already had.
			this.format = AgeLocalizer.Instance.LocalizeString(this.content);
		}
		// Cleared so that a missing or empty sub-category cannot reuse the main element and repeat
		// its title.
		guiElement = null;
		if (this.context is ICategoryProvider)
		{
			string subCategory = (this.context as ICategoryProvider).SubCategory;
			if (!string.IsNullOrEmpty(subCategory))
			{
				if (!base.GuiService.GuiPanelHelper.TryGetGuiElement(subCategory, out guiElement))
				{
					Diagnostics.LogError("Cannot found a sub category.");
				}
			}
		}
		if (guiElement != null)
		{
			// For example, a category titled "Units" with a sub-category titled "Ranged" gives
			// "Units (Ranged)".
			this.format = this.format + " (" + AgeLocalizer.Instance.LocalizeString(guiElement.Title) + ")";
		}
		this.Title.Text = this.format;
		yield return base.OnShow(parameters);
		yield break;
	}
}
