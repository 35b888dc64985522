/*
 * Service for the weather map. The map is generated from a seed and a preset name, queried per
 * world position as a byte value or a WeatherDefinition, and applied to army moves and pathfinding
 * costs. It also holds the current and the controlled Wind, raises WindChange, and keeps settable
 * weather-control turn values.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IWeatherService : IService
{
	event EventHandler<WindChangeEventArgs> WindChange;

	float LightningDamageInPercent { get; }

	int LoadingTurn { get; set; }

	int WeatherControlStartTurn { get; set; }

	int WeatherControlTurnToLast { get; set; }

	int WeatherControlCooldown { get; set; }

	string PresetName { get; set; }

	Wind Wind { get; set; }

	Wind ControlledWind { get; set; }

	int WeatherDefinitionCount { get; }

	int ModificationDate { get; }

	void GenerateWeatherMap(int seed, string presetName);

	byte GetWeatherValueAtPosition(WorldPosition worldPosition);

	bool GetMayAffectedByWeather(WorldPosition worldPosition);

	WeatherDefinition GetWeatherDefinitionAtPosition(WorldPosition worldPosition);

	WeatherDefinition GetWeatherDefinition(int index);

	void UpdateWeatherEffectsOnArmyWorldPositionChange(Army army, WorldPosition oldPosition, WorldPosition newPosition);

	/// <summary>
	/// Cost is passed by ref, so the implementation can change the caller's value in place. Pass
	/// the current cost in and read the result back from the same variable.
	/// </summary>
	void OverridePathfindingCost(WorldPosition worldPosition, PathfindingMovementCapacity movementCapacity, ref float cost);

	void OnWindChange();

	void UpdateWeatherControlValues(int empireIndex, string presetName);

	void FillPresetNames(ref List<StaticString> names);

	int GetWeatherControlTurnDurationFor(Empire empire);

	int GetWeatherControlCoolDownDurationFor(Empire empire);
}
