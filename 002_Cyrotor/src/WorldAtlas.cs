using Cyrotor;
using Cyrotor.Hybrid.World;
using Cyrotor.IO;
using Cyrotor.Utilities.Maps;
using System;


/// <summary>The global <see cref="Atlas"/> used to lookup information about the gameworld.</summary>
/// <remarks>
/// It derives from the <see cref="Cyrotor.Utilities.Maps.Atlas"/> and registers the map types and tables of the world.
/// </remarks>
public class WorldAtlas : Atlas
{
    /// <summary>
    /// These keys name map layers in the atlas. A layer is usable only after it is registered,
    /// either in the constructor or through RegisterMapInstance.
    /// </summary>
    public static class Maps
    {
        #region Heightmaps and DEM

        // <summary>Absolute height of the land in world reference.</summary>
        public static readonly StaticString Height = "Atlas/Maps/Relief";

        // <summary>Relative height of the land in world reference.</summary>
        public static readonly StaticString Relief = "Atlas/Maps/Relief";

        #endregion

        #region River map

        // <summary>Absolute height of the water surface.</summary>
        public static readonly StaticString WaterHeight = "Atlas/Maps/WaterHeight";

        // <summary>State of the river.</summary>
        public static readonly StaticString WaterState = "Atlas/Maps/WaterState";

        // <summary>Type of water at specified position.</summary>
        public static readonly StaticString WaterType = "Atlas/Maps/WaterType";

        #endregion

        #region Physic maps

        // <summary>Parameter encoding for the anomalies.</summary>
        public static readonly StaticString Anomalies = "Atlas/Maps/Anomalies";

        // <summary>Parameter encoding for the biomes.</summary>
        public static readonly StaticString Biomes = "Atlas/Maps/Biomes";

        // <summary>Regions map.</summary>
        public static readonly StaticString Regions = "Atlas/Maps/Regions";

        // <summary>Ridge presence.</summary>
        public static readonly StaticString Ridges = "Atlas/Maps/Ridges";

        // <summary>Type of land.</summary>
        public static readonly StaticString Terrain = "Atlas/Maps/Terrain";

        // <summary>The vegetation map.</summary>
        public static readonly StaticString Vegetation = "Atlas/Maps/Vegetation";

        #endregion

        // <summary> Map of the river circulation in world space.</summary>
        public static readonly StaticString River = "Atlas/Maps/River";

        #region Legacy

        // <summary>Attractiveness map.</summary>
        public static readonly StaticString Attractiveness = "Atlas/Maps/Attractiveness";

        // <summary>Orbs map.</summary>
        public static readonly StaticString Orbs = "Atlas/Maps/Orbs";

        // <summary> Defensive tower map.</summary>
        public static readonly StaticString DefensiveTower = "Atlas/Maps/DefensiveTower";

        /// <summary>Map containing the dynamic part of the weather map.</summary>
        public static readonly StaticString Weather = "Atlas/Maps/Weather";

        /// <summary>Map containing the static part of the weather map.</summary>
        public static readonly StaticString StaticWeather = "Atlas/Maps/StaticWeather";
        /// <summary>
        /// These keys have no registration in the constructor, so their maps must be added through
        /// RegisterMapInstance before use.
        /// </summary>
        public static readonly StaticString Vortex = "Atlas/Maps/Vortex";
        public static readonly StaticString VortexAttractiveness = "Atlas/Maps/VortexAttractiveness";
        public static readonly StaticString Debug0 = "Atlas/Maps/Debug0";
        public static readonly StaticString Debug1 = "Atlas/Maps/Debug1";
        public static readonly StaticString Debug2 = "Atlas/Maps/Debug2";
        public static readonly StaticString Debug3 = "Atlas/Maps/Debug3";

        #endregion

        /// <summary>The public visibility map.</summary>
        public static readonly StaticString PublicVisibility = "Atlas/Maps/PublicVisibility";
        /// <summary>The private (per-player) visibility map.</summary>
        public static readonly StaticString PrivateVisibility = "Atlas/Maps/PrivateVisibility";

        /// <summary>The exploration map.</summary>
        public static readonly StaticString Exploration = "Atlas/Maps/Exploration";

        // <summary>Points of interest map.</summary>
        public static readonly StaticString PointOfInterest = "Atlas/Maps/PointOfInterest";

        /// <summary>Armies map.</summary>
        public static readonly StaticString Armies = "Atlas/Maps/Armies";

        /// <summary>Districts map.</summary>
        public static readonly StaticString Districts = "Atlas/Maps/Districts";

        public static readonly StaticString Encounters = "Atlas/Maps/Encounters";

        /// <summary>Map that stores the owner of a given map position (or none).</summary>
        public static readonly StaticString Cadaster = "Atlas/Maps/Cadaster";

        public static readonly StaticString PublicDetection = "Atlas/Maps/PublicDetection";
        public static readonly StaticString PrivateDetection = "Atlas/Maps/PrivateDetection";

        /// <summary>Map that stores if a given map position is part of a forest.</summary>
        public static readonly StaticString Forests = "Atlas/Maps/Forests";

        /// <summary>Stores the state of the terraforming process.</summary>
        public static readonly StaticString TerraformState = "Atlas/Maps/TerraformState";
    }

    public static class Tables
    {
        /// <summary>
        /// Tables share the atlas with maps and are registered through the same RegisterMapType
        /// call, with keys kept apart by the Tables prefix.
        /// </summary>
        public static readonly StaticString Anomalies = "Atlas/Tables/Anomalies";

        // <summary>Biomes table.</summary>
        public static readonly StaticString Biomes = "Atlas/Tables/Biomes";

        // <summary>Regions table.</summary>
        public static readonly StaticString Regions = "Atlas/Tables/Regions";

        /// <summary>Legacy ridges table.</summary>
        public static readonly StaticString LegacyDoNotUseRidges = "Atlas/Tables/Ridges";

        // <summary>Terrain table.</summary>
        public static readonly StaticString Terrains = "Atlas/Tables/Terrains";

        /// <summary>Rivers types.</summary>
        public static readonly StaticString Rivers = "Atlas/Tables/Rivers";

        // <summary>Spawn locations.</summary>
        public static readonly StaticString SpawnLocations = "Atlas/Tables/SpawnLocations";

        // <summary>Point of interest definitions.</summary>
        public static readonly StaticString PointOfInterestDefinitions = "Atlas/Tables/PointOfInterestDefinitions";

        // <summary>Point of interest templates.</summary>
        public static readonly StaticString PointOfInterestTemplates = "Atlas/Tables/PointOfInterestTemplates";
    }

    /// <summary>
    /// Each key is registered with a fixed element type. For example, Relief holds sbyte, so
    /// heights can be negative, while Exploration and Regions hold short.
    /// </summary>
    public WorldAtlas()
    {
        // Here are all the registered maps.
        base.RegisterMapType<GridMap<byte>>(WorldAtlas.Maps.Anomalies);
        base.RegisterMapType<GridMap<byte>>(WorldAtlas.Maps.Biomes);
        base.RegisterMapType<GridMap<short>>(WorldAtlas.Maps.Exploration);
        // This registration also covers Height, because Height uses the same key.
        base.RegisterMapType<GridMap<sbyte>>(WorldAtlas.Maps.Relief);
        base.RegisterMapType<GridMap<short>>(WorldAtlas.Maps.Regions);
        base.RegisterMapType<GridMap<byte>>(WorldAtlas.Maps.Terrain);
        base.RegisterMapType<GridMap<Army>>(WorldAtlas.Maps.Armies);
        base.RegisterMapType<GridMap<District>>(WorldAtlas.Maps.Districts);
        base.RegisterMapType<GridMap<Encounter>>(WorldAtlas.Maps.Encounters);
        base.RegisterMapType<GridMap<Boolean>>(WorldAtlas.Maps.Ridges);

        // Here are the registered tables.
        base.RegisterMapType<Map<AnomalyTypeDefinition>>(WorldAtlas.Tables.Anomalies);
        base.RegisterMapType<Map<BiomeTypeName>>(WorldAtlas.Tables.Biomes);
        base.RegisterMapType<Map<Region>>(WorldAtlas.Tables.Regions);
        base.RegisterMapType<Map<WorldRidge>>(WorldAtlas.Tables.LegacyDoNotUseRidges);
        base.RegisterMapType<Map<WorldPosition>>(WorldAtlas.Tables.SpawnLocations);
        base.RegisterMapType<Map<TerrainTypeName>>(WorldAtlas.Tables.Terrains);
        base.RegisterMapType<Map<WorldRiver>>(Tables.Rivers);
        base.RegisterMapType<Map<PointOfInterestDefinition>>(WorldAtlas.Tables.PointOfInterestDefinitions);
    }

    /// <summary>Saves the sector data.</summary>
    public void SaveGame(Archive archive)
    {
        // Only these three maps are written, in this order. Any loader must read them back in the
        // same order, and every other map must be rebuilt from other data.
        base.Serialize(archive, Maps.Exploration);
        base.Serialize(archive, Maps.Terrain);
        // TerraformState is not registered in the constructor, so its map must already have been
        // added through RegisterMapInstance before saving.
        base.Serialize(archive, Maps.TerraformState);
    }

    public void RegisterMapInstance<T>(T mapInstance) where T : IMap
    {
        // Registering on demand lets layers with no constructor registration still be added; the
        // map's own type becomes the registered type.
        if (!this.IsMapIDRegistered(mapInstance.ID))
            this.RegisterMapType<T>(mapInstance.ID);

        // An existing map under the same ID is logged as an error, and the new map is still added
        // afterwards.
        if (this.GetMap(mapInstance.ID) != null)
            Diagnostics.LogError(mapInstance.ID);

        this.AddMap(mapInstance);
    }
}
