/*
 * Fills one row of a unit level-up list with the truncated unit name, the small icon, the level
 * number and a line saying where the unit is assigned, then wires the row's select button to a
 * callback on the client object. A militia garrison and a city garrison both resolve to a city, so
 * they share one city-format text. When a city is found, the button carries the city's GUID;
 * otherwise it carries the unit's GUID. The temp field is the shared out/ref buffer for every
 * truncation call.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Graphics.Profiler;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Native.Input;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml.Origin;
using Profiling;
using UnityEngine;

public class UnitLevelUpLine : MonoBehaviour
{
    public AgeControlButton SelectButton;

	public AgePrimitiveImage UnitIcon;

	public AgePrimitiveLabel UnitName;

	public AgePrimitiveLabel LevelValue;

	public AgePrimitiveLabel AssignmentValue;

    private string temp = string.Empty;

    public void RefreshContent(Unit unit, GameObject client)
    {
        IGuiPanelHelper helper = Services.GetService<global::IGuiService>().GuiPanelHelper;
        AgeUtils.TruncateString(unit.UnitDesign.LocalizedName, this.UnitName, out this.temp, '.');
        this.UnitName.Text = temp;
        Texture2D image;
        if (helper.TryGetTextureFromIcon(((IGuiEntity)unit).Gui, global::GuiPanel.IconSize.Small, out image))
        {
            this.UnitIcon.Image = image;
        }
        // Level is displayed plus one, so a stored 2 shows as 3.
        this.LevelValue.Text = (unit.Level + 1).ToString();
        City city = null;
        if (unit.Garrison is Army)
        {
            AgeUtils.TruncateStringWithSubst("%NotificationUnitLevelUpAssignmentArmyFormat", "$Army", (unit.Garrison as Army).LocalizedName, this.AssignmentValue, ref this.temp, '.');
            this.AssignmentValue.Text = this.temp;
        }
        else if (unit.Garrison is Militia)
        {
            Militia militia = unit.Garrison as Militia;
            DepartmentOfTheInterior agency = militia.Empire.GetAgency<DepartmentOfTheInterior>();
            if (agency != null)
            {
                // A militia is not itself a city, so the owning city is found by matching militia
                // GUIDs across the empire's cities. If none matches, city stays null and the
                // assignment text is left as it was.
                city = agency.Cities.FirstOrDefault((City candidate) => candidate.Militia != null && candidate.Militia.GUID == militia.GUID);
            }
        }
        else if (unit.Garrison is City)
        {
            city = (unit.Garrison as City);
        }
        else if (unit.Garrison is Fortress)
        {
            AgeUtils.TruncateStringWithSubst("%NotificationUnitLevelUpAssignmentFortressFormat", "$Fortress", (unit.Garrison as Fortress).LocalizedName, this.AssignmentValue, ref this.temp, '.');
            this.AssignmentValue.Text = temp;
        }
        else
        {
            this.AssignmentValue.Text = string.Empty;
        }
        if (city != null)
        {
            AgeUtils.TruncateStringWithSubst("%NotificationUnitLevelUpAssignmentCityFormat", "$City", city.LocalizedName, this.AssignmentValue, ref this.temp, '.');
            this.AssignmentValue.Text = this.temp;
        }

        // The name label's tooltip is set up once and then copied onto the icon's tooltip, so both
        // show the same unit data.
        AgeTooltip ageTooltip = this.UnitName.AgeTransform.AgeTooltip;
        ageTooltip.Class = "Unit";
        ageTooltip.ClientData = unit;
        ageTooltip.Content = (string)unit.UnitDesign.UnitBodyDefinitionReference;
        this.UnitIcon.AgeTransform.AgeTooltip.Copy(ageTooltip);


        this.SelectButton.OnActivateMethod = "OnUnitLevelUpClickCB";
        this.SelectButton.OnActivateObject = client;
        // The activation data is a GUID string, so the value the callback receives may identify
        // either a city or a unit.
        if (city != null)
        {
            this.SelectButton.OnActivateData = city.GUID.ToString();
        }
        else
        {
            this.SelectButton.OnActivateData = unit.GUID.ToString();
        }
    }

    public void Clear()
    {
        this.SelectButton.OnActivateDataObject = null;
    }
}
