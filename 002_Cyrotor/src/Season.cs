/*
 * Runtime state of one season built from a SeasonDefinition. The constructor resolves the
 * definition's duration, minimum-duration and occurrence-chance curves from the animation curve
 * database once. These curves are then used to compute durations, place a heat wave inside a
 * summer and roll whether a season occurs. Each random draw is seeded with the turn plus
 * World.Seed, so the same turn and world give the same result. The season also supplies
 * descriptors and global tags from its definition plus any effects added to
 * AdditionalSeasonEffects.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;

public class Season : IDescriptorEffectProvider
{
	public static readonly StaticString ReadOnlySummer = new StaticString("Summer");

	public static readonly StaticString ReadOnlyWinter = new StaticString("Winter");

	public static readonly StaticString ReadOnlyHeatWave = new StaticString("HeatWave");

	/// <summary>
	/// Turn the season began, written only by SetTurnInfo and SetStartTurn.
	/// </summary>
	protected int startTurn;

	/// <summary>
	/// Fetched in the constructor and reused by the heat wave and chance methods for curve lookups.
	/// </summary>
	protected IDatabase<AnimationCurve> animationCurveDatabase;

	/// <summary>
	/// Explicit interface member, so it can be reached only through an IDescriptorEffectProvider
	/// reference.
	/// </summary>
	StaticString IDescriptorEffectProvider.DefaultClass
	{
		get
		{
			return SeasonDefinition.DefaultClass;
		}
	}

	public SeasonDefinition SeasonDefinition
	{
		get;
		set;
	}

	public int StartTurn
	{
		get
		{
			return startTurn;
		}
	}

	public int CurrentDuration
	{
		get;
		set;
	}

	/// <summary>
	/// Set by SetTurnInfo to one turn past start plus duration, or to the start turn when the
	/// duration is 0.
	/// </summary>
	public int EndTurn
	{
		get;
		set;
	}

	public int EstimatedStartTurn
	{
		get;
		set;
	}

	public string FollowingSeason
	{
		get;
		set;
	}

	public List<SeasonEffect> AdditionalSeasonEffects
	{
		get;
		set;
	}

	protected AnimationCurve DurationCurve
	{
		get;
		set;
	}

	protected AnimationCurve OccurenceChanceCurve
	{
		get;
		set;
	}

	protected AnimationCurve MinDurationCurve
	{
		get;
		set;
	}

	/// <summary>
	/// Curves are looked up only when the definition names both a following season and a duration
	/// curve. Otherwise all three curves stay null, and ComputeDuration returns int.MaxValue. A
	/// failed lookup is logged and leaves its curve null without stopping the constructor.
	/// </summary>
	public Season(SeasonDefinition seasonDefinition)
	{
		this.SeasonDefinition = seasonDefinition;
		AnimationCurve occurenceChanceCurve = null;
		AnimationCurve minDurationCurve = null;
		AnimationCurve durationCurve = null;
		animationCurveDatabase = Databases.GetDatabase<AnimationCurve>();
		if (!string.IsNullOrEmpty(this.SeasonDefinition.FollowingSeason) && !StaticString.IsNullOrEmpty(this.SeasonDefinition.SeasonDurationCurveReference))
		{
			if (animationCurveDatabase != null)
			{
				IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
				// When that downloadable content is shared and an optional duration curve is
				// named, the optional curve replaces the normal one. In that case the normal curve
				// is not looked up, even if the optional lookup fails.
				if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName) && !string.IsNullOrEmpty(seasonDefinition.OptionalSeasonDurationCurveReference))
				{
					if (!animationCurveDatabase.TryGetValue(this.SeasonDefinition.OptionalSeasonDurationCurveReference, out durationCurve))
					{
						Diagnostics.LogError("Can't retrieve the animation curve {0} in database.", this.SeasonDefinition.OptionalSeasonDurationCurveReference);
					}
				}
				else if (!animationCurveDatabase.TryGetValue(this.SeasonDefinition.SeasonDurationCurveReference, out durationCurve))
				{
					Diagnostics.LogError("Can't retrieve the animation curve {0} in database.", this.SeasonDefinition.SeasonDurationCurveReference);
				}
				if (!string.IsNullOrEmpty(seasonDefinition.SeasonOccurenceChance) && !animationCurveDatabase.TryGetValue(this.SeasonDefinition.SeasonOccurenceChance, out occurenceChanceCurve))
				{
					Diagnostics.LogError("Can't retrieve the animation curve {0} in database.", this.SeasonDefinition.SeasonOccurenceChance);
				}
				if (!string.IsNullOrEmpty(seasonDefinition.SeasonMinDurationCurveReference) && !animationCurveDatabase.TryGetValue(this.SeasonDefinition.SeasonMinDurationCurveReference, out minDurationCurve))
				{
					Diagnostics.LogError("Can't retrieve the animation curve {0} in database.", this.SeasonDefinition.SeasonMinDurationCurveReference);
				}
			}
			else
			{
				Diagnostics.LogError("Can't retrieve animation curve database.");
			}
		}
		// Assigned after the lookups, so each property is null whenever its curve was not found.
		OccurenceChanceCurve = occurenceChanceCurve;
		MinDurationCurve = minDurationCurve;
		DurationCurve = durationCurve;
		AdditionalSeasonEffects = new List<SeasonEffect>();
	}

	/// <summary>
	/// Lazy iterator: the database and player checks run only when it is enumerated. It yields the
	/// definition's descriptors filtered by the active empire's prerequisites, then each additional
	/// effect's descriptors in list order, then four eclipse descriptors when the season type is
	/// HeatWave. Definition references missing from the database are skipped.
	/// </summary>
	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
		if (simulationDescriptorDatabase == null)
		{
			Diagnostics.LogError("Failed to retrieve the simulation descriptor database.");
			yield break;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null || playerControllerRepositoryService.ActivePlayerController.Empire == null)
		{
			Diagnostics.LogError("Failed to retrieve the simulation descriptor database.");
			yield break;
		}
		// Passing the empire makes GetSimulationDescriptorReferences check each block's
		// prerequisites against it.
		List<SimulationDescriptorReference> seasonDescriptorsReference = SeasonDefinition.GetSimulationDescriptorReferences(playerControllerRepositoryService.ActivePlayerController.Empire);
		if (seasonDescriptorsReference != null)
		{
			int descriptorIndex = 0;
			while (descriptorIndex < seasonDescriptorsReference.Count)
			{
				if (simulationDescriptorDatabase.TryGetValue(seasonDescriptorsReference[descriptorIndex], out SimulationDescriptor descriptor))
				{
					yield return descriptor;
				}
				descriptorIndex++;
			}
		}
		if (AdditionalSeasonEffects != null)
		{
			int seasonEffectIndex = 0;
			while (seasonEffectIndex < AdditionalSeasonEffects.Count)
			{
				foreach (SimulationDescriptor seasonDescriptor in AdditionalSeasonEffects[seasonEffectIndex].SeasonEffectDefinition.GetDescriptors())
				{
					yield return seasonDescriptor;
				}
				seasonEffectIndex++;
			}
		}
		if ((StaticString)SeasonDefinition.SeasonType == ReadOnlyHeatWave && simulationDescriptorDatabase != null)
		{
			simulationDescriptorDatabase.TryGetValue(SeasonManager.EclipseGlobalEventDustStormSimulationDescriptorName, out SimulationDescriptor descriptor);
			yield return descriptor;
			simulationDescriptorDatabase.TryGetValue(SeasonManager.EclipseGlobalEventTempleSearchSimulationDescriptorName, out descriptor);
			yield return descriptor;
			simulationDescriptorDatabase.TryGetValue(SeasonManager.EclipseGlobalEventMapBoostsSimulationDescriptorName, out descriptor);
			yield return descriptor;
			simulationDescriptorDatabase.TryGetValue(SeasonManager.EclipseGlobalEventSeparatorSimulationDescriptorName, out descriptor);
			yield return descriptor;
		}
	}

	~Season() { }

	/// <summary>
	/// Example: Randomness 25 draws 0..49, giving a factor from -0.25 to 0.24. A draw of 0 with a
	/// curve value of 20 gives 20 * 0.75 = 15 turns. The product is truncated and never goes below
	/// 1.
	/// </summary>
	public int ComputeDuration(int startingTurn, float gameSpeedMultiplier)
	{
		if (DurationCurve == null)
		{
			return int.MaxValue;
		}
		System.Random random = new System.Random(startingTurn + World.Seed);
		float randomFactor = (random.Next(SeasonDefinition.Randomness * 2) - SeasonDefinition.Randomness) / 100f;
		float curveDuration = DurationCurve.EvaluateWithScaledAxis(startingTurn, gameSpeedMultiplier, gameSpeedMultiplier);
		int duration = (int)(curveDuration * (1f + randomFactor));
		return Math.Max(duration, 1);
	}

	/// <summary>
	/// Returns the heat wave's offset from the season start and writes the heat wave length and the
	/// remaining summer length to the ref values. When no heat wave fits, it returns the full
	/// duration and sets both to 0. Example at speed 1: duration 20 gives margin 2 and room 16.
	/// With min 4, max 8 and a draw of 6, a non-first summer places the wave at 2 + Next(10), say
	/// offset 5, leaving 20 - 11 = 9. Both lengths then lose one turn, ending as 5 and 8.
	/// </summary>
	public int ComputeDurationWithHeatWave(int startingTurn, float gameSpeedMultiplier, SeasonDefinition heatWaveDefinition, ref int madSeasonDuration, ref int followingSummerDuration, bool isFirstSummer = false)
	{
		int result = ComputeDuration(startingTurn, gameSpeedMultiplier);
		// Turns kept free at each end of the summer. Ceiling makes this 2 at speed 1 and 3 at
		// speed 1.5.
		int margin = (int)Math.Ceiling(2f * gameSpeedMultiplier);
		// Very short summers get no heat wave, and neither does a first summer at speeds below 1.
		if (result <= 2 || (gameSpeedMultiplier < 1f && isFirstSummer))
		{
			madSeasonDuration = 0;
			followingSummerDuration = 0;
			return result;
		}
		Cyrotor.Unity.Framework.AnimationCurve minDurationCurve = null;
		if (!animationCurveDatabase.TryGetValue(heatWaveDefinition.SeasonMinDurationCurveReference, out minDurationCurve))
		{
			Diagnostics.LogError("Can't retrieve the animation curve {0} in database.", heatWaveDefinition.SeasonMinDurationCurveReference);
			return result;
		}
		int minHeatWaveDuration = (int)Math.Ceiling(minDurationCurve.EvaluateWithScaledAxis(startingTurn, gameSpeedMultiplier, gameSpeedMultiplier));
		Cyrotor.Unity.Framework.AnimationCurve maxDurationCurve = null;
		if (!animationCurveDatabase.TryGetValue(heatWaveDefinition.SeasonDurationCurveReference, out maxDurationCurve))
		{
			Diagnostics.LogError("Can't retrieve the animation curve {0} in database.", heatWaveDefinition.SeasonDurationCurveReference);
			return result;
		}
		int maxHeatWaveDuration = (int)Math.Ceiling(maxDurationCurve.EvaluateWithScaledAxis(startingTurn, gameSpeedMultiplier, gameSpeedMultiplier));
		System.Random random = new System.Random(startingTurn + World.Seed);
		int availableRoom = result - margin * 2;
		// Example: duration 10 with margin 2 leaves room 6. A minimum of 8 lacks 2 turns, so the
		// margin drops by Ceiling(2 / 2) = 1 to 1, and the room grows to 8. The margin never drops
		// below 1, so the room can stay under the minimum.
		if (availableRoom < minHeatWaveDuration)
		{
			margin = Math.Max(margin - (int)Math.Ceiling((minHeatWaveDuration - availableRoom) / 2f), 1);
			availableRoom = result - margin * 2;
		}
		// Random.Next excludes its upper bound, so the longest draw is maxHeatWaveDuration - 1. The result is
		// then capped by the room.
		madSeasonDuration = Math.Min(random.Next(minHeatWaveDuration, maxHeatWaveDuration), availableRoom);
		// Capping by the room can give 0 or less when the room is too small, and that cancels the
		// heat wave.
		if (madSeasonDuration <= 0)
		{
			madSeasonDuration = 0;
			followingSummerDuration = 0;
			return result;
		}
		int heatWaveStartTurn;
		// A first summer places the wave at the start of its last third; for example, duration 12
		// gives offset 12 - 4 = 8.
		if (isFirstSummer)
		{
			heatWaveStartTurn = startTurn + result - result / 3;
		}
		else
		{
			heatWaveStartTurn = startTurn + margin + random.Next(availableRoom - madSeasonDuration);
		}
		// The startTurn field cancels out here, so the offset depends only on the duration, margin
		// and draw.
		int heatWaveOffset = heatWaveStartTurn - startTurn;
		if (isFirstSummer)
		{
			// Shortens the wave so that at least margin turns of summer follow it. If that leaves
			// nothing, the wave is dropped.
			if (result - (heatWaveOffset + madSeasonDuration) < margin)
			{
				madSeasonDuration = result - (heatWaveOffset + margin);
			}
			if (madSeasonDuration <= 0)
			{
				madSeasonDuration = 0;
				followingSummerDuration = 0;
				return result;
			}
		}
		followingSummerDuration = result - (heatWaveOffset + madSeasonDuration);
		// Both lengths lose one turn but stay at least 1.
		madSeasonDuration = Math.Max(1, madSeasonDuration - 1);
		followingSummerDuration = Math.Max(1, followingSummerDuration - 1);
		return heatWaveOffset;
	}

	/// <summary>
	/// An explicit curve reference takes priority over the season's own chance curve. A reference
	/// missing from the database, or no curve at all, gives 0. Otherwise the curve value at the
	/// turn is added to compoundChance, with 1 as the last scaling argument where the duration
	/// methods pass the speed multiplier.
	/// </summary>
	public double GetCurrentChanceOfOccurence(int turn, float gameSpeedMultiplier, double compoundChance, XmlNamedReference chanceCurveRef)
	{
		if (chanceCurveRef != null)
		{
			AnimationCurve chanceCurve = null;
			if (!animationCurveDatabase.TryGetValue(chanceCurveRef, out chanceCurve))
			{
				Diagnostics.LogError("Can't retrieve the animation curve {0} in database.", chanceCurveRef);
				return 0.0;
			}
			UnityEngine.Debug.Log("Chance curve name: " + chanceCurveRef.Name);
			return compoundChance + (double)chanceCurve.EvaluateWithScaledAxis(turn, gameSpeedMultiplier, 1f);
		}
		if (OccurenceChanceCurve != null)
		{
			UnityEngine.Debug.Log("Chance curve name: " + OccurenceChanceCurve.Name);
			return compoundChance + (double)OccurenceChanceCurve.EvaluateWithScaledAxis(turn, gameSpeedMultiplier, 1f);
		}
		return 0.0;
	}

	/// <summary>
	/// The roll is in [0, 1) and succeeds when it is below the threshold. A threshold of 1 or more
	/// always succeeds, and one of 0 or less never does. The same turn and world seed give the same
	/// roll on every call.
	/// </summary>
	public bool RollOccurenceChance(int turn, float gameSpeedMultiplier, double compoundChance, XmlNamedReference chanceCurveRef)
	{
		UnityEngine.Debug.Log("Season rng seed: " + turn + World.Seed + ", Compound chance: " + compoundChance);
		System.Random random = new System.Random(turn + World.Seed);
		UnityEngine.Debug.Log("Chance Threshold: " + GetCurrentChanceOfOccurence(turn, gameSpeedMultiplier, compoundChance, chanceCurveRef));
		double roll = random.NextDouble();
		UnityEngine.Debug.Log("Chance rolled: " + roll);
		return roll < GetCurrentChanceOfOccurence(turn, gameSpeedMultiplier, compoundChance, chanceCurveRef);
	}

	public void SetTurnInfo(int startTurn, int seasonDuration)
	{
		this.startTurn = startTurn;
		CurrentDuration = seasonDuration;
		// Example: start 10 and duration 5 give EndTurn 16, while duration 0 makes EndTurn equal
		// the start turn.
		EndTurn = ((seasonDuration != 0) ? (this.startTurn + CurrentDuration + 1) : this.startTurn);
	}

	/// <summary>
	/// Changes only the start turn, leaving CurrentDuration and EndTurn as they were.
	/// </summary>
	public void SetStartTurn(int startTurn)
	{
		this.startTurn = startTurn;
	}

	/// <summary>
	/// Yields the definition's tags first, then each additional effect's tags in list order. Null
	/// tag arrays are skipped, and duplicates are kept.
	/// </summary>
	public IEnumerable<string> GetGlobalTags()
	{
		if (SeasonDefinition.SimulationGlobalTags != null)
		{
			for (int globalTagsIndex = 0; globalTagsIndex < SeasonDefinition.SimulationGlobalTags.Length; globalTagsIndex++)
			{
				yield return SeasonDefinition.SimulationGlobalTags[globalTagsIndex];
			}
		}
		if (AdditionalSeasonEffects != null)
		{
			for (int seasonEffectIndex = 0; seasonEffectIndex < AdditionalSeasonEffects.Count; seasonEffectIndex++)
			{
				if (AdditionalSeasonEffects[seasonEffectIndex].SeasonEffectDefinition.SimulationGlobalTags == null)
				{
					continue;
				}
				for (int tagIndex = 0; tagIndex < AdditionalSeasonEffects[seasonEffectIndex].SeasonEffectDefinition.SimulationGlobalTags.Length; tagIndex++)
				{
					yield return AdditionalSeasonEffects[seasonEffectIndex].SeasonEffectDefinition.SimulationGlobalTags[tagIndex];
				}
			}
		}
	}
}
