/*
 * Describes the river at the context's world position. OnShow takes the position from a
 * WorldPosition or IWorldPositionable context and asks the world positionning service for a river
 * id there. A negative id means no river, so the title stays empty and the base OnShow hides the
 * panel. For a river, the id maps to a type name, which gives the GUI title or a fixed key when no
 * element matches. When modifiers are displayed, the simulation descriptors from the matching
 * river type mapping layers are parsed into effect descriptions.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public class PanelFeatureResume_River : PanelFeatureResume
{
    private IWorldPositionningService worldPositionningService;

    public override StaticString InternalName { get { return "Resume_River"; } }
    #region Properties

    private IDatabase<RiverTypeMapping> RiverTypeMappingDatabase { get; set; }
    private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }
    #endregion

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
        this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        this.RiverTypeMappingDatabase = Databases.GetDatabase<RiverTypeMapping>(false);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // Cleared first, so an invalid position or a tile without a river shows no stale title or
        // effects.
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
            short riverId = this.worldPositionningService.GetRiverId(ワールドPosition);
            if (riverId >= 0)
            {
                StaticString staticStringRiverName = this.worldPositionningService.GetRiverTypeMappingName(riverId);
                GuiElement guiElement;
                if (base.GuiService.GuiPanelHelper.TryGetGuiElement(staticStringRiverName, out guiElement))
                {
                    this.HeaderTitle.Text = guiElement.Title;
                }
                else
                {
                    // The fallback keeps a river tile visible even when its type has no GUI
                    // element.
                    this.HeaderTitle.Text = "%RiverTitle";
                }
                if (this.DisplayModifiers)
                {
                    List<EffectDescription> list = new List<EffectDescription>();
                    this.DoDisplayModifiers(staticStringRiverName, list);
                    if (list.Count > 0)
                    {
                        // Reloaded only when there are effects; an empty list keeps the cleared
                        // mapper from the top of OnShow.
                        this.EffectMapper.LoadEffects(list, true);
                    }
                }
            }
        }
        yield return base.OnShow(parameters);
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        this.SimulationDescriptorDatabase = null;
        this.RiverTypeMappingDatabase = null;
        base.OnUnloadGame(game);
    }

    private void DoDisplayModifiers(StaticString anomalyTypeName, List<EffectDescription> effectDescriptions)
    {
        RiverTypeMapping item;
        // The parameter holds the river type name passed by OnShow. An unknown name adds nothing,
        // and a mapping without layers only logs a warning.
        if (this.RiverTypeMappingDatabase.TryGetValue(anomalyTypeName, out item))
        {
            if (item.Layers == null)
            {
                Diagnostics.LogWarning("The anomaly type mapping '{0}' has no layer.", new object[] { anomalyTypeName });
            }
            else
            {
                for (int i = 0; i < item.Layers.Length; i++)
                {
                    // Only layers with the interior department's simulation layer name and type
                    // are read.
                    if (item.Layers[i].Name == DepartmentOfTheInterior.SimulationLayerName
                        && item.Layers[i].Type == DepartmentOfTheInterior.SimulationLayerType)
                    {
                        this.DisplaySimulationLayer(item.Layers[i], effectDescriptions);
                    }
                }
            }
        }
    }

    void DisplaySimulationLayer(SimulationLayer layer, List<EffectDescription> effectDescriptions)
    {
        for (int i = 0; i < layer.Samples.Length; i++)
        {
            SimulationDescriptor simulationDescriptor;
            // Each sample value is a descriptor key. Missing descriptors are skipped, and found
            // ones are parsed for the city class into the caller's list.
            if (this.SimulationDescriptorDatabase.TryGetValue(layer.Samples[i].Value, out simulationDescriptor))
            {
                this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, effectDescriptions, "ClassCity", false, null, true, false, false);
            }
        }
    }
}
