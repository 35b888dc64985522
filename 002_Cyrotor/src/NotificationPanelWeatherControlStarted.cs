#pragma warning disable 618

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System.Collections;
using UnityEngine;

public class NotificationPanelWeatherControlStarted : NotificationPanelBase
{
  public AgePrimitiveLabel Description;

  protected override void DefineAutoPopupStatus()
  {
    base.DefineAutoPopupStatus();
    this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationWeatherControlStarted;
  }

  protected override void OnSwitchAutoPopupCB(GameObject obj)
  {
    this.guiNotificationSettingsService.AutoPopupNotificationWeatherControlStarted = this.autoPopupToggle.State;
    base.DefineAutoPopupStatus();
  }

  protected override IEnumerator OnShow(params object[] parameters)
  {
    yield return base.OnShow(parameters);

    if (this.guiNotification != null && this.notificationItem != null)
    {
      this.SetHeader();

      GuiNotificationWeatherControlStarted weatherControlStartedNotif = this.guiNotification as GuiNotificationWeatherControlStarted;
      // Notifications of any other type leave the description untouched.
      if (weatherControlStartedNotif != null)
      {
        // Event.
        GuiElement eventGuiElement;
        if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.guiNotification.RaisedEvent.EventName, out eventGuiElement))
        {
          // Get the weather service.
          IGameService gameServices = Services.GetService<IGameService>();
          Diagnostics.Assert(gameServices != null && gameServices.Game != null);
          IWeatherService weatherService = gameServices.Game.Services.GetService<IWeatherService>();
          // Without a weather service, the plainly formatted description is used instead of the
          // substitutions.
          if (weatherService != null)
          {
            GuiElement effectGuiElement;
            // The effect key is "Weather" followed by the preset name, so a preset Storm gives
            // WeatherStorm; if that element is missing, the description is left as it was.
            if (base.GuiService.GuiPanelHelper.TryGetGuiElement((StaticString)("Weather" + weatherService.PresetName), out effectGuiElement))
            {
              EventWeatherControlStarted eventWeatherControlStarted = weatherControlStartedNotif.RaisedEvent as EventWeatherControlStarted;
              this.Description.Text = AgeLocalizer.Instance.LocalizeString(eventGuiElement.Description).Replace("$WeatherEffect", AgeLocalizer.Instance.LocalizeString(effectGuiElement.Title));
              // The duration depends on the empire carried by the raised event, cast to Empire.
              this.Description.Text = this.Description.Text.Replace("$EffectDuration", weatherService.GetWeatherControlTurnDurationFor(eventWeatherControlStarted.Empire as Empire).ToString());
            }
          }
          else
            this.Description.Text = this.guiNotification.FormatDescription(eventGuiElement.Description, base.GuiService);
        }
      }
    }
  }
}
