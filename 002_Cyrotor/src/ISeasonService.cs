/*
 * Season service: it reports the current, next, predicted, winter and named seasons, together with
 * their start and end turns. It lists, scores, forces or removes season effects, and raises
 * SeasonChange and IncomingMadSeason. It also handles winter immunity bids by index, refreshes an
 * immune empire's descriptor, and computes a per-empire prayer orb cost.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;

public interface ISeasonService : IService
{
  event EventHandler<SeasonChangeEventArgs> SeasonChange;

  event EventHandler IncomingMadSeason;

  int[] ImmunityBids { get; }

  void ForceCurrentSeason(StaticString seasonType);

  bool ForcePickSeasonEffect(StaticString seasonEffectName);

  bool ForceRemoveSeasonEffect(StaticString seasonEffectName);

  Season GetCurrentSeason();

  /// <summary>
  /// Start turns estimated for an empire come as a minimum and a maximum. The GetExact methods
  /// below take only the season.
  /// </summary>
  int GetEstimatedSeasonMinimumStartTurn(Season season, Empire empire);

  int GetEstimatedSeasonMaximumStartTurn(Season season, Empire empire);

  int GetExactSeasonEndTurn(Season season);

  int GetExactSeasonStartTurn(Season season);

  int GetExactInitialSummerStartTurn();

  /// <summary>
  /// The season parameter defaults to null, so the method can be called with no arguments.
  /// </summary>
  Season GetNextSeason(Season season = null);

  Season GetNextPredictedSeason(Empire empire);

  Season GetSeasonByName(string seasonName);

  string GetSeasonIntensityName();

  Season GetWinterSeason();

  /// <summary>
  /// Displayed scores for an effect come either as an array indexed by empire or as a single value
  /// for a reference empire. A variant gives the last displayed score.
  /// </summary>
  int[] GetSeasonEffectDisplayedScoresByEmpireIndex(SeasonEffect seasonEffect);

  int GetSeasonEffectDisplayedScoreForEmpire(Empire referenceEmpire, SeasonEffect seasonEffect);

  int GetLastSeasonEffectDisplayedScoreForEmpire(Empire referenceEmpire, SeasonEffect seasonEffect);

  int GetSeasonEffectScore(SeasonEffect seasonEffect);

  List<SeasonEffect> GetAvailableSeasonEffects();

  List<SeasonEffect> GetCandidateEffectsForSeasonType(string seasonType);

  IEnumerable<SeasonEffect> GetLastEffectCandidates(StaticString seasonType);

  int GetImmunityBid(int empireIndex);

  bool HasBeenInitialized();

  bool IsCurrentSeason(Season season);

  void RefreshDescriptorForImmuneEmpire(Empire empire);

  void UpdateWinterImmunityBids(bool startWinter);

  /// <summary>
  /// Bids are placed by an int index with an int value, and GetImmunityBid reads them back by
  /// empire index.
  /// </summary>
  void WinterImmunityBid(int index, int value);

  float ComputePrayerOrbCost(Empire referenceEmpire);
}
