/*
 * Notification for a detected camouflaged army. LoadEvent requires the event, both empires and the
 * region, then stores the detected empire as a GuiEmpire and the region for FormatDescription. No
 * panel type or priority is set here, so those keep the base values.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationCamouflagedArmyDetected : GuiNotification
{
	public GuiNotificationCamouflagedArmyDetected()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationCamouflagedArmyDetected;
	}

	public GuiEmpire OtherGuiEmpire { get; protected set; }

	public Region Region { get; protected set; }

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		// {0} receives the detected empire's colorized name and faction. {1} receives Region
		// through string.Format's ToString conversion.
		return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), new object[2] { this.OtherGuiEmpire.GetColorizedLocalizedNameAndFaction(base.PlayerEmpire, false), this.Region });
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		EventCamouflagedArmyDetected eventCamouflagedArmyDetected = notification as EventCamouflagedArmyDetected;
		// All four values must be non-null; if any is missing, the event is rejected before the
		// stored fields change.
		if (eventCamouflagedArmyDetected == null || eventCamouflagedArmyDetected.DetectedEmpire == null || eventCamouflagedArmyDetected.Empire == null || eventCamouflagedArmyDetected.Region == null)
		{
			return false;
		}
		this.OtherGuiEmpire = new GuiEmpire(eventCamouflagedArmyDetected.DetectedEmpire);
		this.Region = eventCamouflagedArmyDetected.Region;
		return base.LoadEvent(notification);
	}
}
