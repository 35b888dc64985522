/*
 * Shared base for panels shown when a round-up ends. On show it resolves the event's targeted
 * city, then fills the header and description. It then calls DisplayAntiSpyResult, a hook that
 * does nothing here and that subclasses override to add results.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;

public class NotificationPanelRoundUpEndBase : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	protected virtual void DisplayAntiSpyResult(EventRoundUpEndBase eventRoundUpEndBase)
	{
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationRoundUpEndBase guiNotificationRoundUpEndBase = this.guiNotification as GuiNotificationRoundUpEndBase;
			if (guiNotificationRoundUpEndBase != null)
			{
				EventRoundUpEndBase eventRoundUpEndBase = guiNotificationRoundUpEndBase.RaisedEvent as EventRoundUpEndBase;
				if (eventRoundUpEndBase != null)
				{
					IGameService gameService = Services.GetService<IGameService>();
					IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
					IGameEntity gameEntity;
					// If the targeted city's GUID is not in the repository, only the header is
					// filled. If the GUID resolves to something other than a City, the
					// notification is destroyed and the panel is hidden.
					if (gameEntityRepositoryService.TryGetValue(eventRoundUpEndBase.TargetedCity, out gameEntity))
					{
						City city = gameEntity as City;
						if (city == null)
						{
							this.guiEventService.DestroyNotification(this.guiNotification);
							this.Hide(false);
						}
						else
						{
							GuiElement guiElement;
							if (base.GuiService.GuiPanelHelper.TryGetGuiElement(eventRoundUpEndBase.EventName, out guiElement))
							{
								this.Description.Text = this.guiNotification.FormatDescription(guiElement.Description, base.GuiService);
							}
							this.DisplayAntiSpyResult(eventRoundUpEndBase);
						}
					}
				}
			}
		}
	}
}
