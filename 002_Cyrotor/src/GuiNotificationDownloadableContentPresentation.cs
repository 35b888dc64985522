/*
 * Announces downloadable content at low priority and accepts only
 * EventDownloadableContentPresentation events. Its description is built from two GUI elements
 * instead of the format it is given.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationDownloadableContentPresentation : GuiNotification
{
   #region Constructor

   /// <summary>
   /// Initializes a new instance of the <see cref="GuiNotificationDownloadableContentPresentation"/> class.
   /// </summary>
   public GuiNotificationDownloadableContentPresentation()
      : base()
   {
      this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationDownloadableContentPresentation;
      this.GuiNotificationPanelType = typeof(NotificationPanelDownloadableContentPresentation);
      Priority = GuiNotificationPriority.Low;
   }

   #endregion
   #region GuiNotification overrides
   /// <summary>
   /// Rejects other event types before the base class decides on the rest.
   /// </summary>
   public override bool LoadEvent(Event notification)
   {
      EventDownloadableContentPresentation DLC_Presentation = notification as EventDownloadableContentPresentation;

      if (DLC_Presentation != null)
      {
         if (base.LoadEvent(notification))
         {            
            return true;
         }
      }

      return false;
   }

   public override string FormatDescription(string baseFormat, IGuiService guiService)
   {
      GuiElement eventGui;
      EventDownloadableContentPresentation DLC_Presentation = this.RaisedEvent as EventDownloadableContentPresentation;
      GuiElement DLC_Presentation_Title;

      // The element named after the event supplies the description format, and the element named
      // after the content supplies the title placed in {0}. baseFormat is used only if either
      // lookup fails, through the base implementation.
      if (DLC_Presentation != null && guiService.GuiPanelHelper.TryGetGuiElement(DLC_Presentation.EventName, out eventGui) && guiService.GuiPanelHelper.TryGetGuiElement(DLC_Presentation.DownloadableContent.Name, out DLC_Presentation_Title))
      {
         return string.Format(AgeLocalizer.Instance.LocalizeString(eventGui.Description), AgeLocalizer.Instance.LocalizeString(DLC_Presentation_Title.Title));
      }

      return base.FormatDescription(baseFormat, guiService);
   }
   #endregion
}
