/*
 * Fills a large image from the context when shown, and releases that texture when hidden. The
 * context's own IImageFeatureProvider texture is used first. Otherwise a GUI element comes from an
 * IGuiEntity or from a lookup by content, and its large icon is used.
 */
using System.Collections;
using Cyrotor.Unity.Gui;

public class PanelFeatureImage : GuiPanelFeature
{
	public AgePrimitiveImage Image;

	public override Cyrotor.StaticString InternalName
	{
		get
		{
			return "Image";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		if (Image != null)
		{
			if (context is IImageFeatureProvider)
			{
				if ((context as IImageFeatureProvider).TryGetTextureFromIcon(GuiPanel.IconSize.Large, out var texture))
				{
					Image.Image = texture;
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
				if (guiElement != null && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out var texture))
				{
					Image.Image = texture;
				}
			}
		}
		yield return base.OnShow(parameters);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// The texture is released by name after the base hide finishes. The reference is cleared
		// so a later show loads afresh.
		yield return base.OnHide(instant);
		if (Image != null && Image.Image != null)
		{
			string name = Image.Image.name;
			AgeManager.Instance.SafeReleaseDynamicTexture(name);
			Image.Image = null;
		}
	}
}
