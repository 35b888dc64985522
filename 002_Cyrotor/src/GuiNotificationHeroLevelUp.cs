/*
 * Defines the notification for a hero level-up. Loading is inherited from GuiNotificationHeroBase.
 * The description adds the hero's displayed level as a second format argument after the unit
 * design name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationHeroLevelUp : GuiNotificationHeroBase
{
    public GuiNotificationHeroLevelUp()
    {
        base.GuiNotificationPanelType = typeof(NotificationPanelHeroUpdate);

        this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationHeroLevelUp;
    }

    public override string FormatDescription(string baseFormat, IGuiService guiService)
    {
        EventHeroLevelUp eventlevelup = this.RaisedEvent as EventHeroLevelUp;
        // The text is built only for a level-up event that has a hero GUID recorded by the base
        // LoadEvent.
        if (eventlevelup != null && this.HeroGuid != 0)
        {
            IGameEntity entity;
            if (!this.gameEntityRepositoryService.TryGetValue(this.HeroGuid, out entity))
            {
                Diagnostics.LogError("GuiNotificationHeroBase.LoadHero failed because the target game entity is not valid.");
                return string.Empty;
            }

            if (!(entity is Unit))
            {
                Diagnostics.LogError("GuiNotificationHeroBase.LoadHero failed because the target game entity is not a unit.");
                return string.Empty;
            }

            Unit unit = entity as Unit;
            // The displayed-level property is a float rounded to the nearest int for display.
            // Example: 3.6 becomes 4, so the template receives the hero name as {0} and 4 as {1}.
            int level = Mathf.RoundToInt(unit.GetPropertyValue(SimulationProperties.LevelDisplayed));
            return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), unit.UnitDesign.LocalizedName, level);
        }
        else
        {
            return "Invalid hero";
        }
    }
}
