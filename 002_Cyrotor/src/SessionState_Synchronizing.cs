/*
 * Waits for time synchronization, then returns the session to a lobby state. Begin fetches the
 * time synchronization service and posts a localized "synchronizing" chat line; End posts the
 * "synchronized" line. Run polls the service. Once it is partially synchronized, Run reads _Ready
 * and goes to counting if the lobby is ready, or to opened if not.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;

public class SessionState_Synchronizing : SessionState
{
	private Cyrotor.Unity.Networking.ITimeSynchronizationService timeSyncService;

	public SessionState_Synchronizing(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.timeSyncService = Services.GetService<ITimeSynchronizationService>();
		Diagnostics.Assert(this.timeSyncService != null);
		this.Session.SendLocalChatMessage("s:/" + AgeLocalizer.Instance.LocalizeString("%LobbyChatSynchronizing"));
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.Session.SendLocalChatMessage("s:/" + AgeLocalizer.Instance.LocalizeString("%LobbyChatSynchronized"));
	}

	public override void Run()
	{
		if (this.timeSyncService.PartiallySynchronized)
		{
			object readyLobbyData = this.Session.GetLobbyData("_Ready");
			// _Ready is read as a typed object first and parsed from its string form otherwise, as
			// in the ready state.
			var gameReadyState = (readyLobbyData as Session.LobbyReadyState) ?? Session.LobbyReadyState.Parse(readyLobbyData as string);
			if (gameReadyState.IsReady)
			{
				this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting), new object[0]);
				return;
			}
			this.Session.PostStateChange(typeof(SessionState_Opened), new object[0]);
		}
	}
}
