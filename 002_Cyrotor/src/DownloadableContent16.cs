/*
 * Describes downloadable content number 16 to the DownloadableContent base class. The constructor
 * passes the id, ReadOnlyName, the app id and fixed type and sharing settings to the base, sets
 * ReleaseDate, then fills the inherited Restrictions list. The faction, its affinity and six
 * numbered traits are each registered twice: once under lobby categories with Shared
 * accessibility, and once under in-game categories with no accessibility argument. Three
 * point-of-interest templates and 25 prefab mappings follow. The static StaticString fields expose
 * names to other code, and several hold the same text the constructor spells out as literals.
 */
using System;
using Cyrotor;

public class DownloadableContent16 : DownloadableContent
{
	/// <summary>
	/// Holds the same value that the constructor passes to the base as the literal 521220u, so
	/// changing either one means changing the other as well.
	/// </summary>
	internal const uint SteamAppId = 521220u;

	/// <summary>
	/// Passed as the second base constructor argument; being static, it is initialized before the
	/// first instance is built.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("NavalPack");

	internal static readonly StaticString TagSeafaring = new StaticString("Seafaring");

	public static readonly StaticString SeafaringUnit = new StaticString("SeafaringUnit");

	public static readonly StaticString TransportShipUnit = new StaticString("TransportShipUnit");

	public static readonly StaticString UnitActionAbilitySubmerged = new StaticString("UnitActionAbilitySubmerged");

	/// <summary>
	/// The string ends in Descriptor while the field name does not; any comparison against this
	/// field uses the full string.
	/// </summary>
	public static readonly StaticString UnitAbilitySubmersible = new StaticString("UnitAbilitySubmersibleDescriptor");

	/// <summary>
	/// Holds the same text as the fifth numbered trait added in the constructor under both
	/// FactionTrait and LobbyFactionTrait, while FactionTraitDissent matches the fourth; because
	/// the constructor uses literals, renaming one of these traits means editing the field and both
	/// restriction entries.
	/// </summary>
	public static readonly StaticString FactionTraitCatspaw = new StaticString("FactionTraitSeaDemons5");

	public static readonly StaticString FactionTraitDissent = new StaticString("FactionTraitSeaDemons4");

	/// <summary>
	/// Same text as the affinity literal in the LobbyFactionAffinity and FactionAffinity
	/// restrictions below, which do not read this field.
	/// </summary>
	public static readonly StaticString AffinitySeaDemons = new StaticString("AffinitySeaDemons");

	public override string Description => "Advanced Naval Warfare, Morgawr and Fortresses";

	/// <summary>
	/// Arguments in order: content id 16, the pack name, an app id equal to SteamAppId, Exclusive
	/// type, supported, SharedByServer sharing, not parametrized, and an empty final string;
	/// DownloadableContent19 sets parametrized instead and passes a faction name.
	/// </summary>
	public DownloadableContent16()
		: base(16u, ReadOnlyName, 521220u, DownloadableContentType.Exclusive, supported: true, DownloadableContentSharing.SharedByServer, parametrized: false, string.Empty)
	{
		// The seconds value, 16, matches the content id given to the base, and the other packs in
		// these files follow the same pattern.
		ReleaseDate = new DateTime(2016, 10, 14, 18, 0, 16);
		// Lobby entries carry Shared accessibility; the matching Faction and FactionAffinity
		// entries below use the shorter constructor with no accessibility argument, so each of
		// these names appears twice under different categories.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFaction, "FactionSeaDemons", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionAffinity, "AffinitySeaDemons", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "FactionSeaDemons"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinitySeaDemons"));
		// Six traits, SeaDemons1 through SeaDemons6, are added here and again in the same order
		// under LobbyFactionTrait; keeping the two sets matching as they are now requires changing
		// both lists together, including the two traits named by static fields.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitSeaDemons1"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitSeaDemons2"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitSeaDemons3"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitSeaDemons4"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitSeaDemons5"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitSeaDemons6"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitSeaDemons1", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitSeaDemons2", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitSeaDemons3", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitSeaDemons4", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitSeaDemons5", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitSeaDemons6", DownloadableContentAccessibility.Shared));
		// Point-of-interest template names: the first two end in an asterisk while the third is a
		// complete name, and all three carry Shared accessibility.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PointOfInterestTemplate, "Citadel*", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PointOfInterestTemplate, "Facility*", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PointOfInterestTemplate, "NavalQuestLocation_SunkenRuin", DownloadableContentAccessibility.Shared));
		// Each of the 25 Mapping entries pairs a path under Prefabs/Armies or
		// Prefabs/Armies/SailingShips with that same path plus the suffix ^prt; new entries should
		// keep the suffix spelled exactly the same.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaMonsterMaw", "Prefabs/Armies/UnitBodySeaMonsterMaw^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaMonsterAppendage1", "Prefabs/Armies/UnitBodySeaMonsterAppendage1^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaMonsterAppendage2", "Prefabs/Armies/UnitBodySeaMonsterAppendage2^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaMonsterAppendage3", "Prefabs/Armies/UnitBodySeaMonsterAppendage3^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaMonsterAppendage4", "Prefabs/Armies/UnitBodySeaMonsterAppendage4^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFomoriansArtilleryShip", "Prefabs/Armies/UnitBodyFomoriansArtilleryShip^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFomoriansBathysphere", "Prefabs/Armies/UnitBodyFomoriansBathysphere^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFomoriansBathysphereQuest", "Prefabs/Armies/UnitBodyFomoriansBathysphereQuest^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFomoriansBathysphereQuestReward", "Prefabs/Armies/UnitBodyFomoriansBathysphereQuestReward^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFomoriansBoardingVessel", "Prefabs/Armies/UnitBodyFomoriansBoardingVessel^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyFomoriansFireShip", "Prefabs/Armies/UnitBodyFomoriansFireShip^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyNavalEmpireArtilleryShip", "Prefabs/Armies/UnitBodyNavalEmpireArtilleryShip^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyNavalEmpireBathysphere", "Prefabs/Armies/UnitBodyNavalEmpireBathysphere^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyNavalEmpireBoardingVessel", "Prefabs/Armies/UnitBodyNavalEmpireBoardingVessel^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyNavalEmpireFireShip", "Prefabs/Armies/UnitBodyNavalEmpireFireShip^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaDemonsLeviathan", "Prefabs/Armies/UnitBodySeaDemonsLeviathan^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaDemonsMastermind", "Prefabs/Armies/UnitBodySeaDemonsMastermind^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaDemonsMilitia", "Prefabs/Armies/UnitBodySeaDemonsMilitia^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaDemonsSettler", "Prefabs/Armies/UnitBodySeaDemonsSettler^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaDemonsTurtleShip", "Prefabs/Armies/UnitBodySeaDemonsTurtleShip^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaDemonsHeroA", "Prefabs/Armies/UnitBodySeaDemonsHeroA^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaDemonsHeroB", "Prefabs/Armies/UnitBodySeaDemonsHeroB^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodySeaDemonsHeroC", "Prefabs/Armies/UnitBodySeaDemonsHeroC^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/SailingShips/SailingShipSeaDemons", "Prefabs/Armies/SailingShips/SailingShipSeaDemons^prt"));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/SailingShips/FlagShipSeaDemons", "Prefabs/Armies/SailingShips/FlagShipSeaDemons^prt"));
	}
}
