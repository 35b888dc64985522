/*
 * Fills a notification row for a halted construction with the city's region name, the stopped item
 * and a text for the stop cause.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConstructionStoppedLine : ConstructionStatusLine
{
    public AgeControlButton SelectButton;

    public AgePrimitiveLabel CityTitle;

    public AgePrimitiveImage StoppedIcon;

    public AgePrimitiveLabel StoppedTitle;

    public AgePrimitiveLabel StoppedCause;

    public ConstructionStoppedLine()
    {
    }

    public void RefreshContent(City city, ConstructibleElement constructible, EventConstructionStopped.StopCause cause, GameObject client)
    {
        this.SelectButton.OnActivateObject = client;
        this.SelectButton.OnActivateDataObject = city;
        this.CityTitle.Text = city.Region.LocalizedName;
        base.RefreshConstructible(constructible, city, this.StoppedTitle, this.StoppedIcon);
        // The cause text is a key built from the enum name, so a cause named Foo gives
        // "%ConstructionStoppedCauseFooDescription".
        string[] stopCauseDescription = new string[] { "%ConstructionStoppedCause", cause.ToString(), "Description" };
        this.StoppedCause.Text = string.Concat(stopCauseDescription);
    }
}
