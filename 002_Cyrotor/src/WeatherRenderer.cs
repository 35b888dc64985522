/*
 * Builds a world-map-sized lookup texture of weather values for shaders and updates it when the
 * game's weather data changes. It runs only when a needed downloadable content is shared. Load
 * waits frame by frame until the game exposes an IWeatherService, then hooks PostDraw, which
 * refills the texture whenever the service's ModificationDate plus a local offset differs from the
 * last filled value. Each refill writes the red or green channel, alternating, so the previous
 * values stay in the other channel. It then publishes a _WeatherTransition vector so shaders can
 * blend the two during TransitionTime seconds.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using UnityEngine;

public class WeatherRenderer : WorldViewTechniqueAncillary, IService, IWeatherRendererService
{
	
	public bool Verbose;

	private bool loaded;

	private WorldController worldController;

	private WorldRenderer worldRenderer;

	/// <summary>
	/// Added to the service's modification date; ForceRefresh bumps it so the next PostDraw sees a
	/// new value and refills.
	/// </summary>
	private int modificationDateOffset;

	/// <summary>
	/// Incremented on each refill and on each change of transition state, so readers can tell when
	/// the texture or ColorWeight changed.
	/// </summary>
	private int overallModificationDate;

	public float TransitionTime = 1f;

	private bool available;

	private IWeatherService weatherService;

	private VisibilityRenderer.LookupTextureHandler weatherTypeLTH;

	/// <summary>
	/// Which channel holds the newest weather: 0 means red, 1 means green.
	/// </summary>
	private int weatherTypeComposanteIndex;

	private bool inTransition;

	private float endOfTransitionTime;
	private int lastUpdateTurn = -1;
    private static readonly string WeatherTransitionDataShaderName = "_WeatherTransition";

    public int OverallModificationDate
	{
		get
		{
			return this.overallModificationDate;
		}
	}

	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
	}

	public bool Available
	{
		get
		{
			return this.available;
		}
	}

	public int Width
	{
		get
		{
			return (this.weatherTypeLTH != null) ? this.weatherTypeLTH.TextureWidth : 0;
		}
	}

	public int Height
	{
		get
		{
			return (this.weatherTypeLTH != null) ? this.weatherTypeLTH.TextureHeight : 0;
		}
	}

	public Texture WeatherTypeTexture
	{
		get
		{
			Diagnostics.Assert(this.loaded);
			return (this.weatherTypeLTH != null) ? this.weatherTypeLTH.Texture : null;
		}
	}

	public Color32[] ColorBuffer
	{
		get
		{
			Diagnostics.Assert(this.loaded);
			return (this.weatherTypeLTH != null) ? this.weatherTypeLTH.ColorBuffer : null;
		}
	}

	public Vector2 ColorWeight
	{
		get
		{
			// During a transition both channels count, (1, 1); afterwards only the newest one:
			// index 0 gives (1, 0), index 1 gives (0, 1).
			return (!this.inTransition) ? new Vector2(1 - this.weatherTypeComposanteIndex, this.weatherTypeComposanteIndex) : new Vector2(1f, 1f);
		}
	}

	public static int GetPixelIndex(int column, int row, int columnCount, int rowCount)
	{
		Diagnostics.Assert(column >= 0);
		Diagnostics.Assert(row >= 0);
		Diagnostics.Assert(column < columnCount);
		Diagnostics.Assert(row < rowCount);
		// Shifts each row left by row / 2 columns, wrapping around: with 10 columns, column 3 in
		// row 5 gives (10 + 3 - 2) % 10 = 1, so the pixel index is 1 + 5 * 10 = 51.
		return (columnCount + column - row / 2) % columnCount + row * columnCount;
	}

	public void ForceRefresh()
	{
		this.modificationDateOffset++;
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		if (this.WorldViewTechnique == null)
		{
			throw new InvalidOperationException("Invalid null technique.");
		}
		IDownloadableContentService downloadableContentService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
		// Availability is decided once, at binding, from whether either content is shared; Load
		// and PostDraw depend on it.
		this.available = ((downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName)) || downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName));
		serviceContainer.AddService<IWeatherRendererService>(this);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		// Polls once per frame until the game and its weather service exist.
		while (!this.TryToGetService())
		{
			yield return new WaitForEndOfFrame();
		}
		if (this.available)
		{
			this.worldController = this.WorldViewTechnique.WorldController;
			this.worldRenderer = this.worldController.GetComponent<WorldRenderer>();
			this.worldRenderer.PostDraw += this.PostDraw;
			this.weatherTypeLTH = new VisibilityRenderer.LookupTextureHandler("_WeatherType", this.worldController.WorldMapWidth, this.worldController.WorldMapHeight);
			// Publishes an initial _WeatherTransition vector so shaders have valid data before the
			// first fill.
			this.UpdateWeatherAnimationShaderProperty();
		}
		this.loaded = true;
	}

	public override void Unload()
	{
		this.loaded = false;
		if (this.weatherService != null)
		{
			this.weatherService = null;
		}
		if (this.weatherTypeLTH != null)
		{
			this.weatherTypeLTH.Unload();
			this.weatherTypeLTH = null;
		}
		if (this.worldRenderer != null)
		{
			this.worldRenderer.PostDraw -= this.PostDraw;
			this.worldRenderer = null;
		}
		base.Unload();
	}

	protected virtual void OnDestroy()
	{
		if (this.loaded)
		{
			this.Unload();
		}
	}

	protected void PostDraw(object sender, Camera camera, bool inAScreenShotFrame)
	{
		Diagnostics.Assert(this.loaded);
		Diagnostics.Assert(this.available);
		// lastUpdateTurn starts at -1, so the first PostDraw fills the texture.
		int modificationDate = this.weatherService.ModificationDate + this.modificationDateOffset;
		if (modificationDate != this.lastUpdateTurn)
		{
			this.FillWeatherTexture(modificationDate);
			Diagnostics.Assert(modificationDate == this.lastUpdateTurn);
		}
		Diagnostics.Assert(modificationDate == this.lastUpdateTurn);
		// inTransition follows the clock, and overallModificationDate is bumped only when it
		// flips.
		bool transitioning = Time.time < this.endOfTransitionTime;
		if (transitioning != this.inTransition)
		{
			this.inTransition = transitioning;
			this.overallModificationDate++;
		}
	}

	private void FillWeatherTexture(int date)
	{
		this.lastUpdateTurn = date;
		this.overallModificationDate++;
		if (this.Verbose)
		{
			Diagnostics.Log("{0}.FillWeatherTexture({1})", new object[]
			{
				base.GetType(),
				date
			});
		}
		int worldMapWidth = this.worldController.WorldMapWidth;
		int worldMapHeight = this.worldController.WorldMapHeight;
		Color32[] colorBuffer = this.weatherTypeLTH.ColorBuffer;
		// The channel is flipped before writing, so the new values go into the other channel and
		// the older ones stay where they were for blending.
		this.weatherTypeComposanteIndex = 1 - this.weatherTypeComposanteIndex;
		for (int i = 0; i < worldMapHeight; i++)
		{
			for (int j = 0; j < worldMapWidth; j++)
			{
				int pixelIndex = WeatherRenderer.GetPixelIndex(j, i, worldMapWidth, worldMapHeight);
				WorldPosition position = new WorldPosition(i, j);
				if (this.weatherService.GetMayAffectedByWeather(position))
				{
					byte weatherValueAtPosition = this.weatherService.GetWeatherValueAtPosition(position);
					if (this.weatherTypeComposanteIndex == 0)
					{
						colorBuffer[pixelIndex].r = weatherValueAtPosition;
					}
					else
					{
						colorBuffer[pixelIndex].g = weatherValueAtPosition;
					}
					// Affected cells get full alpha; cells weather cannot affect are cleared in
					// every channel, alpha included.
					colorBuffer[pixelIndex].a = byte.MaxValue;
				}
				else
				{
					colorBuffer[pixelIndex] = new Color32(0, 0, 0, 0);
				}
			}
		}
		this.UpdateWeatherAnimationShaderProperty();
		// Apply uploads the edited color buffer after the transition vector has been set.
		this.weatherTypeLTH.Apply();
	}

	private bool TryToGetService()
	{
		Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			this.weatherService = gameService.Game.Services.GetService<IWeatherService>();
			if (this.weatherService != null)
			{
				return true;
			}
		}
		return false;
	}

	private void UpdateWeatherAnimationShaderProperty()
	{
        float time = Time.time;
        // The vector packs the newest channel index, the start time and the end time; the
        // transition counts as running until endOfTransitionTime.
        this.endOfTransitionTime = time + TransitionTime;
        Vector4 value = new Vector4(this.weatherTypeComposanteIndex, time, this.endOfTransitionTime, 0f);
		Shader.SetGlobalVector(WeatherRenderer.WeatherTransitionDataShaderName, value);
		this.inTransition = true;
	}
}
