/*
 * Defines a notification for the first encounter with the Fomorians. LoadEvent checks the event,
 * the game and the encountering empire's science department, and decides whether to pop up
 * automatically. It then stores the faction and discovery position, which Title and
 * FormatDescription use to insert the faction's localized name. The technology name used in that
 * decision is read once from the runtime registry when the object is built.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;

using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationFomoriansEncountered : GuiNotification
{
    /// <summary>
    /// Holds the auto-popup preference read at construction, because LoadEvent may temporarily set
    /// autoshow to false.
    /// </summary>
    private bool autoShowSetting;
    /// <summary>
    /// Name of the technology checked on turn 0 to decide whether the popup is suppressed.
    /// </summary>
    private StaticString technologyDefinitionDrakkenVisionDuringFirstTurn;
    public GuiNotificationFomoriansEncountered()
    {
        this.technologyDefinitionDrakkenVisionDuringFirstTurn = (StaticString)Runtime.Registry.GetValue<string>((StaticString)"Gameplay/FactionTrait/Drakkens/TechnologyDefinitionDrakkenVisionDuringFirstTurn");
        this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationFomoriansEncountered;
        this.autoShowSetting = this.autoshow;
        base.GuiNotificationPanelType = typeof(NotificationPanelFomoriansEncountered);
    }

    public override string Title
    {
        get
        {
            GuiElement guiElement;
            if (!base.GuiService.GuiPanelHelper.TryGetGuiElement(this.GetGuiElementName(), out guiElement))
            {
                return string.Format("Missing GuiElement {0}", this.GetGuiElementName());
            }

            return string.Format(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.Faction.LocalizedName);
        }
    }

    public Faction Faction
    {
        get;
        private set;
    }

    public WorldPosition WorldPosition
    {
        get;
        private set;
    }

    public override string FormatDescription(string baseFormat, IGuiService guiService)
    {
        return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), this.Faction.LocalizedName);
    }

    public override bool LoadEvent(Event notification)
    {
        if (notification is EventFomoriansEncountered)
        {
            var e = notification as EventFomoriansEncountered;

            if (e != null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                if (gameService == null || !(gameService.Game is Game) || e.Faction == null || e.Empire == null)
                {
                    return false;
                }

                Game game = gameService.Game as Game;
                DepartmentOfScience departmentOfScience = e.Empire.GetAgency<DepartmentOfScience>();
                // The assert reports a missing science department in diagnostics, and the check
                // below still rejects the event when it is missing.
                Diagnostics.Assert(departmentOfScience != null);
                if (departmentOfScience == null)
                {
                    return false;
                }

                // Example: on turn 0, when the empire has researched that technology, the popup is
                // suppressed. On turn 1, or on turn 0 without the technology, the stored
                // preference applies again.
                if (game.Turn == 0 && departmentOfScience.GetTechnologyState(this.technologyDefinitionDrakkenVisionDuringFirstTurn) == DepartmentOfScience.ConstructibleElement.State.Researched)
                {
                    this.autoshow = false;
                }
                else
                {
                    this.autoshow = this.autoShowSetting;
                }
                
                this.Faction = e.Faction;
                // The position stored is the event's DiscoveryPosition.
                this.WorldPosition = e.DiscoveryPosition;
            }

            return base.LoadEvent(notification);
        }

        return false;
    }
}
