/*
 * Describes a point of interest, given directly as the context or found by matching a world
 * position within its region. If an improvement is built on the point, the header shows the
 * improvement's GUI title. When modifiers are displayed, effects are parsed from the descriptors
 * of an IDescriptorEffectProvider context. Without an improvement, only the template's title is
 * shown, and only if the active player's empire can see the point. If no point is found, the title
 * stays empty and the base OnShow hides the panel.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class PanelFeatureResume_PointOfInterest : PanelFeatureResume
{
    private IWorldPositionningService worldPositionningService;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    public override StaticString InternalName { get { return "Resume_PointOfInterest"; } }
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
        this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        this.HeaderTitle.Text = string.Empty;
        this.EffectMapper.LoadEffects(null, true);
        // Stays null when the context is neither a point of interest nor positionable.
        PointOfInterest pointOfInterest = null;
        if (this.context is PointOfInterest)
        {
            pointOfInterest = (this.context as PointOfInterest);
        }
        else if (this.context is IWorldPositionable)
        {
            IWorldPositionable worldPositionable = (this.context as IWorldPositionable);
            Region region = this.worldPositionningService.GetRegion(worldPositionable.WorldPosition);
            // The region's points are scanned for an exact position match; the first match wins
            // and no match leaves the point null.
            for (int i = 0; i < region.PointOfInterests.Length; i++)
            {
                if (region.PointOfInterests[i].WorldPosition == worldPositionable.WorldPosition)
                {
                    pointOfInterest = region.PointOfInterests[i];
                    break;
                }
            }
        }
        if (pointOfInterest != null)
        {
            GuiElement guiElement = null;
            // A built improvement takes precedence over the visibility check that applies to bare
            // points.
            if (pointOfInterest.PointOfInterestImprovement != null)
            {
                if (base.GuiService.GuiPanelHelper.TryGetGuiElement(pointOfInterest.PointOfInterestImprovement.Name, out guiElement))
                {
                    this.HeaderTitle.Text = guiElement.Title;
                }
                if (this.DisplayModifiers)
                {
                    List<EffectDescription> simulationEffectMapperElements = new List<EffectDescription>();
                    // Effects come from the context itself, not from the point found above, so a
                    // positionable context that is not a descriptor provider yields no effects.
                    if (this.context is IDescriptorEffectProvider)
                    {
                        IDescriptorEffectProvider descriptorEffectProvider = this.context as IDescriptorEffectProvider;
                        // An empty default class is only logged; parsing still goes on with it.
                        if (StaticString.IsNullOrEmpty(descriptorEffectProvider.DefaultClass))
                        {
                            Diagnostics.LogWarning("Empty default class.... {0}", descriptorEffectProvider.GetType().ToString());
                        }
                        IEnumerable<SimulationDescriptor> descriptors = descriptorEffectProvider.GetDescriptors();
                        if (descriptors != null)
                        {
                            foreach (SimulationDescriptor simulationDescriptor in descriptors)
                            {
                                this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, simulationEffectMapperElements, descriptorEffectProvider.DefaultClass, false, null, true, false, false);
                            }
                        }
                    }
                    if (simulationEffectMapperElements.Count > 0)
                    {
                        this.EffectMapper.LoadEffects(simulationEffectMapperElements, true);
                    }
                }
            }
            else if (DepartmentOfTheInterior.IsPointOfInterestVisible(this.playerControllerRepositoryService.ActivePlayerController.Empire, pointOfInterest))
            {
                if (base.GuiService.GuiPanelHelper.TryGetGuiElement(pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName, out guiElement))
                {
                    this.HeaderTitle.Text = guiElement.Title;
                }
            }
        }
        yield return base.OnShow(parameters);
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }
}
