/*
 * Reports gameplay and session metrics to Google Universal Analytics by listening for game
 * creation, raised game events, player additions, active player changes and market transactions.
 * BindServices binds the achievement, game, event and session services, registers the manager as
 * IAnalyticsService and subscribes to game creation and raised events. Each new game then moves
 * the per-game subscriptions to that game's player, player controller and trade services. Each
 * Send method checks that the analytics instance exists and AreAnalyticsEnabled is true, then logs
 * any exception instead of rethrowing it. Shared state includes the current game, the active
 * empire's planning department and flags that limit session and victory reports to one each.
 */
using Cyrotor;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor.Unity.Reporting;

public class GoogleAnalyticsManager : Manager, IService, IAnalyticsService
{
    /// <summary>
    /// Serialized threshold: analytics are on only when this value is less than or equal to the
    /// accessibility of the running application version.
    /// </summary>
    [SerializeField]
    private Accessibility minimumAccessibility;
    private IGameService gameService;
    private IAchievementService achievementService;
    private IEventService eventService;
    private ISessionService sessionService;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    private IPlayerRepositoryService playerRepositoryService;
    private ITradeManagementService tradeManagementService;
    /// <summary>
    /// Set by GameService_CreateGameComplete and read for the turn, speed, difficulty and empire
    /// list in the new-game and victory reports.
    /// </summary>
    private Game game;
    /// <summary>
    /// Once true, SendSessionMetrics returns at once, so game creation and Releasing together
    /// produce at most one session report per manager.
    /// </summary>
    private bool sentSessionMetrics;
    /// <summary>
    /// Loaded from the registry in BindServices and cleared, in memory and in the registry, after
    /// the first session report that reaches the send step.
    /// </summary>
    private bool firstTimePlaying;
    /// <summary>
    /// Follows the active player's empire: replaced on game creation and controller change, read
    /// for victory stats and incremented by market buyouts.
    /// </summary>
    private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;
    /// <summary>
    /// Reset to false for each created game and set after the first victory report, so later
    /// winners in the same lobby data are not reported.
    /// </summary>
    private bool alreadyWon;

    /// <summary>
    /// Explicit interface implementation, so it can be called only through IAnalyticsService. It
    /// sends isNewUser as a "First game ever" event. GetCategoryPrefix reads the session, so
    /// BindServices must have completed and a session must exist.
    /// </summary>
    void IAnalyticsService.SendNewUserMetrics(bool isNewUser)
    {
        try
        {
            if (GoogleUniversalAnalytics.Instance != null && AreAnalyticsEnabled())
            {
                GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.event_hit);
                GoogleUniversalAnalytics.Instance.sendHit();

                string hitCategory = GetCategoryPrefix() + "New Game";
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "First game ever", isNewUser);
            }
        }
        catch (Exception e)
        {
            Diagnostics.LogError("Error in Google Analytics: " + e.Message);
        }
    }

    /// <summary>
    /// Each yield waits for one binding coroutine to finish. The four services must be bound before
    /// the subscriptions below, because those dereference gameService and eventService directly.
    /// </summary>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();

        yield return base.BindService<IAchievementService>(delegate(IAchievementService service)
        {
            this.achievementService = service;
        });

        yield return base.BindService<IGameService>(delegate(IGameService service)
        {
            this.gameService = service;
        });

        yield return base.BindService<IEventService>(delegate(IEventService service)
        {
            this.eventService = service;
        });

        yield return base.BindService<ISessionService>(delegate(ISessionService service)
        {
            this.sessionService = service;
        });

        // The manager registers itself only after its own dependencies are bound, so callers of
        // IAnalyticsService find a manager that is ready to use.
        Services.AddService<IAnalyticsService>(this);

        this.gameService.CreateGameComplete += new EventHandler<CreateGameCompleteEventArgs>(this.GameService_CreateGameComplete);
        this.eventService.EventRaise += new EventHandler<EventRaiseEventArgs>(EventService_EventRaise);
        GoogleUniversalAnalytics.Instance.setApplicationVersion(Cyrotor.Unity.Framework.Application.Version.ToString());

        // The default of true applies when the key is absent, so a first launch reports itself as
        // first time playing.
        firstTimePlaying = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>("Metrics/FirstTimePlaying", true);
    }

    /// <summary>
    /// Returns true only when the analytics instance exists, is not disabled, and
    /// minimumAccessibility does not exceed the version's accessibility. If the check throws, the
    /// error is logged and the method returns false.
    /// </summary>
    public bool AreAnalyticsEnabled()
    {
        bool result;
        try
        {
            if (GoogleUniversalAnalytics.Instance != null && !GoogleUniversalAnalytics.Instance.analyticsDisabled && minimumAccessibility <= Cyrotor.Unity.Framework.Application.Version.Accessibility)
            {
                result = true;
                return result;
            }
            result = false;
        }
        catch (Exception e)
        {
            Diagnostics.LogError("Error in Google Analytics: " + e.Message);
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Session metrics are sent before the base release while the services are still reachable. If
    /// game creation already sent them, the call does nothing.
    /// </summary>
    protected override void Releasing()
    {
        SendSessionMetrics();
        base.Releasing();
    }

    #region Events

    /// <summary>
    /// Dispatches on the runtime type of the raised event. The first matching type wins, and all
    /// other event types are ignored.
    /// </summary>
    private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
    {
        if (e.RaisedEvent is EventGameEnded)
        {
            OnEventGameEndedClient();
        }
        else if (e.RaisedEvent is EventConstructionEnded)
        {
            SendConstructionEndedMetrics(e.RaisedEvent as EventConstructionEnded);
        }
        else if (e.RaisedEvent is EventFactionAssimilated)
        {
            SendFactionAssimilatedMetrics(e.RaisedEvent as EventFactionAssimilated);
        }
        else if (e.RaisedEvent is EventEncounterStateChange)
        {
            SendEncounterMetrics(e.RaisedEvent as EventEncounterStateChange);
        }
        else if (e.RaisedEvent is EventBoosterActivated)
        {
            SendBoosterMetrics(e.RaisedEvent as EventBoosterActivated);
        }
    }

    /// <summary>
    /// A cancelled or failed creation returns before any state changes, so handlers stay attached
    /// to the previous game.
    /// </summary>
    private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
    {
        if (e.Cancelled) return;
        if (e.Exception != null) return;
        // Handlers are removed from the previous game's services before the references are
        // replaced. Without this, the old game would keep calling in and handlers would be added
        // twice.
        if (playerRepositoryService != null)
            playerRepositoryService.OnChange -= PlayerRepositoryService_OnChange;
        if (tradeManagementService != null)
            tradeManagementService.TransactionComplete -= TradeManagementService_TransactionComplete;
        if (this.playerControllerRepositoryService != null)
            this.playerControllerRepositoryService.ActivePlayerControllerChange -= PlayerControllerRepositoryService_ActivePlayerControllerChange;
        this.game = (e.Game as Game);
        this.playerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
        this.playerRepositoryService = this.game.GetService<IPlayerRepositoryService>();
        tradeManagementService = game.GetService<ITradeManagementService>();
        this.alreadyWon = false;
        // Turn 0 means the game is starting fresh rather than resuming at a later turn, so
        // new-game metrics are sent only then.
        if (game.Turn == 0)
        {
            this.SendNewGameMetrics();
        }
        this.playerControllerRepositoryService.ActivePlayerControllerChange += PlayerControllerRepositoryService_ActivePlayerControllerChange;
        // The client may have bound its player controller while the game was being created.
        if (this.playerControllerRepositoryService.ActivePlayerController != null)
            departmentOfPlanificationAndDevelopment = this.playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        this.playerRepositoryService.OnChange += PlayerRepositoryService_OnChange;
        tradeManagementService.TransactionComplete += TradeManagementService_TransactionComplete;
        // The first successful game creation triggers the session report. Later calls are no-ops
        // once sentSessionMetrics is set.
        SendSessionMetrics();
    }

    #endregion

    #region Client-Side Methods

    #region Send Methods

    /// <summary>
    /// Any mode other than Single counts as multiplayer. Requires sessionService.Session to be
    /// non-null.
    /// </summary>
    private StaticString GetCategoryPrefix()
    {
        if (this.sessionService.Session.SessionMode != SessionMode.Single)
            return "[MP] ";
        return "[SP] ";
    }

    /// <summary>
    /// Keeps the planning department on the new active empire, so victory stats and market spending
    /// are attributed to it.
    /// </summary>
    void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        departmentOfPlanificationAndDevelopment = e.ActivePlayerController.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        return;
    }

    private void PlayerRepositoryService_OnChange(object sender, PlayerRepositoryChangeEventArgs e)
    {
        // Runs only on the host, at turn 0, for additions. Each major empire then sends one
        // faction event, so in multiplayer the report comes from one machine only.
        if (game.Turn == 0 && e.Action == PlayerRepositoryChangeAction.Add && sessionService.Session.IsHosting)
        {
            MajorEmpire majorEmpire = e.Player.Empire as MajorEmpire;
            if (majorEmpire != null)
            {
                try
                {
                    if (GoogleUniversalAnalytics.Instance != null && AreAnalyticsEnabled())
                    {
                        GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.event_hit);
                        GoogleUniversalAnalytics.Instance.sendHit();

                        // Example: an AI-controlled major empire with a random faction sends
                        // action "AI Faction" with label "Random". Custom is tested before Random,
                        // so a faction that is both reports "Custom".
                        string playerType = majorEmpire.IsControlledByAI ? "AI " : "Player ";
                        string factionName = majorEmpire.Faction.IsCustom ? "Custom" : (majorEmpire.Faction.IsRandom ? "Random" : majorEmpire.Faction.Name.ToString());
                        GoogleUniversalAnalytics.Instance.SendEventHit(GetCategoryPrefix() + "New Game", playerType + "Faction", factionName);
                    }
                }
                catch (Exception exception)
                {
                    Diagnostics.LogError("Error in Google Analytics: " + exception.Message);
                }
            }
        }
    }

    private void OnEventGameEndedClient()
    {
        if (this.gameService != null && this.gameService.Game != null && this.gameService.Game is Game)
        {
            // The lobby value lists victories separated by '&'. Each entry is split with
            // Cyrotor.String.Separators into a condition name and an empire index.
            string victoryPlayers = this.sessionService.Session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null);
            if (!string.IsNullOrEmpty(victoryPlayers))
            {
                string[] victories = victoryPlayers.Split(new char[]
                    {
                        '&'
                    }, StringSplitOptions.RemoveEmptyEntries);
                if (victories.Length > 0)
                {
                    for (int i = 0; i < victories.Length; i++)
                    {
                        string victory = victories[i];
                        string[] victoryParts = victory.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries);
                        int empireIndex = -1;
                        Game game = this.gameService.Game as Game;
                        // Entries are skipped when they have fewer than two parts, a non-numeric
                        // index, or an index not below the empire count. Example: parts ["X", "2"]
                        // with five empires report Empires[2] with condition X.
                        if (victoryParts.Length > 1 && int.TryParse(victoryParts[1], out empireIndex) && game.Empires != null && game.Empires.Length > empireIndex)
                        {
                            SendVictoryMetrics(game.Empires[empireIndex], victoryParts[0]);
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Send Metrics

    /// <summary>
    /// Reports only boosters of the active player's empire. A name containing "Luxury" goes under
    /// "Booster (Luxury)" and one containing "Strategic" under "Booster (Strategic)". Luxury is
    /// checked first, and any other booster sends nothing.
    /// </summary>
    private void SendBoosterMetrics(EventBoosterActivated boosterEvent)
    {
        try
        {
            if (GoogleUniversalAnalytics.Instance != null && AreAnalyticsEnabled())
            {
                if (boosterEvent.Empire.Index == this.playerControllerRepositoryService.ActivePlayerController.Empire.Index) //only record events for own user
                {
                    string booster = boosterEvent.Booster.BoosterDefinition.Name.ToString();

                    string eventDetail = string.Empty;
                    if (booster.Contains("Luxury")) { eventDetail = "Luxury"; }
                    else if (booster.Contains("Strategic")) { eventDetail = "Strategic"; }

                    if (eventDetail != string.Empty)
                    {
                        GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.event_hit);
                        GoogleUniversalAnalytics.Instance.sendHit();

                        // Example: a luxury booster in single player gives category "[SP] Booster
                        // (Luxury)", with the booster's definition name as the label.
                        string hitCategory = GetCategoryPrefix() + "Booster" + " (" + eventDetail + ")";
                        GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Resource", boosterEvent.Booster.BoosterDefinition.Name);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Diagnostics.LogError("Error in Google Analytics: " + e.Message);
        }

    }

    /// <summary>
    /// Reports only completed unit designs whose ModelRevision is 0. Other constructibles and
    /// designs with a nonzero revision return early. Two events are sent: the design name and its
    /// body name.
    /// </summary>
    private void SendConstructionEndedMetrics(EventConstructionEnded constructionEvent)
    {
        try
        {
            //only record events from player
            if (constructionEvent.Empire.Index != this.playerControllerRepositoryService.ActivePlayerController.Empire.Index)
                return;

            UnitDesign unitDesign = constructionEvent.ConstructibleElement as UnitDesign;

            if (unitDesign == null || unitDesign.ModelRevision != 0u)
                return;

            if (GoogleUniversalAnalytics.Instance != null && AreAnalyticsEnabled())
            {
                GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.event_hit);
                GoogleUniversalAnalytics.Instance.sendHit();

                string hitCategory = GetCategoryPrefix() + "Unit Built";
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Unit Design", unitDesign.XmlSerializableName);
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Unit Body", unitDesign.UnitBodyDefinition.Name);
            }
        }
        catch (Exception e)
        {
            Diagnostics.LogError("Error in Google Analytics: " + e.Message);
        }
    }

    /// <summary>
    /// Sends only when a battle has ended for the active player's empire.
    /// </summary>
    private void SendEncounterMetrics(EventEncounterStateChange encounterEvent)
    {
        try
        {
            if (GoogleUniversalAnalytics.Instance != null && AreAnalyticsEnabled())
            {
                if (encounterEvent.EventArgs.EncounterState == EncounterState.BattleHasEnded
                    && encounterEvent.Empire.Index == this.playerControllerRepositoryService.ActivePlayerController.Empire.Index)
                {

                    GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.event_hit);
                    GoogleUniversalAnalytics.Instance.sendHit();

                    // Auto-resolved means no contender chose Manual. If every contender chose
                    // auto, or the list is empty, true is sent. A single manual choice sends
                    // false.
                    var isAutoResolved = !encounterEvent.EventArgs.Encounter.Contenders.Any(contender => contender.ContenderEncounterOptionChoice == EncounterOptionChoice.Manual);
                    var hitCategory = GetCategoryPrefix() + "Encounter";
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Auto resolution", isAutoResolved);
                }
            }
        }
        catch (Exception e)
        {
            Diagnostics.LogError("Error in Google Analytics: " + e.Message);
        }
    }

    /// <summary>
    /// Only the active player's assimilations are reported, with the assimilated faction's name as
    /// the label.
    /// </summary>
    private void SendFactionAssimilatedMetrics(EventFactionAssimilated assimilationEvent)
    {
        try
        {
            //only record events for own user
            if (assimilationEvent.Empire.Index != this.playerControllerRepositoryService.ActivePlayerController.Empire.Index)
                return;

            if (GoogleUniversalAnalytics.Instance != null && AreAnalyticsEnabled())
            {
                GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.event_hit);
                GoogleUniversalAnalytics.Instance.sendHit();

                string hitCategory = GetCategoryPrefix() + "Faction Assimilation";
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Faction", assimilationEvent.Faction.Name);
            }
        }
        catch (Exception e)
        {
            Diagnostics.LogError("Error in Google Analytics: " + e.Message);
        }
    }

    /// <summary>
    /// Called only for turn-0 games and sends only when this machine hosts the session, so each new
    /// game is reported once. The empire count includes only major empires: four majors and ten
    /// minors give 4.
    /// </summary>
    private void SendNewGameMetrics()
    {
        try
        {
            if (sessionService.Session.IsHosting)
            {
                if (GoogleUniversalAnalytics.Instance != null && AreAnalyticsEnabled())
                {
                    GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.event_hit);
                    GoogleUniversalAnalytics.Instance.sendHit();

                    string hitCategory = GetCategoryPrefix() + "New Game";
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Game Speed", game.GameSpeed);
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "AI Difficulty", game.GameDifficulty);
                    var majorEmpiresCount = game.Empires.Count(empire => empire is MajorEmpire);
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Empires Count", majorEmpiresCount);
                    // The "Player Mode" event uses the prefix itself, "[SP] " or "[MP] ", as its
                    // label, under a category without a prefix.
                    GoogleUniversalAnalytics.Instance.SendEventHit("Player Mode", "Player mode", GetCategoryPrefix());
                }
            }
        }
        catch (Exception e)
        {
            Diagnostics.LogError("Error in Google Analytics: " + e.Message);
        }
    }

    /// <summary>
    /// The sent flag is checked outside the try block. The flag is set only on the enabled path, so
    /// while analytics are off a later call will try again.
    /// </summary>
    private void SendSessionMetrics()
    {
        if (this.sentSessionMetrics)
            return;
        try
        {
            if (GoogleUniversalAnalytics.Instance != null && AreAnalyticsEnabled())
            {
                GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.event_hit);
                GoogleUniversalAnalytics.Instance.sendHit();

                string hitCategory = "Session Over";
                int qualityLevel = QualitySettings.GetQualityLevel();
                // Sends the name of the current quality level as the label and its index as the
                // value.
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Quality Level", QualitySettings.names[qualityLevel], qualityLevel);
                IAdvancedVideoSettingsService advancedVideoSettingsService = Services.GetService<IAdvancedVideoSettingsService>();
                if (advancedVideoSettingsService != null)
                {
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Post Processing Quality", advancedVideoSettingsService.PostProcessingQualityLevel, advancedVideoSettingsService.PostProcessingQualityLevelIndex);
                }


                // Steam statistics and achievements are read only after they have been received.
                if ((this.achievementService as SteamAchievementManager).SteamStatsAndAchievementsReceived)
                {
                    var timesPlayed = (int)this.achievementService.GetStatisticValue("GAMES_PLAYED");
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Has ever played with Steam", timesPlayed > 0);
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Finished Tutorial", this.achievementService.GetAchievement("TUTORIAL_VICTORY"));
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Ever Played MP", this.achievementService.GetAchievement("MULTIPLAYER_GAME"));
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Games Played Count", timesPlayed);
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Faction quest completed", (int)this.achievementService.GetStatisticValue("FINAL_QUEST_COMPLETED"));

                    // Major factions are non-minor, standard factions with an affinity and an
                    // affinity mapping, excluding "FactionMezari". Their names are upper-cased to
                    // build the statistic key.
                    var majorFactions = Databases.GetDatabase<Faction>().GetValues()
                                                 .Where(faction => !(faction is MinorFaction) && faction.IsStandard && faction.Affinity != null && faction.AffinityMapping != null && faction.Name != "FactionMezari")
                                                 .Select(majorFaction => majorFaction.Name.ToString().ToUpper());

                    foreach (var majorFaction in majorFactions)
                    {
                        // Example: a faction named Foo reads statistic "FINAL_QUEST_COMPLETED_FOO"
                        // and sends action "Quest Chapter8 completed: foo".
                        GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Quest Chapter8 completed: " + majorFaction.ToLower(), (int)this.achievementService.GetStatisticValue("FINAL_QUEST_COMPLETED_" + majorFaction));
                    }
                }

                // The flag is set before the last send, so an exception in the remaining calls
                // still leaves the session marked as reported.
                sentSessionMetrics = true;
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "First Time Playing", firstTimePlaying);
                // The false value is stored in the registry, so later launches report "First Time
                // Playing" as false.
                if (firstTimePlaying)
                {
                    firstTimePlaying = false;
                    Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>("Metrics/FirstTimePlaying", false);
                }
            }
        }
        catch (Exception ex)
        {
            Diagnostics.LogError("Error in Google Analytics: " + ex.Message);
        }

    }

    /// <summary>
    /// Sends at most one victory report per game, and only when analytics are enabled, since
    /// alreadyWon is set inside that branch. Diplomacy, quest and market stats come from the active
    /// player's planning department, whichever empire won.
    /// </summary>
    private void SendVictoryMetrics(Empire empire, StaticString victoryConditionName)
    {
        try
        {
            if (empire == null)
                return;

            if (alreadyWon) return;

            if (GoogleUniversalAnalytics.Instance != null && AreAnalyticsEnabled())
            {
                string hitCategory = GetCategoryPrefix() + "Victory";

                GoogleUniversalAnalytics.Instance.beginHit(GoogleUniversalAnalytics.HitType.event_hit);
                GoogleUniversalAnalytics.Instance.sendHit();

                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Turn", game.Turn);
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Wars declared", departmentOfPlanificationAndDevelopment.StatWarDeclarations);
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Alliances signed", departmentOfPlanificationAndDevelopment.StatAllianceDeclarations);
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Peaces signed", departmentOfPlanificationAndDevelopment.StatPeaceDeclarations);
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Quests completed", departmentOfPlanificationAndDevelopment.StatQuestCompleted);
                GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Dust spent on marketplace", (int)departmentOfPlanificationAndDevelopment.StatDustSpentMarket);

                var departmentOfScience = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfScience>();
                // Only technology definitions that are not hidden and which the active
                // player has researched are counted.
                var researchedTechs = departmentOfScience.TechnologyDatabase
                    .Where(technology => technology is TechnologyDefinition && ((technology as TechnologyDefinition).Visibility != TechnologyDefinitionVisibility.Hidden)
                           && (departmentOfScience.GetTechnologyState(technology) == DepartmentOfScience.ConstructibleElement.State.Researched))
                    .ToArray();

                // One event is sent per researched technology. Example: twelve visible researched
                // technologies produce twelve "Technology Researched" events.
                foreach (var tech in researchedTechs)
                {
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Technology Researched", tech.Name);
                }


                // The condition and the technology count are added only when the winner is the
                // active player's empire and the condition name is not empty. The count is sent as
                // both label and value, as in "12" and 12.
                if (empire.Index == this.playerControllerRepositoryService.ActivePlayerController.Empire.Index && !string.IsNullOrEmpty(victoryConditionName))
                {
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Condition", victoryConditionName);
                    GoogleUniversalAnalytics.Instance.SendEventHit(hitCategory, "Technologies Researched Count", researchedTechs.Length.ToString(), researchedTechs.Length);
                }
                alreadyWon = true;
            }
        }
        catch (Exception e)
        {
            Diagnostics.LogError("Error in Google Analytics: " + e.Message);
        }

    }

    /// <summary>
    /// The spending is added to the planning department held in the field, which tracks the active
    /// player's empire.
    /// </summary>
    private void TradeManagementService_TransactionComplete(object sender, TradableTransactionCompleteEventArgs e)
    {
        // Only the active player's buyout transactions add to the stat. The absolute price is added,
        // so a price of -120 adds 120.
        if (e.Transaction.EmpireIndex == this.playerControllerRepositoryService.ActivePlayerController.Empire.Index && e.Transaction.Type == TradableTransactionType.Buyout)
            departmentOfPlanificationAndDevelopment.StatDustSpentMarket += (float)Mathf.Abs(e.Transaction.Price);
    }
    #endregion

    #endregion
}

/// <summary>
/// Event data carrying the newly active player controller, set once in the constructor. The
/// analytics handler reads its Empire to find the planning department.
/// </summary>
public class ActivePlayerControllerChangeEventArgs : System.EventArgs
{
    public ActivePlayerControllerChangeEventArgs(PlayerController activePlayerController)
    {
        ActivePlayerController = activePlayerController;
    }

    public PlayerController ActivePlayerController { get; private set; }
}
