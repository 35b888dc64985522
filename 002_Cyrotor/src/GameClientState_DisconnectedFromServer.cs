/*
 * Client state that handles a disconnection. Begin reads the optional state, reason and error code
 * and logs them. It then chooses where the GUI goes next and whether the user must first confirm a
 * message. Run waits for that confirmation, then performs the redirection once: to the out-of-game
 * runtime state, back to the lobby, or nowhere. The message panel's callback sets the flag that
 * Run waits on.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class GameClientState_DisconnectedFromServer : GameClientState
{
	/// <summary>
	/// Set when the redirection may run; Run clears it so the redirection happens only once per
	/// visit.
	/// </summary>
	private bool acknowledged;
	private GuiRedirection guiRedirection;

	public GameClientState_DisconnectedFromServer(GameClient gameClient)
		: base(gameClient)
	{
	}

	// Methods

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.acknowledged = false;

		string parameterString = string.Empty;
		int errorCode = 0;
		GameDisconnectionReason disconnectionReason = GameDisconnectionReason.Default;
		// Parameters are read only when there are exactly three: state, reason and a boxed int
		// error code. Any other count keeps the Default reason and an error code of 0.
		if (parameters.Length == 3)
		{
			GameClientConnectionState gameClientConnectionState = (GameClientConnectionState)parameters[0];
			parameterString = "state=" + gameClientConnectionState;

			disconnectionReason = (GameDisconnectionReason)parameters[1];
			parameterString = parameterString + ",reason=" + disconnectionReason;

			// Unboxing requires the value to be exactly an int; any other boxed type throws.
			errorCode = (int)parameters[2];
			parameterString = parameterString + ",errcode=" + errorCode;
		}

		Diagnostics.Log("GameClientState_DisconnectedFromServer {0}", parameterString);

		// The text key is built from the reason's name, and $reason and $error become two-digit
		// hex, so reason 5 and error 20 show as 0x05 and 0x14.
		string localizedDisconnectionReason = AgeLocalizer.Instance.LocalizeString(string.Format("%DisconnectedFromServer{0}", disconnectionReason)).Replace("$reason", string.Format("0x{0:x2}", (int)disconnectionReason)).Replace("$error", string.Format("0x{0:x2}", errorCode));

		switch (disconnectionReason)
		{
			case GameDisconnectionReason.Default:
			case GameDisconnectionReason.ClientLeft:
				this.guiRedirection = GuiRedirection.MainMenu;
				this.acknowledged = true;
				break;

			case GameDisconnectionReason.Desync:
				this.guiRedirection = GuiRedirection.Lobby;
				this.acknowledged = true;
				break;

			case GameDisconnectionReason.HostLeft:
			case GameDisconnectionReason._Debug:
			{
				this.guiRedirection = GuiRedirection.Lobby;
				// Without a message panel there is nothing to confirm, so the redirection proceeds
				// at once.
				if (MessagePanel.Instance != null)
				{
					this.acknowledged = false;
					MessagePanel.Instance.Show(localizedDisconnectionReason, "Error", MessagePanelButtons.Ok, this.DisconnectionNotified, MessagePanelType.IMPORTANT);
				}
				else
				{
					this.acknowledged = true;
				}
				break;
			}

			case GameDisconnectionReason.SteamFailure:
			case GameDisconnectionReason.P2PFailure:
			case GameDisconnectionReason.SteamServerFailure:
			case GameDisconnectionReason.AuthFailure:
			case GameDisconnectionReason.TimedOut:
			{
				this.guiRedirection = GuiRedirection.MainMenu;
				if (MessagePanel.Instance != null)
				{
					this.acknowledged = false;
					MessagePanel.Instance.Show(localizedDisconnectionReason, "Error", MessagePanelButtons.Ok, this.DisconnectionNotified, MessagePanelType.IMPORTANT);
				}
				else
				{
					this.acknowledged = true;
				}
				break;
			}

			case GameDisconnectionReason.GameHasEnded:
				this.guiRedirection = GuiRedirection.Stay;
				this.acknowledged = true;
				break;

			default:
				// Unknown reasons throw.
				throw new ArgumentOutOfRangeException();
		}
	}

	public override void Run()
	{
		base.Run();

		if (this.acknowledged == false)
		{
			return;
		}

		// Clearing the flag makes the redirection run only once.
		this.acknowledged = false;
		
		switch (this.guiRedirection)
		{
			case GuiRedirection.MainMenu:
			{
				IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
				Diagnostics.Assert(runtimeService != null);
				// Redirecting to the main menu leaves the game through the runtime's own state
				// machine.
				runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
				break;
			}
			case GuiRedirection.Lobby:
				this.GameClient.Session.ReturnToLobby = true;
				break;

			case GuiRedirection.Stay:
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	// Callbacks

	private void DisconnectionNotified(object sender, MessagePanelResultEventArgs e)
	{
		this.acknowledged = true;
	}

	// Nested Types

	private enum GuiRedirection
	{
		Stay,
		MainMenu,
		Lobby,
	}
}
