/*
 * Adds a small icon to the image feature. The icon is resolved in the same order as the large
 * image: provider texture, then the IGuiEntity's Gui, then a content lookup.
 * PanelFeatureImage.OnShow then fills the large image. On hide, the base hide first releases the
 * large image, then this class releases the icon texture.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class PanelFeatureImageAction : PanelFeatureImage
{
	public AgePrimitiveImage Icon;

	public override Cyrotor.StaticString InternalName
	{
		get
		{
			return "ImageAction";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		if (Icon != null)
		{
			if (context is IImageFeatureProvider)
			{
				// Small size here, where the base class requests Large for its own image.
				if ((context as IImageFeatureProvider).TryGetTextureFromIcon(GuiPanel.IconSize.Small, out var texture))
				{
					Icon.Image = texture;
				}
			}
			else
			{
				GuiElement guiElement = null;
				if (context != null && context is IGuiEntity)
				{
					guiElement = (context as IGuiEntity).Gui;
				}
				else if (base.GuiService.GuiPanelHelper.TryGetGuiElement(content, out guiElement))
				{
				}
				if (guiElement != null && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out var texture))
				{
					Icon.Image = texture;
				}
			}
		}
		yield return base.OnShow(parameters);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		if (Icon != null && Icon.Image != null)
		{
			string name = Icon.Image.name;
			AgeManager.Instance.SafeReleaseDynamicTexture(name);
			Icon.Image = null;
		}
	}
}
