using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// A unit's small card: its portrait, its name, its level and its health. It shows either a unit
/// (a contender of an encounter) or a unit body that the player may choose; its toggle then tells
/// the client ("OnUnitBodyToggle").
/// </summary>
public class UnitGuiItem : MonoBehaviour
{
	public AgeControlToggle UnitToggle;

	public AgePrimitiveImage UnitPortrait;

	public AgePrimitiveLabel UnitName;

	public AgePrimitiveLabel LevelLabel;

	public AgeTransform HealthGauge;

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	public Empire Empire { get; private set; }

	public UnitBodyDefinition UnitBody { get; private set; }

	public GuiUnit GuiUnit { get; private set; }

	/// <summary>
	/// Shows a unit body the player may choose.
	/// </summary>
	public void RefreshContent(Empire empire, UnitBodyDefinition unitBody, GameObject client)
	{
		this.Empire = empire;
		this.UnitBody = unitBody;
		this.GuiUnit = null;
		string title = string.Empty;
		Texture2D image = null;
		IGuiService guiService = Services.GetService<IGuiService>();
		GuiElement guiElement;
		if (unitBody != null && guiService != null && guiService.GuiPanelHelper != null && guiService.GuiPanelHelper.TryGetGuiElement(unitBody.Name, out guiElement))
		{
			title = guiElement.Title;
			guiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image);
		}
		this.Show(title, image, -1, -1f);
		if (this.UnitToggle != null)
		{
			this.UnitToggle.OnSwitchObject = client;
			this.UnitToggle.OnSwitchMethod = "OnUnitBodyToggle";
			this.UnitToggle.State = false;
		}
		AgeTooltip ageTooltip = (this.AgeTransform != null) ? this.AgeTransform.AgeTooltip : null;
		if (ageTooltip != null && unitBody != null)
		{
			ageTooltip.Class = "UnitBody";
			ageTooltip.Content = title;
			ageTooltip.ClientData = new ConstructibleTooltipData(empire, null, unitBody);
		}
	}

	/// <summary>
	/// Shows a unit; its tooltip is put beside the anchor given.
	/// </summary>
	public void RefreshContent(GuiUnit guiUnit, GameObject client, AgeTransform tooltipAnchor)
	{
		this.GuiUnit = guiUnit;
		this.UnitBody = null;
		if (guiUnit == null)
		{
			this.Show(string.Empty, null, -1, -1f);
			return;
		}
		this.Show(guiUnit.Title, guiUnit.GetPortraitTexture(GuiPanel.IconSize.Small), guiUnit.LevelDisplayed, guiUnit.HealthRatio);
		if (this.UnitToggle != null && client != null)
		{
			this.UnitToggle.OnSwitchObject = client;
		}
		AgeTooltip ageTooltip = (this.AgeTransform != null) ? this.AgeTransform.AgeTooltip : null;
		if (ageTooltip != null)
		{
			ageTooltip.Class = "Unit";
			ageTooltip.Content = guiUnit.Title;
			ageTooltip.ClientData = guiUnit;
			ageTooltip.Anchor = tooltipAnchor;
		}
	}

	private void Show(string title, Texture2D image, int level, float healthRatio)
	{
		if (this.UnitName != null)
		{
			this.UnitName.Text = title;
		}
		if (this.UnitPortrait != null)
		{
			this.UnitPortrait.Image = image;
		}
		if (this.LevelLabel != null)
		{
			this.LevelLabel.AgeTransform.Visible = (level >= 0);
			this.LevelLabel.Text = (level >= 0) ? level.ToString() : string.Empty;
		}
		if (this.HealthGauge != null)
		{
			this.HealthGauge.Visible = (healthRatio >= 0f);
			this.HealthGauge.PercentRight = 100f * Mathf.Clamp01(healthRatio);
		}
	}
}
