/*
 * Fills a row for an idle city with its region's localized name and a select button carrying the
 * client and the city.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;
public class CityIdleLine : MonoBehaviour
{
	public AgeControlButton SelectButton;
	public AgePrimitiveLabel CityTitle;
	public void RefreshContent(City city, GameObject client)
	{
		this.SelectButton.OnActivateObject = client;
		this.SelectButton.OnActivateDataObject = city;
		this.CityTitle.Text = city.Region.LocalizedName;
	}
}
