/*
 * Declares a pack whose constructor passes identity values of the Personal type to the base and
 * sets a release time. It adds no restrictions.
 */
using Cyrotor;
using System;

public class DownloadableContent14 : DownloadableContent
{
	public DownloadableContent14() : base(14u, ReadOnlyName, 415710u, DownloadableContentType.Personal, true, DownloadableContentSharing.SharedByServer, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2015, 11, 18, 18, 0, 14);
	}

	internal const uint SteamAppId = 415710u;

	internal static readonly StaticString ReadOnlyName = new StaticString("LoreQuestsPack");

	public override string Description
	{
		get
		{
			return "The Lost Tales";
		}
	}
}
