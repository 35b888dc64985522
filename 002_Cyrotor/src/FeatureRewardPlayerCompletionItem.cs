/*
 * Fills one player row of the completion reward panel with the empire logo tinted in the empire
 * color and the player's name fitted to the leader label.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class FeatureRewardPlayerCompletionItem : Cyrotor.Unity.Framework.Behaviour
{
	public AgePrimitiveImage EmpireIcon;

	public AgePrimitiveLabel EmpireLeader;

	public AgePrimitiveLabel EmpireStatus;

	private string temp = string.Empty;

	public void RefreshContent(Player player, Empire playerEmpire, IGuiPanelHelper helper)
	{
		GuiEmpire guiEmpire = new GuiEmpire(player.Empire);
		this.EmpireIcon.Image = guiEmpire.GetImageTexture(GuiPanel.IconSize.LogoSmall, playerEmpire);
		this.EmpireIcon.TintColor = guiEmpire.Color;
		// TruncateString writes its result into temp, and only then is it copied to the label. The
		// field is reused on every refresh.
		AgeUtils.TruncateString(player.LocalizedName, this.EmpireLeader, out this.temp, '.');
		this.EmpireLeader.Text = this.temp;
		this.EmpireLeader.TintColor = player.Empire.Color;
	}
}
