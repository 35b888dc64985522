/*
 * Shows a unit's military or hero upkeep in a tooltip row, read as attributes from the context.
 * Military upkeep wins when both are positive. The panel is hidden when neither is positive or the
 * context provides no attributes.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections;

public class PanelFeatureUnitUpkeep : GuiPanelFeature
{
	public AgePrimitiveLabel UpkeepTitle;

	public AgePrimitiveLabel UpkeepValue;

	public override StaticString InternalName
	{
		get
		{
			return "UnitUpkeep";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// Cleared so that a context without upkeep leaves no stale title.
		this.UpkeepTitle.Text = string.Empty;
		float upkeepValue = 0f;
		if (this.context is IAttributeFeatureProvider)
		{
			IAttributeFeatureProvider attributeProvider = this.context as IAttributeFeatureProvider;
			float heroUpkeep = attributeProvider.GetAttributeValue(SimulationProperties.HeroUpkeep);
			float militaryUpkeep = attributeProvider.GetAttributeValue(SimulationProperties.MilitaryUpkeep);
			if (militaryUpkeep > 0f)
			{
				this.UpkeepTitle.Text = "%MilitaryUpkeepTitle";
				upkeepValue = militaryUpkeep;
			}
			else if (heroUpkeep > 0f)
			{
				this.UpkeepTitle.Text = "%HeroUpkeepTitle";
				upkeepValue = heroUpkeep;
			}
		}
		if (upkeepValue > 0f)
		{
			// Places the value two title margins plus the title width from the left: a margin of 8
			// and a width of 90 give 106.
			this.UpkeepValue.AgeTransform.PixelMarginLeft = 2f * this.UpkeepTitle.AgeTransform.PixelMarginLeft + this.UpkeepTitle.Font.ComputeTextWidth(this.UpkeepTitle.Text, this.UpkeepTitle.ForceCaps, false);
			// The upkeep is negated before formatting, so 3 is displayed as a negative amount,
			// followed by the money-upkeep symbol, inside the localized format.
			this.UpkeepValue.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%PanelFeatureUnitUpkeepFormat"), GuiFormater.FormatGui(-upkeepValue, false, false, false, 1), base.GuiService.FormatSymbol(SimulationProperties.EmpireMoneyUpkeep));
		}
		yield return base.OnShow(parameters);
		base.AgeTransform.Visible = (upkeepValue > 0f);
		yield break;
	}
}
