/*
 * Shows the world effects of a pillar for the active player's empire, and sets the inherited turn
 * duration from whichever pillar object is in the context. The context can be a pillar definition,
 * a built pillar, or constructible tooltip data that wraps a definition. Only effects whose
 * prerequisites the empire meets are parsed into descriptions and loaded into the effect mapper.
 * The panel stays visible only when a definition was found.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Sound;

public class PanelFeaturePillar : PanelFeatureEffects
{
	public AgeTransform EffectsGroup;

	public override StaticString InternalName
	{
		get
		{
			return "Pillar";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		PillarDefinition pillarDefinition = null;
		if (context is PillarDefinition)
		{
			pillarDefinition = (PillarDefinition)context;
			// A bare definition uses the duration it would have for this empire, while a placed
			// pillar uses its remaining time; both are truncated to whole turns.
			base.TurnDuration = (int)pillarDefinition.GetDuration(empire);
		}
		else if (context is Pillar)
		{
			Pillar pillar = (Pillar)context;
			pillarDefinition = pillar.PillarDefinition;
			base.TurnDuration = (int)pillar.RemainingTime;
		}
		else if (context is ConstructibleTooltipData)
		{
			pillarDefinition = (context as ConstructibleTooltipData).Constructible as PillarDefinition;
			if (pillarDefinition != null)
			{
				base.TurnDuration = (int)pillarDefinition.GetDuration(empire);
			}
		}
		if (pillarDefinition != null)
		{
			IWorldEffectProvider worldEffectProvider = pillarDefinition;
			IEnumerable<WorldEffectDefinition> worldEffects = worldEffectProvider.GetWorldEffects();
			List<EffectDescription> effectDescriptions = new List<EffectDescription>();
			foreach (WorldEffectDefinition worldEffectDefinition in worldEffects)
			{
				if (worldEffectDefinition.CheckPrerequisites(empire))
				{
					simulationEffectParser.ParseWorldEffectDefinition(worldEffectDefinition, effectDescriptions, worldEffectProvider.DefaultClass);
				}
			}
			EffectMapper.LoadEffects(effectDescriptions, true);
			// The group height is the effect list's height plus its top and bottom margins and
			// offsets, so that the group fits the loaded effects.
			EffectsGroup.Height = EffectMapper.EffectsList.Height + EffectMapper.EffectsList.PixelMarginTop + EffectMapper.EffectsList.PixelOffsetTop + EffectMapper.EffectsList.PixelMarginBottom + EffectMapper.EffectsList.PixelOffsetBottom;
		}
		else
		{
			Title.Text = string.Empty;
			// Clearing the title and effects keeps stale content from a previous context from
			// showing while the panel is hidden.
			EffectMapper.LoadEffects(null, true);
		}
		yield return base.OnShow(parameters);
		// Set after the base show so that it overrides any visibility the base applies.
		base.AgeTransform.Visible = pillarDefinition != null;
	}
}
