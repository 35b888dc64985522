using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

/// <summary>
/// The main menu's state: it releases what is left of a session, shows the main menu screen and waits
/// for the player. An invitation to a Steam lobby takes the runtime to the lobby state.
/// </summary>
public class RuntimeState_OutGame : RuntimeState
{
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		ISessionService sessionService = Services.GetService<ISessionService>();
		if (sessionService != null && sessionService.Session != null)
		{
			sessionService.ReleaseSession();
		}

		global::IGuiService guiService = Services.GetService<global::IGuiService>();
		MenuMainScreen mainMenu = (guiService != null) ? guiService.GetGuiPanel<MenuMainScreen>() : null;
		if (mainMenu != null)
		{
			mainMenu.Show(new object[0]);
		}
		else
		{
			Diagnostics.LogWarning("[Runtime] The GUI has no main menu screen; the out-game state waits without it.");
		}
	}

	public override void End(bool abort)
	{
		global::IGuiService guiService = Services.GetService<global::IGuiService>();
		if (guiService != null)
		{
			guiService.Hide(typeof(MenuMainScreen));
		}

		base.End(abort);
	}

	protected override void OnGameLobbyJoinRequested(object sender, SteamGameLobbyJoinRequestedEventArgs e)
	{
		base.OnGameLobbyJoinRequested(sender, e);
		Cyrotor.Unity.Runtime.IRuntimeService runtimeService = Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
		if (runtimeService != null && runtimeService.Runtime != null)
		{
			runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), e.Message.m_steamIDLobby);
		}
	}
}
