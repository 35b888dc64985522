/*
 * Notifies the player when its diplomatic relation with another empire changes. LoadEvent lets
 * through only the change from Truce to ColdWar involving the player's own empire. Title and
 * FormatDescription both read the other empire back from the raised event and fill the localized
 * text with its name and faction.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiNotificationDiplomaticRelationStateChange : GuiNotification
{
   #region Constructor

   /// <summary>
   /// Initializes a new instance of the <see cref="GuiNotificationDiplomaticRelationStateChange"/> class.
   /// </summary>
   public GuiNotificationDiplomaticRelationStateChange()
   {
      GuiNotificationPanelType = typeof(NotificationPanelDiplomaticRelationStateChange);
      autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationDiplomaticRelationStateChange;
   }
   #endregion

   #region GuiNotification overrides

   /// <summary>
   /// Uses the colorized name with faction as {0}; without a usable event, the unformatted base
   /// title is returned.
   /// </summary>
   public override string Title
   {
      get
      {
         EventDiplomaticRelationStateChange eventDiplomatic = this.RaisedEvent as EventDiplomaticRelationStateChange;

         if (eventDiplomatic != null && eventDiplomatic.EmpireWithWhichTheStatusChange != null)
         {
            GuiEmpire empire = new GuiEmpire(eventDiplomatic.EmpireWithWhichTheStatusChange);
            return string.Format(AgeLocalizer.Instance.LocalizeString(base.Title), empire.GetColorizedLocalizedNameAndFaction(PlayerEmpire, false));
         }

         return base.Title;
      }
   }

   public override string FormatDescription(string baseFormat, IGuiService guiService)
   {
      EventDiplomaticRelationStateChange eventDiplomatic = this.RaisedEvent as EventDiplomaticRelationStateChange;

      if (eventDiplomatic != null && eventDiplomatic.EmpireWithWhichTheStatusChange != null)
      {
         // Here the plain localized empire name is {0} and the faction name is {1}.
         return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), eventDiplomatic.EmpireWithWhichTheStatusChange.LocalizedName, eventDiplomatic.EmpireWithWhichTheStatusChange.Faction.LocalizedName);
      }

      // This fallback text is not localized.
      return "Invalid empire for diplomatic change";
   }

   public override bool LoadEvent(Event notification)
   {
      // Display notification only for the change from truce to cold war
      if (notification is EventDiplomaticRelationStateChange)
      {
         EventDiplomaticRelationStateChange eventDiplomatic = notification as EventDiplomaticRelationStateChange;

         if (eventDiplomatic != null)
         {
            if (eventDiplomatic.EmpireWithWhichTheStatusChange == null)
            {
               return false;
            }
            
				// Show only for player notifications
				if (eventDiplomatic.Empire != PlayerEmpire || eventDiplomatic.EmpireWithWhichTheStatusChange == PlayerEmpire)
				{
					return false;
				}

            //skip every status change except from truce to coldwar
            bool shouldNotDisplayTheEvent = ((eventDiplomatic.PreviousDiplomaticRelationStateName == DiplomaticRelationState.Names.Truce) && (eventDiplomatic.DiplomaticRelationStateName == DiplomaticRelationState.Names.ColdWar));

            // Passes only when shouldNotDisplayTheEvent is true, meaning the previous state was
            // Truce and the new one ColdWar; every other transition returns false.
            if (!shouldNotDisplayTheEvent)
            {
               return false;
            }
         }

         return base.LoadEvent(notification);
      }

      // Events of any other type are rejected.
      return false;
   }
   #endregion
}
