/*
 * Shows the standard unit count of an IGarrison context after its title label. Other contexts get
 * an empty value. The value label is placed just past the localized title text.
 */
using System.Collections;
using Cyrotor.Unity.Gui;

public class PanelFeatureGarrison : GuiPanelFeature
{
	public AgePrimitiveLabel UnitCountTitle;

	public AgePrimitiveLabel UnitCountValue;

	public override Cyrotor.StaticString InternalName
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
		if (context is IGarrison)
		{
			int count = (context as IGarrison).StandardUnits.Count;
			UnitCountValue.Text = count.ToString();
		}
		else
		{
			UnitCountValue.Text = string.Empty;
		}
		// The offset is twice the title's left margin plus its text width. For example, a 30-pixel
		// title with a 4-pixel margin gives 38.
		UnitCountValue.AgeTransform.PixelMarginLeft = 2f * UnitCountTitle.AgeTransform.PixelMarginLeft + UnitCountTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(UnitCountTitle.Text), UnitCountTitle.ForceCaps, false);
		yield return base.OnShow(parameters);
	}
}
