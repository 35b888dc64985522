/*
 * Describes content number 17 to the base class, declaring it an unsupported Addon with no
 * sharing; unlike the other packs, it adds no restrictions.
 */
using System;
using Cyrotor;

public class DownloadableContent17 : DownloadableContent
{
	internal const uint SteamAppId = 289130u;

	internal static readonly StaticString ReadOnlyName = new StaticString("AdmiraltyPack");

	public override string Description => "Naval Warfare, and Shared Victory";

	public DownloadableContent17()
		: base(17u, ReadOnlyName, 289130u, DownloadableContentType.Addon, supported: false, DownloadableContentSharing.None, parametrized: false, string.Empty)
	{
		ReleaseDate = new DateTime(2016, 10, 14, 18, 0, 17);
	}
}
