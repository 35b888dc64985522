/*
 * Lists the boosters active on the city at the context's world position. OnShow resolves the
 * district there and, for a city tile, turns each active booster of the owning empire that targets
 * that city into effect descriptions. A title is set only when at least one effect results, so a
 * tile without targeted boosters leaves the panel hidden by the base OnShow. DisplayModifiers is
 * forced on at game load.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public class PanelFeatureResume_CityBooster : PanelFeatureResume
{
    private IWorldPositionningService worldPositionningService;

    public override StaticString InternalName { get { return "Resume_CityBooster"; } }

    #region Properties

    private IDatabase<BoosterDefinition> BoosterDatabase { get; set; }
    private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }
    #endregion

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
        this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        // Forced on here, so the effect list is shown whatever the feature description says.
        this.DisplayModifiers = true;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        this.HeaderTitle.Text = string.Empty;
        this.EffectMapper.LoadEffects(null, true);
        WorldPosition ワールドPosition = WorldPosition.Invalid;
        if (this.context is WorldPosition)
        {
            ワールドPosition = (WorldPosition)this.context;
        }
        else if (this.context is IWorldPositionable)
        {
            IWorldPositionable worldPositionable = this.context as IWorldPositionable;
            ワールドPosition = worldPositionable.WorldPosition;
        }
        if (ワールドPosition.IsValid)
        {
            District district = this.worldPositionningService.GetDistrict(ワールドPosition);
            // A null district or a non-city tile skips straight to the base OnShow with the
            // cleared title.
            if (district != null && District.IsACityTile(district))
            {
                List<EffectDescription> descriptions = new List<EffectDescription>();
                DepartmentOfPlanificationAndDevelopment agency = district.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
                Booster[] activeBoosters = agency.GetActiveBoosters();
                for (int i = 0; i < activeBoosters.Length; i++)
                {
                    // Boosters come from the whole empire's planning agency; comparing the target
                    // GUID with this city's keeps only those applied here.
                    if (activeBoosters[i].TargetGUID == district.City.GUID)
                    {
                        this.simulationEffectParser.ParseSimulationDescriptor(activeBoosters[i].BoosterDefinition, descriptions, activeBoosters[i], false, false);
                    }
                }
                if (descriptions.Count > 0)
                {
                    // The key string is assigned as is; this is the only path that gives the panel
                    // a title and so makes it visible.
                    this.HeaderTitle.Text = "%CityBoosterTitle";
                    this.EffectMapper.LoadEffects(descriptions, true);
                }
            }
        }
        yield return base.OnShow(parameters);
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        this.SimulationDescriptorDatabase = null;
        base.OnUnloadGame(game);
    }
}
