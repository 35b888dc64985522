/*
 * Sets a tooltip title from the context, trying in order a title provider, then a GUI entity whose
 * Gui is non-null, then the GUI element named by the content string; if no element matches, the
 * content string itself is shown.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections;

public class PanelFeatureTitle : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	public override StaticString InternalName
	{
		get
		{
			return "Title";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// Without an assigned label nothing is written, but the base show still runs.
		if (this.Title != null)
		{
			if (this.context is ITitleFeatureProvider)
			{
				this.Title.Text = (this.context as ITitleFeatureProvider).Title;
			}
			else if (this.context != null && this.context is IGuiEntity && (this.context as IGuiEntity).Gui != null)
			{
				this.Title.Text = (this.context as IGuiEntity).Gui.Title;
			}
			else
			{
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.content, out guiElement))
				{
					this.Title.Text = guiElement.Title;
				}
				else
				{
					this.Title.Text = this.content;
				}
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}
}
