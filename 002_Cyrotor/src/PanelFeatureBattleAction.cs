/*
 * Shows the battle action of a context as a title, tooltip and small icon taken from its GUI
 * element. When the action name is null or has no GUI element, the no-action title is shown and
 * the icon cleared. Contexts that are not battle action providers leave both controls unchanged.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureBattleAction : GuiPanelFeature
{
	public PanelFeatureBattleAction()
	{
	}

	public override StaticString InternalName
	{
		get
		{
			return "BattleAction";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		GuiElement guiElement = null;
		if (this.context is IBattleActionProvider)
		{
			IBattleActionProvider battleActionProvider = this.context as IBattleActionProvider;
			// TryGetGuiElement runs only for a non-null name, so a null name leaves guiElement
			// null and leads to the no-action branch.
			if (battleActionProvider.BattleActionName != null && !this.GuiService.GuiPanelHelper.TryGetGuiElement(battleActionProvider.BattleActionName, out guiElement))
			{
				content = battleActionProvider.BattleActionName;
			}
			if (guiElement != null)
			{
				this.ActionName.Text = guiElement.Title;
				this.ActionName.AgeTransform.AgeTooltip.Content = battleActionProvider.BattleActionName;
				this.ActionName.AgeTransform.AgeTooltip.ClientData = null;
				UnityEngine.Texture2D image;
				// The icon and its tooltip change only when a small texture is found; otherwise
				// the previous image remains.
				if (this.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
				{
					this.ActionIcon.Image = image;
					this.ActionIcon.AgeTransform.AgeTooltip.Copy(this.ActionName.AgeTransform.AgeTooltip);
				}
			}
			else
			{
				this.ActionName.Text = AgeLocalizer.Instance.LocalizeString("%FeatureBattleActionNoneTitle");
				this.ActionIcon.Image = null;
			}
		}
		yield break;
	}

	public AgePrimitiveImage ActionIcon;

	public AgePrimitiveLabel ActionName;
}
