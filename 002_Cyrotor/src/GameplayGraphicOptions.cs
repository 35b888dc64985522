/*
 * Holds display toggles for the gameplay view: fog of war and resource hiding as properties, and
 * grid and fid display as public fields.
 */
using UnityEngine;

public class GameplayGraphicOptions
{
	public bool EnableFogOfWar
	{
		get
		{
			return this.displayFogOfWar;
		}
		set
		{
			// The setter assigns only when the value differs and has no other effect.
			if (this.displayFogOfWar != value)
			{
				this.displayFogOfWar = value;
			}
		}
	}

	public bool NeverHideStratAndLuxuryResource
	{
		get
		{
			return this.neverHideStratAndLuxuryResource;
		}
		set
		{
			if (this.neverHideStratAndLuxuryResource != value)
			{
				this.neverHideStratAndLuxuryResource = value;
			}
		}
	}

	public bool DisplayHexaGrid;

	public bool DisplayHexaGridForPlacementCursor;

	public bool DisplayFidsEverywhere;

	private bool neverHideStratAndLuxuryResource;

	/// <summary>
	/// Fog of war starts enabled, while every other option starts false.
	/// </summary>
	private bool displayFogOfWar = true;
}
