using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;

/// <summary>
/// A downloadable content pack of the game: its number, name and store id, the kind of pack it is,
/// how it is shared between the players of a game, and the contents it restricts. Whether the pack
/// is installed and owned (subscribed) is asked of the Steam client; where none runs, no pack is.
/// The accessibility is what the downloadable content service worked out for it (installed,
/// subscribed, activated, shared...).
/// </summary>
public abstract class DownloadableContent
{
	private static DownloadableContent dungeonOfTheEndlessFounderPack;

	private static DownloadableContent founderPack;

	private readonly List<DownloadableContentRestriction> restrictions = new List<DownloadableContentRestriction>();

	protected DownloadableContent(uint number, StaticString name, uint steamAppId, DownloadableContentType type, bool supported, DownloadableContentSharing sharing, bool parametrized, string parameter)
	{
		if (StaticString.IsNullOrEmpty(name))
		{
			throw new ArgumentNullException("name");
		}
		this.Number = number;
		this.Name = name;
		this.SteamAppId = steamAppId;
		this.Type = type;
		this.IsSupported = supported;
		this.Sharing = sharing;
		this.IsParametrized = parametrized;
		this.Parameter = parameter ?? string.Empty;
		this.Accessibility = DownloadableContentAccessibility.None;
	}

	/// <summary>
	/// The founder pack of the studio's dungeon game (the Mezari faction).
	/// </summary>
	public static DownloadableContent DungeonOfTheEndlessFounderPack
	{
		get
		{
			if (DownloadableContent.dungeonOfTheEndlessFounderPack == null)
			{
				DownloadableContent.dungeonOfTheEndlessFounderPack = new DownloadableContent2();
			}
			return DownloadableContent.dungeonOfTheEndlessFounderPack;
		}
	}

	/// <summary>
	/// The game's founder pack (the founder faction trait).
	/// </summary>
	public static DownloadableContent FounderPack
	{
		get
		{
			if (DownloadableContent.founderPack == null)
			{
				DownloadableContent.founderPack = new DownloadableContent3();
			}
			return DownloadableContent.founderPack;
		}
	}

	public DownloadableContentAccessibility Accessibility { get; set; }

	public abstract string Description { get; }

	/// <summary>
	/// Whether the pack's files are installed: asked of the Steam client.
	/// </summary>
	public virtual bool IsInstalled
	{
		get
		{
			return SteamAPI.IsSteamRunning && SteamAPI.SteamApps != null && SteamAPI.SteamApps.BIsDlcInstalled(this.SteamAppId);
		}
	}

	/// <summary>
	/// Whether the pack is parametrized: its parameter then names what it unlocks.
	/// </summary>
	public bool IsParametrized { get; private set; }

	/// <summary>
	/// Whether the user owns the pack: asked of the Steam client.
	/// </summary>
	public virtual bool IsSubscribed
	{
		get
		{
			return SteamAPI.IsSteamRunning && SteamAPI.SteamApps != null && SteamAPI.SteamApps.BIsSubscribedApp(this.SteamAppId);
		}
	}

	public bool IsSupported { get; private set; }

	public StaticString Name { get; private set; }

	public uint Number { get; private set; }

	public string Parameter { get; private set; }

	public DateTime ReleaseDate { get; protected set; }

	public List<DownloadableContentRestriction> Restrictions
	{
		get
		{
			return this.restrictions;
		}
	}

	public DownloadableContentSharing Sharing { get; private set; }

	public uint SteamAppId { get; private set; }

	public DownloadableContentType Type { get; private set; }

	public override string ToString()
	{
		return string.Format("#{0} {1} ({2})", this.Number, this.Name, this.Accessibility);
	}
}
