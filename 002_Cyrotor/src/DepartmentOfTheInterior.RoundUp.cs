/*
 * Checks and carries out the order that switches a city's round-up. The preprocessor accepts the
 * order only when GetCity finds its city. The processor looks the city up again, then forces
 * round-up on, forces it off, or flips it, and refreshes the city.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// The department of the interior's order processors written beside the first ones.
/// </summary>
public partial class DepartmentOfTheInterior
{
	private bool ToggleRoundUpPreprocessor(OrderToggleRoundUp order)
	{
		City city = this.GetCity(order.CityGuid);
		if (city == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the city is not one of the empire's (guid: {0}).", new object[]
			{
				order.CityGuid
			});
			return false;
		}
		return true;
	}

	private IEnumerator ToggleRoundUpProcessor(OrderToggleRoundUp order)
	{
		City city = this.GetCity(order.CityGuid);
		if (city == null)
		{
			Diagnostics.LogError("Skipping the round-up toggle because the city is not one of the empire's.");
			yield break;
		}
		// Any toggle value other than ForceOn or ForceOff flips the city's current state.
		switch (order.Toggle)
		{
		case OrderToggleRoundUp.ToggleType.ForceOn:
			this.StartRoundUp(city);
			break;
		case OrderToggleRoundUp.ToggleType.ForceOff:
			this.StopRoundUp(city);
			break;
		default:
			this.ToggleCityRoundUp(city);
			break;
		}
		// Runs after whichever branch was taken, but not when the city lookup failed.
		city.Refresh(false);
	}
}
