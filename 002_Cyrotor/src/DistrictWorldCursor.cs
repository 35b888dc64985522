using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// The world cursor while a city is selected, through one of its districts or as a whole, or its
/// camp: the world screen shows the city's panel (or the camp's). A district given without its
/// city selects the district's city.
/// </summary>
public class DistrictWorldCursor : WorldCursor
{
	public City City { get; private set; }

	public District District { get; private set; }

	public Camp Camp { get; private set; }

	public WorldDistrict WorldDistrict { get; private set; }

	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		if (game == null)
		{
			this.Clear();
		}
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		this.Clear();
		if (!activate || parameters == null)
		{
			return;
		}
		this.WorldDistrict = parameters.OfType<WorldDistrict>().FirstOrDefault();
		this.District = parameters.OfType<District>().FirstOrDefault();
		if (this.District == null && this.WorldDistrict != null)
		{
			this.District = this.WorldDistrict.District;
		}
		this.Camp = parameters.OfType<Camp>().FirstOrDefault();
		this.City = parameters.OfType<City>().FirstOrDefault();
		if (this.City == null && this.District != null)
		{
			this.City = this.District.City;
		}
		if (this.City == null && this.Camp != null)
		{
			this.City = this.Camp.City;
		}
		if (this.City == null)
		{
			Diagnostics.LogWarning("The district world cursor was given no city.");
			return;
		}
		if (this.Camp != null)
		{
			base.Focus(this.Camp, false);
		}
		else
		{
			base.Focus(this.City, false);
		}
	}

	private void Clear()
	{
		this.City = null;
		this.District = null;
		this.Camp = null;
		this.WorldDistrict = null;
	}
}
