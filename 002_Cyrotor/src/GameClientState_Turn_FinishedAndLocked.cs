/*
 * Client state that processes orders but does not enable sending them. While it is active it holds
 * a mouse cursor key, added in Begin and removed in End before the base cleanup.
 */
using Cyrotor.Unity.Framework;

public class GameClientState_Turn_FinishedAndLocked : GameClientState
{
	public GameClientState_Turn_FinishedAndLocked(GameClient gameClient)
		: base(gameClient)
	{
		base.CanProcessOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		IMouseCursorService service = Services.GetService<IMouseCursorService>();
		if (service != null)
		{
			service.AddKey("Turn_FinishedAndLocked");
		}
	}

	public override void End(bool abort)
	{
		IMouseCursorService service = Services.GetService<IMouseCursorService>();
		if (service != null)
		{
			service.RemoveKey("Turn_FinishedAndLocked");
		}
		base.End(abort);
	}
}
