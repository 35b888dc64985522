/*
 * Shows one relation-score modifier: the title becomes a key built from the modifier name, e.g.
 * Trade gives "%TradeTitle", and the total value is formatted through GuiFormater.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class FeatureItemRelationScoreModifier : MonoBehaviour
{
	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel Value;

	public AgePrimitiveImage TrendIcon;

	public void SetContent(DiplomaticRelationScore.ModifiersData modifiersData, IGuiPanelHelper helper)
	{
		this.Title.Text = string.Format("%{0}Title", modifiersData.Name);
		this.Value.Text = GuiFormater.FormatGui(modifiersData.TotalValue, false, false, true, 1);
	}
}
