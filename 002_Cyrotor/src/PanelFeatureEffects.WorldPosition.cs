/*
 * Builds the effect list for a map tile from its terrain and biome. OnLoadGame fetches the
 * positioning service and three databases that OnShow relies on, and OnUnloadGame drops them.
 * OnShow resolves a position from the context. DisplayTerrain maps the tile's terrain and biome
 * bytes to mapping names and finds the simulation layers in each mapping, and
 * DisplaySimulationLayer turns each layer sample into descriptor effects. The mapper is loaded
 * when any effect was found and unloaded otherwise.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Runtime;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureEffects_WorldPosition : PanelFeatureEffects
{
    private IWorldPositionningService worldPositionningService;
    /// <summary>
    /// Descriptors keyed by the names stored in layer sample values.
    /// </summary>
    private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }
    private IDatabase<TerrainTypeMapping> TerrainTypeMappingDatabase { get; set; }
    private IDatabase<BiomeTypeMapping> BiomeTypeMappingDatabase { get; set; }
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.worldPositionningService = this.Game.Services.GetService<IWorldPositionningService>();

        this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        this.TerrainTypeMappingDatabase = Databases.GetDatabase<TerrainTypeMapping>(false);
        this.BiomeTypeMappingDatabase = Databases.GetDatabase<BiomeTypeMapping>(false);
    }
    protected override IEnumerator OnShow(params object[] parameters)
    {
        List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
        WorldPosition position = WorldPosition.Invalid;
        // A WorldPosition context is used directly, a positionable one gives its position, and
        // anything else stays invalid so no terrain is read.
        if (context is WorldPosition)
        {
            position = (WorldPosition)this.context;
        }
        else if (context is IWorldPositionable)
        {
            position = (context as IWorldPositionable).WorldPosition;
        }
        if (position.IsValid)
        {
            DisplayTerrain(position, effectDescriptions);
        }
        // An empty list unloads the mapper instead of loading nothing, which covers invalid
        // positions and tiles without matching layers.
        if (effectDescriptions.Count > 0)
        {
            this.EffectMapper.LoadEffects(effectDescriptions, true);
        }
        else
        {
            this.EffectMapper.UnloadEffects();
        }
        yield return base.OnShow(parameters);
    }
    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;

        this.SimulationDescriptorDatabase = null;
        this.TerrainTypeMappingDatabase = null;
        this.BiomeTypeMappingDatabase = null;

        base.OnUnloadGame(game);
    }
    private void DisplayTerrain(WorldPosition worldPosition, List<SimulationEffect.EffectDescription> effectDescriptions)
    {
        // The raw terrain and biome bytes are only used to look up mapping names, which key the
        // databases below.
        byte type = this.worldPositionningService.GetTerrainType(worldPosition);
        StaticString terrainTypeName = this.worldPositionningService.GetTerrainTypeMappingName(type);
        byte biomeType = this.worldPositionningService.GetBiomeType(worldPosition);
        StaticString biomeTypeMappingName = this.worldPositionningService.GetBiomeTypeMappingName(biomeType);
        {
            TerrainTypeMapping terrainTypeMapping;
            // A terrain name missing from the database is skipped silently and the biome is still
            // read.
            if (this.TerrainTypeMappingDatabase.TryGetValue(terrainTypeName, out terrainTypeMapping))
            {
                // This return leaves the method, so the biome mapping is not read for this tile.
                if (terrainTypeMapping.Layers == null)
                {
                    Diagnostics.LogWarning("The terrain type mapping '{0}' has no layer.", new object[]
                    {
                        terrainTypeName
                    });
                    return;
                }
                for (int i = 0; i < terrainTypeMapping.Layers.Length; i++)
                {
                    // A layer counts only when both its name and its type match the interior
                    // department's simulation layer; one mapping may contribute several such
                    // layers.
                    if (terrainTypeMapping.Layers[i].Name == DepartmentOfTheInterior.SimulationLayerName)
                    {
                        if (terrainTypeMapping.Layers[i].Type == DepartmentOfTheInterior.SimulationLayerType)
                        {
                            this.DisplaySimulationLayer(terrainTypeMapping.Layers[i], effectDescriptions);
                        }
                    }
                }
            }
        }
        {
            BiomeTypeMapping biomeTypeMapping;
            // Biome effects are appended after terrain effects in the same list.
            if (this.BiomeTypeMappingDatabase.TryGetValue(biomeTypeMappingName, out biomeTypeMapping))
            {
                if (biomeTypeMapping.Layers == null)
                {
                    Diagnostics.LogWarning("The terrain type mapping '{0}' has no layer.", new object[]
                    {
                        biomeTypeMappingName
                    });
                    return;
                }
                for (int j = 0; j < biomeTypeMapping.Layers.Length; j++)
                {
                    if (biomeTypeMapping.Layers[j].Name == DepartmentOfTheInterior.SimulationLayerName)
                    {
                        if (biomeTypeMapping.Layers[j].Type == DepartmentOfTheInterior.SimulationLayerType)
                        {
                            this.DisplaySimulationLayer(biomeTypeMapping.Layers[j], effectDescriptions);
                        }
                    }
                }
            }
        }
    }
    private void DisplaySimulationLayer(SimulationLayer layer, List<SimulationEffect.EffectDescription> effectDescriptions)
    {
        // Each sample value is a descriptor name; samples without a matching descriptor add
        // nothing.
        for (int i = 0; i < layer.Samples.Length; i++)
        {
            SimulationDescriptor simulationDescriptor;
            if (this.SimulationDescriptorDatabase.TryGetValue(layer.Samples[i].Value, out simulationDescriptor))
            {
                // Every matching descriptor is parsed against the "ClassCity" class, appending its
                // effects to the shared list.
                this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, effectDescriptions, "ClassCity", false, null, true, false, false);
            }
        }
    }
}
