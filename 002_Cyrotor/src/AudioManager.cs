/*
 * Drives the game's audio on top of the base audio manager: seasonal ambiance music with
 * per-faction themes, screen-driven world ambiances, and battle music that follows the encounter
 * under the cursor. BindServices wires the handlers once the audio system is up. Game creation and
 * release then attach and detach the world view, encounter repository and season service. Cursor
 * and encounter events move a single focused-encounter GUID, which StartBattleMusic,
 * UnFocusBattleMusic and Update all check before touching the two battle music slots. Each frame
 * LateUpdate feeds menu state and world view statistics into layer values, and Update stops battle
 * music that has faded to silence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

[Diagnostics.Tag("Audio")]
public class AudioManager : Cyrotor.Unity.Audio.AudioManager, IService, IAudioLayeredMusicService
{
    /// <summary>
    /// Key of the ambiance layered music; every ambiance insert, stop and lookup in this class goes
    /// through this name.
    /// </summary>
    public const string LayeredMusicAmbianceName = "AmbianceMusic";
    /// <summary>
    /// Seconds for the ambiance category volume to ramp fully between 0 and 1 in LateUpdate.
    /// </summary>
    private const float AmbianceVolumeChangeDuration = 1f;
    private const float MenuLayerDisabledValue = 0f;
    private const float MenuLayerEnabledValue = 1f;
    private const float FightLayerDisabledValue = 0f;
    private const float FightLayerEnabledValue = 1f;
    /// <summary>
    /// Loaded lazily from the layered event database on the first StartBattleMusic call and kept
    /// afterwards.
    /// </summary>
    private LayeredBattleMusicDefinition battleMusicDefinition;
    /// <summary>
    /// Two slots built by InitBattleMusicSystem: slot 0 holds the music of the focused encounter,
    /// and the last slot holds the previous battle music until it fades out or is reused.
    /// </summary>
    private Cyrotor.Unity.Audio.LayeredEvent[] battleMusicEvents;
    private StaticString battleMusicReference = "BattleMusic";
    /// <summary>
    /// GameEntityGUID.Zero while no encounter is focused; Update protects slot 0 from being stopped
    /// only while this is non-zero.
    /// </summary>
    private GameEntityGUID currentFocusedEncounterGuid;
    private IEncounterRepositoryService encounterRepositoryService;
    private StaticString eventLayerTimelineName = "Timeline";
    /// <summary>
    /// Suffix counter that gives every newly started battle music instance a distinct name.
    /// </summary>
    private int nextMusicIndex;
    /// <summary>
    /// Default timeline values, overwritten by the battle music definition's thresholds when that
    /// definition is first loaded.
    /// </summary>
    private float timelineLayerBattleValue = 2.1f;
    private float timelineLayerDeploymentValue;
    /// <summary>
    /// Ambiances currently playing. They are rebuilt by UpdateAmbiances and emptied by
    /// StopAmbiances, and LateUpdate reads them to set their layers.
    /// </summary>
    private readonly List<LayeredAmbiance> ambianceEvents;
    /// <summary>
    /// Shared volume in the range 0 to 1 for the ambiance and sfx categories, ramped toward 0 while
    /// a menu screen asks for its audio layer.
    /// </summary>
    private float currentAmbianceVolume;
    private StaticString eventLayerMenuName;
    private StaticString eventLayerFightName;
    private IWorldViewStatisticsService worldViewStatisticsService;
    private IWorldViewCameraController worldViewCameraController;
    private ISeasonService seasonService;
    public AudioManager()
    {
        this.ambianceEvents = new List<LayeredAmbiance>();
        this.currentAmbianceVolume = 1f;
        this.eventLayerMenuName = "Menu";
        this.eventLayerFightName = "Fight";
    }

    #region IServiceable
    [Service]
    private IDownloadableContentService DownloadableContentService { get; set; }

    /// <summary>
    /// Coroutine: each BindService is yielded so the next step runs only after that service has
    /// been handed over. It returns early and registers nothing if the audio system failed to
    /// initialize. The downloadable content hook is installed only when that service was found and
    /// the base class reports no error.
    /// </summary>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        if (!this.fmodSystemInitialized)
        {
            yield break;
        }

        // Registered before the other bindings so other services can already ask for the layered
        // music service.
        Services.AddService<IAudioLayeredMusicService>(this);
        IGameService gameService = null;
        yield return this.BindService<IGameService>(delegate(IGameService service)
        {
            gameService = service;
        });
        Diagnostics.Assert(gameService != null);
        gameService.GameChange += this.GameService_GameChange;

        ICursorService cursorService = null;
        yield return this.BindService<ICursorService>(delegate(ICursorService service) { cursorService = service; });
        Diagnostics.Assert(cursorService != null);
        cursorService.CursorChanged += this.CursorService_CursorChanged;

        this.InitBattleMusicSystem();

        string ambiantReverbPresetName = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>("Settings/Audio/AmbiantReverbPresetName", string.Empty);
        if (!string.IsNullOrEmpty(ambiantReverbPresetName))
        {
            this.SetAmbientReverb(ambiantReverbPresetName);
        }

        Cyrotor.Unity.Event.IEventService eventService = null;
        yield return this.BindService<Cyrotor.Unity.Event.IEventService>(delegate(Cyrotor.Unity.Event.IEventService service) { eventService = service; });
        Diagnostics.Assert(eventService != null);
        eventService.EventRaise += this.EventServiceOnEventRaise;

        // Stops before the downloadable content binding when the base manager reports an error, so
        // no restriction hook is installed.
        if (this.LastError != 0)
        {
            yield break;
        }

        yield return this.BindService<IDownloadableContentService>(delegate(IDownloadableContentService service) { this.DownloadableContentService = service; });
        if (this.DownloadableContentService != null)
        {
            // Static hook on every layered event play; the handler can cancel events that content
            // restrictions forbid.
            Cyrotor.Unity.Audio.LayeredEvent.PlayEventHook += this.LayeredEvent_PlayEventHookAgainstRestrictions;
        }
    }
    #endregion

    #region IAudioLayeredMusicService
    /// <summary>
    /// Plays the first ambiance music definition, in database order, that fits the season. With no
    /// known season, the first definition found is used. A definition without season prerequisites
    /// always fits; otherwise the current season type must be among its prerequisites. If a track
    /// started, the faction themes are then synced with current diplomacy.
    /// </summary>
    public void PlayAmbianceMusic()
    {
        Season currentSeason = null;
        // The season service is null until GameService_GameChange handles a Created game, so music
        // started earlier falls back to the no-season path.
        if (this.seasonService == null)
        {
            Diagnostics.LogWarning("The Season service is not initialized, play the summer ambiance music by default.");
        }
        else if (this.seasonService.HasBeenInitialized())
        {
            currentSeason = this.seasonService.GetCurrentSeason();
        }

        Cyrotor.Unity.Audio.LayeredEvent layeredMusic = null;
        foreach (Cyrotor.Unity.Audio.LayeredEventDefinition layeredEventDefinition in this.LayeredEventDatabase)
        {
            LayeredAmbianceMusicDefinition layeredMusicDefinition = layeredEventDefinition as LayeredAmbianceMusicDefinition;
            if (layeredMusicDefinition == null)
            {
                continue;
            }

            if (currentSeason == null)
            {
                layeredMusic = this.PlayLayeredMusic(layeredMusicDefinition, LayeredMusicAmbianceName, 10);
                break;
            }

            if (layeredMusicDefinition.SeasonPrerequisites == null)
            {
                layeredMusic = this.PlayLayeredMusic(layeredMusicDefinition, LayeredMusicAmbianceName, 10);
                break;
            }

            Diagnostics.Assert(currentSeason.SeasonDefinition != null);
            string seasonName = currentSeason.SeasonDefinition.SeasonType;
            if (Array.Exists(layeredMusicDefinition.SeasonPrerequisites, delegate(StaticString match) { return match == seasonName; }))
            {
                layeredMusic = this.PlayLayeredMusic(layeredMusicDefinition, LayeredMusicAmbianceName, 10);
                break;
            }
        }

        if (layeredMusic != null)
        {
            this.UpdateEncounteredFactionsAmbianceTrackInMusic(layeredMusic);
        }
    }

    /// <summary>
    /// Stopping is skipped when the ambiance music isn't playing.
    /// </summary>
    public void StopAmbianceMusic()
    {
        if (!this.IsMusicPlaying(LayeredMusicAmbianceName))
        {
            return;
        }

        this.StopMusic(LayeredMusicAmbianceName);
    }

    /// <summary>
    /// Does anything only on turn 0 of a game: it queues the active empire's faction theme and then
    /// the faction jingle into the ambiance music.
    /// </summary>
    public void StartNewGameMusic()
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        if (game != null && game.Turn == 0)
        {
            Empire activeEmpire = this.ActivePlayerControllerEmpire;
            Diagnostics.Assert(activeEmpire.Faction != null && activeEmpire.Faction.AffinityMapping != null);

            this.InsertEventInLayeredMusic(LayeredMusicAmbianceName, GetFactionMusicEventName(activeEmpire.Faction.AffinityMapping.Name), 0);
            this.InsertEventInLayeredMusic(LayeredMusicAmbianceName, "Music/MusiqueFaction/MusicFaction_Jingle", -1, 0f);
        }
    }

    /// <summary>
    /// Keeps faction ambiance themes in line with the active empire's diplomacy. First it removes
    /// the theme of every faction whose relation is Dead. Then it adds a theme for every relation
    /// that is neither Unknown nor Dead, so null relations or relations with a null state also get
    /// a theme. Relation index i is used as an index into game.Empires, so both lists must share
    /// the same order.
    /// </summary>
    protected void UpdateEncounteredFactionsAmbianceTrackInMusic(Cyrotor.Unity.Audio.LayeredEvent layeredMusic)
    {
        if (layeredMusic == null)
        {
            return;
        }

        Empire activeEmpire = this.ActivePlayerControllerEmpire;
        if (activeEmpire == null)
        {
            return;
        }

        DepartmentOfForeignAffairs departmentOfForeignAffairs = activeEmpire.GetAgency<DepartmentOfForeignAffairs>();
        if (departmentOfForeignAffairs == null)
        {
            return;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;

        for (int i = 0; i < departmentOfForeignAffairs.DiplomaticRelations.Count; i++)
        {
            DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.DiplomaticRelations[i];
            if (diplomaticRelation != null &&
                diplomaticRelation.State != null &&
                diplomaticRelation.State.Name == DiplomaticRelationState.Names.Dead)
            {
                StaticString factionMusicEvent = GetFactionAmbianceMusicEventName(game.Empires[i].Faction.AffinityMapping.Name);
                layeredMusic.RemoveTheme(factionMusicEvent);
            }
        }

        for (int i = 0; i < departmentOfForeignAffairs.DiplomaticRelations.Count; i++)
        {
            DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.DiplomaticRelations[i];
            if (diplomaticRelation != null &&
                diplomaticRelation.State != null &&
                (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown ||
                 diplomaticRelation.State.Name == DiplomaticRelationState.Names.Dead))
            {
                continue;
            }

            StaticString factionMusicEvent = GetFactionAmbianceMusicEventName(game.Empires[i].Faction.AffinityMapping.Name);
            // Added for every known living faction on each call; repeated calls rely on AddTheme
            // coping with a theme already present.
            layeredMusic.AddTheme(factionMusicEvent, true);
        }
    }
    #endregion

    #region MonoBehaviour 
    /// <summary>
    /// Runs before base.LateUpdate so the layer values set here are in place for the base update in
    /// the same frame. Menu screens drive the menu layer and the ambiance fade. World view
    /// statistics drive each ambiance's occupation and panoramic layers, and the camera elevation
    /// is written to every ambiance.
    /// </summary>
    protected override void LateUpdate()
    {
        if (!this.fmodSystemInitialized)
        {
            return;
        }

        Diagnostics.Assert(this.LayeredEvents != null);
        GuiScreen menuScreen = GuiScreen.CurrentScreen as GuiScreen;
        if (menuScreen != null)
        {
            for (int i = 0; i < this.LayeredEvents.Count; i++)
            {
                Cyrotor.Unity.Audio.LayeredEvent layeredEvent = this.LayeredEvents[i];
                Diagnostics.Assert(layeredEvent != null);
                layeredEvent.SetLayerValue(this.eventLayerMenuName, menuScreen.EnableMenuAudioLayer ? MenuLayerEnabledValue : MenuLayerDisabledValue);
            }

            // While the menu layer is on, the volume moves toward 0, otherwise toward 1. At 60 fps
            // the step is about 0.0167 per frame, so a full fade takes about one second because
            // the duration is 1.
            float sign = menuScreen.EnableMenuAudioLayer ? -1f : 1f;
            Diagnostics.Assert(true);
            this.currentAmbianceVolume = Mathf.Clamp01(this.currentAmbianceVolume + (sign * Time.deltaTime / AmbianceVolumeChangeDuration));

            this.SetCategoryVolume("ambiance/3D", this.currentAmbianceVolume);
            this.SetCategoryVolume("ambiance/Environement", this.currentAmbianceVolume);
            this.SetCategoryVolume("sfx/Weapons", this.currentAmbianceVolume);
            this.SetCategoryVolume("sfx/Characters", this.currentAmbianceVolume);
            this.SetCategoryVolume("sfx/VFX", this.currentAmbianceVolume);
        }

        // Largest summed occupation across all ambiances, used below to scale each one to the
        // range 0 to 1.
        float maxOccupationPercent = 0f;
        for (int i = 0; i < this.ambianceEvents.Count; i++)
        {
            LayeredAmbiance layeredAmbiance = this.ambianceEvents[i];
            Diagnostics.Assert(layeredAmbiance != null);
            LayeredAmbianceDefinition layeredAmbianceDefinition = layeredAmbiance.Definition;
            Diagnostics.Assert(layeredAmbianceDefinition != null);
            float occupationPercent = 0f;
            // Sums the occupation of every statistic the ambiance lists; a missing statistic logs
            // a warning and adds nothing, e.g. 0.2 and 0.6 give 0.8.
            if (layeredAmbianceDefinition.StatisticNames != null)
            {
                for (int j = 0; j < layeredAmbianceDefinition.StatisticNames.Length; j++)
                {
                    StaticString statisticsName = layeredAmbianceDefinition.StatisticNames[j];
                    // worldViewStatisticsService and ambianceEvents are cleared together in
                    // WorldView_WorldViewTechniqueChange, so this loop runs only while a
                    // statistics service is set.
                    DefaultWorldViewStatistics.RenderStatistics renderStatistics = this.worldViewStatisticsService.GetStatistics(statisticsName);
                    if (renderStatistics == null)
                    {
                        Diagnostics.LogWarning("[Audio] Can't find statistic named {0} in world view statistics service for layered ambiance {1}.", statisticsName, layeredAmbianceDefinition.Name);
                        continue;
                    }

                    occupationPercent += renderStatistics.OccupationPercent;
                }
            }

            float panoramic = 0f;
            if (layeredAmbianceDefinition.StatisticNames != null)
            {
                for (int j = 0; j < layeredAmbianceDefinition.StatisticNames.Length; j++)
                {
                    StaticString statisticsName = layeredAmbianceDefinition.StatisticNames[j];
                    DefaultWorldViewStatistics.RenderStatistics renderStatistics = this.worldViewStatisticsService.GetStatistics(statisticsName);
                    if (renderStatistics == null || occupationPercent <= 0f)
                    {
                        continue;
                    }

                    // The panoramic value is a weighted average of each statistic's panoramic,
                    // weighted by its share of the ambiance's total occupation, or 0 when nothing
                    // is occupied. For example, occupations 0.2 and 0.6 with panoramics 1 and 0
                    // give 0.25*1 + 0.75*0 = 0.25.
                    panoramic += (renderStatistics.OccupationPercent / occupationPercent) * renderStatistics.Panoramic;
                }
            }

            maxOccupationPercent = Mathf.Max(maxOccupationPercent, occupationPercent);
            layeredAmbiance.OccupationPercent = occupationPercent;
            layeredAmbiance.Panoramic = panoramic;
        }

        // Elevation falls back to 0 when no game world camera is attached.
        float elevation = this.worldViewCameraController == null ? 0f : this.worldViewCameraController.Elevation;
        for (int i = 0; i < this.ambianceEvents.Count; i++)
        {
            LayeredAmbiance layeredAmbiance = this.ambianceEvents[i];
            Diagnostics.Assert(layeredAmbiance != null);
            LayeredAmbianceDefinition layeredAmbianceDefinition = layeredAmbiance.Definition;
            Diagnostics.Assert(layeredAmbianceDefinition != null);
            // Occupation is normalized against the ambiance that fills the most screen, so the
            // largest reads 1, or all read 0 when none is occupied. For example, raw values 0.3
            // and 0.1 become 1 and 0.33.
            float normalizedOccupationPercent = maxOccupationPercent > 0f ? (layeredAmbiance.OccupationPercent / maxOccupationPercent) : 0f;
            this.SetLayerValue(layeredAmbianceDefinition.Name, LayerNames.ScreenOccupation, normalizedOccupationPercent);
            this.SetLayerValue(layeredAmbianceDefinition.Name, LayerNames.Panoramic, layeredAmbiance.Panoramic);
            this.SetLayerValue(layeredAmbianceDefinition.Name, LayerNames.Elevation, elevation);
        }

        base.LateUpdate();
    }

    /// <summary>
    /// Stops each battle music slot whose volume layer has reached 0 or below and frees that slot
    /// so StartBattleMusic can fill it again. Slot 0 is skipped while an encounter is focused, so
    /// the focused music keeps playing even at zero volume.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (!this.fmodSystemInitialized)
        {
            return;
        }

        Diagnostics.Assert(this.battleMusicEvents != null);
        for (int i = 0; i < this.battleMusicEvents.Length; i++)
        {
            Cyrotor.Unity.Audio.LayeredEvent layeredEvent = this.battleMusicEvents[i];
            if (layeredEvent == null)
            {
                continue;
            }

            if (i == 0 && this.currentFocusedEncounterGuid != GameEntityGUID.Zero)
            {
                continue;
            }

            if (layeredEvent.GetLayerValue(this.eventLayerVolumeName) <= 0f)
            {
                this.StopMusic(layeredEvent.Name);
                this.battleMusicEvents[i] = null;
            }
        }
    }
    #endregion

    /// <summary>
    /// Maps an affinity mapping name to its faction music event by removing every "AffinityMapping"
    /// substring, e.g. "AffinityMappingX" gives "Music/MusiqueFaction/MusicFaction_X".
    /// </summary>
    private static StaticString GetFactionMusicEventName(StaticString affinityMapping)
    {
        string affinityMappingName = affinityMapping.ToString().Replace("AffinityMapping", string.Empty);
        return string.Format("Music/MusiqueFaction/MusicFaction_{0}", affinityMappingName);
    }

    /// <summary>
    /// Layer names set on every world ambiance in LateUpdate.
    /// </summary>
    private static class LayerNames
    {
        public static StaticString Elevation = "Elevation";
        public static StaticString Panoramic = "Panoramic";
        public static StaticString ScreenOccupation = "ScreenOccupation";
    }

    /// <summary>
    /// Per-frame state of one playing ambiance: the raw summed occupation and the weighted
    /// panoramic computed in LateUpdate, read back in the same frame to set its layers.
    /// </summary>
    private class LayeredAmbiance
    {
        public LayeredAmbiance(LayeredAmbianceDefinition definition)
        {
            this.Definition = definition;
        }

        public LayeredAmbianceDefinition Definition;
        public float OccupationPercent;
        public float Panoramic;
    }

    #region Battle Music
    /// <summary>
    /// Releases the focused battle music's key, and only when the given encounter is the focused
    /// one; slot 0 must hold an event by then.
    /// </summary>
    private void BattleInProgress(GameEntityGUID encounterGuid)
    {
        if (this.currentFocusedEncounterGuid != encounterGuid)
        {
            return;
        }

        Diagnostics.Log("Set key off for encounter {0}.", encounterGuid);
        Diagnostics.Assert(this.battleMusicEvents != null && this.battleMusicEvents.Length > 0);
        Cyrotor.Unity.Audio.LayeredEvent layeredEvent = this.battleMusicEvents[0];
        Diagnostics.Assert(layeredEvent != null);
        layeredEvent.KeyOff();
    }

    /// <summary>
    /// Turns cursor moves into focus changes. A new encounter cursor on a different encounter first
    /// unfocuses the old one when the previous cursor was an encounter cursor, then focuses the new
    /// one. Leaving an encounter cursor for any other cursor unfocuses.
    /// </summary>
    private void EncounterCursorChange(EncounterWorldCursor lastEncounterCursor, EncounterWorldCursor currentEncounterCursor)
    {
        if (currentEncounterCursor != null)
        {
            Diagnostics.Assert(currentEncounterCursor.Encounter != null, "Current cursor encounter is null.");

            if (this.currentFocusedEncounterGuid != currentEncounterCursor.Encounter.GUID)
            {
                if (lastEncounterCursor != null)
                {
                    this.UnFocusBattleMusic(this.currentFocusedEncounterGuid);
                }

                this.FocusBattleMusic(currentEncounterCursor.Encounter.GUID, currentEncounterCursor.Encounter.EncounterState);
            }
        }
        else if (lastEncounterCursor != null)
        {
            this.UnFocusBattleMusic(this.currentFocusedEncounterGuid);
        }
    }

    /// <summary>
    /// Subscribed only for encounters that are not automatic battles. Deployment starts battle
    /// music, which StartBattleMusic ignores unless this encounter is focused. The end of a battle
    /// queues a result sting: Victory gives the current theme name plus "_Victory". Ending or
    /// becoming invalid unfocuses the encounter and drops this subscription.
    /// </summary>
    private void EncounterEntity_EncounterStateChange(object sender, EncounterStateChangeEventArgs args)
    {
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        if (args.Encounter.Contenders.Exists(c => c.Empire.Index == playerControllerRepository.ActivePlayerController.Empire.Index) == false)
        {
            // don't play battle music for other player battles.
            return;
        }

        switch (args.EncounterState)
        {
            case EncounterState.Deployment:
                this.StartBattleMusic(args.Encounter.GUID, this.timelineLayerDeploymentValue);
                break;

            case EncounterState.BattleIsPending:
                break;

            case EncounterState.BattleIsInProgress:
            case EncounterState.BattleIsReporting:
                break;

            case EncounterState.BattleHasEnded:
                Diagnostics.Assert(this.battleMusicEvents != null);
                if (this.battleMusicEvents[0] != null)
                {
                    // The result sting is queued only while slot 0 holds an event; a result
                    // outside Defeat, Draw or Victory leaves the suffix empty and nothing is
                    // queued.
                    EncounterResult result = args.Encounter.GetEncounterResultForEmpire(playerControllerRepository.ActivePlayerController.Empire as Empire);
                    string suffix = string.Empty;
                    switch (result)
                    {
                        case EncounterResult.Defeat:
                            suffix = "_Defeat";
                            break;

                        case EncounterResult.Draw:
                            suffix = "_Draw";
                            break;

                        case EncounterResult.Victory:
                            suffix = "_Victory";
                            break;
                    }

                    if (!string.IsNullOrEmpty(suffix))
                    {
                        string battleMusicVictory = this.battleMusicEvents[0].FmodEventCurrentThemeName + suffix;
                        this.InsertEventInLayeredMusic(AudioManager.LayeredMusicAmbianceName, battleMusicVictory, -1);
                    }
                }

                this.UnFocusBattleMusic(args.Encounter.GUID);
                args.Encounter.EncounterStateChange -= this.EncounterEntity_EncounterStateChange;
                break;

            case EncounterState.Invalid:
                this.UnFocusBattleMusic(args.Encounter.GUID);
                args.Encounter.EncounterStateChange -= this.EncounterEntity_EncounterStateChange;
                break;
        }
    }

    /// <summary>
    /// Only additions matter: each added encounter that is not an automatic battle gets the state
    /// change handler. Removal and clearing leave subscriptions to be dropped by the handler itself
    /// when the battle ends or is invalid.
    /// </summary>
    private void EncounterRepositoryService_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs args)
    {
        Diagnostics.Assert(this.encounterRepositoryService != null);
        switch (args.Action)
        {
            case EncounterRepositoryChangeAction.Add:
                Encounter encounter;
                if (this.encounterRepositoryService.TryGetValue(args.EncounterGUID, out encounter))
                {
                    Diagnostics.Assert(encounter != null);
                    Diagnostics.Assert(encounter.OrderCreateEncounter != null);
                    if (!encounter.OrderCreateEncounter.IsAutomaticBattle)
                    {
                        encounter.EncounterStateChange += this.EncounterEntity_EncounterStateChange;
                    }
                }
                break;

            case EncounterRepositoryChangeAction.Remove:
            case EncounterRepositoryChangeAction.Clear:
            case EncounterRepositoryChangeAction.Undefined:
                break;

            default:
                Diagnostics.LogError("Unhandle action.");
                break;
        }
    }

    /// <summary>
    /// Sets the focus before looking up the encounter because StartBattleMusic and
    /// UpdateFightParameter both read the focused GUID. If the lookup fails, the focus is reset to
    /// Zero. Deployment starts the timeline at the deployment value; pending or in-progress battles
    /// start at the battle value. Other states keep the focus but start no music and add no
    /// subscription.
    /// </summary>
    private void FocusBattleMusic(GameEntityGUID encounterGuid, EncounterState encounterState)
    {
        if (this.currentFocusedEncounterGuid == encounterGuid)
        {
            // re-entrant event.
            return;
        }

        this.currentFocusedEncounterGuid = encounterGuid;
        Diagnostics.Assert(this.encounterRepositoryService != null);
        Encounter encounter;
        if (!this.encounterRepositoryService.TryGetValue(encounterGuid, out encounter))
        {
            Diagnostics.LogError("Can't retrieve encounter {0}.", encounterGuid);
            this.currentFocusedEncounterGuid = GameEntityGUID.Zero;
            return;
        }

        Diagnostics.Assert(encounter != null);

        switch (encounterState)
        {
            case EncounterState.Deployment:
                encounter.ContenderStateChange += this.Encounter_ContenderStateChange;
                this.StartBattleMusic(encounterGuid, this.timelineLayerDeploymentValue);
                this.UpdateFightParameter();
                break;

            case EncounterState.BattleIsPending:
            case EncounterState.BattleIsInProgress:
                encounter.ContenderStateChange += this.Encounter_ContenderStateChange;
                this.StartBattleMusic(encounterGuid, this.timelineLayerBattleValue);
                this.UpdateFightParameter();
                break;

            case EncounterState.Invalid:
            case EncounterState.BattleIsReporting:
            case EncounterState.BattleHasEnded:
                break;
        }
    }

    /// <summary>
    /// Any contender state change on the focused encounter recomputes the fight layer.
    /// </summary>
    private void Encounter_ContenderStateChange(object sender, ContenderStateChangeEventArgs e)
    {
        this.UpdateFightParameter();
    }

    /// <summary>
    /// Turns the fight layer on only when no contender is in Deployment or
    /// TargetingPhaseInProgress. An encounter with no contenders therefore counts as in progress.
    /// </summary>
    private void UpdateFightParameter()
    {
        Diagnostics.Assert(this.encounterRepositoryService != null);
        Encounter encounter;
        if (!this.encounterRepositoryService.TryGetValue(this.currentFocusedEncounterGuid, out encounter))
        {
            Diagnostics.LogError("Can't retrieve encounter {0}.", this.currentFocusedEncounterGuid);
            return;
        }

        bool encounterInProgress = true;
        for (int i = 0; i < encounter.Contenders.Count; i++)
        {
            Contender contender = encounter.Contenders[i];

            if (contender.ContenderState == ContenderState.TargetingPhaseInProgress || contender.ContenderState == ContenderState.Deployment)
            {
                encounterInProgress = false;
                break;
            }
        }

        Diagnostics.Assert(this.battleMusicEvents != null);
        if (this.battleMusicEvents[0] != null)
        {
            this.battleMusicEvents[0].SetLayerValue(this.eventLayerFightName, encounterInProgress ? FightLayerEnabledValue : FightLayerDisabledValue);
        }
    }

    /// <summary>
    /// Two slots: 0 for the focused encounter, 1 for the previous battle music while it fades out.
    /// </summary>
    private void InitBattleMusicSystem()
    {
        this.currentFocusedEncounterGuid = GameEntityGUID.Zero;
        int ambianceCount = 2;
        this.battleMusicEvents = new Cyrotor.Unity.Audio.LayeredEvent[ambianceCount];
    }

    /// <summary>
    /// Puts the focused encounter's music in slot 0. It reuses the event in the last slot, or
    /// starts a new one named after the definition plus a counter when that slot is empty, then
    /// swaps it with the old slot 0. Starting from [null, null] gives [A, null]; the next start
    /// gives [B, A]. Every event outside slot 0 gets the lowest priority (int.MaxValue) and the
    /// focused one gets 0.
    /// </summary>
    private void StartBattleMusic(GameEntityGUID encounterGuid, float timelineParameterValue = 0f)
    {
        if (this.currentFocusedEncounterGuid != encounterGuid)
        {
            // ignore messages if we got focused on a new encounter
            return;
        }

        Cyrotor.Unity.Audio.LayeredEventDefinition layeredEventDefinition;
        // Loaded once. The caller evaluated its timeline argument before this point, so the very
        // first call still passes the field's initial value.
        if (this.battleMusicDefinition == null && this.LayeredEventDatabase.TryGetValue(this.battleMusicReference, out layeredEventDefinition))
        {
            this.battleMusicDefinition = layeredEventDefinition as LayeredBattleMusicDefinition;
            this.timelineLayerDeploymentValue = this.battleMusicDefinition.TimelineDeploymentStartThresold;
            this.timelineLayerBattleValue = this.battleMusicDefinition.TimelineBattleStartThresold;
        }

        Diagnostics.Assert(this.battleMusicDefinition != null);
        Diagnostics.Assert(this.battleMusicEvents != null && this.battleMusicEvents.Length > 0);

        Cyrotor.Unity.Audio.LayeredEvent layeredEvent = this.battleMusicEvents[this.battleMusicEvents.Length - 1];
        if (layeredEvent == null)
        {
            layeredEvent = this.PlayLayeredMusic(this.battleMusicDefinition, string.Format("{0}#{1}", this.battleMusicDefinition.Name, this.nextMusicIndex++), 0);
        }

        Diagnostics.Assert(layeredEvent != null);

        Cyrotor.Unity.Audio.LayeredEvent previousEvent = this.battleMusicEvents[0];
        this.battleMusicEvents[0] = layeredEvent;
        this.battleMusicEvents[this.battleMusicEvents.Length - 1] = previousEvent;

        if (this.battleMusicEvents.Length > 1)
        {
            for (int i = 1; i < this.battleMusicEvents.Length; i++)
            {
                Cyrotor.Unity.Audio.LayeredEvent battleMusicEvent = this.battleMusicEvents[i];
                if (battleMusicEvent == null)
                {
                    continue;
                }

                this.SetLayeredMusicPriority(battleMusicEvent, int.MaxValue);
            }
        }

        this.SetLayeredMusicPriority(layeredEvent, 0);
        // Moves the timeline layer to the deployment or battle start point chosen by the caller.
        layeredEvent.SetLayerValue(this.eventLayerTimelineName, timelineParameterValue);
    }

    /// <summary>
    /// Does nothing unless the given GUID is the focused one and is non-zero. It unsubscribes from
    /// contender changes and clears the focus, which also lets Update stop slot 0 once its volume
    /// reaches 0. The music is not stopped here; it only drops to the lowest priority.
    /// </summary>
    private void UnFocusBattleMusic(GameEntityGUID encounterGuid)
    {
        if (this.currentFocusedEncounterGuid != encounterGuid)
        {
            // ignore messages if we got focused on a new encounter
            return;
        }

        if (this.currentFocusedEncounterGuid == GameEntityGUID.Zero)
        {
            // ignore unexpected unfocus messages.
            return;
        }

        Diagnostics.Assert(this.encounterRepositoryService != null);
        Encounter encounter;
        // An encounter that can no longer be found still has its focus cleared; its contender
        // subscription is left as it was.
        if (!this.encounterRepositoryService.TryGetValue(encounterGuid, out encounter))
        {
            Diagnostics.LogWarning("Can't retrieve encounter {0}.", encounterGuid);
            this.currentFocusedEncounterGuid = GameEntityGUID.Zero;
            return;
        }

        encounter.ContenderStateChange -= this.Encounter_ContenderStateChange;
        this.currentFocusedEncounterGuid = GameEntityGUID.Zero;

        Diagnostics.Assert(this.battleMusicEvents != null && this.battleMusicEvents.Length > 0);
        if (this.battleMusicEvents[0] == null)
        {
            return;
        }

        this.SetLayeredMusicPriority(this.battleMusicEvents[0], int.MaxValue);
    }
    #endregion

    #region Non-IService functions
    /// <summary>
    /// Null when there is no game, no player controller repository, no active player controller, or
    /// that controller's empire is not an Empire.
    /// </summary>
    private Empire ActivePlayerControllerEmpire
    {
        get
        {
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService == null || gameService.Game == null)
            {
                return null;
            }

            IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            if (playerControllerRepository == null || playerControllerRepository.ActivePlayerController == null)
            {
                return null;
            }

            return playerControllerRepository.ActivePlayerController.Empire as Empire;
        }
    }
    #endregion

    #region Internal Helpers
    private void CursorService_CursorChanged(object sender, CursorChangeEventArgs args)
    {
        // first unsubscribe from the last cursor if any
        if (args.LastCursor != null)
        {
            args.LastCursor.SelectionChanged -= this.Cursor_SelectionChanged;
        }

        // second subscribe the new cursor if any
        if (args.CurrentCursor != null)
        {
            args.CurrentCursor.SelectionChanged += this.Cursor_SelectionChanged;
        }

        // third, manage the new cursor
        this.EncounterCursorChange(args.LastCursor as EncounterWorldCursor, args.CurrentCursor as EncounterWorldCursor);
    }

    /// <summary>
    /// Plays the selection sound once for every selected target that carries a world army or a
    /// world battle unit, so selecting several units plays it several times.
    /// </summary>
    private void Cursor_SelectionChanged(object sender, CursorTargetSelectionChangeEventArgs args)
    {
        for (int i = 0; i < args.SelectedCursorTargets.Count; i++)
        {
            Cyrotor.Unity.View.CursorTarget cursorTarget = args.SelectedCursorTargets[i];
            WorldArmy worldArmy = cursorTarget.GetComponent<WorldArmy>();
            WorldBattleUnit worldUnit = cursorTarget.GetComponent<WorldBattleUnit>();
            if (worldArmy != null || worldUnit != null)
            {
                this.Play2DEvent("Gui/Interface/InGame/SelectUnit");
            }
        }
    }

    /// <summary>
    /// Released actions are ignored, and so is everything when no world view exists. Created
    /// attaches the camera controller, replays the world view's current technique as Loaded so
    /// ambiances start at once, and subscribes to the encounter repository and the seasons.
    /// Releasing undoes each of these in turn.
    /// </summary>
    private void GameService_GameChange(object sender, GameChangeEventArgs eventHandler)
    {
        if (eventHandler.Action == GameChangeAction.Released)
        {
            return;
        }

        IViewService viewService = Services.GetService<IViewService>();
        Diagnostics.Assert(viewService != null);
        WorldView view = viewService.FindByType(typeof(WorldView)) as WorldView;
        if (view == null)
        {
            Diagnostics.LogError("Can't retrieve the world view.");
            return;
        }

        if (eventHandler.Action == GameChangeAction.Created)
        {
            this.worldViewCameraController = view.CameraController as IWorldViewCameraController;
            Diagnostics.Assert(this.worldViewCameraController != null);

            if (view.CurrentWorldViewTechnique != null)
            {
                // Replayed by hand because the technique may already be loaded before this
                // subscription, so no change event would report it.
                this.WorldView_WorldViewTechniqueChange(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Loaded, view.CurrentWorldViewTechnique));
            }

            view.WorldViewTechniqueChange += this.WorldView_WorldViewTechniqueChange;

            Cyrotor.Unity.Game.Game game = eventHandler.Game;
            Diagnostics.Assert(game != null && game.Services != null);
            this.encounterRepositoryService = game.Services.GetService<IEncounterRepositoryService>();
            Diagnostics.Assert(encounterRepositoryService != null);
            encounterRepositoryService.EncounterRepositoryChange += EncounterRepositoryService_EncounterRepositoryChange;
            
            this.seasonService = game.Services.GetService<ISeasonService>();
            Diagnostics.Assert(seasonService != null);
            seasonService.SeasonChange += SeasonService_SeasonChange;
            return;
        }

        if (eventHandler.Action == GameChangeAction.Releasing)
        {
            // The Released replay stops every ambiance and drops the statistics service before the
            // view handler is removed.
            this.WorldView_WorldViewTechniqueChange(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Released, null));
            view.WorldViewTechniqueChange -= this.WorldView_WorldViewTechniqueChange;
            this.worldViewCameraController = null;

            if (this.encounterRepositoryService != null)
            {
                this.encounterRepositoryService.EncounterRepositoryChange -= this.EncounterRepositoryService_EncounterRepositoryChange;
                this.encounterRepositoryService = null;
            }

            if (seasonService != null)
            {
                seasonService.SeasonChange -= SeasonService_SeasonChange;
                seasonService = null;
            }
        }
    }

    /// <summary>
    /// Cancels a layered event only when the content check succeeds and reports it as not allowed;
    /// empty names, or names the service can't check, play normally.
    /// </summary>
    private void LayeredEvent_PlayEventHookAgainstRestrictions(string eventName, ref bool canceled)
    {
        if (!string.IsNullOrEmpty(eventName) &&
            this.DownloadableContentService.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.AudioLayeredEvent, eventName, out bool isAllowed))
        {

            if (!isAllowed)
            {
                canceled = true;
            }
        }
    }

    /// <summary>
    /// A season change restarts the ambiance music so the right seasonal track is chosen again,
    /// then brings the world ambiances in line with the new season.
    /// </summary>
    private void SeasonService_SeasonChange(object sender, SeasonChangeEventArgs e)
    {
        this.StopAmbianceMusic();
        this.PlayAmbianceMusic();
        this.UpdateAmbiances();
    }

    /// <summary>
    /// Reacts only to events about the active empire. Reaching era 6 queues the last era music, and
    /// any other new era queues the faction theme and the era jingle. Completing the last chapter
    /// of the main quest queues the main quest music. A diplomatic change from Unknown or to Dead,
    /// for any empire, refreshes the faction ambiance themes.
    /// </summary>
    private void EventServiceOnEventRaise(object sender, Cyrotor.Unity.Event.EventRaiseEventArgs args)
    {
        Empire activeEmpire = this.ActivePlayerControllerEmpire;
        if (activeEmpire == null)
        {
            return;
        }

        EventNewEra newEra = args.RaisedEvent as EventNewEra;
        if (newEra != null)
        {
            Diagnostics.Assert(newEra.Empire != null);
            if (newEra.Empire.Index == activeEmpire.Index)
            {
                Diagnostics.Assert(newEra.TechnologyEraDefinition != null);
                if (newEra.TechnologyEraDefinition.TechnologyEraNumber == 6)
                {
                    this.InsertEventInLayeredMusic(LayeredMusicAmbianceName, "Music/LastEra", -1);
                }
                else
                {
                    Diagnostics.Assert(activeEmpire.Faction != null);
                    string factionMusicEvent = GetFactionMusicEventName(activeEmpire.Faction.AffinityMapping.Name);
                    this.InsertEventInLayeredMusic(AudioManager.LayeredMusicAmbianceName, factionMusicEvent, 0);
                    this.InsertEventInLayeredMusic(AudioManager.LayeredMusicAmbianceName, "Gui/Jingles/EraJingle", -1, 0f);
                }
            }
        }

        EventQuestComplete questComplete = args.RaisedEvent as EventQuestComplete;
        if (questComplete != null)
        {
            Diagnostics.Assert(questComplete.Empire != null);
            if (questComplete.Empire.Index == activeEmpire.Index)
            {
                Diagnostics.Assert(questComplete.Quest != null && questComplete.Quest.QuestDefinition != null);
                if (questComplete.Quest.QuestDefinition.IsMainQuestLastChapter())
                {
                    this.InsertEventInLayeredMusic(LayeredMusicAmbianceName, "Music/FactionMainQuest", -1);
                }
            }
        }

        EventDiplomaticRelationStateChange eventDiplomaticRelationStateChange = args.RaisedEvent as EventDiplomaticRelationStateChange;
        if (eventDiplomaticRelationStateChange != null)
        {
            if (eventDiplomaticRelationStateChange.PreviousDiplomaticRelationStateName == DiplomaticRelationState.Names.Unknown ||
                eventDiplomaticRelationStateChange.DiplomaticRelationStateName == DiplomaticRelationState.Names.Dead)
            {
                this.UpdateEncounteredFactionsAmbianceTrackInMusic(this.GetLayeredMusic(LayeredMusicAmbianceName));
            }
        }
    }

    /// <summary>
    /// Same name stripping as GetFactionMusicEventName, but it builds the faction's ambiance theme
    /// event used by the ambiance music.
    /// </summary>
    private static StaticString GetFactionAmbianceMusicEventName(StaticString affinityMapping)
    {
        string affinityMappingName = affinityMapping.ToString().Replace("AffinityMapping", string.Empty);
        return string.Format("Music/MusiqueFactionAmbiance/MusicFaction_Ambiance_{0}", affinityMappingName);
    }

    /// <summary>
    /// Stops every tracked ambiance by name and empties the list, so LateUpdate has nothing to
    /// update until UpdateAmbiances runs again.
    /// </summary>
    private void StopAmbiances()
    {
        for (int i = 0; i < this.ambianceEvents.Count; i++)
        {
            LayeredAmbianceDefinition ambianceDefinition = this.ambianceEvents[i].Definition;
            this.StopLayeredEvent(ambianceDefinition.Name, false);
        }

        this.ambianceEvents.Clear();
    }

    /// <summary>
    /// Matches the playing ambiances to the current season and leaves everything unchanged when the
    /// season service is missing or not yet initialized. Ambiances whose season prerequisites don't
    /// include the season are stopped and dropped. Then every ambiance definition not yet tracked,
    /// with no prerequisites or with a matching one, is started and tracked. Ambiances without
    /// prerequisites are never removed here.
    /// </summary>
    private void UpdateAmbiances()
    {
        string seasonName = string.Empty;
        Season currentSeason;
        if (this.seasonService != null && this.seasonService.HasBeenInitialized())
        {
            currentSeason = this.seasonService.GetCurrentSeason();
            if (currentSeason != null)
            {
                Diagnostics.Assert(currentSeason.SeasonDefinition != null);
                seasonName = currentSeason.SeasonDefinition.SeasonType;
            }
        }
        else
        {
            return;
        }

        Diagnostics.Assert(this.ambianceEvents != null);
        // Walks backwards so RemoveAt doesn't shift entries the loop has yet to visit.
        for (int i = this.ambianceEvents.Count - 1; i >= 0; i--)
        {
            LayeredAmbianceDefinition definition = this.ambianceEvents[i].Definition;
            Diagnostics.Assert(definition != null);

            if (definition.SeasonPrerequisites == null)
            {
                continue;
            }

            bool predicateSeason(StaticString match) { return match == seasonName; }
            bool found = Array.Exists(definition.SeasonPrerequisites, predicateSeason);
            if (found)
            {
                continue;
            }

            this.StopLayeredEvent(definition.Name, false);
            this.ambianceEvents.RemoveAt(i);
        }

        Cyrotor.Unity.Audio.LayeredEventDefinition[] allDefinitions = this.LayeredEventDatabase == null ? null : this.LayeredEventDatabase.GetValues();
        if (allDefinitions == null)
        {
            return;
        }

        for (int i = 0; i < allDefinitions.Length; i++)
        {
            LayeredAmbianceDefinition definition = allDefinitions[i] as LayeredAmbianceDefinition;

            if (definition == null)
            {
                continue;
            }

            // Matched by definition reference, so each definition is played at most once at a
            // time.
            if (this.ambianceEvents.Exists(delegate(LayeredAmbiance match) { return match.Definition == definition; }))
            {
                continue;
            }

            bool predicateSeason(StaticString match) { return match == seasonName; }

            if (definition.SeasonPrerequisites != null && !Array.Exists(definition.SeasonPrerequisites, predicateSeason))
            {
                continue;
            }

            this.PlayLayeredEvent(definition, definition.Name);
            this.ambianceEvents.Add(new LayeredAmbiance(definition));
        }
    }

    /// <summary>
    /// Every technique change stops all ambiances and drops the statistics service first. Both come
    /// back only when a technique is present and the action is neither Released nor Releasing; then
    /// the new technique's statistics service is taken and the seasonal ambiances are started
    /// again.
    /// </summary>
    private void WorldView_WorldViewTechniqueChange(object sender, WorldViewTechniqueChangeEventArgs eventHandler)
    {
        Diagnostics.Assert(eventHandler != null);
        this.StopAmbiances();
        this.worldViewStatisticsService = null;

        if (eventHandler.WorldViewTechnique != null && eventHandler.Action != WorldViewTechniqueChangeAction.Released && eventHandler.Action != WorldViewTechniqueChangeAction.Releasing)
        {
            this.worldViewStatisticsService = eventHandler.WorldViewTechnique.GetService<IWorldViewStatisticsService>();
            this.UpdateAmbiances();
        }
    }
    #endregion
}
