/// <summary>
/// Kind of content a downloadable-content restriction applies to, with Undefined at zero and lobby
/// variants of the faction, affinity and trait entries.
/// </summary>
public enum DownloadableContentRestrictionCategory
{
	Undefined,
	AudioLayeredEvent,
	AudioLayeredMusic,
	Bitmap,
	Faction,
	FactionAffinity,
	FactionTrait,
	Mapping,
	UnitDesign,
	LobbyFaction,
	LobbyFactionAffinity,
	LobbyFactionTrait,
	SimulationEffect,
	PointOfInterestTemplate,
	TerrainType,
	Biome,
	Climate,
	Anomaly
}
