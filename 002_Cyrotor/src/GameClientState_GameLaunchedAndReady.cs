/// <summary>
/// Final client step after launch: it shows full progress while the other players are awaited,
/// clears the pending-connection flag, publishes Steam rich presence and switches to ambiance
/// music. It defines no Run, so leaving it depends on state changes posted elsewhere. End removes
/// the Loading cursor key that Begin adds.
/// </summary>
public class GameClientState_GameLaunchedAndReady : GameClientState
{
	public GameClientState_GameLaunchedAndReady(GameClient gameClient)
		: base(gameClient)
	{
		// Orders can be processed while the client is in this state.
		this.CanProcessOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		IMouseCursorService mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.AddKey("Loading");
		}

		Cyrotor.Diagnostics.Log("GameClientState_GameLaunchedAndReady.");

		Cyrotor.Diagnostics.Progress.SetProgress(1f, "%GameClientStateAwaitingOtherPlayers");

		if (this.GameClient.PendingConnection)
		{
			this.GameClient.PendingConnection = false;
			Cyrotor.Diagnostics.Log("[Net] Not flagged as PendingConnection anymore.");
		}

		// The localized template is chosen by session mode, and $Name and $Turn are filled from
		// lobby data. A missing value arrives as null, which String.Replace treats as empty, so
		// that placeholder is simply dropped.
		string richPresence = AgeLocalizer.Instance.LocalizeString("%RichPresenceInGame" + this.GameClient.Session.SessionMode);
		richPresence = richPresence.Replace("$Name", this.GameClient.Session.GetLobbyData<string>("name", null));
		richPresence = richPresence.Replace("$Turn", this.GameClient.Session.GetLobbyData<string>("_Turn", null));
		Cyrotor.Interop.Steamworks.SteamAPI.SteamFriends.SetRichPresence("status", richPresence);

		Cyrotor.Unity.Audio.IAudioLayeredMusicService musicService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Audio.IAudioLayeredMusicService>();

		if (musicService != null)
		{
			// Everything that is playing is stopped first, so only the ambiance remains.
			musicService.StopAllMusics();
		}

		IAudioLayeredMusicService ambienceMusicService = Cyrotor.Unity.Framework.Services.GetService<IAudioLayeredMusicService>();

		if (ambienceMusicService != null)
		{
			ambienceMusicService.PlayAmbianceMusic();
		}

		ISeasonService seasonService = this.GameClient.Game.GetService<ISeasonService>();
		// Only a SeasonManager implementation is told the client is ready; any other
		// implementation, or none, skips this call.
		SeasonManager seasonManager = seasonService as SeasonManager;
		if (seasonManager != null)
			seasonManager.GameClient_LaunchAndReady();
	}

	public override void End(bool abort)
	{
		base.End(abort);

		IMouseCursorService mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.RemoveKey("Loading");
		}
	}
}
