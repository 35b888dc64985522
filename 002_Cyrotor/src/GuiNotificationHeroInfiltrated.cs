/*
 * Defines the notification for a hero infiltrating a city. Loading is inherited from
 * GuiNotificationHeroBase, while the description is built with two arguments: the hero's unit
 * design name and the name of the city it occupies. The city is found through the active player's
 * intelligence department, asked which garrison holds the spy.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationHeroInfiltrated : GuiNotificationHeroBase
{
    public GuiNotificationHeroInfiltrated()
    {
        base.GuiNotificationPanelType = typeof(NotificationPanelHeroUpdate);

        this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationHeroInfiltrated;
    }

    public override string FormatDescription(string baseFormat, IGuiService guiService)
    {
        EventHeroInfiltrated eventInfiltrated = this.RaisedEvent as EventHeroInfiltrated;
        // Needs both an infiltration event and a hero GUID recorded by the base LoadEvent.
        // Otherwise the text is "Invalid hero".
        if (eventInfiltrated != null && this.HeroGuid != 0)
        {
            IGameEntity entity;
            if (!this.gameEntityRepositoryService.TryGetValue(this.HeroGuid, out entity))
            {
                Diagnostics.LogError("GuiNotificationHeroInfiltrated.LoadHero failed because the target game entity is not valid.");
                return string.Empty;
            }

            if (!(entity is Unit))
            {
                Diagnostics.LogError("GuiNotificatioHeroInfiltrated.LoadHero failed because the target game entity is not a unit.");
                return string.Empty;
            }

            Unit unit = entity as Unit;

            IGameService gameService = Services.GetService<IGameService>();
            IPlayerControllerRepositoryService playerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            // The spy is looked up in the active player's intelligence department, not in the
            // department of the empire that raised the event.
            DepartmentOfIntelligence intelligenceAgency = playerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfIntelligence>();
            
            City existingCity = null;
            InfiltrationProcessus.InfiltrationState state = InfiltrationProcessus.InfiltrationState.None;
            IGarrison garnison;
            // A description is produced only when the garrison holding the spy is a City. In that
            // case the template receives the hero name as {0} and the city name as {1}.
            if (intelligenceAgency.TryGetGarrisonForSpy(unit, out garnison, out state))
            {
                existingCity = garnison as City;
                if (existingCity != null)
                {
                    return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), unit.UnitDesign.LocalizedName, existingCity.LocalizedName);
                }
            }
            
            // Reached when no garrison is found or the garrison is not a city. The failure is
            // logged and the description is empty.
            Diagnostics.LogError("GuiNotificatioHeroInfiltrated.LoadHero failed because the target city is not valid.");
            return string.Empty;
        }
        else
        {
            return "Invalid hero";
        }
    }
}
