/*
 * Describes another pack to the DownloadableContent base. The constructor passes identity values
 * and stamps a release time. It then fills the inherited Restrictions list with lobby and in-game
 * faction, affinity and trait keys, plus prefab path mappings. The class also publishes several
 * StaticString keys as static fields so other code can compare against one shared instance. The
 * constructor does not read those fields and uses its own string literals instead.
 */
using Cyrotor;
using System;

public class DownloadableContent13 : DownloadableContent
{
	/// <summary>
	/// The numeric id is a literal equal to SteamAppId below, so the two have to be edited together
	/// for the base to see a change.
	/// </summary>
	public DownloadableContent13() : base(13u, ReadOnlyName, 451050u, DownloadableContentType.Exclusive, true, DownloadableContentSharing.SharedByServer, false, string.Empty)
	{
		// The seconds component equals this pack's number, 13.
		this.ReleaseDate = new DateTime(2016, 4, 6, 18, 0, 13);
		// Lobby entries carry Shared only, and the in-game faction and affinity entries two lines
		// down repeat the same keys with Activated added.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFaction, "FactionWinterShifters", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionAffinity, "AffinityWinterShifters", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "FactionWinterShifters", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityWinterShifters", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Seven in-game trait keys follow. Unlike pack 11, all seven are mirrored one-for-one, in
		// the same order, by the lobby trait entries below.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitWinterShifters1", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitWinterShifters2", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitWinterShifters3", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitWinterShifters4", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitWinterShifters5", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitWinterShifters6", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// This is the last in-game trait, and its key appears again as the final lobby trait
		// entry.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitTechnologyDefinitionOrbUnlock18WinterShifters", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Lobby trait copies keep Shared and drop Activated. A key added to the in-game list above
		// needs a matching line here to be restricted in the lobby category too.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitWinterShifters1", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitWinterShifters2", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitWinterShifters3", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitWinterShifters4", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitWinterShifters5", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitWinterShifters6", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitTechnologyDefinitionOrbUnlock18WinterShifters", DownloadableContentAccessibility.Shared, false));
		// Each mapping pairs a prefab path with the same path plus ^prt, under Activated and
		// Shared. Eight unit-body pairs come before two ship pairs.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyWinterShiftersDarkAngel", "Prefabs/Armies/UnitBodyWinterShiftersDarkAngel^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyWinterShiftersFeline", "Prefabs/Armies/UnitBodyWinterShiftersFeline^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyWinterShiftersManta", "Prefabs/Armies/UnitBodyWinterShiftersManta^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyWinterShiftersSettler", "Prefabs/Armies/UnitBodyWinterShiftersSettler^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyWinterShiftersMilitia", "Prefabs/Armies/UnitBodyWinterShiftersMilitia^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyWinterShiftersHeroA", "Prefabs/Armies/UnitBodyWinterShiftersHeroA^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyWinterShiftersHeroB", "Prefabs/Armies/UnitBodyWinterShiftersHeroB^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyWinterShiftersHeroC", "Prefabs/Armies/UnitBodyWinterShiftersHeroC^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Ship prefabs live under the SailingShips subfolder. Unlike pack 11, no simulation-effect
		// entries follow them.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/SailingShips/SailingShipWinterShifters", "Prefabs/Armies/SailingShips/SailingShipWinterShifters^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/SailingShips/FlagShipWinterShifters", "Prefabs/Armies/SailingShips/FlagShipWinterShifters^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
	}

	/// <summary>
	/// Holds the same value as the literal in the base call; this class does not read it.
	/// </summary>
	internal const uint SteamAppId = 451050u;

	/// <summary>
	/// The field name and its stored text differ, so find callers by the field name but match data
	/// by the text FrozenWaterTile.
	/// </summary>
	public static readonly StaticString FrozenTile = new StaticString("FrozenWaterTile");

	/// <summary>
	/// Being public and static readonly, this single instance can be referenced from any code
	/// without building a new StaticString.
	/// </summary>
	public static readonly StaticString MovementCapacityIceWalker = new StaticString("MovementCapacityIceWalker");

	/// <summary>
	/// It is passed to the base constructor, and static initialization guarantees it exists before
	/// the first instance is built.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("WinterShiftersPack");

	/// <summary>
	/// The Manta prefab mapping above uses its own path string and does not read this unit-type
	/// key.
	/// </summary>
	internal static readonly StaticString UnitTypeManta = new StaticString("UnitTypeWinterShiftersManta");

	/// <summary>
	/// Holds the same text as the affinity restrictions in the constructor. Those use their own
	/// literal, so renaming the key means changing both.
	/// </summary>
	internal static readonly StaticString AffinityShifters = new StaticString("AffinityWinterShifters");

	/// <summary>
	/// Returns the same title literal on every call.
	/// </summary>
	public override string Description
	{
		get
		{
			return "Advanced Winter, Winter Shifters and Altar of Auriga";
		}
	}
}
