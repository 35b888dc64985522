/*
 * Fills one row of the spawned-units list. It writes the unit's truncated design name and small
 * icon. It adds a line naming the army, city or village the unit was assigned to, and gives the
 * name and icon a shared unit tooltip. The select button calls the client's
 * OnVillageUnitSpawnedClickCB with the unit's GUID as text.
 */
using UnityEngine;

public class VillageUnitSpawnedLine : MonoBehaviour
{
	public AgeControlButton		SelectButton;

	public AgePrimitiveImage	UnitIcon;
	public AgePrimitiveLabel	UnitName;

	public AgePrimitiveLabel	AssignmentValue;

	public void RefreshContent(Unit unit, GameObject client)
	{
		// Get gui service
		Cyrotor.Unity.Gui.IGuiService guiService				= Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper		= guiService.GuiPanelHelper;

		// Unit name
		AgeUtils.TruncateString(unit.UnitDesign.LocalizedName, this.UnitName, out this.temp, '.');
		this.UnitName.Text						= this.temp;

		// Unit icon
		IGuiEntity guiEntity	= unit as IGuiEntity;
		UnityEngine.Texture2D tex;
		if (guiPanelHelper.TryGetTextureFromIcon(guiEntity.Gui, GuiPanel.IconSize.Small, out tex))
		{
			this.UnitIcon.Image					= tex;
		}

		// Unit assignment
		if (unit.Garrison is Army)
		{
			AgeUtils.TruncateStringWithSubst("%NotificationVillageUnitSpawnedAssignmentArmyFormat", "$Army", (unit.Garrison as Army).LocalizedName, this.AssignmentValue, ref this.temp, '.');
			this.AssignmentValue.Text			= this.temp;
		}
		else if (unit.Garrison is City)
		{
			AgeUtils.TruncateStringWithSubst("%NotificationVillageUnitSpawnedAssignmentCityFormat", "$City", (unit.Garrison as City).LocalizedName, this.AssignmentValue, ref this.temp, '.');
			this.AssignmentValue.Text			= this.temp;
		}
		else if (unit.Garrison is Village)
		{
			AgeUtils.TruncateStringWithSubst("%NotificationVillageUnitSpawnedAssignmentVillageFormat", "$Village", (unit.Garrison as Village).LocalizedName, this.AssignmentValue, ref this.temp, '.');
			this.AssignmentValue.Text			= this.temp;
		}
		else
		{
			this.AssignmentValue.Text			= string.Empty;
		}

		// Tooltips
		AgeTooltip tooltip							= this.UnitName.AgeTransform.AgeTooltip;
		tooltip.Class								= "Unit";
		tooltip.ClientData							= unit;
		tooltip.Content								= (string)unit.UnitDesign.UnitBodyDefinitionReference;
		// The icon copies the name tooltip, so both show the same unit details.
		this.UnitIcon.AgeTransform.AgeTooltip.Copy(tooltip);


		// Select button
		this.SelectButton.OnActivateMethod			= "OnVillageUnitSpawnedClickCB";
		this.SelectButton.OnActivateObject			= client;
		this.SelectButton.OnActivateData			= unit.GUID.ToString();
	}

	public void Clear()
	{
		// Only the data object is cleared; the method name, target and text data set by
		// RefreshContent stay in place.
		this.SelectButton.OnActivateDataObject		= null;
	}

	string temp = string.Empty;
}
