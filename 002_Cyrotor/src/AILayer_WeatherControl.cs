/*
 * Lets an AI-controlled empire pick and activate a weather preset once it owns the weather-control
 * unique facility. Initialize keeps only the weather presets that have an AI definition, maps five
 * weather names to utility functions and registers CreateLocalNeeds as a pass. In each pass,
 * CreateLocalNeeds checks facility ownership, cooldown and how much of the season is left, then
 * computes the ocean-dominance ratio and evaluates each weather utility once. It scores each
 * preset as the sum of weather utility times modifier value and sorts presets best-first. If the
 * top score exceeds 0.5, a synchronous job posts the activation order for presetScores[0], so the
 * list order is state that the two methods share.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_WeatherControl")]
public class AILayer_WeatherControl : AILayer
{
	public const string RegistryPath = "AI/MajorEmpire/AIEntity_Empire/AILayer_WeatherControl";

	public AILayer_WeatherControl()
	{
		this.GlobalPriority = new HeuristicValue(0.5f);
	}

	/// <summary>
	/// Lightning scores +1 when oceanDominance is at most 0.5 (friendly naval power no more than
	/// half the enemy's) and -1 above that; e.g. dominance 0.3 gives +1 and 0.8 gives -1.
	/// </summary>
	private HeuristicValue Utility_WeatherLighting()
	{
		HeuristicValue heuristicValue = new HeuristicValue(0f);
		if (this.oceanDominance > 0.5f)
		{
			heuristicValue.Subtract(1f, "(constant) Do not choose lightning when ocean dominance is high. ({0})", new object[]
			{
				this.oceanDominance
			});
		}
		else
		{
			heuristicValue.Add(1f, "(constant) Choose lightning when ocean dominance is low. ({0})", new object[]
			{
				this.oceanDominance
			});
		}
		return heuristicValue;
	}

	/// <summary>
	/// Fog is favoured only inside the open band (0.5, 1.5), where it scores 0.7 minus a random
	/// draw below 0.4, so somewhere in (0.3, 0.7]; outside the band it scores -1.
	/// </summary>
	private HeuristicValue Utility_WeatherFog()
	{
		HeuristicValue heuristicValue = new HeuristicValue(0f);
		if (this.oceanDominance > 0.5f && this.oceanDominance < 1.5f)
		{
			heuristicValue.Add(0.7f, "(constant) Choose fog when nothing else ^^. ({0})", new object[]
			{
				this.oceanDominance
			});
			heuristicValue.Subtract((float)this.random.NextDouble() * 0.4f, "random to let some turn pass from time to time...", new object[0]);
		}
		else
		{
			heuristicValue.Subtract(1f, "(constant) Avoid fog when not average. ({0})", new object[]
			{
				this.oceanDominance
			});
		}
		return heuristicValue;
	}

	/// <summary>
	/// Flotsam and rain use the same band (0.5, 0.9) and each subtracts its own random draw below
	/// 0.1, so both land in (0.9, 1] and either can win from pass to pass; outside the band each
	/// scores -1.
	/// </summary>
	private HeuristicValue Utility_WeatherFlotsam()
	{
		HeuristicValue heuristicValue = new HeuristicValue(0f);
		if (this.oceanDominance > 0.5f && this.oceanDominance < 0.9f)
		{
			heuristicValue.Add(1f, "(constant) Choose Floatsam when average. ({0})", new object[]
			{
				this.oceanDominance
			});
			heuristicValue.Subtract((float)this.random.NextDouble() * 0.1f, "random too choose between weed and rain", new object[0]);
		}
		else
		{
			heuristicValue.Subtract(1f, "(constant) avoid flotsam when not average... ({0})", new object[]
			{
				this.oceanDominance
			});
		}
		return heuristicValue;
	}

	private HeuristicValue Utility_WeatherRain()
	{
		HeuristicValue heuristicValue = new HeuristicValue(0f);
		if (this.oceanDominance > 0.5f && this.oceanDominance < 0.9f)
		{
			heuristicValue.Add(1f, "(constant) Choose rain when average ({0})", new object[]
			{
				this.oceanDominance
			});
			heuristicValue.Subtract((float)this.random.NextDouble() * 0.1f, "random too choose between weed and rain", new object[0]);
		}
		else
		{
			heuristicValue.Subtract(1f, "(constant) Avoid rain when not average. ({0})", new object[]
			{
				this.oceanDominance
			});
		}
		return heuristicValue;
	}

	/// <summary>
	/// Turbulence scores +1 above 1.5, which includes the value 2 that ComputeOceanDominance
	/// returns when no enemy naval power is counted; with dominance 2 every other weather scores
	/// -1.
	/// </summary>
	private HeuristicValue Utility_WeatherTurbulence()
	{
		HeuristicValue heuristicValue = new HeuristicValue(0f);
		if (this.oceanDominance > 1.5f)
		{
			heuristicValue.Add(1f, "(constant) Choose turbulence when over the top ({0})", new object[]
			{
				this.oceanDominance
			});
		}
		else
		{
			heuristicValue.Subtract(1f, "(constant) Avoid turbulence when not over the top. ({0})", new object[]
			{
				this.oceanDominance
			});
		}
		return heuristicValue;
	}

	public HeuristicValue GlobalPriority { get; set; }

	/// <summary>
	/// Must run before any pass: it fills presetScores and the utility table that CreateLocalNeeds
	/// reads.
	/// </summary>
	public override System.Collections.IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		// The generator must exist before the fog, flotsam and rain utilities draw from it.
		this.random = new System.Random();
		Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Diagnostics.Assert(gameService != null);
		this.game = (gameService.Game as Game);
		this.weatherService = gameService.Game.Services.GetService<IWeatherService>();
		this.seasonService = gameService.Game.Services.GetService<ISeasonService>();
		this.empireDataHelper = AIScheduler.Services.GetService<IAIEmpireDataAIHelper>();
		List<StaticString> presetNames = new System.Collections.Generic.List<StaticString>();
		this.weatherService.FillPresetNames(ref presetNames);
		this.departmentOfTheInterior = this.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
		this.departmentOfForeignAffairs = this.AIEntity.Empire.GetAgency<DepartmentOfForeignAffairs>();
		IDatabase<AIWeatherPresetDefinition> aiWeatherPresetDatatable = Databases.GetDatabase<AIWeatherPresetDefinition>(false);
		// Preset names without an AIWeatherPresetDefinition entry are dropped, so such presets can
		// never be chosen.
		for (int index = 0; index < presetNames.Count; index = index + 1)
		{
			AIWeatherPresetDefinition weatherPresetDefinition;
			if (aiWeatherPresetDatatable.TryGetValue(presetNames[index], out weatherPresetDefinition))
			{
				this.presetScores.Add(new PresetData
				{
					PresetName = presetNames[index],
					WeatherImportance = weatherPresetDefinition.WeatherModifiers
				});
			}
		}
		// Keys must match the Name of the AIModifier entries in the preset definitions; a modifier
		// naming any other weather adds nothing to a preset's score.
		this.currentEmpireUtilityFuncByWeather.Add("WeatherFlotsam", new Func<HeuristicValue>(this.Utility_WeatherFlotsam));
		this.currentEmpireUtilityFuncByWeather.Add("WeatherFog", new Func<HeuristicValue>(this.Utility_WeatherFog));
		this.currentEmpireUtilityFuncByWeather.Add("WeatherLighting", new Func<HeuristicValue>(this.Utility_WeatherLighting));
		this.currentEmpireUtilityFuncByWeather.Add("WeatherRain", new Func<HeuristicValue>(this.Utility_WeatherRain));
		this.currentEmpireUtilityFuncByWeather.Add("WeatherTurbulence", new Func<HeuristicValue>(this.Utility_WeatherTurbulence));
		this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_WeatherControl_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), this, new StaticString[0]);
		yield break;
	}

	public override bool IsActive()
	{
		return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void Release()
	{
		base.Release();
		this.weatherService = null;
	}

	/// <summary>
	/// Gets a preset choice from the guards, the shared dominance value and per-preset scoring, and
	/// leaves the ranking in presetScores for SynchronousJob_ChangeWeather.
	/// </summary>
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		// With no presets there is nothing to rank, and this return also keeps the presetScores[0]
		// read further down from running on an empty list.
		if (this.presetScores.Count == 0)
		{
			return;
		}
		if (!this.departmentOfTheInterior.OwnTheUniqueFacility(Fortress.UniqueFacilityNames.WeatherControl))
		{
			return;
		}
		// Weather control is still on cooldown, so no order is attempted this pass.
		if (this.weatherService.WeatherControlCooldown > 0)
		{
			return;
		}
		Season currentSeason = this.seasonService.GetCurrentSeason();
		// A null season skips the duration check, and scoring goes ahead.
		if (currentSeason != null)
		{
			int exactSeasonEndTurn = this.seasonService.GetExactSeasonEndTurn(currentSeason);
			// Example: the season ends on turn 40 and the game is on turn 35, so 5 turns remain;
			// if control lasts 6 turns for this empire the pass stops, because the effect would
			// outlast the season.
			int remainingSeasonTurns = exactSeasonEndTurn - this.game.Turn;
			int weatherControlTurnDurationFor = this.weatherService.GetWeatherControlTurnDurationFor(this.AIEntity.Empire);
			if (remainingSeasonTurns < weatherControlTurnDurationFor)
			{
				return;
			}
		}
		this.oceanDominance = this.ComputeOceanDominance();
		// Each weather utility is evaluated once per pass and cached, so every preset that names
		// the same weather uses the same value, including the same random draw.
		this.currentEmpireUtilityByWeather.Clear();
		foreach (KeyValuePair<StaticString, Func<HeuristicValue>> keyValuePair in this.currentEmpireUtilityFuncByWeather)
		{
			this.currentEmpireUtilityByWeather.Add(keyValuePair.Key, keyValuePair.Value());
		}
		// This reseeding comes after the utilities above were computed, so they draw from the
		// generator left by an earlier pass (or the time-seeded one from Initialize), not from
		// this turn's seed.
		this.random = new System.Random(this.game.Turn);
		for (int presetIndex = 0; presetIndex < this.presetScores.Count; presetIndex = presetIndex + 1)
		{
			// Reset before summing, because the same PresetData objects are reused every pass.
			this.presetScores[presetIndex].CurrentScore.Reset();
			for (int weatherIndex = 0; weatherIndex < this.presetScores[presetIndex].WeatherImportance.Length; weatherIndex = weatherIndex + 1)
			{
				HeuristicValue weatherUtility;
				if (this.currentEmpireUtilityByWeather.TryGetValue(this.presetScores[presetIndex].WeatherImportance[weatherIndex].Name, out weatherUtility))
				{
					HeuristicValue heuristicValue = new HeuristicValue(0f);
					heuristicValue.Add(weatherUtility, "Utility for {0}", new object[]
					{
						this.presetScores[presetIndex].WeatherImportance[weatherIndex].Name
					});
					// Scales the weather utility by the preset's weight; e.g. rain utility 0.95
					// with weight 2 adds 1.9 to the preset's score.
					heuristicValue.Multiply(this.presetScores[presetIndex].WeatherImportance[weatherIndex].Value, "AI parameter", new object[0]);
					this.presetScores[presetIndex].CurrentScore.Add(heuristicValue, this.presetScores[presetIndex].WeatherImportance[weatherIndex].Name, new object[0]);
				}
			}
		}
		// Sorts descending by score, so index 0 holds the best preset.
		this.presetScores.Sort((PresetData left, PresetData right) => -1 * left.CurrentScore.Value.CompareTo(right.CurrentScore.Value));
		// Only a best score above 0.5 triggers a change; if every preset is at or below that, the
		// weather is left alone.
		if (this.presetScores[0].CurrentScore > 0.5f)
		{
			ISynchronousJobRepositoryAIHelper synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
			// The order is not posted here; the job runs later and reads presetScores[0] at that
			// time.
			synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_ChangeWeather));
		}
	}

	/// <summary>
	/// Posts the activation order for whichever preset is first in presetScores when the job runs,
	/// and reports Success even when the list is empty and nothing is posted.
	/// </summary>
	private SynchronousJobState SynchronousJob_ChangeWeather()
	{
		if (this.presetScores.Count > 0)
		{
			OrderActivateWeatherControl order = new OrderActivateWeatherControl(this.AIEntity.Empire.Index, this.presetScores[0].PresetName);
			this.AIEntity.Empire.PlayerControllers.AI.PostOrder(order);
		}
		return SynchronousJobState.Success;
	}

	/// <summary>
	/// Returns friendly naval power (own empire plus empires that IsFriend accepts) divided by the
	/// naval power of all other empires. Empires with no AIEmpireData are ignored. Example: own 30
	/// and ally 10 against enemies at 50 gives 0.8, which falls in the flotsam and rain band.
	/// </summary>
	private float ComputeOceanDominance()
	{
		float friendlyNavalPower = 0f;
		float enemyNavalPower = 0f;
		for (int index = 0; index < this.game.Empires.Length; index = index + 1)
		{
			AIEmpireData aiempireData;
			if (this.empireDataHelper.TryGet(index, out aiempireData))
			{
				float navalMilitaryPower = aiempireData.NavalMilitaryPower;
				if (this.game.Empires[index] == this.AIEntity.Empire)
				{
					friendlyNavalPower += navalMilitaryPower;
				}
				else if (this.departmentOfForeignAffairs.IsFriend(this.game.Empires[index]))
				{
					friendlyNavalPower += navalMilitaryPower;
				}
				else
				{
					enemyNavalPower += navalMilitaryPower;
				}
			}
		}
		// When enemy power is zero, the result is 2 rather than a division by zero, and 2 falls in
		// the turbulence band.
		float result = 2f;
		if (enemyNavalPower != 0f)
		{
			result = friendlyNavalPower / enemyNavalPower;
		}
		return result;
	}

	private IWeatherService weatherService;

	private ISeasonService seasonService;

	private IAIEmpireDataAIHelper empireDataHelper;

	/// <summary>
	/// Sorted in place on every scoring pass, so after a pass element 0 is that pass's best preset.
	/// </summary>
	private List<PresetData> presetScores = new System.Collections.Generic.List<PresetData>();

	private DepartmentOfTheInterior departmentOfTheInterior;

	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	private System.Random random;

	private Game game;

	/// <summary>
	/// Read by every Utility_ method, so it has to be set before they are called, as
	/// CreateLocalNeeds does.
	/// </summary>
	private float oceanDominance;

	private Dictionary<StaticString, HeuristicValue> currentEmpireUtilityByWeather = new System.Collections.Generic.Dictionary<StaticString, HeuristicValue>();

	/// <summary>
	/// Filled once in Initialize; CreateLocalNeeds iterates it to rebuild
	/// currentEmpireUtilityByWeather.
	/// </summary>
	private Dictionary<StaticString, Func<HeuristicValue>> currentEmpireUtilityFuncByWeather = new System.Collections.Generic.Dictionary<StaticString, Func<HeuristicValue>>();
}
