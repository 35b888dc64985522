/*
 * Fills one notification row for a starving city: the label gets a localized format string filled
 * with the city's name, and the select button passes the city to the client.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class CityStarvationLine : MonoBehaviour
{
    public AgeControlButton SelectButton;
    public AgePrimitiveLabel StarvationLabel;

    public CityStarvationLine()
    {
    }

    public void RefreshContent(City city, GameObject client)
    {
        StarvationLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationCityStarvationLineFormat"), city.LocalizedName);
        SelectButton.OnActivateObject = client;
        SelectButton.OnActivateDataObject = city;
    }
}
