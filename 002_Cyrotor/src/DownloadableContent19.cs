/*
 * Describes downloadable content number 19: the constructor hands the id, ReadOnlyName, the app id
 * and settings to the base class, then fills the inherited Restrictions list in three groups.
 * First come the faction, the affinity and 17 traits under lobby categories with Shared
 * accessibility. Next come the same names under in-game categories with no accessibility argument.
 * Last are ten prefab mappings followed by biome, climate, terrain type and anomaly names. Unlike
 * DownloadableContent16, it sets parametrized and passes a faction name as the final base
 * argument.
 */
using System;
using Cyrotor;

public class DownloadableContent19 : DownloadableContent
{
	/// <summary>
	/// Equal to the app id literal passed to the base below, so the two must be kept in step
	/// whenever either changes.
	/// </summary>
	internal const uint SteamAppId = 854750u;

	internal static readonly StaticString ReadOnlyName = new StaticString("SummerFlamesPack");

	public override string Description => "Summer Flames";

	/// <summary>
	/// Differs from DownloadableContent16 only in the id, name, app id and last two arguments:
	/// parametrized is true, and the final string FactionFlames is the same text used by the
	/// Faction and LobbyFaction restrictions.
	/// </summary>
	public DownloadableContent19()
		: base(19u, ReadOnlyName, 854750u, DownloadableContentType.Exclusive, supported: true, DownloadableContentSharing.SharedByServer, parametrized: true, "FactionFlames")
	{
		// The seconds value, 19, matches the content id, as it does in the other packs.
		ReleaseDate = new DateTime(2018, 8, 2, 18, 0, 19);
		// Lobby entries carry Shared accessibility, and each name here reappears later under the
		// matching in-game category without it.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFaction, "FactionFlames", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionAffinity, "AffinityFlames", DownloadableContentAccessibility.Shared));
		// The numbered traits listed are 1, 7, 8, 9 and 10, the same five that the FactionTrait
		// group below repeats in the same order.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitFlames1", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitFlames7", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitFlames8", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitFlames9", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitFlames10", DownloadableContentAccessibility.Shared));
		// Twelve HeatWave traits follow, each named as FactionTrait plus a faction word plus
		// HeatWave; they are repeated in the same order below under FactionTrait.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitBrokenLordsHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitMadFairiesHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitNecrophagesHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitRageWizardsHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitVaultersHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitRovingClansHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitDrakkensHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitCultistsHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitReplicantsHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitWinterShiftersHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitSeaDemonsHeatWave", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitFlamesHeatWave", DownloadableContentAccessibility.Shared));
		// In-game counterparts of the lobby entries above, in the same order and with no
		// accessibility argument, so each faction, affinity and trait name appears exactly twice
		// in the list.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "FactionFlames"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityFlames"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitFlames1"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitFlames7"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitFlames8"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitFlames9"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitFlames10"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitBrokenLordsHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitMadFairiesHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitNecrophagesHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitRageWizardsHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitVaultersHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitRovingClansHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitDrakkensHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitCultistsHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitReplicantsHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitWinterShiftersHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitSeaDemonsHeatWave"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitFlamesHeatWave"));
		// Ten Mapping entries, each pairing a prefab path with that same path plus ^prt; the last
		// two sit under SailingShips, as in DownloadableContent16.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFlamesMilitia", "Prefabs/Armies/UnitBodyFlamesMilitia^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFlamesSettler", "Prefabs/Armies/UnitBodyFlamesSettler^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFlamesGolem", "Prefabs/Armies/UnitBodyFlamesGolem^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFlamesFlameHarrier", "Prefabs/Armies/UnitBodyFlamesFlameHarrier^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFlamesGolemRider", "Prefabs/Armies/UnitBodyFlamesGolemRider^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFlamesHeroA", "Prefabs/Armies/UnitBodyFlamesHeroA^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFlamesHeroB", "Prefabs/Armies/UnitBodyFlamesHeroB^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFlamesHeroC", "Prefabs/Armies/UnitBodyFlamesHeroC^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/SailingShips/SailingShipFlames", "Prefabs/Armies/SailingShips/SailingShipFlames^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/SailingShips/FlagShipFlames", "Prefabs/Armies/SailingShips/FlagShipFlames^prt"));
		// From here to the end, no entry passes an accessibility argument; Ashland* appears both
		// here as a Biome and again below as a TerrainType.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Biome, "Ashland*"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Climate, "Burning"));
		// Seven TerrainType entries: the first six are complete names, and the last ends in an
		// asterisk.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.TerrainType, "LavaPlains"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.TerrainType, "LavaSwirls"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.TerrainType, "AshPrairie"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.TerrainType, "ScorchedPrairie"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.TerrainType, "Badlands"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.TerrainType, "Volcano"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.TerrainType, "Ashland*"));
		// Four anomaly names, Anomaly54 through Anomaly57, close the list.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Anomaly, "Anomaly54"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Anomaly, "Anomaly55"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Anomaly, "Anomaly56"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Anomaly, "Anomaly57"));
	}
}
