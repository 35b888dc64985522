/*
 * Fills the experience panel with the level number, the experience gauge and text, and the
 * per-turn gain. It reads attributes when the context provides them and rank data when the context
 * has a rank controller. The gauge and gain rows are hidden once a capped unit reaches its maximum
 * level.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Gui.Tooltip;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Event;
using Cyrotor.Xml;
using Cyrotor;

public class PanelFeatureExperience : GuiPanelFeature
{
	#region Delegates

	#endregion

	#region Members
	
	public AgePrimitiveLabel LevelTitle;

	public AgePrimitiveLabel LevelValue;

	public AgeTransform ExperienceGroup;

	public AgeTransform ExperienceGauge;

	public AgePrimitiveLabel ExperienceValue;

	public AgePrimitiveLabel XPGainValue;

	#endregion

	#region Properties

	public override StaticString InternalName
	{
		get
		{
			return "Experience";
		}
		
		protected set
		{
		}
	}

	#endregion
	
	#region Protected GuiPanelFeature Methods

	protected override IEnumerator OnShow(params object[] parameters)
	{
		float experienceProgress = 0.33f;
		float gainInXP = 0.0f;
		
		if (this.context is IAttributeFeatureProvider)
		{
			IAttributeFeatureProvider attributeProvider = this.context as IAttributeFeatureProvider;
			float experience = attributeProvider.GetAttributeValue(SimulationProperties.UnitExperience);
			float maxExperience = attributeProvider.GetAttributeValue(SimulationProperties.UnitNextLevelExperience);
			// For 50 experience out of 200, progress is 0.25 and the gauge's PercentRight becomes
			// 25.
			experienceProgress = experience / maxExperience;
			
			// Per-turn gain is the gain modifier times the base gain per turn.
			gainInXP = attributeProvider.GetAttributeValue(SimulationProperties.UnitExperienceGainModifier) * attributeProvider.GetAttributeValue(SimulationProperties.UnitExperienceGainPerTurn);
				
			this.ExperienceValue.Text = GuiFormater.FormatGui(experience, false, true) + "/" + maxExperience;
		}
		
		if (this.context is IUnitRankController)
		{
			int level = (this.context as IUnitRankController).Level;
			// Levels are stored from zero, so level 0 is shown as "1".
			this.LevelValue.Text = (level+1).ToString();
			
			int maxLevel = (this.context as IUnitRankController).CurrentUnitRank.MaximumLevel;
			// A maximum of zero or less never hides the gauge.
			if (maxLevel > 0 && level >= maxLevel)
			{
				this.ExperienceGroup.Visible = false;
				this.XPGainValue.AgeTransform.Visible = false;
			}
			else
			{
				this.ExperienceGroup.Visible = true;
				this.XPGainValue.AgeTransform.Visible = true;
			}
		}
		else
		{
			this.LevelValue.Text = string.Empty;
		}
		
		// Places the value after the title: twice the title's left margin plus the width of its
		// localized text.
		this.LevelValue.AgeTransform.PixelMarginLeft = 2f * this.LevelTitle.AgeTransform.PixelMarginLeft + this.LevelTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.LevelTitle.Text), this.LevelTitle.ForceCaps, false);

		// Exactly zero progress hides the gauge by making it transparent rather than drawing an
		// empty bar.
		if (experienceProgress != 0.0f)
		{
			this.ExperienceGauge.Alpha = 1.0f;
			this.ExperienceGauge.PercentRight = experienceProgress * 100;
		}
		else
		{
			this.ExperienceGauge.Alpha = 0.0f;
		}

		this.XPGainValue.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%FeatureExperienceGainFormat"), GuiFormater.FormatGui(gainInXP, false, false, true));
        yield return base.OnShow(parameters);
	}

	#endregion
}
