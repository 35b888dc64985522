/*
 * Declares a pack whose constructor passes identity values of the Addon type to the base and sets
 * a release time. It adds no restrictions; Description returns a fixed title.
 */
using Cyrotor;
using System;

public class DownloadableContent12 : DownloadableContent
{
	public DownloadableContent12() : base(12u, ReadOnlyName, 289130u, DownloadableContentType.Addon, false, DownloadableContentSharing.None, false, string.Empty)
	{
		this.ReleaseDate = new DateTime(2015, 11, 18, 18, 0, 12);
	}

	internal const uint SteamAppId = 289130u;

	internal static readonly StaticString ReadOnlyName = new StaticString("G2GPack");

	public override string Description
	{
		get
		{
			return "Forges of Creation";
		}
	}
}
