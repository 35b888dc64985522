/*
 * Describes one content pack to the DownloadableContent base. The constructor hands the base fixed
 * identity values and stamps a release time. It then fills the inherited Restrictions list with
 * faction, affinity, trait, prefab and simulation-effect keys for this pack. After construction
 * only the Description getter runs, so every rule for this pack lives in the constructor body.
 * ReadOnlyName is read inside the base call, and static initialization ensures it is set before
 * the first instance is built.
 */
using Cyrotor;
using System;

public class DownloadableContent11 : DownloadableContent
{
	/// <summary>
	/// The numeric id is written here as a literal equal to SteamAppId below, so editing only the
	/// constant leaves the base receiving the old value.
	/// </summary>
	public DownloadableContent11() : base(11u, ReadOnlyName, 374500u, DownloadableContentType.Exclusive, true, DownloadableContentSharing.SharedByServer, false, string.Empty)
	{
		// The seconds component equals this pack's number, 11, the same pattern the sibling pack
		// classes follow with their own numbers.
		this.ReleaseDate = new DateTime(2015, 8, 27, 18, 0, 11);
		// Lobby entries carry only Shared, while the in-game entries from two lines down add
		// Activated. The faction and affinity keys therefore each appear twice, lobby copy first.
		// Every entry in this constructor passes false as its last argument.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFaction, "FactionReplicants", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionAffinity, "AffinityReplicants", DownloadableContentAccessibility.Shared, false));
		// These keys repeat the lobby keys above exactly, so renaming one means editing both lines
		// or the two categories will name different things.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "FactionReplicants", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityReplicants", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Nine in-game trait keys follow. Seven reappear as lobby trait entries below, but
		// FactionTraitReplicants5 and FactionTraitReplicants12 are listed only here, so they get
		// no lobby-category entry from this pack.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitReplicants2", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitReplicants3", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitReplicants4", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitReplicants5", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitReplicants6", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitReplicants7", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitReplicants12", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Trait keys need not share the faction prefix; this one and FactionTraitEconomy15 are
		// tied to the pack only by being listed here.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitTechnologyDefinitionMapActionPillage", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitEconomy15", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Lobby trait copies keep Shared and drop Activated, matching the lobby faction entries at
		// the top.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitReplicants2", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitReplicants3", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitReplicants4", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitReplicants6", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitReplicants7", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitTechnologyDefinitionMapActionPillage", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitEconomy15", DownloadableContentAccessibility.Shared, false));
		// Mapping entries take two paths instead of one key, the second being the first with ^prt
		// appended, and each pair carries Activated and Shared. Nine unit-body pairs come before
		// two ship pairs.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyReplicantsPredatore", "Prefabs/Armies/UnitBodyReplicantsPredatore^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyReplicantsHeroA", "Prefabs/Armies/UnitBodyReplicantsHeroA^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyReplicantsHeroB", "Prefabs/Armies/UnitBodyReplicantsHeroB^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyReplicantsHeroC", "Prefabs/Armies/UnitBodyReplicantsHeroC^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyReplicantsHeroD", "Prefabs/Armies/UnitBodyReplicantsHeroD^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyReplicantsAssassin", "Prefabs/Armies/UnitBodyReplicantsAssassin^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyReplicantsMilitia", "Prefabs/Armies/UnitBodyReplicantsMilitia^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyReplicantsSettler", "Prefabs/Armies/UnitBodyReplicantsSettler^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyReplicantsMyst", "Prefabs/Armies/UnitBodyReplicantsMyst^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Ship prefabs sit one folder deeper under SailingShips, and the suffix rule is the same.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/SailingShips/SailingShipReplicants", "Prefabs/Armies/SailingShips/SailingShipReplicants^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/SailingShips/FlagShipReplicants", "Prefabs/Armies/SailingShips/FlagShipReplicants^prt", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Simulation-effect entries have no in-game twin and carry Shared alone, the same flag set
		// as the lobby entries.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.SimulationEffect, "JailPower", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.SimulationEffect, "MaximumPillageCooldown", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.SimulationEffect, "PillageDefenseRecovery", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.SimulationEffect, "RoundUpBonusPerTurn", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.SimulationEffect, "RoundUpTurnToActivate", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.SimulationEffect, "SpyActionCostModifier", DownloadableContentAccessibility.Shared, false));
	}

	/// <summary>
	/// Holds the same value as the literal in the base call; the constructor does not read this
	/// constant.
	/// </summary>
	internal const uint SteamAppId = 374500u;

	/// <summary>
	/// Created once by its static initializer, so every DownloadableContent11 passes the same
	/// StaticString instance to the base.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("ReplicantsPack");

	/// <summary>
	/// Returns the same literal on every call and builds nothing.
	/// </summary>
	public override string Description
	{
		get
		{
			return "Infiltration, Pillage and Forgotten";
		}
	}
}
