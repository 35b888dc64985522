/*
 * Titles and sizes a panel around an effects list held by a GuiEffectMapper. Title texts default
 * to localization keys and can be replaced by NoEffectsTitle and EffectsTitle elements of the
 * feature description. OnLoad shows the title by default and sets TurnDuration to -1, so no
 * duration title is used until a caller sets a positive value. OnShow moves the list to make room
 * for the title or to reclaim that space, sizes the panel from the list, then picks the title text
 * from the list height and TurnDuration.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Xml;
using UnityEngine;

public class PanelFeatureEffects : GuiPanelFeature
{
	public override StaticString InternalName
	{
		get
		{
			return "Effects";
		}
		protected set
		{
		}
	}

	public bool DisplayTitle { get; set; }

	public int TurnDuration { get; set; }

	protected override void DeserializeFeatureDescription(XmlElement featureDescription)
	{
		base.DeserializeFeatureDescription(featureDescription);
		// Each element sets only the title that matches its name, leaving the other default in
		// place.
		if (featureDescription.Name == "NoEffectsTitle")
		{
			this.defaultNoEffects = featureDescription.GetAttribute("Title");
		}
		if (featureDescription.Name == "EffectsTitle")
		{
			this.defaultEffects = featureDescription.GetAttribute("Title");
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.DisplayTitle = true;
		this.TurnDuration = -1;
		this.EffectMapper.Initialize(base.GuiService, true);
		this.simulationEffectParser = new SimulationEffectParser();
		if (base.GuiService is IGuiService)
		{
			this.simulationEffectParser = GuiService.GuiSimulationParser;
		}
		else
		{
			this.simulationEffectParser = new SimulationEffectParser
			{
				GuiService = base.GuiService
			};
		}
		this.Enable();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// Checking current visibility keeps the margin from shifting twice when DisplayTitle is
		// unchanged between showings.
		if (this.DisplayTitle && !this.Title.AgeTransform.Visible)
		{
			this.EffectMapper.EffectsList.PixelMarginTop += this.Title.AgeTransform.Height;
			this.Title.AgeTransform.Visible = true;
		}
		else if (!this.DisplayTitle && this.Title.AgeTransform.Visible)
		{
			this.EffectMapper.EffectsList.PixelMarginTop -= this.Title.AgeTransform.Height;
			this.Title.AgeTransform.Visible = false;
		}
		// The panel height comes from the list's offsets, margins and height, after the margin
		// adjustment above.
		base.AgeTransform.Height = this.EffectMapper.EffectsList.PixelOffsetTop + this.EffectMapper.EffectsList.PixelMarginTop + this.EffectMapper.EffectsList.Height + this.EffectMapper.EffectsList.PixelMarginBottom + this.EffectMapper.EffectsList.PixelOffsetBottom;
		// An empty list of height zero uses the no-effects title even when a duration is set.
		if (this.EffectMapper.EffectsList.Height == 0f)
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString(this.defaultNoEffects);
		}
		else if (this.TurnDuration > 0)
		{
			string text = string.Empty;
			// Worked example: a duration of 1 uses the single key, 10 or 20 the ten key, and 3 or
			// 15 the plural key; the number then replaces $(Input).
			if (this.TurnDuration < 2)
			{
				text = AgeLocalizer.Instance.LocalizeString("%FeatureEffectsDurationSingle");
			}
			else if (this.TurnDuration % 10 == 0)
			{
				text = AgeLocalizer.Instance.LocalizeString("%FeatureEffectsDurationTen");
			}
			else
			{
				text = AgeLocalizer.Instance.LocalizeString("%FeatureEffectsDurationPlural");
			}
			this.Title.Text = text.Replace("$(Input)", this.TurnDuration.ToString());
		}
		else
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString(this.defaultEffects);
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	public AgePrimitiveLabel Title;

	public GuiEffectMapper EffectMapper;

	protected IGuiSimulationParser simulationEffectParser;

	/// <summary>
	/// Default title keys; DeserializeFeatureDescription may replace them.
	/// </summary>
	protected StaticString defaultNoEffects = "%FeatureNoEffectsTitle";

	protected StaticString defaultEffects = "%FeatureEffectsTitle";
}
