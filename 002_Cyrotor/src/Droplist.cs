/*
 * Holds a weighted list of possible rewards loaded from XML and picks one of them for an empire.
 * The Droppables setter keeps a running total of weights, and Pick uses the selector to choose an
 * entry, either by weighted roll or by an index taken from game state (technology era, quest rank,
 * season counters, season intensity). A chosen list reference is resolved and picked from in turn,
 * a constrained entry that cannot be picked is dropped, and an empty result falls through to the
 * Droplist named by Fallback. GetReward is the entry point that repeats Pick while a fallback is
 * reported.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class Droplist : DatatableElement, IDatatableElementWithCategory
{
    /// <summary>
    /// Fetched from the game's services the first time a GlobalQuestRank pick needs it, then reused
    /// for later picks.
    /// </summary>
    private IQuestManagementService questManagementService;

    /// <summary>
    /// Fetched from the game's services the first time a SeasonIntensityNumber pick needs it, then
    /// reused.
    /// </summary>
    private ISeasonService seasonService;

    /// <summary>
    /// Starts as an empty array so the getter never returns null before XML loading, with
    /// DroppablesWeight left at 0.
    /// </summary>
    private Droppable[] droppables = new Droppable[0];

    /// <summary>
    /// These defaults stand when the XML leaves out the Picks or Selector attributes.
    /// </summary>
    public Droplist()
    {
        this.Picks = 1;
        this.DroplistSelector = DroplistSelector.Default;
    }

    /// <summary>
    /// Each XML child element name maps to one Droppable subclass, and the array keeps document
    /// order, which matters because the era, rank and intensity selectors pick entries by position.
    /// </summary>
    [XmlElement("Hero", typeof(DroppableReferenceHero))]
    [XmlElement("ArmyDefinition", typeof(DroppableArmyDefinition))]
    [XmlElement("Blueprint", typeof(DroppableBlueprint))]
    [XmlElement("Technology", typeof(DroppableReferenceTechnology))]
    [XmlElement("String", typeof(DroppableString))]
    [XmlElement("Resource", typeof(DroppableResource))]
    [XmlElement("List", typeof(DroppableReferenceList))]
    [XmlElement("Integer", typeof(DroppableInteger))]
    [XmlElement("Dust", typeof(DroppableDust))]
    public Droppable[] Droppables
    {
        get
        {
            return this.droppables;
        }
        // Rebuilds the weight total on every assignment. For example, weights 3, 1 and 6 give 10,
        // while a null array gives 0, which makes Pick skip selection and go straight to the
        // constraint and fallback checks.
        set
        {
            this.droppables = value;
            this.DroppablesWeight = 0;
            if (this.droppables != null)
            {
                for (int index = 0; index < this.droppables.Length; index++)
                {
                    this.DroppablesWeight += this.droppables[index].Weight;
                }
            }
        }
    }

    [XmlIgnore]
    public StaticString Category
    {
        get;
        protected set;
    }

    [XmlIgnore]
    public int DroppablesWeight
    {
        get;
        private set;
    }

    [XmlIgnore]
    public StaticString Fallback
    {
        get;
        protected set;
    }

    [XmlAttribute]
    public int Picks
    {
        get;
        set;
    }

    [XmlAttribute("Selector")]
    public DroplistSelector DroplistSelector
    {
        get;
        set;
    }

    [XmlIgnore]
    public StaticString TooltipClass
    {
        get;
        protected set;
    }

    /// <summary>
    /// String bridge for XmlSerializer, converting to and from the StaticString Category.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory
    {
        get
        {
            return this.Category;
        }
        set
        {
            this.Category = value;
        }
    }

    /// <summary>
    /// The name of another Droplist in the Droplist database, looked up by GetFallback when this
    /// list yields nothing.
    /// </summary>
    [XmlAttribute("Fallback")]
    public string XmlSerializableFallback
    {
        get
        {
            return this.Fallback;
        }
        set
        {
            this.Fallback = value;
        }
    }

    /// <summary>
    /// Keeps calling Pick on the reported fallback list until no fallback is reported, then returns
    /// the last result, which may be null. No extra parameters are passed, so selectors that read
    /// parameters find none.
    /// </summary>
    public static IDroppable GetReward(Empire empire, Droplist droplist)
    {
        IDroppable droppable = null;
        Droplist fallback = null;
        do
        {
            droppable = droplist.Pick(empire, out fallback, new object[0]);
            if (fallback != null)
            {
                droplist = fallback;
            }
        }
        while (fallback != null);
        return droppable;
    }

    /// <summary>
    /// Returns null when no fallback name is set, when no Droplist database exists, or when the
    /// name is not in it.
    /// </summary>
    public Droplist GetFallback()
    {
        if (!StaticString.IsNullOrEmpty(this.Fallback))
        {
            IDatabase<Droplist> database = Databases.GetDatabase<Droplist>(false);
            Droplist droplist;
            if (database != null && database.TryGetValue(this.Fallback, out droplist))
            {
                return droplist;
            }
        }
        return null;
    }

    /// <summary>
    /// Chooses a droppable according to DroplistSelector. Index-based selectors yield nothing when
    /// the computed index falls outside the array, and any null result is then retried on the
    /// fallback list, whose own outcome is returned.
    /// </summary>
    public IDroppable Pick(Empire empire, out Droplist fallback, params object[] parameters)
    {
        fallback = null;
        IDroppable droppable = null;
        // Every selector, including the index-based ones, is gated on a positive total weight, so
        // a list whose weights sum to 0 or less always goes to the fallback path.
        if (this.DroppablesWeight > 0)
        {
            Diagnostics.Assert(this.Droppables != null);
            Diagnostics.Assert(this.Droppables.Length != 0);
            switch (this.DroplistSelector)
            {
                // Uses the highest technology era among the game's major empires as the index, so
                // the first entry belongs to era 1.
                case DroplistSelector.GlobalTechnologyEraNumber:
                {
                    IGameService gameService = Services.GetService<IGameService>();
                    if (gameService != null && gameService.Game != null)
                    {
                        Game game = gameService.Game as Game;
                        if (game != null && game.Empires != null)
                        {
                            int eraIndex = 0;
                            // The scan stops at the first empire that is not a MajorEmpire, so
                            // only the leading run of major empires in the array is counted.
                            // Starting from 0 means the index is never below 0.
                            for (int index = 0; index < game.Empires.Length; index++)
                            {
                                if (!(game.Empires[index] is MajorEmpire))
                                {
                                    break;
                                }
                                DepartmentOfScience departmentOfScience = game.Empires[index].GetAgency<DepartmentOfScience>();
                                eraIndex = Math.Max(eraIndex, departmentOfScience.CurrentTechnologyEraNumber - 1);
                            }
                            // For example, a highest era of 3 gives index 2, which needs at least
                            // three entries in the list.
                            if (eraIndex >= 0 && eraIndex < this.droppables.Length)
                            {
                                droppable = this.droppables[eraIndex];
                            }
                        }
                    }
                    break;
                }
                // Uses the given empire's own era when there is one. Otherwise it uses an integer
                // passed as the first parameter, and failing that the global major-empire maximum
                // as above.
                case DroplistSelector.TechnologyEraNumber:
                {
                    if (empire != null)
                    {
                        DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
                        if (departmentOfScience != null)
                        {
                            int eraIndex = departmentOfScience.CurrentTechnologyEraNumber - 1;
                            if (eraIndex >= 0 && eraIndex < this.droppables.Length)
                            {
                                droppable = this.droppables[eraIndex];
                            }
                        }
                    }
                    else if (parameters != null && parameters.Length != 0 && parameters[0] is int)
                    {
                        // Unlike the era paths, the parameter is used as a zero-based index as is,
                        // with no minus one.
                        int eraIndex = (int)parameters[0];
                        if (eraIndex >= 0 && eraIndex < this.droppables.Length)
                        {
                            droppable = this.droppables[eraIndex];
                        }
                    }
                    else
                    {
                        // Same scan as GlobalTechnologyEraNumber, used when neither an empire nor
                        // an integer parameter is supplied.
                        IGameService gameService = Services.GetService<IGameService>();
                        if (gameService != null && gameService.Game != null)
                        {
                            Game game = gameService.Game as Game;
                            if (game != null && game.Empires != null)
                            {
                                int eraIndex = 0;
                                for (int index = 0; index < game.Empires.Length; index++)
                                {
                                    if (!(game.Empires[index] is MajorEmpire))
                                    {
                                        break;
                                    }
                                    DepartmentOfScience departmentOfScience = game.Empires[index].GetAgency<DepartmentOfScience>();
                                    eraIndex = Math.Max(eraIndex, departmentOfScience.CurrentTechnologyEraNumber - 1);
                                }
                                if (eraIndex >= 0 && eraIndex < this.droppables.Length)
                                {
                                    droppable = this.droppables[eraIndex];
                                }
                            }
                        }
                    }
                    break;
                }
                // Takes the first Quest found among the parameters whose global rank is inside the
                // array. A rank past the end logs a warning (shown one-based) and moves on to the
                // next parameter.
                case DroplistSelector.GlobalQuestRank:
                {
                    if (parameters != null)
                    {
                        for (int index = 0; index < parameters.Length; index++)
                        {
                            Quest quest = parameters[index] as Quest;
                            if (quest != null)
                            {
                                // The game service is resolved lazily here, so this selector needs
                                // a running game the first time it is used.
                                if (this.questManagementService == null)
                                {
                                    IGameService gameService = Services.GetService<IGameService>();
                                    Diagnostics.Assert(gameService != null);
                                    this.questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
                                    Diagnostics.Assert(this.questManagementService != null);
                                }
                                int questRankData = 0;
                                int rank = this.questManagementService.GetGlobalQuestRank(quest, ref questRankData, null);
                                if (rank < this.droppables.Length)
                                {
                                    droppable = this.droppables[rank];
                                    break;
                                }
                                Diagnostics.LogWarning("Droplist '{0}' has no drop for rank {1}", new object[] { this.Name, rank + 1 });
                            }
                        }
                    }
                    break;
                }
                // Here weights act as season-count thresholds. An exact match wins at once, and
                // otherwise the last entry whose weight is non-negative and below the count is
                // kept. For example, with weights 0, 2 and 5 and a count of 3, the weight-2 entry
                // is chosen; with a count of 2 it matches exactly.
                case DroplistSelector.NumberOfPastSeasons:
                {
                    if (empire != null)
                    {
                        int numberOfPastSeasons = (int)empire.SimulationObject.GetPropertyValue("NumberOfPastSeasons");
                        int lastWeight = -1;
                        for (int index = 0; index < this.droppables.Length; index++)
                        {
                            if (numberOfPastSeasons == this.droppables[index].Weight)
                            {
                                droppable = this.droppables[index];
                                break;
                            }
                            if (numberOfPastSeasons > this.droppables[index].Weight && this.droppables[index].Weight > lastWeight)
                            {
                                droppable = this.droppables[index];
                            }
                        }
                    }
                    break;
                }
                // Same threshold rule as NumberOfPastSeasons, applied to the empire's
                // NumberOfWinters property.
                case DroplistSelector.NumberOfWinters:
                {
                    if (empire != null)
                    {
                        int numberOfWinters = (int)empire.SimulationObject.GetPropertyValue("NumberOfWinters");
                        int lastWeight = -1;
                        for (int index = 0; index < this.droppables.Length; index++)
                        {
                            if (numberOfWinters == this.droppables[index].Weight)
                            {
                                droppable = this.droppables[index];
                                break;
                            }
                            if (numberOfWinters > this.droppables[index].Weight && this.droppables[index].Weight > lastWeight)
                            {
                                droppable = this.droppables[index];
                            }
                        }
                    }
                    break;
                }
                // The current intensity number, counted from 1, is turned into an index counted
                // from 0. No intensity definition means no pick.
                case DroplistSelector.SeasonIntensityNumber:
                {
                    if (this.seasonService == null)
                    {
                        IGameService gameService = Services.GetService<IGameService>();
                        Diagnostics.Assert(gameService != null);
                        this.seasonService = gameService.Game.Services.GetService<ISeasonService>();
                        Diagnostics.Assert(this.seasonService != null);
                    }
                    SeasonManager seasonManager = this.seasonService as SeasonManager;
                    SeasonIntensityDefinition intensityDefinition = seasonManager.CurrentIntensityDefinition;
                    if (intensityDefinition != null)
                    {
                        int intensityIndex = intensityDefinition.SeasonIntensityNumber - 1;
                        if (intensityIndex >= 0 && intensityIndex < this.droppables.Length)
                        {
                            droppable = this.droppables[intensityIndex];
                        }
                    }
                    break;
                }
                case DroplistSelector.Default:
                default:
                {
                    // Random.Range with integer bounds excludes the maximum, so the roll is in
                    // 0..total-1 and is walked down the weights. For example, with weights 3, 1
                    // and 6 and a roll of 5: 5 is not below 3, leaving 2; 2 is not below 1,
                    // leaving 1; 1 is below 6, so the third entry is chosen.
                    int randomWeight = UnityEngine.Random.Range(0, this.DroppablesWeight);
                    for (int index = 0; index < this.droppables.Length; index++)
                    {
                        if (randomWeight < this.droppables[index].Weight)
                        {
                            droppable = this.droppables[index];
                            break;
                        }
                        randomWeight -= this.droppables[index].Weight;
                    }
                    break;
                }
            }
            // A list reference is never returned itself. It is replaced by a pick from the
            // referenced Droplist with the same empire and parameters, or by null if the reference
            // cannot be found.
            if (droppable != null && droppable is DroppableReferenceList)
            {
                Droplist referencedDroplist = (droppable as DroppableReferenceList).FindReference();
                droppable = null;
                if (referencedDroplist != null)
                {
                    droppable = referencedDroplist.Pick(empire, out fallback, parameters);
                }
            }
        }
        // The constraint check runs on the final droppable, including one that came from a
        // referenced list, and a rejected pick is handled like no pick at all.
        if (droppable is IDroppableWithConstraint && (droppable as IDroppableWithConstraint).Constrained && !(droppable as IDroppableWithConstraint).CanBePicked(empire, parameters))
        {
            droppable = null;
        }
        // The fallback list gets the same empire and parameters, and its own fallback chain runs
        // inside this recursive call.
        if (droppable == null)
        {
            fallback = this.GetFallback();
            if (fallback != null)
            {
                droppable = fallback.Pick(empire, out fallback, parameters);
            }
        }
        // A successful pick reports no fallback, so GetReward stops at this result.
        if (droppable != null)
        {
            fallback = null;
        }
        return droppable;
    }
}
