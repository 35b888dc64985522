/*
 * Base state that gets the Steam matchmaking and Steam services at construction and, between Begin
 * and End, routes lobby invites and lobby join requests to virtual handlers that by default only
 * log them. Subclasses override those handlers to act on the events.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;

public class RuntimeState : FiniteState
{
	private ISteamMatchMakingService MatchMakingService
	{
		get;
		set;
	}

	private ISteamService SteamService
	{
		get;
		set;
	}

	public RuntimeState()
	{
		MatchMakingService = Services.GetService<ISteamMatchMakingService>();
		SteamService = Services.GetService<ISteamService>();
		// Both services are dereferenced in Begin and End, so they must be registered before the
		// state is created.
		Diagnostics.Assert(MatchMakingService != null);
		Diagnostics.Assert(SteamService != null);
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		MatchMakingService.SteamLobbyInvite += MatchMakingService_SteamLobbyInvite;
		SteamService.SteamGameLobbyJoinRequested += SteamService_SteamGameLobbyJoinRequested;
	}

	public override void End(bool abort)
	{
		base.End(abort);
		// Begin and End must be paired: a second Begin without End would attach each handler
		// twice.
		MatchMakingService.SteamLobbyInvite -= MatchMakingService_SteamLobbyInvite;
		SteamService.SteamGameLobbyJoinRequested -= SteamService_SteamGameLobbyJoinRequested;
	}

	protected virtual void OnLobbyInvite(object sender, SteamLobbyInviteEventArgs e)
	{
		Diagnostics.Log($"[Social] OnLobbyInvite lobby={e.Message.m_ulSteamIDLobby} user={e.Message.m_ulSteamIDUser} game={e.Message.m_ulGameID}.");
	}

	protected virtual void OnGameLobbyJoinRequested(object sender, SteamGameLobbyJoinRequestedEventArgs e)
	{
		Diagnostics.Log($"[Social] OnGameLobbyJoinRequested lobby={e.Message.m_steamIDLobby} user={e.Message.m_steamIDFriend}.");
	}

	/// <summary>
	/// Fixed private wrappers give += and -= the same delegate, while subclasses override the
	/// virtual handlers instead.
	/// </summary>
	private void MatchMakingService_SteamLobbyInvite(object sender, SteamLobbyInviteEventArgs e)
	{
		OnLobbyInvite(sender, e);
	}

	private void SteamService_SteamGameLobbyJoinRequested(object sender, SteamGameLobbyJoinRequestedEventArgs e)
	{
		OnGameLobbyJoinRequested(sender, e);
	}
}
