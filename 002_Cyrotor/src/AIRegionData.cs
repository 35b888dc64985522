/*
 * Holds one empire AI's assessment of a single region: border counts, resource and village
 * tallies, scores and two cached paths to the region. The paths are refreshed lazily.
 * NeedToRecomputePathes only raises a dirty flag, and the next read of NormalPath or SafePath
 * passes this object to the world atlas helper to refresh them. Only ColonizationPreference and
 * LostByMeAtTurn are written to or read from XML.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;

public class AIRegionData : IXmlSerializable
{
    private PathfindingResult cachedNormalPath;
    private PathfindingResult cachedSafePath;
    /// <summary>
    /// Starts false, so until NeedToRecomputePathes is called the path getters return whatever the
    /// setters last stored, or the default if nothing was stored.
    /// </summary>
    private bool dirtyCache;
    private IWorldAtlasAIHelper worldAtlasAiHelper;

    public AIRegionData(IWorldAtlasAIHelper worldAtlasHelper, int empireIndex, Region region, int numberOfMajorEmpire)
    {
        this.Region = region;
        this.EmpireIndex = empireIndex;
        this.ColonizationPreference = 0f;
        // -1 marks a region not lost by this empire, and ReadXml falls back to the same value when
        // the attribute is absent.
        this.LostByMeAtTurn = -1;
        // Has one slot per major empire, so an index into it must lie in 0 to numberOfMajorEmpire
        // - 1.
        this.BorderByEmpireIndex = new int[numberOfMajorEmpire];
        this.worldAtlasAiHelper = worldAtlasHelper;
        this.TilesTaggedAsExplored = new List<WorldPosition>();
        this.WarAttackScore = new HeuristicValue(0f);
    }

    public Region Region { get; private set;}
    public Cyrotor.Unity.AI.AIHeuristicAnalyser.Context DebugScoring_WarAttackScore { get; set;}
    public int[] BorderByEmpireIndex { get; private set;}
    public int BorderWithAllied { get; set;}
    public int BorderWithEnnemy { get; set;}
    public int BorderWithMe { get; set;}
    public int BorderWithNeutral { get; set;}
    public int BorderWithWasteland { get; set;}
    public int BuiltExtractor { get; set;}
    public int BuiltWatchTower { get; set;}
    public float ColonizationPreference { get; set;}
    public float DefenseScore { get; set;}
    public int EmpireIndex { get; set;}
    public float ExplorationRatio { get; set;}
    public float HarassingScore { get; set;}
    public bool IsColonizedByMe { get; set;}
    public int LostByMeAtTurn { get; set;}
    public float MinimalDistanceToMyCities { get; set;}
    public int NewLuxuryRessourcesCount { get; set;}
    public int NewStrategicRessourcesCount { get; set;}
    public PathfindingResult NormalPath { get {
        if (this.dirtyCache)
        {
            // The flag is cleared before the helper runs, so a read of NormalPath or SafePath from
            // inside the helper returns the cached value instead of re-entering. The helper's
            // return value then becomes the new flag. A true result leaves the cache dirty, and
            // the next read tries again.
            this.dirtyCache = false;
            this.dirtyCache = this.worldAtlasAiHelper.UpdateRegionDataPathes(this);
        }
        return this.cachedNormalPath;
    } set {
        this.cachedNormalPath = value;
    } }
    public int OverallBorderSize { get; set;}
    public int OwnedLuxuryRessourcesCount { get; set;}
    public int OwnedStrategicRessourcesCount { get; set;}
    public int ProducedLuxuryRessourcesCount { get; set;}
    public int ProducedStrategicRessourcesCount { get; set;}
    public int RegionIndex { get {
        return this.Region.Index;
    } }
    public int ResourcePointOfInterestCount { get; set;}
    public PathfindingResult SafePath { get {
        if (this.dirtyCache)
        {
            this.dirtyCache = false;
            // This is the same refresh as in NormalPath. One refresh covers both paths, so reading
            // NormalPath first also clears the flag for SafePath.
            this.dirtyCache = this.worldAtlasAiHelper.UpdateRegionDataPathes(this);
        }
        return this.cachedSafePath;
    } set {
        this.cachedSafePath = value;
    } }
    public List<WorldPosition> TilesTaggedAsExplored { get; private set;}
    public int VillageConvertedByOtherCount { get; set;}
    public int VillageDestroyed { get; set;}
    public int VillageNotPacified { get; set;}
    public int VillagePacifiedAndBuilt { get; set;}
    public int VillagePacifiedOrConvertedByMeCount { get; set;}
    public int VillageTotalCount { get; set;}
    public HeuristicValue WarAttackScore { get; set;}
    public int WatchTowerPointOfInterestCount { get; set;}

    public void NeedToRecomputePathes()
    {
        this.dirtyCache = true;
    }

    public virtual void ReadXml(XmlReader reader)
    {
        this.ColonizationPreference = reader.GetAttribute<float>("ColonizationPreference");
        this.LostByMeAtTurn = reader.GetAttribute<int>("LostByMeAtTurn", -1);
        // The attributes are read before ReadStartElement because they belong to the start tag
        // that this call moves past.
        reader.ReadStartElement();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<float>("ColonizationPreference", this.ColonizationPreference);
        writer.WriteAttributeString<int>("LostByMeAtTurn", this.LostByMeAtTurn);
    }
}
