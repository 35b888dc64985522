/*
 * Shows the booster tied to the point of interest under the panel's context, listing its parsed
 * effects, and hides the panel when none applies. The point of interest is either the context
 * itself or the one in the context's region at the same world position. A booster is chosen only
 * when the point is visible to the active player's empire, its definition has a ResourceName, and
 * the empire meets the booster's prerequisites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureEffects_Booster : PanelFeatureEffects
{
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    private IWorldPositionningService worldPositionningService;
    private IDatabase<BoosterDefinition> boosterDefinitions;

    public override Cyrotor.StaticString InternalName
    {
        get
        {
            return "Effects_Booster";
        }
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
        this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.boosterDefinitions = Databases.GetDatabase<BoosterDefinition>(false);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // The mapper is first loaded with null. A real list is loaded only once a booster is
        // found.
        this.EffectMapper.LoadEffects(null, true);
        PointOfInterest pointOfInterest = null;
        if (this.context is PointOfInterest)
        {
            pointOfInterest = (this.context as PointOfInterest);
        }
        else if (this.context is IWorldPositionable)
        {
            // For any positionable context, the region's points are scanned and the first one at
            // exactly the same position is used.
            IWorldPositionable worldPositionnable = (this.context as IWorldPositionable);
            Region region = this.worldPositionningService.GetRegion(worldPositionnable.WorldPosition);
            for (int index = 0; index < region.PointOfInterests.Length; index++)
            {
                if (region.PointOfInterests[index].WorldPosition == worldPositionnable.WorldPosition)
                {
                    pointOfInterest = region.PointOfInterests[index];
                    break;
                }
            }
        }
        BoosterDefinition boosterDefinition = null;
        if (pointOfInterest is PointOfInterest)
        {
            Cyrotor.Unity.Game.Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire;
            // The point counts as visible if it has an improvement or the empire can see it.
            // Fortress facilities stay hidden unless tagged as revealed.
            bool isVisible = pointOfInterest.PointOfInterestImprovement != null || DepartmentOfTheInterior.IsPointOfInterestVisible(empire, pointOfInterest);
            if (pointOfInterest.Type == Fortress.Facility && !pointOfInterest.SimulationObject.Tags.Contains(Fortress.RevealedFacility))
            {
                isVisible = false;
            }

            string resourceName;
            if (isVisible && pointOfInterest.PointOfInterestDefinition.TryGetValue("ResourceName", out resourceName))
            {
                // The booster key is "Booster" followed by the resource name. For example, a
                // ResourceName of Iron looks up BoosterIron.
                boosterDefinition = this.boosterDefinitions.GetValue("Booster" + resourceName);
                // A booster whose construction prerequisites the empire does not meet is
                // discarded, as if none existed.
                if (boosterDefinition != null && !DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, boosterDefinition, new string[] { ConstructionFlags.Prerequisite }))
                {
                    boosterDefinition = null;
                }
            }
        }
        // Height starts at zero for this show pass.
        this.AgeTransform.Height = 0f;
        if (boosterDefinition != null)
        {
            this.Title.Text = boosterDefinition.Name;
            IDescriptorEffectProvider provider = boosterDefinition;

            List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
            IEnumerable<SimulationDescriptor> descriptors = provider.GetDescriptors();
            if (descriptors != null)
            {
                foreach (SimulationDescriptor simulationDescriptor in descriptors)
                {
                    // Effects are parsed with no empire context, using the booster's DefaultClass.
                    this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, effectDescriptions, provider.DefaultClass, false, null, true, false, false);
                }
            }
            this.EffectMapper.LoadEffects(effectDescriptions, true);
        }
        yield return base.OnShow(parameters);
        if (boosterDefinition != null)
        {
            // The title shows the definition name while base.OnShow runs, and is then set to this
            // key.
            this.Title.Text = "%BoosterEffectTitle";
        }
        if (boosterDefinition != null)
        {
            // The panel is visible exactly when a booster passed every check.
            this.AgeTransform.Visible = true;
        }
        else
        {
            this.AgeTransform.Visible = false;
        }
        yield break;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }
}
