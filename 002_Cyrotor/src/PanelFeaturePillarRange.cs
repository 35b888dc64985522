/*
 * Shows the range of a pillar's world effects for the active player's empire. The definition comes
 * from the context: directly, from a placed pillar, or from constructible tooltip data. The
 * largest range among the effects whose prerequisites the empire meets is inserted into a
 * localized phrase. The panel is hidden after the base show when that range is not positive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeaturePillarRange : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		Title.Text = string.Empty;
		PillarDefinition pillarDefinition = null;
		if (context is PillarDefinition)
		{
			pillarDefinition = (PillarDefinition)context;
		}
		else if (context is Pillar)
		{
			Pillar pillar = (Pillar)context;
			pillarDefinition = pillar.PillarDefinition;
		}
		else if (context is ConstructibleTooltipData)
		{
			pillarDefinition = (context as ConstructibleTooltipData).Constructible as PillarDefinition;
		}
		int range = 0;
		if (pillarDefinition != null)
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			IWorldEffectProvider worldEffectProvider = pillarDefinition;
			IEnumerable<WorldEffectDefinition> worldEffects = worldEffectProvider.GetWorldEffects();
			if (worldEffects != null)
			{
				foreach (WorldEffectDefinition worldEffectDefinition in worldEffects)
				{
					if (worldEffectDefinition.CheckPrerequisites(empire))
					{
						// Keeps the maximum range over the qualifying effects, e.g. ranges 2 and 3
						// give 3; effects that fail their prerequisites do not count.
						range = Mathf.Max(range, worldEffectDefinition.Range);
					}
				}
			}
			if (range > 0)
			{
				Title.Text = AgeLocalizer.Instance.LocalizeString("%PanelFeaturePillarRange");
				Title.Text = Title.Text.Replace("$(Input)", range.ToString());
			}
		}
		yield return base.OnShow(parameters);
		if (range <= 0)
		{
			base.AgeTransform.Visible = false;
		}
	}
}
