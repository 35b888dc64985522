/*
 * Describes the anomaly at the context's world position. OnShow takes the position from a
 * WorldPosition or IWorldPositionable context and asks the world positionning service for the
 * anomaly type byte there. That byte is 0 when the position is invalid. The byte is mapped to a
 * type name, which gives the header title through the GUI panel helper. When modifiers are
 * displayed, the name is looked up in the anomaly type mapping database, and the simulation
 * descriptors referenced by matching layers become effect descriptions. Services and databases are
 * set in OnLoadGame and released in OnUnloadGame.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public class PanelFeatureResume_Anomaly : PanelFeatureResume
{
    private IWorldPositionningService worldPositionningService;

    public override StaticString InternalName { get { return "Resume_Anomaly"; } protected set { } }

    // Properties
    private IDatabase<AnomalyTypeMapping> AnomalyTypeMappingDatabase { get; set; }
    private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }

    // Methods
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
        this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        this.AnomalyTypeMappingDatabase = Databases.GetDatabase<AnomalyTypeMapping>(false);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // Title and effects are cleared first, so a position without a known anomaly shows nothing
        // from a previous context; the base OnShow then hides the panel because the title is
        // empty.
        this.HeaderTitle.Text = string.Empty;
        base.EffectMapper.LoadEffects(null, true);
        WorldPosition ワールドPosition = WorldPosition.Invalid;
        if (this.context is WorldPosition)
        {
            ワールドPosition = (WorldPosition)this.context;
        }
        else if (this.context is IWorldPositionable)
        {
            ワールドPosition = (this.context as IWorldPositionable).WorldPosition;
        }
        byte anomalyType = 0;
        if (ワールドPosition.IsValid)
        {
            anomalyType = this.worldPositionningService.GetAnomalyType(ワールドPosition);
        }
        // The name is looked up for type 0 as well; whether it matches a GUI element decides
        // whether a title is set.
        StaticString staticStringAnomalyTypeName = this.worldPositionningService.GetAnomalyTypeMappingName(anomalyType);

        GuiElement guiElement;
        if (base.GuiService.GuiPanelHelper.TryGetGuiElement(staticStringAnomalyTypeName, out guiElement))
        {
            this.HeaderTitle.Text = guiElement.Title;
        }
        if (this.DisplayModifiers)
        {
            List<EffectDescription> list = new List<EffectDescription>();
            this.DoDisplayModifiers(staticStringAnomalyTypeName, list);
            // The mapper is reloaded only with a non-empty list; otherwise it keeps the empty load
            // from the top of OnShow.
            if (list.Count > 0)
            {
                base.EffectMapper.LoadEffects(list, true);
            }
        }

        yield return base.OnShow(parameters);
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        this.SimulationDescriptorDatabase = null;
        this.AnomalyTypeMappingDatabase = null;
        base.OnUnloadGame(game);
    }

    private void DoDisplayModifiers(StaticString anomalyTypeName, List<EffectDescription> effectDescriptions)
    {
        AnomalyTypeMapping item;
        if (this.AnomalyTypeMappingDatabase.TryGetValue(anomalyTypeName, out item))
        {
            if (item.Layers == null)
            {
                Diagnostics.LogWarning("The anomaly type mapping '{0}' has no layer.", new object[] { anomalyTypeName });
            }
            else
            {
                for (int i = 0; i < item.Layers.Length; i++)
                {
                    // Only layers matching both the interior department's simulation layer name
                    // and its type contribute effects; all other layers are skipped.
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
            // Each sample value is a descriptor key. Unknown keys are skipped, and each found
            // descriptor is parsed for the city class into the caller's list.
            if (this.SimulationDescriptorDatabase.TryGetValue(layer.Samples[i].Value, out simulationDescriptor))
            {
                this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, effectDescriptions, "ClassCity", false, null, true, false, false);
            }
        }
    }
}
