/*
 * Shows a hero's card and the profile description of the hero's design. The hero is the only
 * OnShow parameter, and the panel hides itself again when that parameter is not a Unit.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class HeroInfoPanel : GuiPanel
{
	public HeroCard HeroCard;

	public AgeControlScrollView HeroDescriptionScrollView;

	public AgePrimitiveLabel HeroDescriptionLabel;

	public Unit Hero
	{
		get;
		private set;
	}

	/// <summary>
	/// Looks the component up again on each access and asserts that it exists.
	/// </summary>
	public AgeTransform AgeTransform
	{
		get
		{
			AgeTransform component = base.GetComponent<AgeTransform>();
			Cyrotor.Diagnostics.Assert(component != null, "The HeroInfoPanel does not contain a AgeTransform component");
			return component;
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.HeroCard.RefreshContent(false);
		UnitProfile unitProfile = this.Hero.UnitDesign as UnitProfile;
		// A design that is not a UnitProfile logs an error and leaves the description label as it
		// was.
		if (unitProfile == null)
		{
			Cyrotor.Diagnostics.LogError("The hero {0} doesn't have a unit profile.", new object[]
			{
				this.Hero.Name
			});
		}
		else
		{
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(unitProfile.ProfileGuiElementName, out GuiElement guiElement))
			{
				// The label height is zeroed before the new text is forced in, and the scroll view
				// is then reset to its top.
				this.HeroDescriptionLabel.AgeTransform.Height = 0f;
				this.HeroDescriptionLabel.ForceText(guiElement.Description);
				this.HeroDescriptionScrollView.ResetUp();
			}
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.HeroCard.Unbind();
		this.Hero = null;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		Cyrotor.Diagnostics.Assert(parameters.Length == 1, "Invalid parameters in HeroInfoPanel.OnShow");
		this.Hero = (parameters[0] as Unit);
		if (this.Hero == null)
		{
			this.Hide(false);
		}
		else
		{
			this.HeroCard.Bind(this.Hero, null, null);
			this.RefreshContent();
		}
		yield break;
	}
}
