/*
 * Defines downloadable-content descriptors with ids 2 through 9. Each is a subclass of
 * DownloadableContent that passes its id, name, SteamAppId, content type, sharing mode and flags
 * to the base constructor, then sets a ReleaseDate. Several of them also fill base.Restrictions
 * with entries that tie faction, affinity, trait, unit-design or prefab-mapping names to an
 * accessibility level. Content 8 also reports itself as installed and subscribed. It nests
 * EndlessDay, a static helper that decides whether a yearly time window is open and passes
 * activation changes to subscribers through an event.
 */
using System;
using System.Runtime.CompilerServices;

using Cyrotor;
using Cyrotor.Unity.Framework;

#region DownloadableContent

public class DownloadableContent2 : DownloadableContent
{
	internal static readonly StaticString ReadOnlyName = new StaticString("DungeonOfTheEndlessCrystalPack");
	/// <summary>
	/// Contents 4, 5, 7 and 8 use this same value, while contents 3, 6 and 9 each have their own.
	/// </summary>
	internal const uint SteamAppId = 289130u;
	/// <summary>
	/// FactionAffinityName and FactionName hold the same text as the strings written literally in
	/// the restrictions below, so changing one side needs the other changed to match.
	/// </summary>
	internal static readonly StaticString FactionAffinityName = new StaticString("AffinityMezari");
	internal static readonly StaticString FactionName = new StaticString("FactionMezari");

	/// <summary>
	/// The base receives, in order: id 2, the name, the app id, the Personal type, a true flag,
	/// client-side sharing, a false flag and an empty string.
	/// </summary>
	public DownloadableContent2() : base(2u, DownloadableContent2.ReadOnlyName, DownloadableContent2.SteamAppId, DownloadableContentType.Personal, true, DownloadableContentSharing.SharedByClient, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2014, 9, 18, 18, 0, 2);
		// The lobby entries carry Activated alone, while the Faction and FactionAffinity entries
		// further down combine Shared | Activated as bit flags. Both faction entries pair
		// FactionMezari with FactionVaulters as a second string.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFaction, "FactionMezari", "FactionVaulters", DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionAffinity, "AffinityMezari", DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "FactionMezari", "FactionVaulters", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityMezari", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		// Each Mapping entry pairs a prefab path with the same path plus a ^prt suffix, all with
		// Shared | Activated. The seven entries cover six unit bodies and one sailing ship.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyMezariDawnOfficer", "Prefabs/Armies/UnitBodyMezariDawnOfficer^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyMezariHeroA", "Prefabs/Armies/UnitBodyMezariHeroA^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyMezariMarine", "Prefabs/Armies/UnitBodyMezariMarine^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyMezariMilitia", "Prefabs/Armies/UnitBodyMezariMilitia^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyMezariSettler", "Prefabs/Armies/UnitBodyMezariSettler^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyMezariTitan", "Prefabs/Armies/UnitBodyMezariTitan^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/SailingShips/SailingShipMezari", "Prefabs/Armies/SailingShips/SailingShipMezari^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
	}

	public override string Description
	{
		get
		{
			return "Dungeon of the Endless Founder Pack (the Mezari)";
		}
	}
}

public class DownloadableContent3 : DownloadableContent
{
	internal static readonly StaticString ReadOnlyName = new StaticString("EndlessLegendEmperorPack");
	internal const uint SteamAppId = 297650u;

	/// <summary>
	/// This is Exclusive content with server-side sharing, the same pairing content 9 uses.
	/// </summary>
	public DownloadableContent3() : base(3u, DownloadableContent3.ReadOnlyName, DownloadableContent3.SteamAppId, DownloadableContentType.Exclusive, true, DownloadableContentSharing.SharedByServer, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2014, 9, 18, 18, 0, 3);
		// Only the lobby trait entry is Activated. The affinity, trait and unit-design entries
		// below carry Shared with no Activated bit, unlike the matching entries of content 2.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.LobbyFactionTrait, "FactionTraitFounderPack1", DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "Geldirus", DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitFounderPack1", DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.UnitDesign, "UnitProfileDrakkensHero7", DownloadableContentAccessibility.Shared, false));
	}

	public override string Description
	{
		get
		{
			return "Emperor Pack (the Ice Wargs)";
		}
	}
}

public class DownloadableContent4 : DownloadableContent
{
	internal static readonly StaticString ReadOnlyName = new StaticString("ShadesOfAlterationPack");
	internal const uint SteamAppId = 289130u;

	/// <summary>
	/// As an Addon with a false flag, no sharing and no restrictions, this content is described
	/// only by the base data and its release date.
	/// </summary>
	public DownloadableContent4() : base(4u, DownloadableContent4.ReadOnlyName, DownloadableContent4.SteamAppId, DownloadableContentType.Addon, false, DownloadableContentSharing.None, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2014, 10, 31, 18, 0, 4);
	}

	public override string Description
	{
		get
		{
			return "Shades of Alteration (Halloween)";
		}
	}
} 

public class DownloadableContent5 : DownloadableContent
{
	internal static readonly StaticString ReadOnlyName = new StaticString("WorldGenerationPresets");
	internal const uint SteamAppId = 289130u;


	/// <summary>
	/// This has the Undefined type with server sharing, the same pairing content 8 uses, and it
	/// adds no restrictions.
	/// </summary>
	public DownloadableContent5() : base(5u, DownloadableContent5.ReadOnlyName, DownloadableContent5.SteamAppId, DownloadableContentType.Undefined, false, DownloadableContentSharing.SharedByServer, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2015, 3, 18, 18, 0, 5);
	}

	public override string Description
	{
		get
		{
			return "World Generation Presets";
		}
	}
} 

public class DownloadableContent6 : DownloadableContent
{
	internal static readonly StaticString ReadOnlyName = new StaticString("[DEPRECATED] ReplicantsPack");
	/// <summary>
	/// 0xffffffff is uint.MaxValue. No other content in this file uses it.
	/// </summary>
	internal const uint SteamAppId = 0xffffffffu;

	/// <summary>
	/// It has the Undefined type with no sharing and no restrictions, the same bare shape as
	/// content 4 apart from the type.
	/// </summary>
	public DownloadableContent6() : base(6u, DownloadableContent6.ReadOnlyName, DownloadableContent6.SteamAppId, DownloadableContentType.Undefined, false, DownloadableContentSharing.None, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2015, 6, 30, 18, 0, 6);
	}

	public override string Description
	{
		get
		{
			return "[DEPRECATED] Content 6";
		}
	}
} 

public class DownloadableContent7 : DownloadableContent
{
	internal static readonly StaticString ReadOnlyName = new StaticString("VisionsOfTheUnseenPack");
	internal const uint SteamAppId = 289130u;

	public DownloadableContent7() : base(7u, DownloadableContent7.ReadOnlyName, DownloadableContent7.SteamAppId, DownloadableContentType.Addon, false, DownloadableContentSharing.None, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2014, 12, 25, 18, 0, 7);
	}

	public override string Description
	{
		get
		{
			return "Visions of the Unseen (the Eyeless Ones)";
		}
	}
}

public class DownloadableContent8 : DownloadableContent
{
	internal static readonly StaticString ReadOnlyName = new StaticString("EndlessDay");
	/// <summary>
	/// This field is public while the name above is internal, so code outside this assembly can
	/// read the achievement name.
	/// </summary>
	public static readonly StaticString ReadOnlyRelatedAchievementName = new StaticString("QUEST_COMPLETED_ENDLESSDAY");
	internal const uint SteamAppId = 289130u;

	public DownloadableContent8()
		:
				base(8u, DownloadableContent8.ReadOnlyName, DownloadableContent8.SteamAppId, DownloadableContentType.Undefined, false, DownloadableContentSharing.SharedByServer, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2015, 1, 21, 18, 0, 8);
		// This is content 8's only restriction: one unit design marked Shared, without Activated.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.UnitDesign, "UnitProfileHauntsHero1", DownloadableContentAccessibility.Shared, false));
	}

	public override string Description
	{
		get
		{
			return "Endless Day";
		}
	}

	/// <summary>
	/// Always true, so whatever the base class would compute is replaced.
	/// </summary>
	public override bool IsInstalled
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Also fixed at true, so subscription is reported even though SteamAppId is the same as
	/// several other contents.
	/// </summary>
	public override bool IsSubscribed
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Everything here is static and shared process-wide. ProtectedOverride and the handler list
	/// belong to the type, not to a DownloadableContent8 instance, so they work even when no
	/// instance exists.
	/// </summary>
	public static class EndlessDay
	{
		/// <summary>
		/// Add and remove are marked Synchronized. For static accessors the runtime locks on the
		/// type object, so concurrent subscriptions cannot overwrite each other's update to the
		/// delegate field.
		/// </summary>
		public static event ActivationChangeEventHandler ActivationChange
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add
			{
				EndlessDay.activationChange += value;
			}

			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove
			{
				EndlessDay.activationChange -= value;
			}
		}

		public static bool IsActive
		{
			get
			{
				// The override is checked only on builds whose Accessibility ranks at or below
				// EngineerBeta; on any other build it is ignored.
				if (Application.Version.Accessibility <= Cyrotor.Unity.Framework.Accessibility.EngineerBeta)
				{
					// Only the exact lowercase strings "off" and "on" force the result. Any other
					// value, including the empty default, falls through to the window test.
					switch (EndlessDay.ProtectedOverride)
					{
						case "off":
							return false;
						case "on":
							return true;
					}
				}

				// The start is inclusive and the end exclusive, so a moment exactly at EndTime's
				// midnight already counts as inactive. DateTime.Now is local time, and it is read
				// again for each comparison.
				return (((DateTime.Now >= EndlessDay.StartTime) && (DateTime.Now < EndlessDay.EndTime)));
			}
		}

		/// <summary>
		/// Both bounds are midnights rebuilt from the current year on every read. The window
		/// therefore repeats each year without stored state and spans the five days from StartTime
		/// up to EndTime.
		/// </summary>
		private static DateTime EndTime
		{
			get
			{
				int year = DateTime.Now.Year;
				return new DateTime(year, 1, 26, 0, 0, 0);
			}
		}

		private static DateTime StartTime
		{
			get
			{
				int year = DateTime.Now.Year;
				return new DateTime(year, 1, 21, 0, 0, 0);
			}
		}

		/// <summary>
		/// Does not evaluate IsActive itself; it forwards whatever state the caller passes to every
		/// subscriber, and does nothing while no handler is attached.
		/// </summary>
		public static void Notify(bool isActive)
		{
			if (EndlessDay.activationChange != null)
			{
				EndlessDay.activationChange(isActive);
			}
		}

		public delegate void ActivationChangeEventHandler(bool isActive);

		public static readonly StaticString ReadOnlyTag = new StaticString("EndlessDay");
		/// <summary>
		/// Public and writable by any code, but IsActive reads it only on builds at or below
		/// EngineerBeta.
		/// </summary>
		public static string ProtectedOverride = string.Empty;
		/// <summary>
		/// Backing delegate for ActivationChange. It is null while no handlers are attached, and
		/// Notify checks for that before invoking.
		/// </summary>
		private static ActivationChangeEventHandler activationChange;
	}
} 

public class DownloadableContent9 : DownloadableContent
{
	internal static readonly StaticString ReadOnlyName = new StaticString("WondersAndColossiPack");
	internal const uint SteamAppId = 357360u;
	internal static readonly StaticString TagColossus = new StaticString("Colossus");
	internal static readonly StaticString TagSolitary = new StaticString("Solitary");

	public DownloadableContent9() : base(9u, DownloadableContent9.ReadOnlyName, DownloadableContent9.SteamAppId, DownloadableContentType.Exclusive, true, DownloadableContentSharing.SharedByServer, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2015, 4, 14, 18, 0, 9);
		// The four colossus bodies follow the same path-to-^prt pairing as the unit bodies of
		// content 2.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyColossusAir", "Prefabs/Armies/UnitBodyColossusAir^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyColossusEarth", "Prefabs/Armies/UnitBodyColossusEarth^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyColossusFire", "Prefabs/Armies/UnitBodyColossusFire^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Armies/UnitBodyColossusWater", "Prefabs/Armies/UnitBodyColossusWater^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		// In each wonder entry the source path has a * folder segment, while the target names one
		// fixed BrokenLords folder with the ^prt suffix. Districts 01 to 05 follow this pattern.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Cities/*/District_Wonder_01", "Prefabs/Cities/BrokenLords/District_Wonder_01^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Cities/*/District_Wonder_02", "Prefabs/Cities/BrokenLords/District_Wonder_02^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Cities/*/District_Wonder_03", "Prefabs/Cities/BrokenLords/District_Wonder_03^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Cities/*/District_Wonder_04", "Prefabs/Cities/BrokenLords/District_Wonder_04^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Cities/*/District_Wonder_05", "Prefabs/Cities/BrokenLords/District_Wonder_05^prt", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
	}

	public override string Description
	{
		get
		{
			return "Guardians, Legendary Buildings and Deeds";
		}
	}
}

#endregion
