/*
 * Fills one notification row with a spy's portrait and a localized line naming the spy, the city
 * in its owner's color and the new infiltration level, and routes the row's button to a client.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class InfiltrationProgressLine : MonoBehaviour
{
	public AgeControlButton SelectButton;

	public AgePrimitiveImage SpyPortrait;

	public AgePrimitiveLabel ProgressDescription;

	private string temp;

	public void RefreshContent(Unit spy, City city, int newlevel, GameObject client)
	{
		if (spy != null)
		{
			GuiHero guiHero = new GuiHero(spy, null);
			this.SpyPortrait.Image = guiHero.GetPortraitTexture(GuiPanel.IconSize.Large);
			AgeUtils.ColorToHexaKey(city.Empire.Color, out this.temp);
			// The city name is wrapped between the owner's color key from ColorToHexaKey and
			// #REVERT#, so only the name takes that color.
			this.ProgressDescription.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationLevelProgressFormat"), guiHero.Title, this.temp + city.LocalizedName + "#REVERT#", newlevel);
			this.SelectButton.OnActivateMethod = "OnSelectCB";
			this.SelectButton.OnActivateObject = client;
			// A click calls OnSelectCB on the client with the spy as data. With a null spy nothing
			// on the row is changed.
			this.SelectButton.OnActivateDataObject = spy;
		}
	}
}
