/*
 * Client state for a defeated player. Both order flags stay on, and the first Run dismisses all
 * notifications before moving to the turn-finished state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GameClientState_Defeated : GameClientState
{
	// Methods

	public GameClientState_Defeated(GameClient gameClient)
		: base(gameClient)
	{
		// Both flags are on, so a defeated client may still send and process orders.
		this.CanSendOrder = true;
		this.CanProcessOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
	    base.Begin(parameters);
	}

	public override void Run()
	{
		base.Run();

        IGuiNotificationSettingsService guiNotificationSettingsService = Services.GetService<IGuiNotificationSettingsService>();
        Diagnostics.Assert(guiNotificationSettingsService != null);
        // Notifications are cleared only when the service is a GuiNotificationManager.
        GuiNotificationManager notificationManager = guiNotificationSettingsService as GuiNotificationManager;
        if (notificationManager != null)
        {
            // Clear the notification since we've been defeated
            notificationManager.DismissAll();
        }

		this.GameClient.PostStateChange(typeof(GameClientState_Turn_Finished));
	}

	public override void End(bool abort)
	{
		base.End(abort);
	}
}
