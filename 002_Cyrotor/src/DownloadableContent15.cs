/*
 * Declares a pack whose constructor passes identity values to the base and sets a release time. It
 * then restricts seven audio event paths, and Description returns a fixed title.
 */
using Cyrotor;
using System;

public class DownloadableContent15 : DownloadableContent
{
	public DownloadableContent15() : base(15u, ReadOnlyName, 415700u, DownloadableContentType.Personal, true, DownloadableContentSharing.SharedByServer, false, string.Empty)
	{
		// The seconds component equals this pack's number, 15.
		this.ReleaseDate = new DateTime(2015, 11, 18, 18, 0, 15);
		// Audio entries carry Activated alone, without the Shared flag used by the faction entries
		// in packs 11 and 13. Paths under the Summer and Winter folders and one directly under
		// MusiqueAmbiance are all listed the same way.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.AudioLayeredEvent, "Music/MusiqueAmbiance/Summer/MusicAmbiance_WarOfTheSundere", DownloadableContentAccessibility.Activated, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.AudioLayeredEvent, "Music/MusiqueAmbiance/Summer/MusicAmbiance_WayOfTheForerunner", DownloadableContentAccessibility.Activated, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.AudioLayeredEvent, "Music/MusiqueAmbiance/Summer/MusicAmbiance_Glassteel", DownloadableContentAccessibility.Activated, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.AudioLayeredEvent, "Music/MusiqueAmbiance/Summer/MusicAmbiance_PillarsOfDust", DownloadableContentAccessibility.Activated, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.AudioLayeredEvent, "Music/MusiqueAmbiance/MusicAmbiance_Skyglade", DownloadableContentAccessibility.Activated, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.AudioLayeredEvent, "Music/MusiqueAmbiance/Winter/MusicAmbiance_Flamesear", DownloadableContentAccessibility.Activated, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.AudioLayeredEvent, "Music/MusiqueAmbiance/Winter/MusicAmbiance_UnderTheThreshold", DownloadableContentAccessibility.Activated, false));
	}

	/// <summary>
	/// Holds the same value as the literal passed to the base constructor; the constructor does not
	/// read it.
	/// </summary>
	internal const uint SteamAppId = 415700u;

	internal static readonly StaticString ReadOnlyName = new StaticString("Soundtrack2Pack");

	public override string Description
	{
		get
		{
			return "Echoes of Auriga";
		}
	}
}
