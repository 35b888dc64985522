/*
 * Shows one wind direction choice. The tile that matches the current direction is disabled with
 * its arrow hidden, and every other tile stays selectable.
 */
using UnityEngine;

public class WeatherTile : MonoBehaviour
{
	public AgeTransform	AgeTransform;
	public AgeTransform	WindOrientation;
	public int			Direction;

	private IWeatherService weatherService;

	public void Refresh(IWeatherService weatherService, int index, int currentDirection)
	{
		this.weatherService = weatherService;
		this.Direction		= index;

		// A negative direction means "look it up": the controlled wind is used if it is valid,
		// otherwise the natural wind.
		if (currentDirection < 0)
		{
			Wind controlledWind	= this.weatherService.ControlledWind;
			if (controlledWind.IsValid())
			{
				currentDirection	= this.weatherService.ControlledWind.Direction;
			}
			else
			{
				currentDirection	= this.weatherService.Wind.Direction;
			}
		}

		// Updates the visibility
		if (currentDirection == index)
		{
			this.AgeTransform.Enable		= false;
			this.WindOrientation.Visible	= false;
			this.AgeTransform.AgeTooltip.Content	= "%WeatherModalPanelCurrentOrientationDescription";
		}
		else
		{
			this.AgeTransform.Enable		= true;
			this.WindOrientation.Visible	= true;
			this.AgeTransform.AgeTooltip.Content	= "%WeatherModalPanelTileToChooseDescription";
		}
	}
}
