/*
 * Shows how many turns a pillar lasts, as a localized phrase. A placed pillar gives its remaining
 * time. A definition, direct or wrapped in constructible tooltip data, gives its duration for the
 * active player's empire. When the duration is not positive, the panel is hidden after the base
 * show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class PanelFeaturePillarDuration : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		Title.Text = string.Empty;
		int duration = 0;
		PillarDefinition pillarDefinition = null;
		if (context is PillarDefinition)
		{
			pillarDefinition = (PillarDefinition)context;
		}
		else if (context is Pillar)
		{
			Pillar pillar = (Pillar)context;
			// A placed pillar leaves pillarDefinition null, so its remaining time is not
			// overwritten below.
			duration = (int)pillar.RemainingTime;
		}
		else if (context is ConstructibleTooltipData)
		{
			pillarDefinition = (context as ConstructibleTooltipData).Constructible as PillarDefinition;
		}
		if (pillarDefinition != null)
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			duration = (int)pillarDefinition.GetDuration(empire);
		}
		if (duration > 0)
		{
			string format = string.Empty;
			// Picks the wording: 1 uses the single form, any multiple of ten such as 20 uses the
			// "ten" form, and other values from 2 upward, such as 12, use the plural form.
			format = ((duration >= 2) ? ((duration % 10 != 0) ? AgeLocalizer.Instance.LocalizeString("%FeatureDurationPlural") : AgeLocalizer.Instance.LocalizeString("%FeatureDurationTen")) : AgeLocalizer.Instance.LocalizeString("%FeatureDurationSingle"));
			Title.Text = format.Replace("$(Input)", duration.ToString());
		}
		yield return base.OnShow(parameters);
		if (duration <= 0)
		{
			base.AgeTransform.Visible = false;
		}
	}
}
