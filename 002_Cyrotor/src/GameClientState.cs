/*
 * Base for the client's states, holding the GameClient they drive and the order flags that
 * subclasses set. Its Begin tells the server which state was entered and informs the end-turn
 * service of the change.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Runtime;

public class GameClientState : GameState
{
	public GameClientState(GameClient gameClient)
	{
		Diagnostics.Assert(gameClient != null);
		this.GameClient = gameClient;
	}

	~GameClientState()
	{
		this.GameClient = null;
	}

	// Fields - Properties

	public bool CanSendOrder { get; protected set; }

	public bool CanProcessOrder { get; protected set; }

	protected GameClient GameClient { get; private set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		// GetType returns the concrete subclass, so the message carries that type rather than
		// GameClientState.
		Message messageToSend = new GameClientStateMessage(this.GetType());
		this.GameClient.SendMessageToServer(ref messageToSend);

		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		IEndTurnControl endTurnControl = endTurnService as IEndTurnControl;
		// Only end-turn services that also implement IEndTurnControl are notified.
		if (endTurnControl != null)
		{
			endTurnControl.NotifyOnGameClientStateChange(this);
		}
	}
}
