/*
 * Describes content number 18 as a supported Personal pack shared by the client; its restrictions
 * are limited to two unit designs.
 */
using System;
using Cyrotor;

public class DownloadableContent18 : DownloadableContent
{
	internal const uint SteamAppId = 600560u;

	internal static readonly StaticString ReadOnlyName = new StaticString("MakeWarNotLovePack");

	public override string Description => "Make War Not Love Event";

	public DownloadableContent18()
		: base(18u, ReadOnlyName, 600560u, DownloadableContentType.Personal, supported: true, DownloadableContentSharing.SharedByClient, parametrized: false, string.Empty)
	{
		ReleaseDate = new DateTime(2017, 2, 14, 18, 0, 18);
		// Both unit profile names carry Shared accessibility and use the UnitDesign category,
		// which no other pack here uses.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.UnitDesign, "UnitProfileMezariHero2", DownloadableContentAccessibility.Shared));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.UnitDesign, "UnitProfileMezariHero3", DownloadableContentAccessibility.Shared));
	}
}
