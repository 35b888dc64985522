using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// One player of the players' status tooltip: the player's name in its empire's color (the empire
/// told as the player's empire sees it), and the player's state (ready, playing, in an encounter),
/// with the icon of its GUI element ("PlayerState" and the state's name).
/// </summary>
public class FeaturePlayerStatusItem : MonoBehaviour
{
	public AgePrimitiveLabel PlayerName;

	public AgePrimitiveLabel EmpireName;

	public AgePrimitiveImage StateImage;

	public AgeTooltip StateTooltip;

	public Player Player { get; private set; }

	public void RefreshContent(Player player, Empire playerEmpire, IGuiPanelHelper guiPanelHelper)
	{
		this.Player = player;
		if (player == null)
		{
			return;
		}
		global::Empire empire = player.Empire;
		if (this.PlayerName != null)
		{
			this.PlayerName.Text = (empire != null) ? GuiEmpire.Colorize(empire, player.LocalizedName) : player.LocalizedName;
		}
		if (this.EmpireName != null)
		{
			this.EmpireName.Text = (empire != null) ? new GuiEmpire(empire).GetColorizedLocalizedName(playerEmpire, false) : string.Empty;
		}
		string stateName = "PlayerState" + player.State.ToString();
		GuiElement guiElement;
		if (guiPanelHelper != null && guiPanelHelper.TryGetGuiElement(stateName, out guiElement))
		{
			Texture2D image;
			if (this.StateImage != null && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.StateImage.Image = image;
			}
			if (this.StateTooltip != null)
			{
				this.StateTooltip.Content = guiElement.Description;
			}
		}
		else if (this.StateTooltip != null)
		{
			this.StateTooltip.Content = "%" + stateName + "Description";
		}
	}
}
