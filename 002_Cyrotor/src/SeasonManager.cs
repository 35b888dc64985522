/*
 * Runs the game's cycle of seasons (summer, winter and heat wave) and keeps every client in step
 * with it. On the server, GameServer_Turn_Begin either picks the starting season or, once the
 * current season reaches its EndTurn, calls ChangeSeason; ChangeSeason sets durations, rolls the
 * optional following season, settles effect votes, immunity bids and intensity, and
 * BroadcastSeasonChange then posts an OrderChangeSeason. Clients apply that order through
 * OverrideSeasonSettings, which updates season turns, counters, effect lists, descriptors, global
 * tags and frozen tiles before raising the season events. The shared state is the seasons list,
 * currentSeasonName, the candidate and available effect lists and the two counters, which WriteXml
 * saves and ReadXml restores. ReadXml fills the Season and SeasonEffect objects that Ignite
 * builds, and LoadGame then fills in settings the save lacked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class SeasonManager : GameAncillary, IXmlSerializable, IService, ISeasonService
{
    /// <summary>
    /// Raised by SendSeasonChangeEvent with the old and the new season; the old season is null for
    /// the launch-time resend from GameClient_LaunchAndReady and for the first broadcast.
    /// </summary>
    public event EventHandler<SeasonChangeEventArgs> SeasonChange;

    /// <summary>
    /// Raised with empty EventArgs on the last turn of the current season (EndTurn - 1) when the
    /// next season is a heat wave, from both the server and the client turn handlers and from
    /// OverrideSeasonSettings.
    /// </summary>
    public event EventHandler IncomingMadSeason;

    /// <summary>
    /// Static, so it outlives a single manager; Ignite sets it to null so handlers from an earlier
    /// game do not fire, and NotifyDustDepositsToggle is the only invoker.
    /// </summary>
    public static event SeasonManager.DustDepositsToggleEventHandler DustDepositsToggle;

    /// <summary>
    /// Compares by reference against the season found under currentSeasonName, so a Season from
    /// another list with the same definition does not count; returns false when there is no current
    /// season.
    /// </summary>
    bool ISeasonService.IsCurrentSeason(Season season)
    {
        ISeasonService seasonService = this;
        Season currentSeason = seasonService.GetCurrentSeason();
        return currentSeason != null && currentSeason == season;
    }

    /// <summary>
    /// True only for a winter whose global tags contain "FrozenWaterTile"; a null season yields
    /// false, which lets OverrideSeasonSettings pass a missing old season when it compares before
    /// and after.
    /// </summary>
    public bool DoesSeasonFreezeTiles(Season season)
    {
        return season != null && season.SeasonDefinition.SeasonType == Season.ReadOnlyWinter && season.GetGlobalTags().Contains("FrozenWaterTile");
    }

    /// <summary>
    /// Restores what WriteXml wrote, plus every older layout, keyed by the version attribute.
    /// Seasons and effects are matched by definition name against the lists Ignite built. An
    /// unmatched effect is read and dropped, and an unmatched season element is skipped. The reader
    /// is forward-only, so each branch must consume elements in exactly the order that version
    /// wrote them, or every later read goes out of alignment.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();
        reader.ReadStartElement();
        // From version 10 the counters and a block of per-effect vote state come first; version 11
        // inserts the mad-season settings between them.
        if (version >= 10)
        {
            this.CurrentSeasonNumber = reader.ReadElementString<int>("CurrentSeasonNumber");
            this.NumberOfPastYears = reader.ReadElementString<int>("NumberOfPastYears");
            if (version >= 11)
            {
                this.seasonDifficulty = reader.ReadElementString<string>("SeasonDifficulty");
                this.playWithMadSeason = reader.ReadElementString<bool>("PlayWithMadSeason");
                this.heatWaveDurationSetting = reader.ReadElementString<string>("HeatWaveDurationSetting");
                this.nextHeatWaveDuration = reader.ReadElementString<int>("NextHeatWaveDuration");
                this.followingSummerDuration = reader.ReadElementString<int>("FollowingSummerDuration");
                // The element name must match the one WriteXml writes character for character;
                // version 11 also stores this value a second time further down, and that later
                // read overwrites this one.
                this.compoundChance = reader.ReadElementString<double>("CompundChance");
                this.currentSeasonIntensityName = reader.ReadElementString<string>("CurrentSeasonIntensityName");
            }
            // The Count attribute is read while the reader still sits on the SeasonEffects start
            // tag, before ReadStartElement moves inside.
            int seasonEffectsCount = reader.GetAttribute<int>("Count");
            reader.ReadStartElement("SeasonEffects");
            for (int j = 0; j < seasonEffectsCount; j++)
            {
                // These four attributes sit on the SeasonEffect element and must be read before
                // ReadElementString consumes it.
                int drawCount = reader.GetAttribute<int>("DrawCount");
                int baseVotes = reader.GetAttribute<int>("BaseVotes");
                int voteCount = reader.GetAttribute<int>("VoteCount");
                int seasonIndexOfTheLastCandidate = reader.GetAttribute<int>("SeasonIndexOfTheLastCandidate");
                string seasonEffectName = reader.ReadElementString<string>("SeasonEffect");
                // Left null when the saved count is zero; LoadGame later replaces a null with an
                // array sized to the number of major empires.
                int[] displayedVoteCountByEmpire = null;
                int displayedVoteCountByEmpireCount = reader.GetAttribute<int>("Count");
                reader.ReadStartElement("DisplayedVoteCountByEmpire");
                if (displayedVoteCountByEmpireCount > 0)
                {
                    displayedVoteCountByEmpire = new int[displayedVoteCountByEmpireCount];
                }
                for (int k = 0; k < displayedVoteCountByEmpireCount; k++)
                {
                    displayedVoteCountByEmpire[k] = reader.ReadElementString<int>("DisplayedVoteValue");
                }
                reader.ReadEndElement("DisplayedVoteCountByEmpire");
                // An effect name not in this game's effect list has already been consumed from the
                // stream, so skipping the assignment keeps the reader aligned.
                SeasonEffect seasonEffect = this.GetSeasonEffectByName(seasonEffectName);
                if (seasonEffect != null)
                {
                    seasonEffect.DrawCount = drawCount;
                    seasonEffect.BaseVotes = baseVotes;
                    seasonEffect.VoteCount = voteCount;
                    seasonEffect.SeasonIndexOfTheLastCandidate = seasonIndexOfTheLastCandidate;
                    seasonEffect.DisplayedVoteCountByEmpire = displayedVoteCountByEmpire;
                }
            }
            reader.ReadEndElement("SeasonEffects");
        }
        int seasonCount = int.Parse(reader.GetAttribute("Count"));
        reader.ReadStartElement("Seasons");
        for (int i = 0; i < seasonCount; i++)
        {
            // Records whether the current Season element was consumed; if no loaded season
            // matched, reader.Skip drops the element so the next iteration starts on the next
            // sibling.
            bool seasonParsed = false;
            // Before version 3 Season elements carried no name, so the i-th saved element is taken
            // to be the season named legacySeasons[i], and it is copied into the loaded season
            // with that definition name.
            if (version < 3)
            {
                for (int d = 0; d < this.legacySeasons.Length; d++)
                {
                    if (this.seasons[d].SeasonDefinition.Name == this.legacySeasons[i])
                    {
                        reader.ReadStartElement("Season");
                        this.seasons[d].SetStartTurn(int.Parse(reader.ReadElementString("StartTurn")));
                        this.seasons[d].EstimatedStartTurn = int.Parse(reader.ReadElementString("EstimatedStartTurn"));
                        this.seasons[d].CurrentDuration = int.Parse(reader.ReadElementString("CurrentDuration"));
                        this.seasons[d].EndTurn = int.Parse(reader.ReadElementString("EndTurn"));
                        // Old layouts did not store a rolled follower; clearing it makes
                        // GetFollowingSeasonName fall back to the definition.
                        this.seasons[d].FollowingSeason = null;
                        reader.ReadEndElement("Season");
                        seasonParsed = true;
                    }
                }
            }
            else
            {
                // From version 3 each Season element names its definition in an attribute, read
                // before the element is entered.
                string seasonDefinitionName = reader.GetAttribute("SeasonDefinitionName");
                if (!string.IsNullOrEmpty(seasonDefinitionName))
                {
                    for (int l = 0; l < this.seasons.Count; l++)
                    {
                        if (this.seasons[l].SeasonDefinition.Name == seasonDefinitionName)
                        {
                            reader.ReadStartElement("Season");
                            this.seasons[l].SetStartTurn(int.Parse(reader.ReadElementString("StartTurn")));
                            this.seasons[l].EstimatedStartTurn = int.Parse(reader.ReadElementString("EstimatedStartTurn"));
                            this.seasons[l].CurrentDuration = int.Parse(reader.ReadElementString("CurrentDuration"));
                            this.seasons[l].EndTurn = int.Parse(reader.ReadElementString("EndTurn"));
                            this.seasons[l].FollowingSeason = null;
                            // Version 10 stores additional effects but no FollowingSeason; version
                            // 11 stores both, in that order.
                            if (version >= 10)
                            {
                                if (version >= 11)
                                {
                                    this.seasons[l].FollowingSeason = reader.ReadElementString("FollowingSeason");
                                }
                                int additionalEffectsCount = reader.GetAttribute<int>("Count");
                                reader.ReadStartElement("AdditionalSeasonEffects");
                                for (int j = 0; j < additionalEffectsCount; j++)
                                {
                                    string additionalEffectName = reader.ReadElementString<string>("SeasonEffect");
                                    SeasonEffect additionalSeasonEffect = this.GetSeasonEffectByName(additionalEffectName);
                                    if (additionalSeasonEffect != null)
                                    {
                                        // Saved effects are appended to the season's list;
                                        // LoadGame later calls DiscardAppliedSeasonEffects to pull
                                        // them out of the draw pool.
                                        this.seasons[l].AdditionalSeasonEffects.Add(additionalSeasonEffect);
                                    }
                                }
                                reader.ReadEndElement("AdditionalSeasonEffects");
                            }
                            reader.ReadEndElement("Season");
                            seasonParsed = true;
                        }
                    }
                }
            }
            if (!seasonParsed)
            {
                reader.Skip();
            }
        }
        reader.ReadEndElement("Seasons");
        Season currentSeason = null;
        // Before version 3 the current season was saved as an index into legacySeasons, so
        // currentSeasonName is rebuilt from the matching definition; if no season matches,
        // currentSeason stays null.
        if (version < 3)
        {
            int currentSeasonIndex = int.Parse(reader.ReadElementString("CurrentSeasonIndex"));
            for (int m = 0; m < this.seasons.Count; m++)
            {
                if (this.seasons[m].SeasonDefinition.Name == this.legacySeasons[currentSeasonIndex])
                {
                    this.currentSeasonName = (string)this.seasons[m].SeasonDefinition.Name;
                    currentSeason = this.seasons[m];
                }
            }
        }
        else
        {
            this.currentSeasonName = reader.ReadElementString("CurrentSeasonName");
            if (!string.IsNullOrEmpty(this.currentSeasonName))
            {
                for (int m = 0; m < this.seasons.Count; m++)
                {
                    if (this.seasons[m].SeasonDefinition.Name == this.currentSeasonName)
                    {
                        currentSeason = this.seasons[m];
                    }
                }
            }
        }
        // Saves older than 11 had no mad-season chance, so it starts at 1.0, and the empty
        // intensity name is turned into NoSeasonIntensity by LoadGame.
        if (version >= 11)
        {
            this.compoundChance = reader.ReadElementString<double>("MadSeasonCompoundChance");
        }
        else
        {
            this.compoundChance = 1.0;
            this.currentSeasonIntensityName = string.Empty;
        }
        // Versions 2 and 3 derive the season counter as two seasons per past year, plus one if the
        // current season is a winter: 3 past winters during winter gives 7, during summer gives 6.
        if (version >= 2 && version < 4)
        {
            this.NumberOfPastYears = reader.GetAttribute<int>("NumberOfPastWinters");
            this.CurrentSeasonNumber = 2 * this.NumberOfPastYears;
            if (currentSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
            {
                this.CurrentSeasonNumber++;
            }
            int effectsCount = reader.GetAttribute<int>("Count");
            reader.ReadStartElement("ClosedListOfPastWintersSeasonEffects");
            // Past winters' effects are attached to the winter reached from the current season and
            // taken out of availableSeasonEffects so they cannot be drawn again.
            Season winterSeason = this.GetFirstSeasonOfTypeWinter(currentSeason);
            if (winterSeason == null)
            {
                // With no winter to attach to, the whole list is skipped instead of read.
                reader.Skip();
            }
            else
            {
                for (int j = 0; j < effectsCount; j++)
                {
                    string effectName = reader.ReadElementString<string>("SeasonEffect");
                    SeasonEffect seasonEffect = this.GetSeasonEffectByName(effectName);
                    if (seasonEffect != null)
                    {
                        winterSeason.AdditionalSeasonEffects.Add(seasonEffect);
                        this.availableSeasonEffects.Remove(seasonEffect);
                    }
                }
            }
            reader.ReadEndElement("ClosedListOfPastWintersSeasonEffects");
        }
        else if (version >= 4)
        {
            // From version 10 on, the counters are part of the block read at the top of this
            // method. Only versions 4–9 still derive them here, the same way as versions 2–3.
            if (version < 10)
            {
                this.NumberOfPastYears = reader.ReadElementString<int>("NumberOfPastYears");
                this.CurrentSeasonNumber = 2 * this.NumberOfPastYears;
                if (currentSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
                {
                    this.CurrentSeasonNumber++;
                }
            }
            // Version 5 wrote a selection index and a vote list that nothing reads now; both are
            // skipped by name to stay aligned.
            if (version == 5)
            {
                reader.Skip("SelectedSeasonEffectLocalIndex");
            }
            // Up to version 10 the winter candidates were saved as "PreselectedSeasonEffects";
            // later saves split candidates into a winter list and a heat-wave list.
            string effectsTag = "PreselectedSeasonEffects";
            if (version > 10)
            {
                effectsTag = "PreselectedWinterSeasonEffects";
            }
            int effectsCount = reader.GetAttribute<int>("Count");
            reader.ReadStartElement(effectsTag);
            for (int j = 0; j < effectsCount; j++)
            {
                int drawCount = 0;
                int voteCount = 0;
                // Before version 10 draw and vote counts were stored on each candidate; from 10
                // they come from the SeasonEffects block read at the top.
                if (version < 10)
                {
                    drawCount = reader.GetAttribute<int>("DrawCount");
                    voteCount = reader.GetAttribute<int>("VoteCount");
                }
                string effectName = reader.ReadElementString<string>("SeasonEffect");
                SeasonEffect seasonEffect = this.GetSeasonEffectByName(effectName);
                if (seasonEffect != null)
                {
                    if (version < 10)
                    {
                        seasonEffect.DrawCount = drawCount;
                        seasonEffect.VoteCount = voteCount;
                    }
                    this.winterCandidateSeasonEffects.Add(seasonEffect);
                }
            }
            reader.ReadEndElement(effectsTag);
            if (version > 10)
            {
                effectsCount = reader.GetAttribute<int>("Count");
                reader.ReadStartElement("PreselectedHeatWaveSeasonEffects");
                for (int j = 0; j < effectsCount; j++)
                {
                    string effectName = reader.ReadElementString<string>("SeasonEffect");
                    SeasonEffect seasonEffect = this.GetSeasonEffectByName(effectName);
                    if (seasonEffect != null)
                    {
                        this.heatWaveCandidateSeasonEffects.Add(seasonEffect);
                    }
                }
                reader.ReadEndElement("PreselectedHeatWaveSeasonEffects");
            }
            if (version == 5)
            {
                reader.Skip("PreselectedSeasonEffectsVotesLocal");
            }
            // Versions 4 to 9 also stored the effects already chosen and each effect's draw
            // history as separate lists.
            if (version < 10)
            {
                effectsCount = reader.GetAttribute<int>("Count");
                reader.ReadStartElement("SelectedSeasonEffects");
                Season winterSeason = this.GetFirstSeasonOfTypeWinter(currentSeason);
                if (winterSeason == null)
                {
                    reader.Skip();
                }
                else
                {
                    for (int j = 0; j < effectsCount; j++)
                    {
                        string effectName = reader.ReadElementString<string>("SeasonEffect");
                        SeasonEffect seasonEffect = this.GetSeasonEffectByName(effectName);
                        if (seasonEffect != null)
                        {
                            winterSeason.AdditionalSeasonEffects.Add(seasonEffect);
                        }
                    }
                }
                reader.ReadEndElement("SelectedSeasonEffects");
                effectsCount = reader.GetAttribute<int>("Count");
                reader.ReadStartElement("AlreadyDrawedSeasonEffects");
                for (int j = 0; j < effectsCount; j++)
                {
                    int drawCount = reader.GetAttribute<int>("DrawCount");
                    string effectName = reader.ReadElementString<string>("SeasonEffect");
                    // A zero draw count is not applied, so the effect keeps the value it had.
                    if (drawCount != 0)
                    {
                        SeasonEffect seasonEffect = this.GetSeasonEffectByName(effectName);
                        if (seasonEffect != null)
                        {
                            seasonEffect.DrawCount = drawCount;
                        }
                    }
                }
                reader.ReadEndElement("AlreadyDrawedSeasonEffects");
            }
        }
        // The bid array is sized to the current number of major empires, not to the saved count,
        // and saved values are placed by position.
        if (version >= 5)
        {
            int immunityBidCount = reader.GetAttribute<int>("Count");
            this.immunityBids = new int[(from empire in this.Game.Empires
                                         where empire is MajorEmpire
                                         select empire).Count<Empire>()];
            reader.ReadStartElement("ImmunityBids");
            for (int j = 0; j < immunityBidCount; j++)
            {
                this.immunityBids[j] = reader.ReadElementString<int>("BidValue");
            }
            reader.ReadEndElement("ImmunityBids");
        }
        // Versions 8 and 9 saved last summer's candidates as a name list and a parallel vote list.
        // Each name found is marked as a candidate at the current season number, and votes are
        // matched to candidates by position; extra vote entries are skipped.
        if (version >= 8 && version < 10)
        {
            int lastCandidateCount = reader.GetAttribute<int>("Count");
            List<SeasonEffect> currentSeasonEffectCandidates = new List<SeasonEffect>();
            reader.ReadStartElement("LastSummerSeasonEffectCandidatesNames");
            for (int j = 0; j < lastCandidateCount; j++)
            {
                string lastCandidateName = reader.ReadElementString("CandidateName");
                for (int l = 0; l < this.seasonEffects.Count; l++)
                {
                    if (this.seasonEffects[l].SeasonEffectDefinition.Name == lastCandidateName)
                    {
                        this.seasonEffects[l].SeasonIndexOfTheLastCandidate = this.CurrentSeasonNumber;
                        currentSeasonEffectCandidates.Add(this.seasonEffects[l]);
                        break;
                    }
                }
            }
            reader.ReadEndElement("LastSummerSeasonEffectCandidatesNames");
            int lastCandidateVotesCount = reader.GetAttribute<int>("Count");
            reader.ReadStartElement("LastSummerSeasonEffectCandidatesVotes");
            for (int j = 0; j < lastCandidateVotesCount; j++)
            {
                if (j >= lastCandidateVotesCount || j >= currentSeasonEffectCandidates.Count)
                {
                    reader.Skip();
                }
                else
                {
                    currentSeasonEffectCandidates[j].VoteCount = reader.ReadElementString<int>("CandidateVotes");
                }
            }
            reader.ReadEndElement("LastSummerSeasonEffectCandidatesVotes");
        }
    }

    /// <summary>
    /// Writes the version 11 layout only. The element order here is exactly what ReadXml's version
    /// 11 path consumes, so adding or moving an element needs the matching change there. The
    /// compound chance appears twice, once in the header and once after CurrentSeasonName.
    /// </summary>
    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
        writer.WriteVersionAttribute(11);
        writer.WriteElementString<int>("CurrentSeasonNumber", this.CurrentSeasonNumber);
        writer.WriteElementString<int>("NumberOfPastYears", this.NumberOfPastYears);
        writer.WriteElementString("SeasonDifficulty", this.seasonDifficulty);
        writer.WriteElementString<bool>("PlayWithMadSeason", this.playWithMadSeason);
        writer.WriteElementString("HeatWaveDurationSetting", this.heatWaveDurationSetting);
        writer.WriteElementString<int>("NextHeatWaveDuration", this.nextHeatWaveDuration);
        writer.WriteElementString<int>("FollowingSummerDuration", this.followingSummerDuration);
        writer.WriteElementString<double>("CompundChance", this.compoundChance);
        writer.WriteElementString("CurrentSeasonIntensityName", this.currentSeasonIntensityName);
        writer.WriteStartElement("SeasonEffects");
        writer.WriteAttributeString<int>("Count", this.seasonEffects.Count);
        for (int i = 0; i < this.seasonEffects.Count; i++)
        {
            SeasonEffect seasonEffect = this.seasonEffects[i];
            // The SeasonEffect element is closed before DisplayedVoteCountByEmpire opens, so both
            // are siblings inside SeasonEffects, which is the shape ReadXml reads.
            writer.WriteStartElement("SeasonEffect");
            writer.WriteAttributeString<int>("DrawCount", seasonEffect.DrawCount);
            writer.WriteAttributeString<int>("BaseVotes", seasonEffect.BaseVotes);
            writer.WriteAttributeString<int>("VoteCount", seasonEffect.VoteCount);
            writer.WriteAttributeString<int>("SeasonIndexOfTheLastCandidate", seasonEffect.SeasonIndexOfTheLastCandidate);
            writer.WriteString((string)seasonEffect.SeasonEffectDefinition.Name);
            writer.WriteEndElement();
            writer.WriteStartElement("DisplayedVoteCountByEmpire");
            // A null array is written as Count 0 with no values, and ReadXml turns that back into
            // null.
            if (seasonEffect.DisplayedVoteCountByEmpire != null)
            {
                writer.WriteAttributeString<int>("Count", seasonEffect.DisplayedVoteCountByEmpire.Length);
                for (int j = 0; j < seasonEffect.DisplayedVoteCountByEmpire.Length; j++)
                {
                    writer.WriteElementString<int>("DisplayedVoteValue", seasonEffect.DisplayedVoteCountByEmpire[j]);
                }
            }
            else
            {
                writer.WriteAttributeString<int>("Count", 0);
            }
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
        writer.WriteStartElement("Seasons");
        writer.WriteAttributeString<int>("Count", this.seasons.Count);
        for (int k = 0; k < this.seasons.Count; k++)
        {
            Season season = this.seasons[k];
            writer.WriteStartElement("Season");
            // The definition name goes into an attribute so ReadXml can pick the matching season
            // before entering the element.
            writer.WriteAttributeString<StaticString>("SeasonDefinitionName", season.SeasonDefinition.Name);
            writer.WriteElementString<int>("StartTurn", season.StartTurn);
            writer.WriteElementString<int>("EstimatedStartTurn", season.EstimatedStartTurn);
            writer.WriteElementString<int>("CurrentDuration", season.CurrentDuration);
            writer.WriteElementString<int>("EndTurn", season.EndTurn);
            // Written for every season, even when empty; it holds the rolled follower set by
            // ChangeSeason or GameServer_Turn_Begin.
            writer.WriteElementString("FollowingSeason", season.FollowingSeason);
            writer.WriteStartElement("AdditionalSeasonEffects");
            writer.WriteAttributeString<int>("Count", season.AdditionalSeasonEffects.Count);
            for (int l = 0; l < season.AdditionalSeasonEffects.Count; l++)
            {
                writer.WriteStartElement("SeasonEffect");
                writer.WriteString((string)season.AdditionalSeasonEffects[l].SeasonEffectDefinition.Name);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
        writer.WriteElementString("CurrentSeasonName", this.currentSeasonName);
        writer.WriteElementString<double>("MadSeasonCompoundChance", this.compoundChance);
        // The winter candidates use the post-10 element name, which ReadXml selects when the
        // version is above 10.
        writer.WriteStartElement("PreselectedWinterSeasonEffects");
        writer.WriteAttributeString<int>("Count", this.winterCandidateSeasonEffects.Count);
        for (int m = 0; m < this.winterCandidateSeasonEffects.Count; m++)
        {
            writer.WriteStartElement("SeasonEffect");
            writer.WriteString((string)this.winterCandidateSeasonEffects[m].SeasonEffectDefinition.Name);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
        writer.WriteStartElement("PreselectedHeatWaveSeasonEffects");
        writer.WriteAttributeString<int>("Count", this.heatWaveCandidateSeasonEffects.Count);
        for (int n = 0; n < this.heatWaveCandidateSeasonEffects.Count; n++)
        {
            writer.WriteStartElement("SeasonEffect");
            writer.WriteString((string)this.heatWaveCandidateSeasonEffects[n].SeasonEffectDefinition.Name);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
        writer.WriteStartElement("ImmunityBids");
        // Relies on immunityBids having been allocated by ReadXml or LoadGame before the first
        // save.
        writer.WriteAttributeString<int>("Count", this.immunityBids.Length);
        for (int b = 0; b < this.immunityBids.Length; b++)
        {
            writer.WriteElementString<int>("BidValue", this.immunityBids[b]);
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Collects season and, depth first, every season reachable through definition-level following
    /// links (the optional follower when HasOptionalSeason holds). A season already in
    /// treatedSeasons ends the walk, so a closed loop like summer to winter to summer stops, and a
    /// season that names itself as follower stops at once.
    /// </summary>
    private void GetCycleSeasons(Season season, ref List<Season> treatedSeasons)
    {
        if (treatedSeasons.Contains(season))
        {
            return;
        }
        treatedSeasons.Add(season);
        if (season.SeasonDefinition.Name == this.GetFollowingSeasonNameFromDefinition(season))
        {
            return;
        }
        for (int i = 0; i < this.seasons.Count; i++)
        {
            if (this.seasons[i] != season && this.seasons[i].SeasonDefinition.Name == this.GetFollowingSeasonNameFromDefinition(season))
            {
                this.GetCycleSeasons(this.seasons[i], ref treatedSeasons);
            }
        }
    }

    /// <summary>
    /// Linear search by definition name over the master effect list; returns null when that list is
    /// not built yet or the name is unknown, and ReadXml treats null as drop this entry.
    /// </summary>
    private SeasonEffect GetSeasonEffectByName(string name)
    {
        if (this.seasonEffects == null)
        {
            return null;
        }
        for (int i = 0; i < this.seasonEffects.Count; i++)
        {
            if (this.seasonEffects[i].SeasonEffectDefinition.Name == name)
            {
                return this.seasonEffects[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the current season if it is a winter; otherwise it steps through following seasons,
    /// using a rolled FollowingSeason where one is set. It gives up on a missing link, or one step
    /// after passing the starting season again: in a summer, heat wave, summer loop with no winter
    /// it visits heat wave, summer, heat wave and returns null.
    /// </summary>
    private Season GetFirstSeasonOfTypeWinter(Season currentSeason)
    {
        if (currentSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
        {
            return currentSeason;
        }
        Season firstSeasonOfTypeWinter = this.GetFollowingSeason(currentSeason, false);
        bool firstLoop = true;
        while (firstLoop)
        {
            if (firstSeasonOfTypeWinter == null)
            {
                return null;
            }
            if (firstSeasonOfTypeWinter.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
            {
                return firstSeasonOfTypeWinter;
            }
            if (currentSeason == firstSeasonOfTypeWinter && firstLoop)
            {
                firstLoop = false;
            }
            firstSeasonOfTypeWinter = this.GetFollowingSeason(firstSeasonOfTypeWinter, false);
        }
        return null;
    }

    /// <summary>
    /// -1 after Ignite means not restored yet; LoadGame then takes it from an empire property, and
    /// OverrideSeasonSettings adds one per season change once the first broadcast is done.
    /// </summary>
    public int CurrentSeasonNumber { get; private set; }

    /// <summary>
    /// Advanced by OverrideSeasonSettings when the season being left is the starting season; gates
    /// which effects PickNextSeasonEffectsCandidates may draw.
    /// </summary>
    public int NumberOfPastYears { get; private set; }

    /// <summary>
    /// Indexed by major empire index and returned as the live array, so callers see later changes.
    /// </summary>
    public int[] ImmunityBids
    {
        get
        {
            return this.immunityBids;
        }
    }

    public bool PlayWithMadSeason
    {
        get
        {
            return this.playWithMadSeason;
        }
    }

    public string HeatWaveDuration
    {
        get
        {
            return this.heatWaveDurationSetting;
        }
    }

    /// <summary>
    /// Null when no intensity is active or the saved intensity name is not in the database.
    /// </summary>
    public SeasonIntensityDefinition CurrentIntensityDefinition
    {
        get
        {
            return this.currentIntensityDefinition;
        }
    }

    /// <summary>
    /// Looked up again on every access, through the repository's control interface, as the
    /// controller with id "server".
    /// </summary>
    private PlayerController ServerPlayerController
    {
        get
        {
            IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
            IPlayerControllerRepositoryControl repositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
            if (repositoryControl == null)
            {
                Diagnostics.LogError("Fail getting PlayerController !");
            }
            return repositoryControl.GetPlayerControllerById("server");
        }
    }

    /// <summary>
    /// Registers this manager as the ISeasonService, caches the game, event and downloadable
    /// content services, and reads the starting season type, defaulting to "Summer".
    /// GetStartingSeason joins it to the difficulty, so "Vanilla" and "Summer" select the
    /// definition "VanillaSummer".
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        serviceContainer.AddService<ISeasonService>(this);
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null)
        {
            this.game = (gameService.Game as Game);
        }
        this.eventService = Services.GetService<IEventService>();
        if (this.eventService == null)
        {
            Diagnostics.LogError("Wasn't able to find the event service.");
        }
        this.downloadableContentService = Services.GetService<IDownloadableContentService>();
        if (this.downloadableContentService == null)
        {
            Diagnostics.LogError("Wasn't able to find the downloadable service.");
        }
        this.startingSeasonType = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Ancillaries/Season/StartingSeason", "Summer");
        if (string.IsNullOrEmpty(this.startingSeasonType))
        {
            this.startingSeasonType = "Summer";
        }
        yield break;
    }

    /// <summary>
    /// Resets all per-game state. The -1 counters tell LoadGame to restore them, and an empty
    /// currentSeasonName makes GameServer_Turn_Begin start a new cycle. Seasons are built from the
    /// definition database and effects from the effect database. The available pool starts as every
    /// effect, and both candidate lists start empty.
    /// </summary>
    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);
        // Drops subscribers left from an earlier game on the static event.
        SeasonManager.DustDepositsToggle = null;
        this.CurrentSeasonNumber = -1;
        this.NumberOfPastYears = -1;
        string prayerCostFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue("Gameplay/Ancillaries/Orb/PrayerOrbCost");
        // The formula is tokenized once here and evaluated per empire in ComputePrayerOrbCost.
        this.prayerCostFormulaTokens = Interpreter.InfixTransform(prayerCostFormula);
        this.interpreterContext = new InterpreterContext(null);
        this.seasons = null;
        this.currentSeasonName = string.Empty;
        this.initialBroadcastDone = false;
        IDatabase<SeasonDefinition> database = Databases.GetDatabase<SeasonDefinition>(false);
        if (database == null)
        {
            Diagnostics.LogError("Failed to retrieve the database of season definitions.");
        }
        else
        {
            List<string> alreadyRegisteredAsFollowingSeason = new List<string>();
            SeasonDefinition[] seasonDefinitions = database.GetValues();
            this.seasons = new List<Season>();
            for (int i = 0; i < seasonDefinitions.Length; i++)
            {
                // A season is kept only if every DownloadableContentPrerequisite names shared
                // content; prerequisites of other kinds are not checked here.
                bool shared = true;
                if (seasonDefinitions[i].Prerequisites != null)
                {
                    foreach (Prerequisite prerequisite in seasonDefinitions[i].Prerequisites)
                    {
                        if (prerequisite is DownloadableContentPrerequisite)
                        {
                            DownloadableContentPrerequisite downloadableContentPrerequisite = prerequisite as DownloadableContentPrerequisite;
                            if (!this.downloadableContentService.IsShared(downloadableContentPrerequisite.DownloadableContentName))
                            {
                                shared = false;
                                break;
                            }
                        }
                    }
                }
                if (shared)
                {
                    this.seasons.Add(new Season(seasonDefinitions[i]));
                    // Builds the following-season name without rolling, to detect two seasons
                    // naming the same follower; a duplicate is logged, but the season is still
                    // kept.
                    string followingSeason = this.GetFollowingSeasonName(this.seasons.Last<Season>(), false);
                    if (!string.IsNullOrEmpty(followingSeason))
                    {
                        if (alreadyRegisteredAsFollowingSeason.Contains(followingSeason))
                        {
                            Diagnostics.LogError("Season '{0}' is registered as following a season by multiple seasons.", new object[]
                            {
                                followingSeason
                            });
                        }
                        else
                        {
                            alreadyRegisteredAsFollowingSeason.Add(followingSeason);
                        }
                    }
                }
            }
        }
        this.simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        if (this.simulationDescriptorDatabase == null)
        {
            Diagnostics.LogError("Failed to retrieve the simulation descriptor database.");
        }
        this.seasonIntensityDatabase = Databases.GetDatabase<SeasonIntensityDefinition>(false);
        if (this.seasonIntensityDatabase == null)
        {
            Diagnostics.LogError("Failed to retrieve the season intensity definition database.");
        }
        SeasonEffectDefinition[] seasonEffectDefinitions = Databases.GetDatabase<SeasonEffectDefinition>(false).ToArray<SeasonEffectDefinition>();
        this.seasonEffects = new List<SeasonEffect>();
        for (int j = 0; j < seasonEffectDefinitions.Length; j++)
        {
            // Effect prerequisites are checked against a null context, so only effects whose
            // prerequisites pass without a simulation object are loaded.
            if (seasonEffectDefinitions[j].CheckPrerequisites(null))
            {
                this.seasonEffects.Add(new SeasonEffect(seasonEffectDefinitions[j]));
            }
        }
        // A separate list, so removing used effects from the pool leaves seasonEffects, the master
        // list used for lookup and saving, intact.
        this.availableSeasonEffects = new List<SeasonEffect>(this.seasonEffects);
        this.winterCandidateSeasonEffects = new List<SeasonEffect>();
        this.heatWaveCandidateSeasonEffects = new List<SeasonEffect>();
        yield break;
    }

    /// <summary>
    /// Fills in what the save did not carry. Settings come from the application registry, and the
    /// heat-wave definition resolves with a fallback to the default setting. Per-empire arrays are
    /// sized, and the counters come from empire properties if still -1. Then the game speed, the
    /// frozen water map and the infinite-season settings are read. Finally the ruin dust tag is
    /// re-added and effects already applied are removed from the pool.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        // Empty for a new game and for saves older than version 11.
        if (string.IsNullOrEmpty(this.seasonDifficulty))
        {
            bool advancedSeasons = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(SeasonManager.Registers.AdvancedSeasons, false);
            if (advancedSeasons)
            {
                this.seasonDifficulty = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(SeasonManager.Registers.SeasonDifficulty, "Vanilla");
            }
            else
            {
                this.seasonDifficulty = "Vanilla";
            }
        }
        // Without mad seasons the setting becomes "NoMadSeason", which normally matches no
        // heat-wave definition and so falls back to the default below.
        if (string.IsNullOrEmpty(this.heatWaveDurationSetting))
        {
            this.playWithMadSeason = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(SeasonManager.Registers.PlayWithMadSeason, true);
            if (this.playWithMadSeason)
            {
                this.heatWaveDurationSetting = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(SeasonManager.Registers.MadSeasonType, SeasonManager.DefaultMadSeasonSetting.ToString());
            }
            else
            {
                this.heatWaveDurationSetting = "NoMadSeason";
            }
        }
        // The heat-wave definition name is the duration setting followed by the heat-wave season
        // type; if no season has that name, the name built from DefaultMadSeasonSetting is tried.
        string madSeasonDurationSetting = this.heatWaveDurationSetting + (string)Season.ReadOnlyHeatWave;
        this.FindMadSeasonSetting(madSeasonDurationSetting);
        // FindMadSeasonSetting leaves the field unchanged when nothing matches, so this null check
        // only detects a miss while the field is still unset.
        if (this.heatWaveDurationDefinition == null)
        {
            madSeasonDurationSetting = (string)SeasonManager.DefaultMadSeasonSetting + (string)Season.ReadOnlyHeatWave;
            this.FindMadSeasonSetting(madSeasonDurationSetting);
        }
        if (string.IsNullOrEmpty(this.currentSeasonIntensityName))
        {
            this.currentSeasonIntensityName = (string)SeasonManager.NoSeasonIntensity;
        }
        // An intensity name that is neither NoSeasonIntensity nor in the database leaves
        // currentIntensityDefinition null.
        if (this.currentSeasonIntensityName != SeasonManager.NoSeasonIntensity && !this.seasonIntensityDatabase.TryGetValue(this.currentSeasonIntensityName, out this.currentIntensityDefinition))
        {
            this.currentIntensityDefinition = null;
        }
        this.isLoadTurn = true;
        // Cached major empires; their count is what the displayed-score getters compare array
        // lengths against.
        this.majorEmpires = Array.FindAll<Empire>(game.Empires, (Empire empire) => empire is MajorEmpire).Cast<MajorEmpire>().ToArray<MajorEmpire>();
        Diagnostics.Assert(this.majorEmpires != null && this.majorEmpires.Length > 0);
        // Gives each effect one displayed vote slot per major empire, so
        // GetSeasonEffectDisplayedScoreForEmpire can index by empire Index.
        for (int i = 0; i < this.seasonEffects.Count; i++)
        {
            if (this.seasonEffects[i].DisplayedVoteCountByEmpire == null)
            {
                this.seasonEffects[i].DisplayedVoteCountByEmpire = new int[this.majorEmpires.Length];
            }
        }
        // Still -1 when the save did not restore the counters, such as in a new game; both
        // counters are then taken from the first empire's properties, and current winter
        // candidates are stamped with that season number.
        if (this.CurrentSeasonNumber < 0)
        {
            this.CurrentSeasonNumber = Mathf.RoundToInt(base.Game.Empires[0].GetPropertyValue("NumberOfPastSeasons"));
            this.NumberOfPastYears = Mathf.RoundToInt(base.Game.Empires[0].GetPropertyValue("NumberOfPastWinters"));
            if (this.winterCandidateSeasonEffects != null)
            {
                for (int j = 0; j < this.winterCandidateSeasonEffects.Count; j++)
                {
                    this.winterCandidateSeasonEffects[j].SeasonIndexOfTheLastCandidate = this.CurrentSeasonNumber;
                }
            }
        }
        // Takes the multiplier from the last lesser empire in the array; if there is none, the
        // field keeps its previous value.
        for (int k = game.Empires.Length - 1; k >= 0; k--)
        {
            LesserEmpire lesserEmpire = game.Empires[k] as LesserEmpire;
            if (lesserEmpire != null)
            {
                this.gameSpeedMultiplier = lesserEmpire.GetPropertyValue(SimulationProperties.GameSpeedMultiplier);
                break;
            }
        }
        if (this.immunityBids == null)
        {
            this.immunityBids = new int[(from empire in base.Game.Empires
                                         where empire is MajorEmpire
                                         select empire).Count<Empire>()];
        }
        if (this.frozenWaterMap == null)
        {
            this.frozenWaterMap = (this.game.World.Atlas.GetMap((string)WorldAtlas.Maps.WaterState) as GridMap<byte>);
        }
        this.infiniteSeasonDefinitionName = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Ancillaries/Season/InfiniteSeasonDefinitionName", string.Empty);
        // The configured turn is scaled by game speed: the default 275 at a multiplier of 1.2
        // gives 330.
        this.infiniteSeasonStartingTurn = Mathf.RoundToInt(Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("Gameplay/Ancillaries/Season/InfiniteSeasonStartingTurn", 275) * this.gameSpeedMultiplier);
        // If the loaded game is in a heat wave and the ruin dust tag is missing, it is added back
        // so the heat wave state holds after loading.
        if (!string.IsNullOrEmpty(this.currentSeasonName) && this.GetCurrentSeason().SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave && !SimulationGlobal.GlobalTagsContains(SeasonManager.RuinDustDepositsTag))
        {
            SimulationGlobal.AddGlobalTag(SeasonManager.RuinDustDepositsTag, false);
        }
        // Effects the save attached to seasons are taken out of the draw pool so they are not
        // drawn a second time.
        this.DiscardAppliedSeasonEffects();
        yield break;
    }

    /// <summary>
    /// Picks the first heat-wave season whose definition name equals the given name; no match
    /// leaves heatWaveDurationDefinition as it was.
    /// </summary>
    private void FindMadSeasonSetting(string heatWaveDurationName)
    {
        for (int i = 0; i < this.seasons.Count; i++)
        {
            if (this.seasons[i].SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave && this.seasons[i].SeasonDefinition.Name == heatWaveDurationName)
            {
                this.heatWaveDurationDefinition = this.seasons[i].SeasonDefinition;
                break;
            }
        }
    }

    /// <summary>
    /// Server turn step, in three cases. With no current season it starts the cycle: rolls the
    /// follower, computes durations and broadcasts. After a load, until the first broadcast is
    /// applied, it rebroadcasts the current season without changing it. Otherwise it warns one turn
    /// ahead of a heat wave and changes season once the turn reaches EndTurn.
    /// </summary>
    public void GameServer_Turn_Begin()
    {
        Season currentSeason = (!string.IsNullOrEmpty(this.currentSeasonName)) ? this.GetCurrentSeason() : null;
        if (string.IsNullOrEmpty(this.currentSeasonName) || currentSeason == null)
        {
            Season startingSeason = this.GetStartingSeason();
            Diagnostics.Assert(startingSeason != null);
            if (this.HasOptionalSeason(startingSeason))
            {
                // Rolls the follower once and stores it. A hit sets compoundChance to 0; a miss
                // stores half of the current occurrence chance, so 0.4 becomes 0.2 for the next
                // roll.
                string followingSeasonName = this.GetFollowingSeasonName(startingSeason, true);
                Debug.Log("Starting season name: " + (string)startingSeason.SeasonDefinition.Name + " Optional season name: " + startingSeason.SeasonDefinition.OptionalFollowingSeason + " Rolled following season: " + followingSeasonName);
                startingSeason.FollowingSeason = followingSeasonName;
                if (followingSeasonName == startingSeason.SeasonDefinition.OptionalFollowingSeason)
                {
                    this.compoundChance = 0.0;
                }
                else
                {
                    Season optionalSeason = this.GetSeasonByName(startingSeason.SeasonDefinition.OptionalFollowingSeason);
                    Debug.Log("Current chance of mad season: " + optionalSeason.GetCurrentChanceOfOccurence(this.game.Turn, this.gameSpeedMultiplier, this.compoundChance, this.heatWaveDurationDefinition.SeasonOccurenceChance));
                    this.compoundChance = optionalSeason.GetCurrentChanceOfOccurence(this.game.Turn, this.gameSpeedMultiplier, this.compoundChance, this.heatWaveDurationDefinition.SeasonOccurenceChance) / 2.0;
                    Debug.Log("New compound chance: " + this.compoundChance);
                }
            }
            this.currentSeasonName = (string)startingSeason.SeasonDefinition.Name;
            // isFirstSummer is true only for this starting season, and it is passed to the
            // heat-wave duration computation.
            int startingSeasonDuration = this.GetSeasonDuration(startingSeason, this.game.Turn, this.gameSpeedMultiplier, true);
            startingSeason.SetTurnInfo(this.game.Turn, startingSeasonDuration);
            this.ComputeSeasonEstimatedStartTurn(startingSeason);
            this.UpdateFollowingSeasonsInfo(startingSeason, false);
            this.BroadcastSeasonChange(startingSeason, null);
            return;
        }
        // initialBroadcastDone stays false until OverrideSeasonSettings runs, so after a load the
        // current season is rebroadcast with no old season, letting clients reapply it without
        // advancing the cycle.
        if (!this.initialBroadcastDone && this.Game.Turn < (long)currentSeason.EndTurn)
        {
            if (currentSeason != null)
            {
                this.BroadcastSeasonChange(currentSeason, null);
            }
            return;
        }
        // The warning fires on the turn before the season ends: with EndTurn 30 it fires at turn
        // 29.
        if (currentSeason != null && (long)(currentSeason.EndTurn - 1) == this.Game.Turn)
        {
            Season nextSeason = this.GetNextSeason(null);
            if (nextSeason != null && nextSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
            {
                this.SendIncomingMadSeasonEvent();
            }
        }
        // From infiniteSeasonStartingTurn on, a winter is never left: with that turn at 330 and
        // the game at turn 340, winter stays while a summer still ends on time.
        if (currentSeason != null && this.Game.Turn >= (long)currentSeason.EndTurn && (this.Game.Turn < (long)this.infiniteSeasonStartingTurn || currentSeason.SeasonDefinition.SeasonType != Season.ReadOnlyWinter))
        {
            Season nextSeason = this.GetNextSeason(null);
            if (nextSeason != null)
            {
                this.ChangeSeason(nextSeason, false);
            }
        }
    }

    /// <summary>
    /// Prunes the season list to the current cycle once, then resends the season event with no old
    /// season so listeners see the state at launch.
    /// </summary>
    public void GameClient_LaunchAndReady()
    {
        Season currentSeason = this.GetCurrentSeason();
        if (currentSeason != null && !this.areSeasonsFiltered)
        {
            this.RemoveUselessSeasons(currentSeason);
            this.areSeasonsFiltered = true;
        }
        if (currentSeason != null && this.Game.Turn < (long)currentSeason.EndTurn)
        {
            this.SendSeasonChangeEvent(null, currentSeason);
        }
    }

    /// <summary>
    /// Client-side copy of the server's one-turn heat-wave warning.
    /// </summary>
    public void GameClient_Turn_Begin()
    {
        Season currentSeason = this.GetCurrentSeason();
        if (currentSeason != null && (long)(currentSeason.EndTurn - 1) == this.Game.Turn)
        {
            Season nextSeason = this.GetNextSeason(null);
            if (nextSeason != null && nextSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
            {
                this.SendIncomingMadSeasonEvent();
            }
        }
    }

    /// <summary>
    /// True only when mad seasons are on, the downloadable content service exists and shares
    /// DownloadableContent19.ReadOnlyName, and the definition names an optional following season.
    /// </summary>
    private bool HasOptionalSeason(Season currentSeason)
    {
        return this.playWithMadSeason && this.downloadableContentService != null && this.downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName) && !string.IsNullOrEmpty(currentSeason.SeasonDefinition.OptionalFollowingSeason);
    }

    /// <summary>
    /// At the end of each client turn, every empire's displayed vote count for each winter
    /// candidate is set to the live VoteCount, so displayed scores change only at turn end.
    /// Heat-wave candidates are not updated here.
    /// </summary>
    public void GameClient_Turn_End()
    {
        if (this.winterCandidateSeasonEffects == null || this.winterCandidateSeasonEffects.Count == 0)
        {
            return;
        }
        for (int i = 0; i < this.winterCandidateSeasonEffects.Count; i++)
        {
            for (int j = 0; j < this.winterCandidateSeasonEffects[i].DisplayedVoteCountByEmpire.Length; j++)
            {
                this.winterCandidateSeasonEffects[i].DisplayedVoteCountByEmpire[j] = this.winterCandidateSeasonEffects[i].VoteCount;
            }
        }
    }

    /// <summary>
    /// Applies an OrderChangeSeason on each client. The order of steps is: counters, season turn
    /// data, pruning, intensity, effect lists, bid reset, descriptors, global tags, frozen tiles,
    /// empire refresh, the initialized flag and events. Counters only advance after the first
    /// broadcast, so the opening or reload broadcast adds no season.
    /// </summary>
    public void OverrideSeasonSettings(OrderChangeSeason.PackedSeason[] updatedSeasons, string currentSeasonName, string oldSeasonName, string followingSeason, string pickedSeasonEffectName, string[] candidateSeasonEffectNames, int[] candidateSeasonEffectBaseVotes, string currentSeasonIntensityName)
    {
        if (this.HasBeenInitialized())
        {
            this.CurrentSeasonNumber++;
            // Leaving the starting season, whose name is seasonDifficulty plus startingSeasonType,
            // marks one more past year.
            if (oldSeasonName == this.seasonDifficulty + this.startingSeasonType)
            {
                this.NumberOfPastYears++;
            }
        }
        Season oldSeason = null;
        Season newSeason = null;
        for (int i = 0; i < updatedSeasons.Length; i++)
        {
            for (int j = 0; j < this.seasons.Count; j++)
            {
                if (this.seasons[j].SeasonDefinition.Name == updatedSeasons[i].Name)
                {
                    this.seasons[j].SetStartTurn(updatedSeasons[i].StartTurn);
                    this.seasons[j].EstimatedStartTurn = updatedSeasons[i].EstimatedStartTurn;
                    this.seasons[j].CurrentDuration = updatedSeasons[i].CurrentDuration;
                    this.seasons[j].EndTurn = updatedSeasons[i].EndTurn;
                    // Old and new seasons are only resolved through the entry that matches
                    // currentSeasonName; an empty oldSeasonName, as in the first broadcast, leaves
                    // oldSeason null.
                    if (updatedSeasons[i].Name == currentSeasonName)
                    {
                        if (!string.IsNullOrEmpty(oldSeasonName))
                        {
                            oldSeason = this.seasons.FirstOrDefault((Season match) => match.SeasonDefinition.Name == oldSeasonName);
                        }
                        this.currentSeasonName = currentSeasonName;
                        newSeason = this.seasons[j];
                        this.seasons[j].FollowingSeason = followingSeason;
                    }
                }
            }
        }
        if (!this.areSeasonsFiltered)
        {
            this.RemoveUselessSeasons(newSeason);
            this.areSeasonsFiltered = true;
        }
        // An unknown intensity name or NoSeasonIntensity resets every empire's intensity
        // multiplier to 1.
        if (currentSeasonIntensityName != SeasonManager.NoSeasonIntensity && this.TryGetSeasonIntensityDefinition(currentSeasonIntensityName, out this.currentIntensityDefinition))
        {
            this.currentSeasonIntensityName = currentSeasonIntensityName;
            this.SetEmpiresSeasonIntensityMultiplier(this.CurrentIntensityDefinition.IntensityMultiplier);
        }
        else
        {
            this.currentSeasonIntensityName = (string)SeasonManager.NoSeasonIntensity;
            this.SetEmpiresSeasonIntensityMultiplier(1f);
            this.currentIntensityDefinition = null;
        }
        this.UpdateSeasonEffects(newSeason, pickedSeasonEffectName, candidateSeasonEffectNames, candidateSeasonEffectBaseVotes);
        // Bids are reset when a summer follows another season, not on the first broadcast; the
        // array is resized to the current major empire count.
        if (newSeason.SeasonDefinition.SeasonType == Season.ReadOnlySummer && oldSeason != null)
        {
            this.immunityBids = new int[(from empire in this.Game.Empires
                                         where empire is MajorEmpire
                                         select empire).Count<Empire>()];
        }
        // Normally the old season's descriptors are swapped for the new ones. On the load turn
        // with no old season, only major empires tagged as winter immune are refreshed, and
        // isLoadTurn is then cleared so later changes take the normal path.
        if (!this.isLoadTurn || oldSeason != null)
        {
            this.UpdateDescriptors(oldSeason, newSeason);
        }
        else
        {
            for (int k = 0; k < this.game.Empires.Length; k++)
            {
                if (this.game.Empires[k] is MajorEmpire && this.game.Empires[k].SimulationObject.Tags.Contains(SeasonEffect.WinterEffectImmunity))
                {
                    this.RefreshDescriptorForImmuneEmpire(this.game.Empires[k]);
                }
            }
            this.isLoadTurn = false;
        }
        // Old tags are removed before new ones are added, so a tag both seasons share ends up
        // present.
        if (oldSeason != null)
        {
            SimulationGlobal.RemoveGlobalTags(oldSeason.GetGlobalTags().ToArray<string>());
        }
        SimulationGlobal.AddGlobalTags(newSeason.GetGlobalTags().ToArray<string>());
        bool oldSeasonFreezeTiles = this.DoesSeasonFreezeTiles(oldSeason);
        bool newSeasonFreezeTiles = this.DoesSeasonFreezeTiles(newSeason);
        // Tiles are frozen or thawed only on a change of freezing state; staying in a freezing
        // winter does not recompute them. The range is read from the first empire's property.
        if (newSeasonFreezeTiles && !oldSeasonFreezeTiles)
        {
            int frozenWaterRange = (int)this.Game.Empires[0].GetPropertyValue("FrozenWaterRange");
            this.game.World.ComputeFreezingTiles(this.frozenWaterMap, frozenWaterRange);
        }
        else if (oldSeasonFreezeTiles && !newSeasonFreezeTiles)
        {
            this.game.World.ComputeUnfreezeTiles(this.frozenWaterMap);
        }
        // FrozenWaterRange is reset to 0 on every empire only after it has been read above, then
        // each empire is refreshed before armies on freezing tiles are checked.
        for (int l = 0; l < this.Game.Empires.Length; l++)
        {
            this.Game.Empires[l].SetPropertyBaseValue("FrozenWaterRange", 0f);
            this.Game.Empires[l].Refresh(false);
            DepartmentOfDefense departmentOfDefense = base.Game.Empires[l].GetAgency<DepartmentOfDefense>();
            if (departmentOfDefense != null)
            {
                departmentOfDefense.CheckArmiesOnFreezingTiles();
                // The winter shifter form is switched only on real season changes, not on the
                // first or reload broadcast.
                if (this.HasBeenInitialized())
                {
                    departmentOfDefense.ChangeWinterShifterForm(newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter);
                }
            }
        }
        // Set before the event so handlers already see HasBeenInitialized as true.
        this.initialBroadcastDone = true;
        this.SendSeasonChangeEvent(oldSeason, newSeason);
        if (newSeason != null && (long)(newSeason.EndTurn - 1) == this.Game.Turn)
        {
            Season nextSeason = this.GetNextSeason(null);
            if (nextSeason != null && nextSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
            {
                this.SendIncomingMadSeasonEvent();
            }
        }
    }

    /// <summary>
    /// index is the major empire's slot in immunityBids; the value replaces any earlier bid.
    /// </summary>
    public void WinterImmunityBid(int index, int value)
    {
        this.immunityBids[index] = value;
    }

    /// <summary>
    /// The highest positive bid wins, and ties are broken at random. Every empire whose bid differs
    /// from the highest is refunded in "Orb" and has its bid zeroed; bids equal to the highest,
    /// including a tied loser's, stay spent. Bids [5, 8, 8, 0] choose empire 1 or 2 and refund 5 to
    /// empire 0 and 0 to empire 3. When all bids are 0 there is no winner and no refund.
    /// </summary>
    public void UpdateWinterImmunityBids(bool startWinter)
    {
        int highestBid = this.immunityBids.Max<int>();
        List<int> empiresWithHighestBid = new List<int>();
        int selectedWinterResistantEmpire = -1;
        for (int i = 0, bidCount = this.immunityBids.Length; i < bidCount; i++)
        {
            if (this.immunityBids[i] == highestBid && highestBid > 0)
            {
                empiresWithHighestBid.Add(i);
            }
        }
        if (empiresWithHighestBid.Count > 1)
        {
            int rng = UnityEngine.Random.Range(0, empiresWithHighestBid.Count);
            selectedWinterResistantEmpire = empiresWithHighestBid[rng];
        }
        else if (empiresWithHighestBid.Count > 0)
        {
            selectedWinterResistantEmpire = empiresWithHighestBid[0];
        }
        int j;
        for (j = 0; j < this.immunityBids.Length; j++)
        {
            // On winter start the immunity tag is first removed from empires that have not
            // researched the shifter technology, so only the winner and empires with it keep
            // immunity.
            if (startWinter)
            {
                DepartmentOfScience departmentOfScience = base.Game.Empires[j].GetAgency<DepartmentOfScience>();
                if (departmentOfScience != null && departmentOfScience.GetTechnologyState("TechnologyDefinitionWinterShifters10") != DepartmentOfScience.ConstructibleElement.State.Researched)
                {
                    base.Game.Empires[j].SimulationObject.Tags.RemoveTag(SeasonEffect.WinterEffectImmunity);
                }
            }
            if (highestBid != 0)
            {
                if (this.immunityBids[j] != highestBid)
                {
                    DepartmentOfTheTreasury departmentOfTheTreasury = base.Game.Empires[j].GetAgency<DepartmentOfTheTreasury>();
                    if (departmentOfTheTreasury == null || !departmentOfTheTreasury.TryTransferResources(base.Game.Empires[j], "Orb", this.immunityBids[j]))
                    {
                        Diagnostics.LogError("Fail pay back for Empire " + j);
                    }
                    if (this.eventService != null)
                    {
                        EventWinterImmunityBidRefund eventToRaise = new EventWinterImmunityBidRefund(base.Game.Empires[j], this.immunityBids[j]);
                        this.eventService.Notify(eventToRaise);
                    }
                    this.immunityBids[j] = 0;
                }
            }
        }
        if (startWinter && selectedWinterResistantEmpire >= 0)
        {
            base.Game.Empires[selectedWinterResistantEmpire].SimulationObject.Tags.AddTag(SeasonEffect.WinterEffectImmunity);
        }
    }

    /// <summary>
    /// Returns the season's real start turn, or -1 with an error when season is null.
    /// </summary>
    public int GetExactSeasonStartTurn(Season season)
    {
        if (season == null)
        {
            Diagnostics.LogError("ISeasonService.GetExactSeasonStartTurn: season is null");
            return -1;
        }
        return season.StartTurn;
    }

    /// <summary>
    /// Returns the season's real end turn, or -1 with an error when season is null.
    /// </summary>
    public int GetExactSeasonEndTurn(Season season)
    {
        if (season == null)
        {
            Diagnostics.LogError("ISeasonService.GetExactSeasonEndTurn: season is null");
            return -1;
        }
        return season.EndTurn;
    }

    /// <summary>
    /// Returns the start turn of the first summer whose definition-level follower is a heat wave,
    /// or -1 if there is none or the seasons are not built.
    /// </summary>
    public int GetExactInitialSummerStartTurn()
    {
        if (this.seasons != null)
        {
            for (int i = 0; i < this.seasons.Count; i++)
            {
                Season summerSeason = this.seasons[i];
                Season heatWaveSeason = this.GetFollowingSeason(summerSeason, true);
                if (summerSeason.SeasonDefinition.SeasonType == Season.ReadOnlySummer && heatWaveSeason != null && heatWaveSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
                {
                    return summerSeason.StartTurn;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// During winter the prediction is the next season after it; otherwise it is the first winter
    /// in list order.
    /// </summary>
    public Season GetNextPredictedSeason(Empire empire)
    {
        Season currentSeason = this.GetCurrentSeason();
        Season nextSeason = this.GetNextSeason(null);
        if (currentSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
        {
            return nextSeason;
        }
        return this.GetWinterSeason();
    }

    /// <summary>
    /// Gives the low end of the estimate window [estimate - error, estimate + error], shifted so
    /// the real start stays inside and never below the current turn. With estimate 40, error 5 and
    /// real start 48 the shift is 3, giving max(38, turn). If the low end already passes the real
    /// start (start 30), the real start is returned.
    /// </summary>
    public int GetEstimatedSeasonMinimumStartTurn(Season season, Empire empire)
    {
        if (season == null)
        {
            Diagnostics.LogError("ISeasonService.GetEstimatedSeasonMinimumStartTurn: season is null");
            return -1;
        }
        if (empire == null)
        {
            Diagnostics.LogError("ISeasonService.GetEstimatedSeasonMinimumStartTurn: empire is null");
            return -1;
        }
        int errorFromDepartementOfEducation = (int)empire.GetPropertyValue(SimulationProperties.MaximumSeasonPredictabilityError);
        int estimatedTurnPlusError = season.EstimatedStartTurn + errorFromDepartementOfEducation;
        int estimatedTurnMinusError = season.EstimatedStartTurn - errorFromDepartementOfEducation;
        if (estimatedTurnMinusError > season.StartTurn)
        {
            return season.StartTurn;
        }
        int diffFormRealAndEstimateMax = season.StartTurn - estimatedTurnPlusError;
        if (diffFormRealAndEstimateMax > 0)
        {
            return Math.Max(estimatedTurnMinusError + diffFormRealAndEstimateMax, this.Game.Turn);
        }
        return Math.Max(estimatedTurnMinusError, this.Game.Turn);
    }

    /// <summary>
    /// High end of the same window: with estimate 40, error 5 and real start 30 the window is
    /// shifted down by 5 to end at 40; with real start 48 beyond 45, the real start is returned.
    /// </summary>
    public int GetEstimatedSeasonMaximumStartTurn(Season season, Empire empire)
    {
        if (season == null)
        {
            Diagnostics.LogError("ISeasonService.GetEstimatedSeasonMaximumStartTurn: season is null");
            return -1;
        }
        if (empire == null)
        {
            Diagnostics.LogError("ISeasonService.GetEstimatedSeasonMaximumStartTurn: empire is null");
            return -1;
        }
        int errorFromDepartementOfEducation = (int)empire.GetPropertyValue(SimulationProperties.MaximumSeasonPredictabilityError);
        int estimatedTurnPlusError = season.EstimatedStartTurn + errorFromDepartementOfEducation;
        int estimatedTurnMinusError = season.EstimatedStartTurn - errorFromDepartementOfEducation;
        if (estimatedTurnPlusError < season.StartTurn)
        {
            return season.StartTurn;
        }
        int diffFormRealAndEstimateMin = season.StartTurn - estimatedTurnMinusError;
        if (diffFormRealAndEstimateMin < 0)
        {
            return estimatedTurnPlusError + diffFormRealAndEstimateMin;
        }
        return estimatedTurnPlusError;
    }

    /// <summary>
    /// False until the first OverrideSeasonSettings has been applied on this machine.
    /// </summary>
    public bool HasBeenInitialized()
    {
        return this.initialBroadcastDone;
    }

    /// <summary>
    /// Logs a warning and returns null when no season is current; also returns null when the name
    /// is no longer in the, possibly pruned, list.
    /// </summary>
    public Season GetCurrentSeason()
    {
        if (string.IsNullOrEmpty(this.currentSeasonName))
        {
            Diagnostics.LogWarning("currentSeasonName ('{0}') is Null or Empty", new object[]
            {
                this.currentSeasonName
            });
            return null;
        }
        for (int i = 0; i < this.seasons.Count; i++)
        {
            if (this.seasons[i].SeasonDefinition.Name == this.currentSeasonName)
            {
                return this.seasons[i];
            }
        }
        return null;
    }

    /// <summary>
    /// With useOnlyDefinitionData the definition (optional follower first) decides; otherwise a
    /// stored rolled FollowingSeason takes priority. Returns null when no follower is named; an
    /// unknown name is logged by GetSeasonByName.
    /// </summary>
    private Season GetFollowingSeason(Season season, bool useOnlyDefinitionData = false)
    {
        if (season == null)
        {
            Diagnostics.LogError("ISeasonService.GetFollowingSeason: season is null");
            return null;
        }
        string followingSeasonName;
        if (useOnlyDefinitionData)
        {
            followingSeasonName = this.GetFollowingSeasonNameFromDefinition(season);
        }
        else
        {
            followingSeasonName = this.GetFollowingSeasonName(season, false);
        }
        if (string.IsNullOrEmpty(followingSeasonName))
        {
            return null;
        }
        return this.GetSeasonByName(followingSeasonName);
    }

    /// <summary>
    /// A stored FollowingSeason always wins. With an optional follower and rollChances, the
    /// optional season's chance is rolled from this season's StartTurn, and a miss falls back to
    /// the regular follower or null. Without rolling, the optional follower is returned as the
    /// prediction. The result is not stored; callers assign FollowingSeason themselves.
    /// </summary>
    public string GetFollowingSeasonName(Season season, bool rollChances = false)
    {
        if (!string.IsNullOrEmpty(season.FollowingSeason))
        {
            return season.FollowingSeason;
        }
        SeasonDefinition seasonDefinition = season.SeasonDefinition;
        if (this.HasOptionalSeason(season))
        {
            if (rollChances)
            {
                Season optionalSeason = this.GetSeasonByName(seasonDefinition.OptionalFollowingSeason);
                if (optionalSeason.RollOccurenceChance(season.StartTurn, this.gameSpeedMultiplier, this.compoundChance, this.heatWaveDurationDefinition.SeasonOccurenceChance))
                {
                    return seasonDefinition.OptionalFollowingSeason;
                }
                if (!string.IsNullOrEmpty(seasonDefinition.FollowingSeason))
                {
                    return seasonDefinition.FollowingSeason;
                }
                return null;
            }
            else
            {
                return seasonDefinition.OptionalFollowingSeason;
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(seasonDefinition.FollowingSeason))
            {
                return seasonDefinition.FollowingSeason;
            }
            return null;
        }
    }

    /// <summary>
    /// Same choice as GetFollowingSeasonName but ignores any stored rolled follower and never
    /// rolls.
    /// </summary>
    private string GetFollowingSeasonNameFromDefinition(Season season)
    {
        SeasonDefinition seasonDefinition = season.SeasonDefinition;
        if (this.HasOptionalSeason(season))
        {
            return seasonDefinition.OptionalFollowingSeason;
        }
        if (!string.IsNullOrEmpty(seasonDefinition.FollowingSeason))
        {
            return seasonDefinition.FollowingSeason;
        }
        return null;
    }

    /// <summary>
    /// Logs an error and returns null when no loaded season has that definition name.
    /// </summary>
    public Season GetSeasonByName(string seasonName)
    {
        Season season = this.seasons.FirstOrDefault((Season match) => match.SeasonDefinition.Name == seasonName);
        if (season == null)
        {
            Diagnostics.LogError("ISeasonService.GetSeasonByName: season '{0}' not found.", new object[]
            {
                seasonName
            });
            return null;
        }
        return season;
    }

    /// <summary>
    /// Skips followers whose CurrentDuration is 0 by recursing: for A then B with duration 0 then
    /// C, the result is C.
    /// </summary>
    public Season GetNextSeason(Season season = null)
    {
        Season referenceSeason;
        if (season != null)
        {
            referenceSeason = season;
        }
        else
        {
            referenceSeason = this.GetCurrentSeason();
        }
        if (referenceSeason == null)
        {
            return null;
        }
        Season followingSeason = this.GetFollowingSeason(referenceSeason, false);
        if (followingSeason.CurrentDuration == 0)
        {
            return this.GetNextSeason(followingSeason);
        }
        return followingSeason;
    }

    /// <summary>
    /// Follows definition links only and does not skip zero-duration seasons; ForceCurrentSeason
    /// walks the cycle with it.
    /// </summary>
    private Season GetNextSeasonForCheats(Season season = null)
    {
        Season referenceSeason;
        if (season != null)
        {
            referenceSeason = season;
        }
        else
        {
            referenceSeason = this.GetCurrentSeason();
        }
        if (referenceSeason == null)
        {
            return null;
        }
        Season followingSeason = this.GetFollowingSeason(referenceSeason, true);
        return followingSeason;
    }

    /// <summary>
    /// One score per slot of the displayed vote array, each built from the displayed votes with the
    /// live base votes and draw count.
    /// </summary>
    public int[] GetSeasonEffectDisplayedScoresByEmpireIndex(SeasonEffect seasonEffect)
    {
        int[] displayedScores = new int[seasonEffect.DisplayedVoteCountByEmpire.Length];
        for (int i = 0; i < seasonEffect.DisplayedVoteCountByEmpire.Length; i++)
        {
            displayedScores[i] = this.ComputeSeasonEffectScore(seasonEffect.BaseVotes, seasonEffect.DisplayedVoteCountByEmpire[i], seasonEffect.DrawCount);
        }
        return displayedScores;
    }

    /// <summary>
    /// Falls back to the live score when the displayed array is missing or not sized to the major
    /// empires; otherwise it indexes the array by the empire's Index.
    /// </summary>
    public int GetSeasonEffectDisplayedScoreForEmpire(Empire referenceEmpire, SeasonEffect seasonEffect)
    {
        if (seasonEffect.DisplayedVoteCountByEmpire == null || seasonEffect.DisplayedVoteCountByEmpire.Length != this.majorEmpires.Length)
        {
            return this.GetSeasonEffectScore(seasonEffect);
        }
        int displayedScore = this.ComputeSeasonEffectScore(seasonEffect.BaseVotes, seasonEffect.DisplayedVoteCountByEmpire[referenceEmpire.Index], seasonEffect.DrawCount);
        return displayedScore;
    }

    /// <summary>
    /// Scores with the draw count before its latest increment: DrawCount 3 is scored as 2, while 0
    /// stays 0.
    /// </summary>
    public int GetLastSeasonEffectDisplayedScoreForEmpire(Empire referenceEmpire, SeasonEffect seasonEffect)
    {
        if (seasonEffect.DisplayedVoteCountByEmpire == null || seasonEffect.DisplayedVoteCountByEmpire.Length != this.majorEmpires.Length)
        {
            return this.GetSeasonEffectScore(seasonEffect);
        }
        int drawMultiplier = (seasonEffect.DrawCount <= 0) ? seasonEffect.DrawCount : (seasonEffect.DrawCount - 1);
        int displayedScore = this.ComputeSeasonEffectScore(seasonEffect.BaseVotes, seasonEffect.DisplayedVoteCountByEmpire[referenceEmpire.Index], drawMultiplier);
        return displayedScore;
    }

    public int GetSeasonEffectScore(SeasonEffect seasonEffect)
    {
        return this.ComputeSeasonEffectScore(seasonEffect.BaseVotes, seasonEffect.VoteCount, seasonEffect.DrawCount);
    }

    /// <summary>
    /// Returns the difficulty setting during winter, the heat-wave duration setting during a heat
    /// wave, and an empty string otherwise.
    /// </summary>
    public string GetSeasonIntensityName()
    {
        string seasonType = this.GetCurrentSeason().SeasonDefinition.SeasonType;
        if (!string.IsNullOrEmpty(seasonType))
        {
            if (seasonType.Equals((string)Season.ReadOnlyWinter))
            {
                return this.seasonDifficulty;
            }
            if (seasonType.Equals((string)Season.ReadOnlyHeatWave))
            {
                return this.heatWaveDurationSetting;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// The shared interpreter context gets this empire's simulation object on each call; a result
    /// that is not a float gives 0.
    /// </summary>
    public float ComputePrayerOrbCost(Empire referenceEmpire)
    {
        float result = 0f;
        this.interpreterContext.SimulationObject = referenceEmpire.SimulationObject;
        object cost = Interpreter.Execute(this.prayerCostFormulaTokens, this.interpreterContext);
        if (cost is float)
        {
            result = (float)cost;
        }
        return result;
    }

    /// <summary>
    /// Returns the live pool, so changes by callers affect later draws.
    /// </summary>
    public List<SeasonEffect> GetAvailableSeasonEffects()
    {
        return this.availableSeasonEffects;
    }

    /// <summary>
    /// Winter and heat-wave types return the live candidate lists; any other type gets a new empty
    /// list, so additions to it are lost.
    /// </summary>
    public List<SeasonEffect> GetCandidateEffectsForSeasonType(string seasonType)
    {
        if (Season.ReadOnlyWinter == seasonType)
        {
            return this.winterCandidateSeasonEffects;
        }
        if (Season.ReadOnlyHeatWave == seasonType)
        {
            return this.heatWaveCandidateSeasonEffects;
        }
        return new List<SeasonEffect>();
    }

    /// <summary>
    /// Yields effects of the given type that were last candidates at the current season number minus
    /// the number of seasons until the next season of that type. Nothing is yielded before the counter
    /// is restored or in season 0.
    /// </summary>
    public IEnumerable<SeasonEffect> GetLastEffectCandidates(StaticString seasonType)
    {
        if (this.CurrentSeasonNumber < 0)
        {
            yield break;
        }
        int numOfSeasonsUntilNextSeasonOfType = this.GetNumOfSeasonsUntilNextSeasonOfType((string)seasonType);
        // Walks the list backwards, so matches come out in reverse list order.
        for (int i = this.seasonEffects.Count - 1; i >= 0; i--)
        {
            if (this.CurrentSeasonNumber > 0 && this.seasonEffects[i].SeasonEffectDefinition.SeasonType == seasonType && this.seasonEffects[i].SeasonIndexOfTheLastCandidate == this.CurrentSeasonNumber - numOfSeasonsUntilNextSeasonOfType)
            {
                yield return this.seasonEffects[i];
            }
        }
        yield break;
    }

    public int GetImmunityBid(int empireIndex)
    {
        return this.immunityBids[empireIndex];
    }

    /// <summary>
    /// Steps through definition links at most seasons.Count times to find the first season of the
    /// requested type after the current one. For a heat wave it precomputes the heat-wave and
    /// following-summer durations, raising either to at least 1. It then runs a forced
    /// ChangeSeason, which also recomputes the following seasons' turns.
    /// </summary>
    public void ForceCurrentSeason(StaticString seasonType)
    {
        if (StaticString.IsNullOrEmpty(seasonType))
        {
            Diagnostics.LogError("ISeasonService.ForceCurrentSeason: season name is either null or empty.");
            return;
        }
        int seasonCount = this.seasons.Count;
        Season currentSeason = this.GetNextSeasonForCheats(null);
        while (seasonCount-- > 0 && currentSeason != null && currentSeason.SeasonDefinition.SeasonType != seasonType)
        {
            currentSeason = this.GetNextSeasonForCheats(currentSeason);
        }
        if (currentSeason != null)
        {
            if (seasonType == Season.ReadOnlyHeatWave)
            {
                currentSeason.ComputeDurationWithHeatWave(this.Game.Turn, this.gameSpeedMultiplier, this.heatWaveDurationDefinition, ref this.nextHeatWaveDuration, ref this.followingSummerDuration, false);
                if (this.nextHeatWaveDuration <= 0)
                {
                    this.nextHeatWaveDuration = 1;
                }
                if (this.followingSummerDuration <= 0)
                {
                    this.followingSummerDuration = 1;
                }
            }
            this.ChangeSeason(currentSeason, true);
        }
    }

    /// <summary>
    /// The last matching effect in the pool wins. It replaces the first winter candidate and
    /// becomes pickedSeasonEffect, which makes ChangeSeason skip the vote and BroadcastSeasonChange
    /// send it as the pick.
    /// </summary>
    public bool ForcePickSeasonEffect(StaticString seasonEffectName)
    {
        if (StaticString.IsNullOrEmpty(seasonEffectName))
        {
            return false;
        }
        SeasonEffect pickedSeasonEffect = null;
        for (int i = 0; i < this.availableSeasonEffects.Count; i++)
        {
            if (!(this.availableSeasonEffects[i].SeasonEffectDefinition.Name != seasonEffectName))
            {
                pickedSeasonEffect = this.availableSeasonEffects[i];
            }
        }
        if (pickedSeasonEffect != null)
        {
            if (this.winterCandidateSeasonEffects.Count > 0)
            {
                this.winterCandidateSeasonEffects.RemoveAt(0);
            }
            this.pickedSeasonEffect = pickedSeasonEffect;
            this.winterCandidateSeasonEffects.Add(pickedSeasonEffect);
            return true;
        }
        return false;
    }

    public bool ForceRemoveSeasonEffect(StaticString seasonEffectName)
    {
        if (StaticString.IsNullOrEmpty(seasonEffectName))
        {
            return false;
        }
        // The effect is only removed from the current season's list and is not put back into the
        // available pool.
        SeasonEffect seasonEffect = this.GetCurrentSeason().AdditionalSeasonEffects.First((SeasonEffect tempSeasonEffect) => tempSeasonEffect.SeasonEffectDefinition.Name == seasonEffectName);
        if (seasonEffect == null)
        {
            return false;
        }
        this.GetCurrentSeason().AdditionalSeasonEffects.Remove(seasonEffect);
        return true;
    }

    /// <summary>
    /// Takes the immunity tag off, removes the current season's descriptors, puts the tag back and
    /// re-adds the descriptors, so they are re-added while the empire is tagged immune. Garrison
    /// units and armies are then refreshed, with each army's line of sight marked dirty.
    /// </summary>
    public void RefreshDescriptorForImmuneEmpire(Empire empire)
    {
        empire.SimulationObject.Tags.RemoveTag(SeasonEffect.WinterEffectImmunity);
        Season winter = this.GetCurrentSeason();
        if (winter != null)
        {
            foreach (SimulationDescriptor descriptor in ((IDescriptorEffectProvider)winter).GetDescriptors())
            {
                if (descriptor != null)
                {
                    empire.RemoveDescriptor(descriptor);
                }
            }
        }
        empire.SimulationObject.Tags.AddTag(SeasonEffect.WinterEffectImmunity);
        foreach (SimulationDescriptor winterDescriptor in ((IDescriptorEffectProvider)winter).GetDescriptors())
        {
            if (winterDescriptor != null)
            {
                empire.AddDescriptor(winterDescriptor, false);
            }
        }
        DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
        if (departmentOfEducation != null)
        {
            IEnumerable<IGarrison> garrisons = departmentOfEducation.GetGarrisons();
            foreach (IGarrison garrison in garrisons)
            {
                Army army = garrison as Army;
                if (army != null)
                {
                    army.LineOfSightDirty = true;
                }
                foreach (Unit unit in garrison.Units)
                {
                    unit.Refresh(false);
                }
                if (army != null)
                {
                    army.Refresh(false);
                }
            }
        }
    }

    /// <summary>
    /// Logs the change and posts an OrderChangeSeason through the server controller. Winter and
    /// heat wave also carry the picked effect and every effect of that type stamped at or after the
    /// current season number (PickNextSeasonEffectsCandidates stamps CurrentSeasonNumber + 1); the
    /// pick is then cleared. With either listed content shared, a new-weather order follows unless
    /// the weather service is loading this turn or later.
    /// </summary>
    protected void BroadcastSeasonChange(Season newSeason, Season oldSeason)
    {
        if (newSeason.SeasonDefinition.SeasonDurationCurveReference == null)
        {
            Diagnostics.Log("Season change: new season '{0}', the new season will be infinite.", new object[]
            {
                newSeason.SeasonDefinition.SeasonType,
                newSeason.EndTurn
            });
        }
        else
        {
            Diagnostics.Log("Season change: new season '{0}', the new season will end at turn {1} (duration: {2} turn(s)).", new object[]
            {
                newSeason.SeasonDefinition.SeasonType,
                newSeason.EndTurn,
                newSeason.CurrentDuration
            });
        }
        string oldSeasonName = string.Empty;
        if (oldSeason != null)
        {
            oldSeasonName = (string)oldSeason.SeasonDefinition.Name;
        }
        if (newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter || newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
        {
            List<SeasonEffect> seasonEffectCandidates = (from seasonEffect in this.seasonEffects
                                                         where seasonEffect.SeasonIndexOfTheLastCandidate >= this.CurrentSeasonNumber && seasonEffect.SeasonEffectDefinition.SeasonType == newSeason.SeasonDefinition.SeasonType
                                                         select seasonEffect).ToList<SeasonEffect>();
            OrderChangeSeason orderChangeSeason = new OrderChangeSeason(this.seasons.ToArray(), (string)newSeason.SeasonDefinition.Name, oldSeasonName, newSeason.FollowingSeason, this.pickedSeasonEffect, seasonEffectCandidates, this.currentSeasonIntensityName);
            this.ServerPlayerController.PostOrder(orderChangeSeason);
            this.pickedSeasonEffect = null;
        }
        else
        {
            OrderChangeSeason orderChangeSeason = new OrderChangeSeason(this.seasons.ToArray(), (string)newSeason.SeasonDefinition.Name, oldSeasonName, newSeason.FollowingSeason, this.currentSeasonIntensityName);
            this.ServerPlayerController.PostOrder(orderChangeSeason);
        }
        if (this.downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName) || this.downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName))
        {
            IWeatherService weatherService = base.Game.Services.GetService<IWeatherService>();
            if (weatherService == null)
            {
                Diagnostics.LogError("Weather service can't be null.");
                return;
            }
            if (weatherService.LoadingTurn == -1 || weatherService.LoadingTurn < this.game.Turn)
            {
                // The weather seed is the millisecond part of the current time.
                OrderGenerateNewWeather orderGenerateNewWeather = new OrderGenerateNewWeather(DateTime.Now.Millisecond, string.Empty);
                this.ServerPlayerController.PostOrder(orderGenerateNewWeather);
            }
        }
    }

    /// <summary>
    /// Server-side season switch. Returns early when there is no current season. In mad-season mode
    /// it rolls the new follower, sets the duration, recomputes the following seasons for a winter,
    /// a forced change or a summer before a heat wave, and toggles temples on entering or leaving a
    /// heat wave. It then handles map boosts, the effect vote and next candidates, intensity,
    /// immunity bids and the broadcast.
    /// </summary>
    protected void ChangeSeason(Season newSeason, bool forcedSeason = false)
    {
        Season prevSeason = this.GetCurrentSeason();
        if (prevSeason == null)
        {
            return;
        }
        Season oldSeason = prevSeason;
        // currentSeasonName changes first, so later lookups such as AffectTemples and
        // GetNumOfSeasonsUntilNextSeasonOfType already see the new season.
        this.currentSeasonName = (string)newSeason.SeasonDefinition.Name;
        if (this.downloadableContentService != null && this.downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName) && this.playWithMadSeason)
        {
            if (this.HasOptionalSeason(newSeason))
            {
                string followingSeasonName = this.GetFollowingSeasonName(newSeason, true);
                Debug.Log("Starting season name: " + (string)newSeason.SeasonDefinition.Name + " Optional season name: " + newSeason.SeasonDefinition.OptionalFollowingSeason + " Rolled following season: " + followingSeasonName);
                newSeason.FollowingSeason = followingSeasonName;
                if (followingSeasonName == newSeason.SeasonDefinition.OptionalFollowingSeason)
                {
                    this.compoundChance = 0.0;
                }
                else
                {
                    Season optionalSeason = this.GetSeasonByName(newSeason.SeasonDefinition.OptionalFollowingSeason);
                    Debug.Log("Current chance of mad season: " + optionalSeason.GetCurrentChanceOfOccurence(this.game.Turn, this.gameSpeedMultiplier, this.compoundChance, this.heatWaveDurationDefinition.SeasonOccurenceChance));
                    this.compoundChance = optionalSeason.GetCurrentChanceOfOccurence(this.game.Turn, this.gameSpeedMultiplier, this.compoundChance, this.heatWaveDurationDefinition.SeasonOccurenceChance) / 2.0;
                    Debug.Log("New compound chance: " + this.compoundChance);
                }
            }
            int seasonDuration = this.GetSeasonDuration(newSeason, this.game.Turn, this.gameSpeedMultiplier, false);
            newSeason.SetTurnInfo(this.game.Turn, seasonDuration);
            if (forcedSeason || newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter || (newSeason.SeasonDefinition.SeasonType == Season.ReadOnlySummer && this.GetFollowingSeason(newSeason, true).SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave))
            {
                this.UpdateFollowingSeasonsInfo(newSeason, forcedSeason);
            }
            if (newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave || oldSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
            {
                this.AffectTemples();
            }
        }
        else if (newSeason.StartTurn != this.game.Turn)
        {
            int seasonDuration = this.GetSeasonDuration(newSeason, this.game.Turn, this.gameSpeedMultiplier, false);
            newSeason.SetTurnInfo(this.game.Turn, seasonDuration);
            this.UpdateFollowingSeasonsInfo(newSeason, false);
        }
        else
        {
            this.UpdateLastSeasonInfo();
        }
        IMapBoostService mapBoostService = this.Game.GetService<IMapBoostService>();
        if (newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
        {
            if (mapBoostService != null && this.downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName))
            {
                mapBoostService.SpawnMapBoosts();
            }
        }
        else if (mapBoostService != null && this.downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName))
        {
            mapBoostService.OrderMapBoostRemoval();
        }
        // A summer draws no effects; winter and heat wave settle the vote and draw the next
        // candidates.
        if (newSeason.SeasonDefinition.SeasonType != Season.ReadOnlySummer)
        {
            string seasonType = string.Empty;
            if (newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
            {
                // The vote is skipped when ForcePickSeasonEffect has already set a pick.
                if (this.heatWaveCandidateSeasonEffects.Count != 0 && this.pickedSeasonEffect == null)
                {
                    this.PickSeasonEffectsVoteWinner(newSeason, ref this.heatWaveCandidateSeasonEffects);
                }
                seasonType = (string)Season.ReadOnlyHeatWave;
            }
            if (newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
            {
                if (this.winterCandidateSeasonEffects.Count != 0 && this.pickedSeasonEffect == null)
                {
                    this.PickSeasonEffectsVoteWinner(newSeason, ref this.winterCandidateSeasonEffects);
                }
                seasonType = (string)Season.ReadOnlyWinter;
                // Orbs are distributed at each winter start when the listed content is shared.
                IOrbService orbService = this.Game.GetService<IOrbService>();
                if (orbService != null && this.downloadableContentService.IsShared(DownloadableContent13.ReadOnlyName))
                {
                    orbService.DistributeOrbs();
                }
            }
            // Candidates are drawn for the type just entered, for its next occurrence; any other
            // non-summer type leaves seasonType empty and nothing matches.
            if (this.availableSeasonEffects != null)
            {
                this.PickNextSeasonEffectsCandidates(seasonType);
            }
        }
        // A random intensity of the new season's type is chosen; when there is none, the name
        // becomes NoSeasonIntensity.
        this.TryGetRandomSeasonIntensity(newSeason.SeasonDefinition.SeasonType, out this.currentIntensityDefinition);
        if (this.CurrentIntensityDefinition != null)
        {
            this.currentSeasonIntensityName = (string)this.CurrentIntensityDefinition.Name;
        }
        else
        {
            this.currentSeasonIntensityName = (string)SeasonManager.NoSeasonIntensity;
        }
        // Clearing the stored follower makes the next entry into prevSeason roll its follower
        // again instead of reusing this one.
        prevSeason.FollowingSeason = string.Empty;
        // The bids for immunity are settled as the season changes; a winter's start makes the
        // best bidder immune.
        this.ServerPlayerController.PostOrder(new OrderUpdateWinterImmunityBids(newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter));
        this.BroadcastSeasonChange(newSeason, prevSeason);
    }

    /// <summary>
    /// Filters the pool to effects of this type that were not candidates at the previous occurrence
    /// (stamped current - distance), are unlocked by past years, and list the current season as
    /// accepted; a null accepted list excludes the effect. With season number 5 and distance 3,
    /// effects stamped 2 are excluded. Up to three winners from distinct categories are stamped
    /// CurrentSeasonNumber + 1 and given random base votes from MinBaseWeight up to, not including,
    /// MaxBaseWeight.
    /// </summary>
    protected void PickNextSeasonEffectsCandidates(string seasonType)
    {
        List<SeasonEffect> pickableSeasonEffects = new List<SeasonEffect>();
        List<string> alreadyDrawedCategories = new List<string>();
        int numOfSeasonsUntilNextSeasonOfType = this.GetNumOfSeasonsUntilNextSeasonOfType(seasonType);
        for (int i = 0; i < this.availableSeasonEffects.Count; i++)
        {
            if (this.availableSeasonEffects[i].SeasonEffectDefinition.SeasonType == seasonType)
            {
                if (this.CurrentSeasonNumber <= 0 || this.availableSeasonEffects[i].SeasonIndexOfTheLastCandidate != this.CurrentSeasonNumber - numOfSeasonsUntilNextSeasonOfType)
                {
                    if (this.availableSeasonEffects[i].SeasonEffectDefinition.NumberOfPastYears <= this.NumberOfPastYears)
                    {
                        if (this.availableSeasonEffects[i].SeasonEffectDefinition.AcceptedSeasonsList != null)
                        {
                            if (!string.IsNullOrEmpty(this.currentSeasonName) && this.availableSeasonEffects[i].SeasonEffectDefinition.AcceptedSeasonsList.Contains(this.currentSeasonName))
                            {
                                pickableSeasonEffects.Add(this.availableSeasonEffects[i]);
                            }
                        }
                    }
                }
            }
        }
        // Three draws at most, the same count as CandidateNumber.
        for (int j = 0; j < 3; j++)
        {
            if (pickableSeasonEffects.Count == 0)
            {
                break;
            }
            int rng = -1;
            // A draw from a category already used removes that effect and retries, until a new
            // category turns up or the list runs out.
            while (rng < 0 && pickableSeasonEffects.Count > 0)
            {
                rng = UnityEngine.Random.Range(0, pickableSeasonEffects.Count);
                if (alreadyDrawedCategories.Contains(pickableSeasonEffects[rng].SeasonEffectDefinition.Category))
                {
                    pickableSeasonEffects.RemoveAt(rng);
                    rng = -1;
                }
                else
                {
                    alreadyDrawedCategories.Add(pickableSeasonEffects[rng].SeasonEffectDefinition.Category);
                }
            }
            if (rng >= 0)
            {
                pickableSeasonEffects[rng].BaseVotes = UnityEngine.Random.Range(pickableSeasonEffects[rng].SeasonEffectDefinition.MinBaseWeight, pickableSeasonEffects[rng].SeasonEffectDefinition.MaxBaseWeight);
                pickableSeasonEffects[rng].SeasonIndexOfTheLastCandidate = this.CurrentSeasonNumber + 1;
                pickableSeasonEffects.RemoveAt(rng);
            }
        }
        pickableSeasonEffects.Clear();
    }

    /// <summary>
    /// The highest score wins. A later tie replaces the current leader with 50% chance, so among
    /// three tied candidates the third wins half the time and each earlier one a quarter. Every
    /// loser has VoteCount reset and DrawCount raised, which lifts its future score by the season's
    /// DrawsMultiplier; the winner keeps its counts. An empty list leaves the pick null.
    /// </summary>
    protected void PickSeasonEffectsVoteWinner(Season newSeason, ref List<SeasonEffect> candidates)
    {
        this.pickedSeasonEffect = null;
        ISeasonService seasonService = this;
        int winningWeigth = -1;
        int score = int.MinValue;
        for (int i = 0; i < candidates.Count; i++)
        {
            int newScore = seasonService.GetSeasonEffectScore(candidates[i]);
            if (newScore > score)
            {
                winningWeigth = i;
                score = newScore;
            }
            else if (newScore == score)
            {
                int rnd = UnityEngine.Random.Range(0, 100);
                if (rnd >= 50)
                {
                    winningWeigth = i;
                }
            }
        }
        if (winningWeigth >= 0)
        {
            this.pickedSeasonEffect = candidates[winningWeigth];
        }
        for (int i = 0; i < candidates.Count; i++)
        {
            if (i != winningWeigth)
            {
                candidates[i].VoteCount = 0;
                candidates[i].DrawCount++;
            }
        }
    }

    /// <summary>
    /// Clears the season list and drops the cached game, database and event service at release.
    /// </summary>
    protected override void Releasing()
    {
        base.Releasing();
        this.seasons.Clear();
        this.game = null;
        this.simulationDescriptorDatabase = null;
        this.eventService = null;
    }

    /// <summary>
    /// Lays out the seasons after season, recursively. Each follower starts at its predecessor's
    /// EndTurn and gets a duration and a fresh estimated start. The chain stops at a missing
    /// follower or when it reaches the current season again, so one call covers at most one full
    /// cycle.
    /// </summary>
    protected void UpdateFollowingSeasonsInfo(Season season, bool useOnlyDefinitionData = false)
    {
        Season firstSeason = this.GetCurrentSeason();
        if (firstSeason == null)
        {
            return;
        }
        Season followingSeason = this.GetFollowingSeason(season, useOnlyDefinitionData);
        if (followingSeason != null && followingSeason != firstSeason)
        {
            int followingpSeasonDuration = this.GetSeasonDuration(followingSeason, season.EndTurn, this.gameSpeedMultiplier, false);
            followingSeason.SetTurnInfo(season.EndTurn, followingpSeasonDuration);
            this.ComputeSeasonEstimatedStartTurn(followingSeason);
            this.UpdateFollowingSeasonsInfo(followingSeason, useOnlyDefinitionData);
        }
    }

    /// <summary>
    /// Walks the cycle from the current season to the season just before it wraps back, then
    /// recomputes only that last season from its predecessor's EndTurn. Nothing happens if the
    /// chain does not close back on the current season or has only one link.
    /// </summary>
    protected void UpdateLastSeasonInfo()
    {
        Season firstSeason = this.GetCurrentSeason();
        if (firstSeason == null)
        {
            return;
        }
        Season previousSeason = null;
        Season currentSeason = firstSeason;
        Season followingSeason = this.GetFollowingSeason(firstSeason, false);
        while (followingSeason != null && followingSeason != firstSeason)
        {
            previousSeason = currentSeason;
            currentSeason = followingSeason;
            followingSeason = this.GetFollowingSeason(currentSeason, false);
        }
        if (previousSeason != null && followingSeason != null && followingSeason == firstSeason)
        {
            int followingpSeasonDuration = this.GetSeasonDuration(currentSeason, previousSeason.EndTurn, this.gameSpeedMultiplier, false);
            currentSeason.SetTurnInfo(previousSeason.EndTurn, followingpSeasonDuration);
            this.ComputeSeasonEstimatedStartTurn(currentSeason);
        }
    }

    /// <summary>
    /// The estimated start is the real start plus a random offset from the largest error among all
    /// empires. With error 4, Next(8) gives 0 to 7, so the offset runs from -4 to 3; with error 0
    /// the estimate equals the real start.
    /// </summary>
    protected void ComputeSeasonEstimatedStartTurn(Season season)
    {
        int maxErrorWindowSize = 0;
        if (this.Game.Empires != null)
        {
            for (int i = 0; i < this.game.Empires.Length; i++)
            {
                Empire empire = this.game.Empires[i];
                int errorFromDepartementOfEducation = (int)empire.GetPropertyValue(SimulationProperties.MaximumSeasonPredictabilityError);
                if (errorFromDepartementOfEducation > maxErrorWindowSize)
                {
                    maxErrorWindowSize = errorFromDepartementOfEducation;
                }
            }
        }
        System.Random rdm = new System.Random();
        int subIndexFromStartTurn = rdm.Next(maxErrorWindowSize * 2) - maxErrorWindowSize;
        season.EstimatedStartTurn = season.StartTurn + subIndexFromStartTurn;
    }

    /// <summary>
    /// The starting season's name is difficulty plus starting type; the list is then pruned to its
    /// cycle, dropping seasons of other difficulties.
    /// </summary>
    protected Season GetStartingSeason()
    {
        Season startingSeason = this.seasons.FirstOrDefault((Season match) => match.SeasonDefinition.Name == this.seasonDifficulty + this.startingSeasonType);
        this.RemoveUselessSeasons(startingSeason);
        return startingSeason;
    }

    /// <summary>
    /// Keeps only the seasons reachable from currentSeason through definition links; iterating over
    /// a copy lets this.seasons be edited inside the loop.
    /// </summary>
    protected void RemoveUselessSeasons(Season currentSeason)
    {
        List<Season> cycleTreatedSeasons = new List<Season>();
        List<Season> oldSeasons = new List<Season>(this.seasons);
        this.GetCycleSeasons(currentSeason, ref cycleTreatedSeasons);
        for (int i = 0; i < oldSeasons.Count; i++)
        {
            if (!cycleTreatedSeasons.Contains(oldSeasons[i]))
            {
                this.seasons.Remove(oldSeasons[i]);
            }
        }
    }

    /// <summary>
    /// Raises the C# event first, then notifies the event service for the active player's empire.
    /// isLaunching is set when there is no old season, and the last flag is true only when a heat
    /// wave ends in a season other than winter.
    /// </summary>
    protected void SendSeasonChangeEvent(Season oldSeason, Season newSeason)
    {
        if (this.SeasonChange != null)
        {
            this.SeasonChange(this, new SeasonChangeEventArgs(oldSeason, newSeason));
        }
        if (this.eventService != null)
        {
            IPlayerControllerRepositoryService repositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
            if (repositoryService != null && repositoryService.ActivePlayerController != null && repositoryService.ActivePlayerController.Empire != null)
            {
                bool isLaunching = oldSeason == null;
                if (oldSeason != null && oldSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave && newSeason.SeasonDefinition.SeasonType != Season.ReadOnlyWinter)
                {
                    this.eventService.Notify(new EventSeasonChange(newSeason, isLaunching, repositoryService.ActivePlayerController.Empire as Empire, true));
                }
                else
                {
                    this.eventService.Notify(new EventSeasonChange(newSeason, isLaunching, repositoryService.ActivePlayerController.Empire as Empire, false));
                }
            }
        }
    }

    protected void SendIncomingMadSeasonEvent()
    {
        if (this.IncomingMadSeason != null)
        {
            this.IncomingMadSeason(this, new EventArgs());
        }
    }

    /// <summary>
    /// Attaches the picked effect to the new season and removes it from the candidate list and the
    /// pool, then rebuilds the candidate list from the given names found in the pool. For a summer,
    /// effectList is a new local list, so nothing is stored. With both arrays null the current
    /// candidates are kept; on mismatched lengths an error is logged and the candidates are left
    /// unchanged.
    /// </summary>
    protected void UpdateSeasonEffects(Season newSeason, string pickedSeasonEffectName, string[] candidateSeasonEffectNames, int[] candidateSeasonEffectBaseVotes)
    {
        SeasonEffect foundSeasonEffect = null;
        List<SeasonEffect> effectList = new List<SeasonEffect>();
        if (newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
        {
            effectList = this.heatWaveCandidateSeasonEffects;
        }
        else if (newSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
        {
            effectList = this.winterCandidateSeasonEffects;
        }
        StaticString picked = pickedSeasonEffectName;
        if (!string.IsNullOrEmpty((string)picked))
        {
            for (int i = 0; i < effectList.Count; i++)
            {
                if (effectList[i].SeasonEffectDefinition.Name == picked)
                {
                    foundSeasonEffect = effectList[i];
                    break;
                }
            }
            if (foundSeasonEffect != null)
            {
                newSeason.AdditionalSeasonEffects.Add(foundSeasonEffect);
                effectList.Remove(foundSeasonEffect);
                this.availableSeasonEffects.Remove(foundSeasonEffect);
            }
        }
        if (candidateSeasonEffectNames == null && candidateSeasonEffectBaseVotes == null)
        {
            return;
        }
        if (candidateSeasonEffectNames.Length != candidateSeasonEffectBaseVotes.Length)
        {
            Diagnostics.LogError("Error in SeasonEffect preselected should all have a base vote count");
            return;
        }
        effectList.Clear();
        for (int i = 0; i < candidateSeasonEffectNames.Length; i++)
        {
            foundSeasonEffect = null;
            StaticString candidate = candidateSeasonEffectNames[i];
            for (int j = 0; j < this.availableSeasonEffects.Count; j++)
            {
                if (this.availableSeasonEffects[j].SeasonEffectDefinition.Name == candidate)
                {
                    foundSeasonEffect = this.availableSeasonEffects[j];
                    break;
                }
            }
            if (foundSeasonEffect != null)
            {
                // Base votes, a vote reset and the season stamp are applied only after the first
                // broadcast, so an opening or reload broadcast keeps the values restored from the
                // save.
                if (this.initialBroadcastDone)
                {
                    foundSeasonEffect.BaseVotes = candidateSeasonEffectBaseVotes[i];
                    foundSeasonEffect.VoteCount = 0;
                    foundSeasonEffect.SeasonIndexOfTheLastCandidate = this.CurrentSeasonNumber;
                }
                effectList.Add(foundSeasonEffect);
            }
        }
    }

    /// <summary>
    /// For every empire, removes the old season's descriptors and adds the new ones, then refreshes
    /// garrison units and armies and every district of each city and its camp so the change takes
    /// effect.
    /// </summary>
    protected void UpdateDescriptors(Season oldSeason, Season newSeason)
    {
        for (int i = 0; i < this.Game.Empires.Length; i++)
        {
            Empire empire = this.Game.Empires[i];
            if (oldSeason != null)
            {
                foreach (SimulationDescriptor descriptor in ((IDescriptorEffectProvider)oldSeason).GetDescriptors())
                {
                    if (descriptor != null)
                    {
                        empire.RemoveDescriptor(descriptor);
                    }
                }
            }
            foreach (SimulationDescriptor newSeasonDescriptor in ((IDescriptorEffectProvider)newSeason).GetDescriptors())
            {
                if (newSeasonDescriptor != null)
                {
                    empire.AddDescriptor(newSeasonDescriptor, false);
                }
            }
            DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
            if (departmentOfEducation != null)
            {
                IEnumerable<IGarrison> garrisons = departmentOfEducation.GetGarrisons();
                foreach (IGarrison garrison in garrisons)
                {
                    Army army = garrison as Army;
                    if (army != null)
                    {
                        army.LineOfSightDirty = true;
                    }
                    foreach (Unit unit in garrison.Units)
                    {
                        unit.Refresh(false);
                    }
                    if (army != null)
                    {
                        army.Refresh(false);
                    }
                }
            }
            DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
            if (departmentOfTheInterior != null)
            {
                for (int j = 0; j < departmentOfTheInterior.Cities.Count; j++)
                {
                    City city = departmentOfTheInterior.Cities[j];
                    for (int k = 0; k < city.Districts.Count; k++)
                    {
                        District district = city.Districts[k];
                        district.Refresh(false);
                    }
                    if (city.Camp != null)
                    {
                        for (int l = 0; l < city.Camp.Districts.Count; l++)
                        {
                            District campDistrict = city.Camp.Districts[l];
                            campDistrict.Refresh(false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Computes floor(baseVotes + voteCount + drawCount × the current season's DrawsMultiplier):
    /// base 10, votes 3, draws 2 and multiplier 1.5 give 16. Because the multiplier comes from the
    /// current season, the same counts can score differently in another season.
    /// </summary>
    private int ComputeSeasonEffectScore(int baseVotes, int voteCount, int drawCount)
    {
        ISeasonService seasonService = this;
        Season currentSeason = seasonService.GetCurrentSeason();
        return Mathf.FloorToInt(baseVotes + voteCount + drawCount * currentSeason.SeasonDefinition.DrawsMultiplier);
    }

    /// <summary>
    /// Counts the list positions strictly between the current season and the next season of the
    /// given type, wrapping at the end. With Summer at 0 and 2 in a list of four, from 0 the result
    /// is 1, and from 2 it is 4 - 2 - 1 = 1. A type with one season gives Count - 1, and a current
    /// season not of that type gives -1 with an error.
    /// </summary>
    protected int GetNumOfSeasonsUntilNextSeasonOfType(string seasonType)
    {
        int indexOfCurrentSeason = this.GetIndexOfCurrentSeason();
        List<int> seasonIndexesOfType = new List<int>();
        this.GetIndexOfSeasonsOfType(seasonType, ref seasonIndexesOfType);
        if (indexOfCurrentSeason != -1 && seasonIndexesOfType.Count > 0)
        {
            if (seasonIndexesOfType.Count == 1)
            {
                return this.seasons.Count - 1;
            }
            for (int i = 0; i < seasonIndexesOfType.Count; i++)
            {
                if (seasonIndexesOfType[i] == indexOfCurrentSeason)
                {
                    if (i + 1 < seasonIndexesOfType.Count)
                    {
                        return seasonIndexesOfType[i + 1] - seasonIndexesOfType[i] - 1;
                    }
                    return this.seasons.Count - (seasonIndexesOfType[i] - seasonIndexesOfType[0]) - 1;
                }
            }
            Diagnostics.LogError("The specified season type could not be found on the seasons list");
            return -1;
        }
        else
        {
            Diagnostics.LogError("The specified season type could not be found on the seasons list");
            return -1;
        }
    }

    /// <summary>
    /// Position of the current season in the list by definition name, or -1 when it is not there.
    /// </summary>
    protected int GetIndexOfCurrentSeason()
    {
        Season currentSeason = this.GetCurrentSeason();
        for (int i = 0; i < this.seasons.Count; i++)
        {
            if (this.seasons[i].SeasonDefinition.Name == currentSeason.SeasonDefinition.Name)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Appends the list positions of every season of this type, in list order.
    /// </summary>
    protected void GetIndexOfSeasonsOfType(string seasonType, ref List<int> seasonIndexes)
    {
        for (int i = 0; i < this.seasons.Count; i++)
        {
            if (this.seasons[i].SeasonDefinition.SeasonType == seasonType)
            {
                seasonIndexes.Add(i);
            }
        }
    }

    /// <summary>
    /// Removes every effect already attached to a season from the draw pool; run by LoadGame after
    /// the save restored those attachments.
    /// </summary>
    protected void DiscardAppliedSeasonEffects()
    {
        for (int i = 0; i < this.seasons.Count; i++)
        {
            int additionalSeasonEffectsCount = this.seasons[i].AdditionalSeasonEffects.Count;
            if (additionalSeasonEffectsCount > 0)
            {
                for (int j = 0; j < additionalSeasonEffectsCount; j++)
                {
                    if (this.availableSeasonEffects.Contains(this.seasons[i].AdditionalSeasonEffects[j]))
                    {
                        this.availableSeasonEffects.Remove(this.seasons[i].AdditionalSeasonEffects[j]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first winter in list order, or null with an error.
    /// </summary>
    public Season GetWinterSeason()
    {
        for (int i = 0; i < this.seasons.Count; i++)
        {
            if (this.seasons[i].SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
            {
                return this.seasons[i];
            }
        }
        Diagnostics.LogError("Winter season could not be found on the seasons list.");
        return null;
    }

    /// <summary>
    /// In mad-season mode, a summer whose follower is a heat wave computes both the heat-wave and
    /// the following-summer durations at once and stores them in fields. Another summer whose
    /// definition-level follower is a winter reuses followingSummerDuration, and a heat wave takes
    /// nextHeatWaveDuration. Every other case, and mad-season mode being off, falls through the -1
    /// sentinel to the season's own computed duration.
    /// </summary>
    private int GetSeasonDuration(Season season, int turn, float gameSpeedMultiplier, bool isFirstSummer = false)
    {
        int seasonDuration = -1;
        if (this.downloadableContentService != null && this.downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName) && this.playWithMadSeason)
        {
            if (season.SeasonDefinition.SeasonType == Season.ReadOnlySummer)
            {
                Season followingSeason = this.GetFollowingSeason(season, false);
                if (followingSeason.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
                {
                    seasonDuration = season.ComputeDurationWithHeatWave(turn, gameSpeedMultiplier, this.heatWaveDurationDefinition, ref this.nextHeatWaveDuration, ref this.followingSummerDuration, isFirstSummer);
                }
                else
                {
                    Season followingOfFollowintSeason = this.GetSeasonByName(this.GetFollowingSeasonNameFromDefinition(season));
                    if (followingOfFollowintSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
                    {
                        seasonDuration = this.followingSummerDuration;
                    }
                    else
                    {
                        seasonDuration = season.ComputeDuration(turn, gameSpeedMultiplier);
                    }
                }
            }
            else if (season.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
            {
                seasonDuration = this.nextHeatWaveDuration;
            }
        }
        if (seasonDuration == -1)
        {
            seasonDuration = season.ComputeDuration(turn, gameSpeedMultiplier);
        }
        return seasonDuration;
    }

    /// <summary>
    /// Posts a dust-deposit toggle order that is on exactly when the current season is a heat wave;
    /// ChangeSeason calls it after switching currentSeasonName, so the flag reflects the new
    /// season.
    /// </summary>
    private void AffectTemples()
    {
        IPlayerControllerRepositoryService playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepository as IPlayerControllerRepositoryControl;
        if (playerControllerRepositoryControl != null)
        {
            PlayerController playerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
            if (playerController != null)
            {
                OrderToggleRuinDustDeposits order = new OrderToggleRuinDustDeposits(this.GetCurrentSeason().SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave);
                playerController.PostOrder(order);
            }
        }
    }

    /// <summary>
    /// Fires the static toggle event when it has subscribers.
    /// </summary>
    public static void NotifyDustDepositsToggle(bool isActive)
    {
        if (SeasonManager.DustDepositsToggle != null)
        {
            SeasonManager.DustDepositsToggle(isActive);
        }
    }

    /// <summary>
    /// Picks uniformly among the intensity definitions of this season type; false with null when
    /// there is none.
    /// </summary>
    private bool TryGetRandomSeasonIntensity(string seasonType, out SeasonIntensityDefinition definition)
    {
        List<SeasonIntensityDefinition> matchingIntensities = (from seasonIntensity in this.seasonIntensityDatabase
                                                where seasonIntensity.SeasonType == seasonType
                                                select seasonIntensity).ToList<SeasonIntensityDefinition>();
        if (matchingIntensities.Count > 0)
        {
            int rng = UnityEngine.Random.Range(0, matchingIntensities.Count);
            definition = matchingIntensities[rng];
            return true;
        }
        definition = null;
        return false;
    }

    /// <summary>
    /// Exact-name lookup over the intensity database; false with null when no definition matches.
    /// </summary>
    private bool TryGetSeasonIntensityDefinition(string name, out SeasonIntensityDefinition definition)
    {
        SeasonIntensityDefinition[] values = this.seasonIntensityDatabase.GetValues();
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i].Name == name)
            {
                definition = values[i];
                return true;
            }
        }
        definition = null;
        return false;
    }

    /// <summary>
    /// Writes the same base multiplier to every empire; OverrideSeasonSettings passes 1 when no
    /// intensity applies.
    /// </summary>
    private void SetEmpiresSeasonIntensityMultiplier(float multiplier)
    {
        for (int i = 0; i < this.Game.Empires.Length; i++)
        {
            this.game.Empires[i].SetPropertyBaseValue(SimulationProperties.SeasonIntensityMultiplier, multiplier);
        }
    }

    private const int CandidateNumber = 3;

    /// <summary>
    /// Built by Ignite, then pruned to the current cycle; its order follows the definition
    /// database, and the index-based helpers count positions in it.
    /// </summary>
    protected List<Season> seasons;

    /// <summary>
    /// Chosen in LoadGame; supplies the heat-wave occurrence chance for rolls and the duration data
    /// for ComputeDurationWithHeatWave.
    /// </summary>
    protected SeasonDefinition heatWaveDurationDefinition;

    /// <summary>
    /// False until OverrideSeasonSettings runs; gates counter increments, candidate vote resets and
    /// winter shifter changes.
    /// </summary>
    protected bool initialBroadcastDone;

    /// <summary>
    /// Definition name of the current season; empty means the cycle has not started.
    /// </summary>
    protected string currentSeasonName;

    protected Game game;

    protected IDatabase<SimulationDescriptor> simulationDescriptorDatabase;

    protected IDatabase<SeasonIntensityDefinition> seasonIntensityDatabase;

    /// <summary>
    /// Effects that can still be drawn; effects attached to a season are removed from it.
    /// </summary>
    protected List<SeasonEffect> availableSeasonEffects;

    /// <summary>
    /// Current winter candidates, saved and shown with per-empire displayed votes.
    /// </summary>
    protected List<SeasonEffect> winterCandidateSeasonEffects;

    protected List<SeasonEffect> heatWaveCandidateSeasonEffects;

    /// <summary>
    /// Set by the vote or by ForcePickSeasonEffect, and cleared after BroadcastSeasonChange sends
    /// it.
    /// </summary>
    protected SeasonEffect pickedSeasonEffect;

    /// <summary>
    /// Water state grid from the world atlas, passed to the freeze and thaw computations.
    /// </summary>
    protected GridMap<byte> frozenWaterMap;

    protected string startingSeasonType;

    protected string seasonDifficulty;

    protected string heatWaveDurationSetting;

    protected string infiniteSeasonDefinitionName;

    protected int infiniteSeasonStartingTurn;

    protected IEventService eventService;

    protected IDownloadableContentService downloadableContentService;

    /// <summary>
    /// Order matters: saves older than version 3 refer to seasons by position in this array.
    /// </summary>
    private string[] legacySeasons = new string[]
    {
        "LongSummer",
        "ShortSummer",
        "ChaoticSummer",
        "InfiniteSummer",
        "LongWinter",
        "ShortWinter",
        "ChaoticWinter",
        "InfiniteWinter"
    };

    protected bool playWithMadSeason = true;

    public static StaticString EclipseGlobalEventSpecialTraitSimulationDescriptorName = "EclipseGlobalEventSpecialTrait";

    public static StaticString EclipseGlobalEventDustStormSimulationDescriptorName = "EclipseGlobalEventDustStorm";

    public static StaticString EclipseGlobalEventTempleSearchSimulationDescriptorName = "EclipseGlobalEventTempleSearch";

    public static StaticString EclipseGlobalEventMapBoostsSimulationDescriptorName = "EclipseGlobalEventMapBoosts";

    public static StaticString EclipseGlobalEventSeparatorSimulationDescriptorName = "EclipseGlobalEventSeparator";

    internal static readonly StaticString RuinDustDepositsTag = new StaticString("RuinDustDepositsTag");

    public static readonly StaticString DustDepositsDroplistName = new StaticString("DroplistDustDepositsRewards");

    public static readonly StaticString DefaultMadSeasonSetting = "HighChanceShortDuration";

    public static readonly StaticString NoSeasonIntensity = "NoSeasonIntensity";

    /// <summary>
    /// Filled together with followingSummerDuration by ComputeDurationWithHeatWave, then used by
    /// GetSeasonDuration when the heat wave and the next summer start; both are saved.
    /// </summary>
    private int nextHeatWaveDuration;

    private int followingSummerDuration;

    /// <summary>
    /// Set by LoadGame and cleared by the first OverrideSeasonSettings that takes the load path.
    /// </summary>
    private bool isLoadTurn;

    /// <summary>
    /// Pruning to the current cycle runs once per manager, on whichever of the launch or order
    /// paths comes first.
    /// </summary>
    private bool areSeasonsFiltered;

    /// <summary>
    /// Master effect list used for name lookup and saving; entries are never removed from it.
    /// </summary>
    private List<SeasonEffect> seasonEffects;

    private MajorEmpire[] majorEmpires;

    private float gameSpeedMultiplier;

    /// <summary>
    /// One bid per major empire, reset when summer follows another season and settled by
    /// UpdateWinterImmunityBids.
    /// </summary>
    private int[] immunityBids;

    private object[] prayerCostFormulaTokens;

    private string currentSeasonIntensityName;

    private SeasonIntensityDefinition currentIntensityDefinition;

    private InterpreterContext interpreterContext;

    /// <summary>
    /// Becomes 0 after a heat wave is rolled and half the current chance after a miss, then feeds
    /// the next roll; saves older than version 11 start at 1.0.
    /// </summary>
    private double compoundChance;

    /// <summary>
    /// Application registry keys; the difficulty and mad-season keys are read by LoadGame for games
    /// whose save lacks those settings.
    /// </summary>
    public static class Registers
    {
        public static StaticString WinterEpicEvent = new StaticString("Settings/Game/WinterEpicEvent");

        public static StaticString AdvancedSeasons = new StaticString("Settings/Game/AdvancedSeasons");

        public static StaticString SeasonDifficulty = new StaticString("Settings/Game/SeasonDifficulty");

        public static StaticString PlayWithMadSeason = new StaticString("Settings/Game/PlayWithMadSeason");

        public static StaticString MadSeasonType = new StaticString("Settings/Game/MadSeasonType");
    }

    /// <summary>
    /// Signature of the static DustDepositsToggle event; isActive matches the value passed to
    /// NotifyDustDepositsToggle.
    /// </summary>
    public delegate void DustDepositsToggleEventHandler(bool isActive);
}
