/*
 * Lists the effects of the single descriptor in content, parsed with the context's default class.
 * A District context uses "ClassCity" instead, and base.OnShow then finishes the display.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureEffects_Descriptor : PanelFeatureEffects
{
    protected override IEnumerator OnShow(params object[] parameters)
    {
        if (this.context is IDescriptorEffectProvider)
        {
            IDescriptorEffectProvider provider = this.context as IDescriptorEffectProvider;

            List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
            // this.content is parsed as one descriptor, with no simulation context object.
            this.simulationEffectParser.ParseSimulationDescriptor(this.content, effectDescriptions, provider.DefaultClass, null, true, false, false);
            this.EffectMapper.LoadEffects(effectDescriptions, true);
        }

        // This is not an else branch. A District that also provides descriptor effects is parsed
        // twice, and this load runs last.
        if (this.context is District)
        {
            List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
            this.simulationEffectParser.ParseSimulationDescriptor(this.content, effectDescriptions, "ClassCity", null, true, false, false);
            this.EffectMapper.LoadEffects(effectDescriptions, true);
        }

        yield return base.OnShow(parameters);
        yield break;
    }
}
