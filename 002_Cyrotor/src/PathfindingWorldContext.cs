/*
 * Carries per-search world adjustments: tile-specific extra rules and zone-of-control flags, a
 * region whitelist or blacklist, and a search area. The tile map is the caller's dictionary, held
 * by reference, so the setters and Clear change that same dictionary. Without a dictionary, the
 * setters only log a warning.
 */
using System.Collections.Generic;
using Cyrotor;

[Diagnostics.Tag("Pathfinding")]
public class PathfindingWorldContext
{
    public enum RegionListType
    {
        RegionWhiteList,
        RegionBlackList
    }

    public struct TileContext
    {
        public PathfindingRule AdditionalRule;
        public bool IsProvidingZoneOfControl;

        public TileContext(PathfindingRule additionalRule, bool isProvidingZoneOfControl)
        {
            this.AdditionalRule = additionalRule;
            this.IsProvidingZoneOfControl = isProvidingZoneOfControl;
        }
    }

    private Dictionary<WorldPosition, TileContext> additionalRules;

    public RegionListType RegionIndexListType { get; set; }
    public List<int> RegionIndexList { get; set; }
    public IPathfindingArea SearchArea { get; set; }

    public PathfindingWorldContext(IPathfindingArea searchArea = null, Dictionary<WorldPosition, TileContext> additionalRules = null)
    {
        this.SearchArea = searchArea;
        this.additionalRules = additionalRules;
    }

	public PathfindingWorldContext(Dictionary<WorldPosition, TileContext> additionalRules)
	{
        this.SearchArea = null;
        this.additionalRules = additionalRules;
	}

    /// <summary>
    /// A tile with no entry, or a context built without a dictionary, yields a default TileContext
    /// with no rule and no zone of control.
    /// </summary>
    public TileContext GetTileContext(WorldPosition position)
    {
        if (this.additionalRules == null || !this.additionalRules.ContainsKey(position))
        {
            return new TileContext();
        }
        return this.additionalRules[position];
    }

    /// <summary>
    /// Replaces only the rule. An existing zone-of-control flag is kept, and a new entry starts
    /// with the flag false.
    /// </summary>
    public void SetAdditionalRule(WorldPosition worldPosition, PathfindingRule additionalRule)
    {
        if (this.additionalRules == null)
        {
            Diagnostics.LogWarning("Can't add additional.");
            return;
        }

        if (!this.additionalRules.ContainsKey(worldPosition))
        {
            this.additionalRules.Add(worldPosition, new TileContext());
        }
        this.additionalRules[worldPosition] = new TileContext(
            additionalRule,
            this.additionalRules[worldPosition].IsProvidingZoneOfControl);
    }

    /// <summary>
    /// Unlike SetAdditionalRule, this replaces the whole entry, including the zone-of-control flag.
    /// </summary>
    public void SetTileContext(WorldPosition worldPosition, TileContext tileContext)
    {
        if (this.additionalRules == null)
        {
            Diagnostics.LogWarning("Can't add additional.");
            return;
        }

        if (!this.additionalRules.ContainsKey(worldPosition))
        {
            this.additionalRules.Add(worldPosition, tileContext);
        }
        else
        {
            this.additionalRules[worldPosition] = tileContext; 
        }
    }

    /// <summary>
    /// The region list type and indices are left unchanged.
    /// </summary>
    public void Clear()
    {
        if (this.additionalRules != null)
        {
            this.additionalRules.Clear();
        }
        this.SearchArea = null;
    }
}
