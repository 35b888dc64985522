using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml;
using UnityEngine;

/// <summary>
/// The weather of the world: a map (WorldAtlas.Maps.Weather) that holds on each tile the value of
/// the weather there (WeatherDefinition.Value, 0 for none), drawn from the definitions' noise, the
/// wind that moves the weathers it carries each turn, and the weather control an empire may hold
/// for a while (a preset of weather that it chose, then a cooldown).
/// </summary>
public class WeatherManager : GameAncillary, Cyrotor.Xml.Serialization.IXmlSerializable, IService, IWeatherService
{
	public static readonly StaticString LightningDamageInPercentRegistryPath = new StaticString("Gameplay/Ancillaries/Weather/LightningDamageInPercent");

	public static readonly StaticString WeatherControlTurnDurationRegistryPath = new StaticString("Gameplay/Ancillaries/Weather/WeatherControlTurnDuration");

	public static readonly StaticString WeatherControlCooldownRegistryPath = new StaticString("Gameplay/Ancillaries/Weather/WeatherControlCooldown");

	private readonly List<WeatherDefinition> weatherDefinitions = new List<WeatherDefinition>();

	private GridMap<byte> weatherMap;

	private IWorldPositionningService worldPositionningService;

	private IDownloadableContentService downloadableContentService;

	/// <summary>
	/// The empire that holds the weather control (-1: none).
	/// </summary>
	private int weatherControlEmpireIndex = -1;

	/// <summary>
	/// The empire whose weather control ended at the end of the last turn and that is not told yet
	/// (-1: none), with the preset it had.
	/// </summary>
	private int endedWeatherControlEmpireIndex = -1;

	private string endedWeatherControlPresetName = string.Empty;

	/// <summary>
	/// The weather values read from a save, put in the map once the world is there.
	/// </summary>
	private byte[] savedWeatherValues;

	public WeatherManager()
	{
		this.LoadingTurn = -1;
		this.WeatherControlStartTurn = -1;
		this.PresetName = string.Empty;
		this.Wind = Wind.Invalid;
		this.ControlledWind = Wind.Invalid;
	}

	public event EventHandler<WindChangeEventArgs> WindChange;

	public float LightningDamageInPercent
	{
		get
		{
			return (Cyrotor.Unity.Runtime.Runtime.Registry == null) ? 0.1f : Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(WeatherManager.LightningDamageInPercentRegistryPath, 0.1f);
		}
	}

	/// <summary>
	/// The turn the game was loaded from a save (-1 for a new game).
	/// </summary>
	public int LoadingTurn { get; set; }

	public int WeatherControlStartTurn { get; set; }

	public int WeatherControlTurnToLast { get; set; }

	public int WeatherControlCooldown { get; set; }

	/// <summary>
	/// The preset of the weather control in force (empty: none).
	/// </summary>
	public string PresetName { get; set; }

	public Wind Wind { get; set; }

	/// <summary>
	/// The wind the weather control sets, Wind.Invalid when none does.
	/// </summary>
	public Wind ControlledWind { get; set; }

	public int WeatherDefinitionCount
	{
		get
		{
			return this.weatherDefinitions.Count;
		}
	}

	/// <summary>
	/// Counts the changes of the weather map, so that what draws it knows when to draw it again.
	/// </summary>
	public int ModificationDate { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		this.downloadableContentService = Services.GetService<IDownloadableContentService>();
		IDatabase<WeatherDefinition> database = Databases.GetDatabase<WeatherDefinition>(false);
		this.weatherDefinitions.Clear();
		if (database != null)
		{
			this.weatherDefinitions.AddRange(database.Where((WeatherDefinition definition) => string.IsNullOrEmpty(definition.RequiredDLC) || (this.downloadableContentService != null && this.downloadableContentService.IsShared(definition.RequiredDLC))));
		}
		serviceContainer.AddService<IWeatherService>(this);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		if (game.World != null)
		{
			this.LoadMap(game.World);
		}
	}

	public override IEnumerator OnWorldLoaded(World world)
	{
		yield return base.OnWorldLoaded(world);
		this.LoadMap(world);
	}

	/// <summary>
	/// Called by the server when a turn begins: tells of the weather control that ended.
	/// </summary>
	public void GameServer_Turn_Begin()
	{
		if (this.endedWeatherControlEmpireIndex < 0)
		{
			return;
		}
		Empire empire = (base.Game != null && base.Game.Empires != null && this.endedWeatherControlEmpireIndex < base.Game.Empires.Length) ? base.Game.Empires[this.endedWeatherControlEmpireIndex] : null;
		IEventService eventService = Services.GetService<IEventService>();
		if (empire != null && eventService != null)
		{
			eventService.Notify(new EventWeatherControlEnded(empire, this.endedWeatherControlPresetName));
		}
		this.endedWeatherControlEmpireIndex = -1;
		this.endedWeatherControlPresetName = string.Empty;
	}

	/// <summary>
	/// Called by each client at the end of a turn: the wind carries the weathers it moves, the
	/// cooldown of the weather control counts down, and the control whose time is over ends.
	/// </summary>
	public void GameClient_Turn_End()
	{
		this.MoveWeatherWithWind();
		if (this.WeatherControlCooldown > 0)
		{
			this.WeatherControlCooldown--;
		}
		int turn = (base.Game != null) ? base.Game.Turn : 0;
		if (this.WeatherControlStartTurn >= 0 && turn + 1 >= this.WeatherControlStartTurn + this.WeatherControlTurnToLast)
		{
			this.endedWeatherControlEmpireIndex = this.weatherControlEmpireIndex;
			this.endedWeatherControlPresetName = this.PresetName;
			this.weatherControlEmpireIndex = -1;
			this.WeatherControlStartTurn = -1;
			this.WeatherControlTurnToLast = 0;
			this.PresetName = string.Empty;
			this.ControlledWind = Wind.Invalid;
			this.OnWindChange();
		}
	}

	/// <summary>
	/// Draws the weather anew from the seed: on each tile that weather may reach, the weather whose
	/// noise passes its threshold (for the season and the difficulty, times the preset's
	/// multiplier) with the highest priority; and a new wind, one tile a turn.
	/// </summary>
	public void GenerateWeatherMap(int seed, string presetName)
	{
		if (this.weatherMap == null || this.worldPositionningService == null)
		{
			return;
		}
		System.Random random = new System.Random(seed);
		this.Wind = new Wind(random.Next(0, 6), 1);
		List<WeatherDefinition> definitions = new List<WeatherDefinition>();
		List<WeatherDefinition.Preferences> preferences = new List<WeatherDefinition.Preferences>();
		List<NoiseHelper.BufferGenerationData> noises = new List<NoiseHelper.BufferGenerationData>();
		List<float> thresholds = new List<float>();
		for (int index = 0; index < this.weatherDefinitions.Count; index++)
		{
			WeatherDefinition.Preferences preference = this.GetPreferences(this.weatherDefinitions[index]);
			if (preference == null || this.weatherDefinitions[index].Value <= 0)
			{
				continue;
			}
			NoiseHelper.BufferGenerationData noise = preference.BufferGenerationData;
			NoiseHelper.ApplyRandomOffsetToBufferGenerationData(seed + index, ref noise);
			float multiplier = 1f;
			if (!string.IsNullOrEmpty(presetName) && preference.Overrides != null)
			{
				foreach (WeatherDefinition.Preferences.PreferencesOverride preferencesOverride in preference.Overrides)
				{
					if (preferencesOverride.OverrideKey == presetName)
					{
						multiplier = preferencesOverride.ThresholdMultiplier;
					}
				}
			}
			definitions.Add(this.weatherDefinitions[index]);
			preferences.Add(preference);
			noises.Add(noise);
			thresholds.Add(preference.Threshold * multiplier);
		}
		Vector2 mapSize = new Vector2(this.weatherMap.Width, this.weatherMap.Height);
		for (int row = 0; row < this.weatherMap.Height; row++)
		{
			for (int column = 0; column < this.weatherMap.Width; column++)
			{
				WorldPosition position = new WorldPosition((short)row, (short)column);
				byte value = 0;
				float priority = float.MinValue;
				if (this.GetMayAffectedByWeather(position))
				{
					Vector2 uv = new Vector2(column / mapSize.x, row / mapSize.y);
					for (int index = 0; index < definitions.Count; index++)
					{
						if (preferences[index].Priority > priority && this.CanBeAt(definitions[index], position) && NoiseHelper.GetNoise(uv, noises[index], mapSize) > thresholds[index])
						{
							value = (byte)definitions[index].Value;
							priority = preferences[index].Priority;
						}
					}
				}
				this.weatherMap.SetValue(row, column, value);
			}
		}
		this.ModificationDate++;
		this.OnWindChange();
	}

	public byte GetWeatherValueAtPosition(WorldPosition worldPosition)
	{
		if (this.weatherMap == null || !worldPosition.IsValid || !this.weatherMap.Contains(worldPosition.Row, worldPosition.Column))
		{
			return 0;
		}
		return this.weatherMap.GetValue(worldPosition);
	}

	/// <summary>
	/// Whether a weather may be on the tile: its terrain is one that some weather goes on.
	/// </summary>
	public bool GetMayAffectedByWeather(WorldPosition worldPosition)
	{
		if (this.worldPositionningService == null || !worldPosition.IsValid)
		{
			return false;
		}
		for (int index = 0; index < this.weatherDefinitions.Count; index++)
		{
			if (this.CanBeAt(this.weatherDefinitions[index], worldPosition))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The weather on the tile; none when the tile has no weather.
	/// </summary>
	public WeatherDefinition GetWeatherDefinitionAtPosition(WorldPosition worldPosition)
	{
		byte value = this.GetWeatherValueAtPosition(worldPosition);
		if (value == 0)
		{
			return null;
		}
		return this.weatherDefinitions.Find((WeatherDefinition match) => match.Value == value);
	}

	public WeatherDefinition GetWeatherDefinition(int index)
	{
		return this.weatherDefinitions[index];
	}

	/// <summary>
	/// The army leaves the effects of the weather it was in and takes those of the weather of its
	/// new tile.
	/// </summary>
	public void UpdateWeatherEffectsOnArmyWorldPositionChange(Army army, WorldPosition oldPosition, WorldPosition newPosition)
	{
		if (army == null)
		{
			throw new ArgumentNullException("army");
		}
		WeatherDefinition oldWeather = this.GetWeatherDefinitionAtPosition(oldPosition);
		WeatherDefinition newWeather = this.GetWeatherDefinitionAtPosition(newPosition);
		if (oldWeather == newWeather)
		{
			return;
		}
		IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		if (descriptors == null)
		{
			return;
		}
		if (oldWeather != null && oldWeather.SimulationDescriptorReferences != null)
		{
			foreach (SimulationDescriptorReference reference in oldWeather.SimulationDescriptorReferences)
			{
				army.RemoveDescriptorByName(reference.Name);
			}
		}
		if (newWeather != null && newWeather.SimulationDescriptorReferences != null)
		{
			foreach (SimulationDescriptorReference reference in newWeather.SimulationDescriptorReferences)
			{
				SimulationDescriptor descriptor;
				if (descriptors.TryGetValue(reference.Name, out descriptor))
				{
					army.AddDescriptor(descriptor, false);
				}
			}
		}
		army.Refresh(false);
	}

	/// <summary>
	/// The weather's pathfinding rule replaces the cost of the tile when it overrides the terrain's
	/// cost for the movement capacity, and adds to it otherwise.
	/// </summary>
	public void OverridePathfindingCost(WorldPosition worldPosition, PathfindingMovementCapacity movementCapacity, ref float cost)
	{
		WeatherDefinition weatherDefinition = this.GetWeatherDefinitionAtPosition(worldPosition);
		PathfindingRule rule = (weatherDefinition != null) ? weatherDefinition.GetRule() : null;
		if (rule == null)
		{
			return;
		}
		float ruleCost = rule.GetCost(movementCapacity, this.worldPositionningService.GetTerrainHeight(worldPosition));
		if (rule.IsTerrainCostOverrided(movementCapacity))
		{
			cost = ruleCost;
		}
		else
		{
			cost += ruleCost;
		}
	}

	/// <summary>
	/// Tells of the wind that blows: the controlled one while a weather control sets one.
	/// </summary>
	public void OnWindChange()
	{
		if (this.WindChange != null)
		{
			this.WindChange(this, new WindChangeEventArgs(this.ControlledWind.IsValid() ? this.ControlledWind : this.Wind));
		}
	}

	/// <summary>
	/// The empire takes the weather control with the preset: the weather is drawn anew for it, the
	/// control lasts the empire's duration and cannot be taken again before its cooldown.
	/// </summary>
	public void UpdateWeatherControlValues(int empireIndex, string presetName)
	{
		if (base.Game == null || base.Game.Empires == null || empireIndex < 0 || empireIndex >= base.Game.Empires.Length)
		{
			throw new ArgumentOutOfRangeException("empireIndex");
		}
		Empire empire = base.Game.Empires[empireIndex];
		this.weatherControlEmpireIndex = empireIndex;
		this.PresetName = presetName ?? string.Empty;
		this.WeatherControlStartTurn = base.Game.Turn;
		this.WeatherControlTurnToLast = this.GetWeatherControlTurnDurationFor(empire);
		this.WeatherControlCooldown = this.GetWeatherControlCoolDownDurationFor(empire);
		this.GenerateWeatherMap(base.Game.Turn, this.PresetName);
	}

	/// <summary>
	/// Adds the names of the presets (the keys the weathers' preferences override), once each.
	/// </summary>
	public void FillPresetNames(ref List<StaticString> names)
	{
		if (names == null)
		{
			names = new List<StaticString>();
		}
		foreach (WeatherDefinition weatherDefinition in this.weatherDefinitions)
		{
			if (weatherDefinition.GameSettingsPreferences == null)
			{
				continue;
			}
			foreach (WeatherDefinition.Preferences preferences in weatherDefinition.GameSettingsPreferences)
			{
				if (preferences.Overrides == null)
				{
					continue;
				}
				foreach (WeatherDefinition.Preferences.PreferencesOverride preferencesOverride in preferences.Overrides)
				{
					if (!string.IsNullOrEmpty(preferencesOverride.OverrideKey) && !names.Contains(new StaticString(preferencesOverride.OverrideKey)))
					{
						names.Add(new StaticString(preferencesOverride.OverrideKey));
					}
				}
			}
		}
	}

	public int GetWeatherControlTurnDurationFor(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		return (Cyrotor.Unity.Runtime.Runtime.Registry == null) ? 5 : Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(WeatherManager.WeatherControlTurnDurationRegistryPath, 5);
	}

	public int GetWeatherControlCoolDownDurationFor(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		return (Cyrotor.Unity.Runtime.Runtime.Registry == null) ? 10 : Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(WeatherManager.WeatherControlCooldownRegistryPath, 10);
	}

	/// <summary>
	/// Reads in the order WriteXml writes; the game read this way was loaded on its current turn.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
		this.PresetName = reader.ReadElementString<string>("PresetName") ?? string.Empty;
		this.weatherControlEmpireIndex = reader.ReadElementString<int>("WeatherControlEmpireIndex");
		this.WeatherControlStartTurn = reader.ReadElementString<int>("WeatherControlStartTurn");
		this.WeatherControlTurnToLast = reader.ReadElementString<int>("WeatherControlTurnToLast");
		this.WeatherControlCooldown = reader.ReadElementString<int>("WeatherControlCooldown");
		this.Wind = new Wind(reader.ReadElementString<int>("WindDirection"), reader.ReadElementString<int>("WindStrength"));
		this.ControlledWind = new Wind(reader.ReadElementString<int>("ControlledWindDirection"), reader.ReadElementString<int>("ControlledWindStrength"));
		string values = reader.ReadElementString<string>("WeatherMap");
		this.savedWeatherValues = string.IsNullOrEmpty(values) ? null : Convert.FromBase64String(values);
		this.LoadingTurn = (base.Game != null) ? base.Game.Turn : 0;
		reader.ReadEndElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
		writer.WriteElementString<string>("PresetName", this.PresetName);
		writer.WriteElementString<int>("WeatherControlEmpireIndex", this.weatherControlEmpireIndex);
		writer.WriteElementString<int>("WeatherControlStartTurn", this.WeatherControlStartTurn);
		writer.WriteElementString<int>("WeatherControlTurnToLast", this.WeatherControlTurnToLast);
		writer.WriteElementString<int>("WeatherControlCooldown", this.WeatherControlCooldown);
		writer.WriteElementString<int>("WindDirection", this.Wind.Direction);
		writer.WriteElementString<int>("WindStrength", this.Wind.Strength);
		writer.WriteElementString<int>("ControlledWindDirection", this.ControlledWind.Direction);
		writer.WriteElementString<int>("ControlledWindStrength", this.ControlledWind.Strength);
		writer.WriteElementString<string>("WeatherMap", (this.weatherMap != null) ? Convert.ToBase64String(this.weatherMap.Data) : string.Empty);
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.weatherMap = null;
		this.savedWeatherValues = null;
		this.weatherDefinitions.Clear();
		this.worldPositionningService = null;
		this.downloadableContentService = null;
	}

	/// <summary>
	/// Takes the world's weather map, making it (with no weather) when the world has none.
	/// </summary>
	private void LoadMap(World world)
	{
		this.weatherMap = world.Atlas.GetMap(WorldAtlas.Maps.Weather) as GridMap<byte>;
		if (this.weatherMap == null)
		{
			this.weatherMap = new GridMap<byte>(WorldAtlas.Maps.Weather, world.WorldParameters.Columns, world.WorldParameters.Rows, null);
			world.Atlas.RegisterMapInstance<GridMap<byte>>(this.weatherMap);
		}
		if (this.savedWeatherValues != null && this.savedWeatherValues.Length == this.weatherMap.Data.Length)
		{
			Array.Copy(this.savedWeatherValues, this.weatherMap.Data, this.savedWeatherValues.Length);
			this.savedWeatherValues = null;
			this.ModificationDate++;
		}
	}

	/// <summary>
	/// The preferences of the weather that fit the current season and the game's difficulty (those
	/// that name neither fit any); none when none fits.
	/// </summary>
	private WeatherDefinition.Preferences GetPreferences(WeatherDefinition weatherDefinition)
	{
		if (weatherDefinition.GameSettingsPreferences == null)
		{
			return null;
		}
		ISeasonService seasonService = (base.Game != null) ? base.Game.Services.GetService<ISeasonService>() : null;
		Season season = (seasonService != null) ? seasonService.GetCurrentSeason() : null;
		string seasonType = (season != null && season.SeasonDefinition != null) ? season.SeasonDefinition.SeasonType : null;
		string difficulty = (base.Game != null) ? (string)base.Game.GameDifficulty : null;
		return weatherDefinition.GameSettingsPreferences.FirstOrDefault((WeatherDefinition.Preferences match) => (string.IsNullOrEmpty(match.SeasonType) || match.SeasonType == seasonType) && (string.IsNullOrEmpty(match.GameDifficulty) || match.GameDifficulty == difficulty));
	}

	/// <summary>
	/// Whether the weather goes on the tile's terrain (any terrain when it names none).
	/// </summary>
	private bool CanBeAt(WeatherDefinition weatherDefinition, WorldPosition worldPosition)
	{
		if (weatherDefinition.TerrainTypeMappings == null || weatherDefinition.TerrainTypeMappings.Length == 0)
		{
			return true;
		}
		string terrainTypeMappingName = this.worldPositionningService.GetTerrainTypeMappingName(this.worldPositionningService.GetTerrainType(worldPosition));
		return Array.IndexOf(weatherDefinition.TerrainTypeMappings, terrainTypeMappingName) >= 0;
	}

	/// <summary>
	/// The weathers the wind carries go as far as it blows, in its direction, where they may be;
	/// those it does not carry stay.
	/// </summary>
	private void MoveWeatherWithWind()
	{
		Wind wind = this.ControlledWind.IsValid() ? this.ControlledWind : this.Wind;
		if (this.weatherMap == null || this.worldPositionningService == null || !wind.IsValid() || wind.Strength <= 0)
		{
			return;
		}
		byte[] moved = new byte[this.weatherMap.Data.Length];
		List<KeyValuePair<WorldPosition, byte>> carried = new List<KeyValuePair<WorldPosition, byte>>();
		for (int row = 0; row < this.weatherMap.Height; row++)
		{
			for (int column = 0; column < this.weatherMap.Width; column++)
			{
				byte value = this.weatherMap.GetValue(row, column);
				WeatherDefinition weatherDefinition = (value == 0) ? null : this.weatherDefinitions.Find((WeatherDefinition match) => match.Value == value);
				if (weatherDefinition != null && weatherDefinition.AffectedByWind)
				{
					carried.Add(new KeyValuePair<WorldPosition, byte>(new WorldPosition((short)row, (short)column), value));
				}
				else
				{
					moved[row * this.weatherMap.Width + column] = value;
				}
			}
		}
		foreach (KeyValuePair<WorldPosition, byte> pair in carried)
		{
			WorldPosition destination = this.worldPositionningService.GetNeighbourTile(pair.Key, (WorldOrientation)wind.Direction, wind.Strength);
			WeatherDefinition weatherDefinition = this.weatherDefinitions.Find((WeatherDefinition match) => match.Value == pair.Value);
			if (destination.IsValid && this.weatherMap.Contains(destination.Row, destination.Column) && this.CanBeAt(weatherDefinition, destination))
			{
				moved[destination.Row * this.weatherMap.Width + destination.Column] = pair.Value;
			}
		}
		Array.Copy(moved, this.weatherMap.Data, moved.Length);
		this.ModificationDate++;
	}
}
