/*
 * Collects effect lines for the panel's context from every provider interface the context
 * implements, and loads them into EffectMapper. Plain descriptor providers are parsed against an
 * optional simulation context. Level providers add a title per level, followed by that level's
 * descriptors, ability names and non-hidden parent descriptors. Parent providers add their parent
 * descriptors. All branches append to one list in this order. An empty list unloads the mapper
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Tooltips;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureEffects_DescriptorProvider : PanelFeatureEffects
{
    /// <summary>
    /// Read from the TechnologyOnly element's Value attribute. It stays false when the attribute
    /// does not parse as a bool.
    /// </summary>
    private bool technologyOnly;

    protected override void DeserializeFeatureDescription(System.Xml.XmlElement featureDescription)
    {
        base.DeserializeFeatureDescription(featureDescription);
        if (featureDescription.Name == "TechnologyOnly")
        {
            bool.TryParse(featureDescription.GetAttribute("Value"), out this.technologyOnly);
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        GuiElement guiElement = null;
        if (this.context is IGuiEntity)
        {
            guiElement = (this.context as IGuiEntity).Gui;
        }
        else if (base.GuiService.GuiPanelHelper.TryGetGuiElement(content, out guiElement))
        {
        }

        if (guiElement != null)
        {
        }

        bool optimizeEffects = true;
        // This local is the simulation object used for parsing. this.context remains the panel's
        // subject.
        SimulationObject context = null;

        if (this.context is ISimulationContextProvider)
        {
            context = (this.context as ISimulationContextProvider).SimulationContext;
        }

		List<SimulationEffect.EffectDescription> simulationEffectMapperElements = new List<SimulationEffect.EffectDescription>();

        if (this.context is IDescriptorEffectProvider)
        {
            IDescriptorEffectProvider provider = this.context as IDescriptorEffectProvider;

            // With technologyOnly set, a MultipleConstructibleTooltipData context shows only its
            // technology's effects.
            if (technologyOnly && (this.context is MultipleConstructibleTooltipData))
            {
                provider = (this.context as MultipleConstructibleTooltipData).TechnologyDefinition;
            }

            // An empty default class only logs a warning. Parsing still goes ahead with it.
            if (StaticString.IsNullOrEmpty(provider.DefaultClass))
            {
                Diagnostics.LogWarning("Empty default class.... {0}", new object[] { provider.GetType().ToString() });
            }

            IEnumerable<SimulationDescriptor> descriptors = provider.GetDescriptors();

            if (descriptors != null)
            {
				foreach (SimulationDescriptor simulationDescriptor in descriptors)
				{
					this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, simulationEffectMapperElements, provider.DefaultClass, false, context, false, false, false);
				}
            }
        }

        if (this.context is ILevelDescriptorEffectProvider)
        {
            ILevelDescriptorEffectProvider provider = this.context as ILevelDescriptorEffectProvider;

            if (StaticString.IsNullOrEmpty(provider.DefaultClass))
            {
                Diagnostics.LogWarning("Empty default class.... {0}", new object[] { provider.GetType().ToString() });
            }

            // Level lists are loaded without the mapper's effect optimization, so the per-level
            // title lines keep their place.
            optimizeEffects = false;

            for (int index = 0; index < provider.LevelCount; index++)
            {
                SimulationEffect.EffectDescription levelTitle = new SimulationEffect.EffectDescription();
                // Levels are zero-based here but shown from one. For example, index 0 fills $Level
                // with "1".
                levelTitle.Override = AgeLocalizer.Instance.LocalizeString("%FeatureSkillLevelTitle").Replace("$Level", (index + 1).ToString());
                simulationEffectMapperElements.Add(levelTitle);

                IEnumerable<SimulationDescriptor> descriptors = provider.GetDescriptorsForLevel(index);

                if (descriptors != null)
                {
					foreach (SimulationDescriptor simulationDescriptor in descriptors)
					{
						this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, simulationEffectMapperElements, provider.DefaultClass, false, context, false, false, false);
					}
                }

                IEnumerable<UnitAbilityReference> abilities = provider.GetAbilitiesForLevel(index);
                if (abilities != null)
                {
                    foreach (UnitAbilityReference ability in abilities)
                    {
                        // An ability with no GUI element adds no line. Otherwise its GUI title
                        // becomes the line.
                        if (base.GuiService.GuiPanelHelper.TryGetGuiElement(ability.Name, out guiElement))
                        {
                            SimulationEffect.EffectDescription abilityDescription = new SimulationEffect.EffectDescription();
                            abilityDescription.Override = guiElement.Title;
                            simulationEffectMapperElements.Add(abilityDescription);
                        }
                    }
                }

				// Handling any ParentSimulationDescriptor in the skill level
				IEnumerable<ParentSimulationDescriptorReference> parentDescriptors = provider.GetParentDescriptorsForLevel(index);
				if (parentDescriptors != null)
				{
					foreach (ParentSimulationDescriptorReference parentDescriptor in parentDescriptors)
					{
						// Parent descriptors flagged as tooltip-hidden are left out of the level
						// list.
						if (parentDescriptor.IsTooltipHidden)
						{
							continue;
						}

						foreach (SimulationDescriptor simulationDescriptor in parentDescriptor.SimulationDescriptors)
						{
							// The first parent tag serves as the class, so each parent reference
							// needs at least one tag.
							this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, simulationEffectMapperElements, parentDescriptor.ParentTags[0], true, null, true, false, false);
						}
					}
				}
            }
        }

		if (this.context is IParentDescriptorProvider)
		{
			IParentDescriptorProvider provider = this.context as IParentDescriptorProvider;

			IEnumerable<ParentSimulationDescriptorReference> parentDescriptors = provider.GetParentDescriptors();
			if (parentDescriptors != null)
			{
				foreach (ParentSimulationDescriptorReference parentDescriptor in parentDescriptors)
				{
					foreach (SimulationDescriptor simulationDescriptor in parentDescriptor.SimulationDescriptors)
					{
						// Unlike the level branch, these parent descriptors are all parsed with no
						// hidden check.
						this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, simulationEffectMapperElements, parentDescriptor.ParentTags[0], true, null, true, false, false);
					}
				}
			}
		}

		// An empty result unloads the mapper rather than loading an empty list.
		if (simulationEffectMapperElements.Count > 0)
		{
			this.EffectMapper.LoadEffects(simulationEffectMapperElements, optimizeEffects);
		}
		else
		{
			this.EffectMapper.UnloadEffects();
		}
		yield return base.OnShow(parameters);
		yield break;
	}
}
