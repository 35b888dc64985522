/*
 * Defines the game's event payload classes, most of which pair a static StaticString Name, whose
 * text matches the class name, with properties filled from the constructor. Most derive from
 * GameEvent and pass an owning empire plus their Name to the base constructor. A few derive from
 * Event and pass only the Name, so they carry no empire. Two small hierarchies, construction
 * status and device dismantling, let subclasses hand their own Name to a shared base that stores
 * the common fields. Several constructors validate an argument or take the owning empire from
 * another argument before storing anything.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;

/// <summary>
/// The base receives the event's empire, while the sending empire and the feedback StaticString are
/// stored separately and cannot change after construction.
/// </summary>
public class EventAIAttitudeFeedbackReceived : GameEvent
{
    public EventAIAttitudeFeedbackReceived(Cyrotor.Unity.Game.Empire empire, Empire empireWhichSendTheFeedback, StaticString feedbackLocalizationString)
        : base(empire, EventAIAttitudeFeedbackReceived.Name)
    {
        this.EmpireWhichSendTheFeedback = empireWhichSendTheFeedback;
        this.FeedbackLocalizationString = feedbackLocalizationString;
    }

    /// <summary>
    /// The static Name is set by the type initializer before any constructor runs, so the base call
    /// that reads it gets the initialized string; the other events use the same pattern.
    /// </summary>
    public static StaticString Name = "EventAIAttitudeFeedbackReceived";

    public Empire EmpireWhichSendTheFeedback { get; private set; }

    public StaticString FeedbackLocalizationString { get; private set; }
}
/// <summary>
/// Carries nothing beyond the empire and Name, so a handler learns only that the change happened
/// for that empire.
/// </summary>
public class EventAffinityStrategicResourceChanged : GameEvent
{
    public EventAffinityStrategicResourceChanged(Cyrotor.Unity.Game.Empire empire)
	    : base(empire, EventAffinityStrategicResourceChanged.Name)
    {
    }

    public static StaticString Name = "EventAffinityStrategicResourceChanged";
}

/// <summary>
/// Stores the message exactly as given; nothing here checks it for null or empty.
/// </summary>
public class EventAlert : GameEvent
{
    public EventAlert(Empire empire, string message)
        : base(empire, EventAlert.Name)
    {
        this.Message = message;
    }

    public static StaticString Name = "EventAlert";

    public string Message { get; private set; }
}
/// <summary>
/// Payload-free: the event is identified by its Name and empire alone.
/// </summary>
public class EventAltarOfAuriga : GameEvent
{
    public EventAltarOfAuriga(Cyrotor.Unity.Game.Empire empire)
	: base(empire, EventAltarOfAuriga.Name)
    {
    }

    public static StaticString Name = "EventAltarOfAuriga";
}
public class EventAntiSpyResult : GameEvent
{
    public EventAntiSpyResult(Empire empire, City city, DepartmentOfIntelligence.AntiSpyResult antiSpyResult, Empire empireWhoSpy)
	    : base(empire, EventAntiSpyResult.Name)
    {
    }

    public static StaticString Name = "EventAntiSpyResult";

    public City City { get; set; }

    public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

    public Empire EmpireWhoSpy { get; set; }
}
/// <summary>
/// Derives from Event rather than GameEvent, so no empire object is attached; the army's owner is
/// kept only as a plain integer index.
/// </summary>
public class EventArmyDestroyed : Event
{
    public EventArmyDestroyed(GameEntityGUID armyGUID, int empireIndex)
        : base(EventArmyDestroyed.Name)
    {
        // Stored through GameEntityGUID's explicit conversion to ulong, so readers get the raw
        // number rather than a GameEntityGUID.
        this.ArmyGUID = (ulong)armyGUID;
        this.ArmyEmpireIndex = empireIndex;
    }

    public static StaticString Name = "EventArmyDestroyed";

    public ulong ArmyGUID { get; set; }

    public int ArmyEmpireIndex { get; set; }

}
/// <summary>
/// Holds the ArmyHitInfo and the Silent flag, both fixed at construction; EventArmyHit below has
/// the same shape under a different Name.
/// </summary>
public class EventArmyDrowned : GameEvent
{
    public EventArmyDrowned(Cyrotor.Unity.Game.Empire empire, ArmyHitInfo armyInfo, bool silent)
        : base(empire, EventArmyDrowned.Name)
    {
        this.ArmyInfo = armyInfo;
        this.Silent = silent;
    }

    public static StaticString Name = "EventArmyDrowned";

    public ArmyHitInfo ArmyInfo { get; private set; }

    public bool Silent { get; private set; }
}
/// <summary>
/// Same payload as EventArmyDrowned; handlers tell the two apart only by Name or type.
/// </summary>
public class EventArmyHit : GameEvent
{
    public EventArmyHit(Cyrotor.Unity.Game.Empire empire, ArmyHitInfo armyInfo, bool silent)
        : base(empire, EventArmyHit.Name)
    {
        this.ArmyInfo = armyInfo;
        this.Silent = silent;
    }

    public static StaticString Name = "EventArmyHit";

    public ArmyHitInfo ArmyInfo { get; private set; }

    public bool Silent { get; private set; }
}
/// <summary>
/// Payload-free, like EventBattleWon and EventBattlebornCreated.
/// </summary>
public class EventArmyKillingSpree : GameEvent
{
    public EventArmyKillingSpree(Cyrotor.Unity.Game.Empire empire)
        : base(empire, EventArmyKillingSpree.Name)
    {
    }

    public static StaticString Name = "EventArmyKillingSpree";
}
/// <summary>
/// MinorFaction has a public setter, so a handler can replace it after the event is created.
/// </summary>
public class EventAssimilationLost : GameEvent
{
    public EventAssimilationLost(Cyrotor.Unity.Game.Empire empire, MinorFaction minorFaction)
        : base(empire, EventAssimilationLost.Name)
    {
        this.MinorFaction = minorFaction;
    }

    public static StaticString Name = "EventAssimilationLost";

    public MinorFaction MinorFaction { get; set; }
}
/// <summary>
/// Both units are identified by GUID only, so the event holds no references to the unit objects.
/// </summary>
public class EventAutomaticBattleUnitDeath : GameEvent
{
    public EventAutomaticBattleUnitDeath(Empire empire, GameEntityGUID unitGUID, GameEntityGUID killerUnitGUID)
        : base(empire, EventAutomaticBattleUnitDeath.Name)
    {
        this.DeathUnitGameEntityGUID = unitGUID;
        this.KillerUnitGameEntityGUID = killerUnitGUID;
    }

    public static StaticString Name = "EventAutomaticBattleUnitDeath";

    public GameEntityGUID DeathUnitGameEntityGUID { get; private set; }
    public GameEntityGUID KillerUnitGameEntityGUID { get; private set; }
}
public class EventAutomaticBattleUnitSimulationApplyBattleEffect : GameEvent
{
    /// <summary>
    /// The owning empire is read through the context's initiator unit, its garrison and that
    /// garrison's empire inside the base call, so every link in that chain must be set before
    /// construction.
    /// </summary>
    public EventAutomaticBattleUnitSimulationApplyBattleEffect(BattleEffectContext battleEffectContext)
	    : base(battleEffectContext.Initiator.Unit.Garrison.Empire, EventAutomaticBattleUnitSimulationApplyBattleEffect.Name)
    {
        this.BattleEffectContext = battleEffectContext;
    }

    public static StaticString Name = "EventAutomaticBattleUnitSimulationApplyBattleEffect";

    public BattleEffectContext BattleEffectContext { get; private set; }
}
public class EventBailiffReport : GameEvent
{
    public EventBailiffReport(Cyrotor.Unity.Game.Empire empire, List<AuctionInstruction> instructions)
	    : base(empire, EventBailiffReport.Name)
    {
        // The list reference is stored as passed, not copied, so later changes the caller makes
        // through the same list are seen by handlers.
        this.AuctionInstructions = instructions;
    }

    public static StaticString Name = "EventBailiffReport";

    public List<AuctionInstruction> AuctionInstructions { get; private set; }
}
/// <summary>
/// Payload-free warning identified by Name and empire.
/// </summary>
public class EventBailiffWarning : GameEvent
{
    public EventBailiffWarning(Cyrotor.Unity.Game.Empire empire)
	: base(empire, EventBailiffWarning.Name)
    {
    }

    public static StaticString Name = "EventBailiffWarning";
}
/// <summary>
/// Damage, attacker and target all have public setters, unlike most events in this file, whose
/// properties are fixed after construction.
/// </summary>
public class EventBattleDamageDone : GameEvent
{
    public EventBattleDamageDone(Cyrotor.Unity.Game.Empire empire, float damage, BattleSimulationUnit attacker, BattleSimulationUnit target)
	    : base(empire, EventBattleDamageDone.Name)
    {
        this.Damage = damage;
        this.Attacker = attacker;
        this.Target = target;
    }

    public static StaticString Name = "EventBattleDamageDone";

    public float Damage { get; set; }

    public BattleSimulationUnit Attacker { get; set; }

    public BattleSimulationUnit Target { get; set; }
}
public class EventBattleWon: GameEvent
{
    public EventBattleWon(Cyrotor.Unity.Game.Empire empire)
        : base(empire, EventBattleWon.Name)
    {
    }

    public static StaticString Name = "EventBattleWon";
}
public class EventBattlebornCreated : GameEvent
{
    public EventBattlebornCreated(Cyrotor.Unity.Game.Empire empire)
	    : base(empire, EventBattlebornCreated.Name)
    {
    }

    public static StaticString Name = "EventBattlebornCreated";
}
/// <summary>
/// Derives from Event, so no empire is attached; the turn number is stored as given, with no range
/// check.
/// </summary>
public class EventBeginTurn : Event
{
    public EventBeginTurn(int turn)
        : base(EventBeginTurn.Name)
    {
        this.Turn = turn;
    }

    public static StaticString Name = "EventBeginTurn";

    public int Turn { get; private set; }
}
/// <summary>
/// Nothing here requires the event's empire to equal either the initiator or the victim;
/// EventBlackSpotUsed below stores the same pair under its own Name.
/// </summary>
public class EventBlackSpotRemoved : GameEvent
{
    public EventBlackSpotRemoved(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire initiator, Cyrotor.Unity.Game.Empire blackSpotVictim)
        : base(empire, EventBlackSpotRemoved.Name)
    {
        this.BlackSpotInitiator = initiator;
        this.BlackSpotVictim = blackSpotVictim;
    }

    public static StaticString Name = "EventBlackSpotRemoved";

    public Cyrotor.Unity.Game.Empire BlackSpotInitiator { get; private set; }

    public Cyrotor.Unity.Game.Empire BlackSpotVictim { get; private set; }
}
public class EventBlackSpotUsed : GameEvent
{
    public EventBlackSpotUsed(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire initiator, Cyrotor.Unity.Game.Empire blackSpotVictim)
        : base(empire, EventBlackSpotUsed.Name)
    {
        this.BlackSpotInitiator = initiator;
        this.BlackSpotVictim = blackSpotVictim;
    }

    public static StaticString Name = "EventBlackSpotUsed";

    public Cyrotor.Unity.Game.Empire BlackSpotInitiator { get; private set; }

    public Cyrotor.Unity.Game.Empire BlackSpotVictim { get; private set; }
}
public class EventBoosterActivated : GameEvent
{
    public EventBoosterActivated(Cyrotor.Unity.Game.Empire empire, Booster booster)
	    : base(empire, EventBoosterActivated.Name)
    {
        // This check runs only after the base constructor has already received the empire and
        // Name, because a base initializer executes before the body; a null booster still throws
        // ArgumentNullException.
        if (booster == null)
        {
            throw new ArgumentNullException("booster");
        }

        // The format string's {0} is filled by the single argument in the array, the booster
        // definition's name.
        Diagnostics.Log("EventBoosterActivated! (booster definition name: '{0}').", new object[] { booster.BoosterDefinition.Name });

        this.Booster = booster;
    }

    public static StaticString Name = "EventBoosterActivated";

    public Booster Booster { get; private set; }
}
public class EventBoosterEnded : GameEvent
{
    public EventBoosterEnded(Cyrotor.Unity.Game.Empire empire, BoosterDefinition boosterDefinition)
	    : base(empire, EventBoosterEnded.Name)
    {
        // Takes a definition rather than a booster instance, and rejects a null one with
        // ArgumentNullException before anything is stored.
        if (boosterDefinition == null)
        {
            throw new ArgumentNullException("booster");
        }

        this.BoosterDefinition = boosterDefinition;
    }

    public static StaticString Name = "EventBoosterEnded";

    public BoosterDefinition BoosterDefinition { get; private set; }
}
/// <summary>
/// Mirrors EventBoosterActivated: the same null check, log call and stored booster, differing only
/// in Name and log text.
/// </summary>
public class EventBoosterStarted : GameEvent
{
    public EventBoosterStarted(Cyrotor.Unity.Game.Empire empire, Booster booster)
	    : base(empire, EventBoosterStarted.Name)
    {
        if (booster == null)
        {
            throw new ArgumentNullException("booster");
        }

        Diagnostics.Log("EventBoosterStarted! (booster definition name: '{0}').", new object[] { booster.BoosterDefinition.Name });

        this.Booster = booster;
    }

    public static StaticString Name = "EventBoosterStarted";

    public Booster Booster { get; private set; }
}
/// <summary>
/// Payload-free; only the empire and Name identify it.
/// </summary>
public class EventBoosterUnused : GameEvent
{
    public EventBoosterUnused(Cyrotor.Unity.Game.Empire empire)
        : base(empire, EventBoosterUnused.Name)
    {
    }

    public static StaticString Name = "EventBoosterUnused";
}
/// <summary>
/// Stores the detected empire and region as given; neither is checked for null.
/// </summary>
public class EventCamouflagedArmyDetected : GameEvent
{
    /// <summary>
    /// The base is given this class's own Name field.
    /// </summary>
    public EventCamouflagedArmyDetected(Cyrotor.Unity.Game.Empire empire, Empire detectedEmpire, Region region)
        : base(empire, EventCamouflagedArmyDetected.Name)
    {
        this.DetectedEmpire = detectedEmpire;
        this.Region = region;
    }

    public static StaticString Name = "EventCamouflagedArmyDetected";

    public Empire DetectedEmpire { get; private set; }

    public Region Region { get; private set; }
}
public class EventCastSeasonVote : GameEvent
{
    public EventCastSeasonVote(Cyrotor.Unity.Game.Empire empire, SeasonEffect seasonEffect, int orbCost, bool silent)
	    : base(empire, EventCastSeasonVote.Name)
    {
        // Only the effect definition's name is kept, as a string, so the event does not hold the
        // season effect object itself.
        this.SeasonEffectName = seasonEffect.SeasonEffectDefinition.Name;
        this.OrbCost = orbCost;
        this.Silent = silent;
    }

    public static StaticString Name = "EventCastSeasonVote";

    public string SeasonEffectName { get; set; }

    public int OrbCost { get; set; }

    public bool Silent { get; private set; }
}
/// <summary>
/// Derives from Event, so no empire goes to the base; it records the army and its previous owner,
/// and does not store the new owner separately.
/// </summary>
public class EventCatspaw : Event
{
    public EventCatspaw(Army army, Empire previousOwner)
        : base(EventCatspaw.Name)
    {
        this.Army = army;
        this.PreviousOwner = previousOwner;
    }

    public static StaticString Name = "EventCatspaw";

    public Army Army { get; private set; }

    public Empire PreviousOwner { get; private set; }
}
/// <summary>
/// The empire given to the base and the conqueror are separate arguments; nothing here ties one to
/// the other.
/// </summary>
public class EventCityCaptured : GameEvent
{
    public EventCityCaptured(Cyrotor.Unity.Game.Empire empire, City city, Empire conqueror)
        : base(empire, EventCityCaptured.Name)
    {
        this.City = city;
        this.Conqueror = conqueror;
    }

    public static StaticString Name = "EventCityCaptured";

    public City City { get; private set; }

    public Empire Conqueror { get; private set; }
}
/// <summary>
/// Keeps only the region; no City reference is passed in or stored.
/// </summary>
public class EventCityDestroyed : GameEvent
{
    public EventCityDestroyed(Cyrotor.Unity.Game.Empire empire, Region region)
        : base(empire, EventCityDestroyed.Name)
    {
        this.Region = region;
    }

    public static StaticString Name = "EventCityDestroyed";

    public Region Region { get; private set; }
}
/// <summary>
/// Holds just the affected city; EventCitySiegeUpdate, EventCityStarvation and EventColonize below
/// share this shape under their own Names.
/// </summary>
public class EventCityIdle : GameEvent
{
    public EventCityIdle(Cyrotor.Unity.Game.Empire empire, City city)
        : base(empire, EventCityIdle.Name)
    {
        this.City = city;
    }

    public static StaticString Name = "EventCityIdle";

    public City City { get; private set; }
}
public class EventCityRazed : GameEvent
{
    /// <summary>
    /// destroyingArmyIsPrivateers defaults to false, so a call with only three arguments records a
    /// non-privateer destroyer.
    /// </summary>
    public EventCityRazed(Cyrotor.Unity.Game.Empire empire, Region region, Empire destroyer, bool destroyingArmyIsPrivateers = false)
        : base(empire, EventCityRazed.Name)
    {
        this.Region = region;
        this.Destroyer = destroyer;
        this.DestroyingArmyIsPrivateers = destroyingArmyIsPrivateers;
    }

    public static StaticString Name = "EventCityRazed";

    public Region Region { get; private set; }

    public Empire Destroyer { get; private set; }

    public bool DestroyingArmyIsPrivateers	{ get; private set; }
}
public class EventCitySiegeUpdate : GameEvent
{
    public EventCitySiegeUpdate(Cyrotor.Unity.Game.Empire empire, City city)
        : base(empire, EventCitySiegeUpdate.Name)
    {
        this.City = city;
    }

    public static StaticString Name = "EventCitySiegeUpdate";

    public City City { get; private set; }
}
public class EventCityStarvation : GameEvent
{
    public EventCityStarvation(Cyrotor.Unity.Game.Empire empire, City city)
        : base(empire, EventCityStarvation.Name)
    {
        this.City = city;
    }

    public static StaticString Name = "EventCityStarvation";

    public City City { get; private set; }
}
public class EventColonize : GameEvent
{
    public EventColonize(Cyrotor.Unity.Game.Empire empire, City city)
        : base(empire, EventColonize.Name)
    {
        this.City = city;
    }

    public static StaticString Name = "EventColonize";

    public City City { get; private set; }
}
/// <summary>
/// Adds nothing to EventConstructionStatus beyond its own Name, which becomes the event name
/// through the base's eventName parameter.
/// </summary>
public class EventConstructionEnded : EventConstructionStatus
{
    public EventConstructionEnded(Cyrotor.Unity.Game.Empire empire, GameEntityGUID context, ConstructibleElement constructibleElement)
	    : base(empire, context, constructibleElement, EventConstructionEnded.Name)
    {
    }

    public static StaticString Name = "EventConstructionEnded";
}
/// <summary>
/// Shared base for construction events: it defines no Name of its own and uses whatever event name
/// the subclass passes, storing the context GUID and the constructible element.
/// </summary>
public class EventConstructionStatus : GameEvent
{

    public EventConstructionStatus(Cyrotor.Unity.Game.Empire empire, GameEntityGUID context, ConstructibleElement constructibleElement, StaticString eventName)
        : base(empire, eventName)
    {
        this.Context = context;
        this.ConstructibleElement = constructibleElement;
    }

    public GameEntityGUID Context { get; private set; }

    public ConstructibleElement ConstructibleElement { get; private set; }
}
public class EventConstructionStopped : EventConstructionStatus
{
    /// <summary>
    /// The stop cause comes first in the parameter list but is stored after the base has taken the
    /// shared fields.
    /// </summary>
    public EventConstructionStopped(Cyrotor.Unity.Game.Empire empire, EventConstructionStopped.StopCause cause, GameEntityGUID context, ConstructibleElement constructibleElement)
	    : base(empire, context, constructibleElement, EventConstructionStopped.Name)
    {
        this.Cause = cause;
    }

    public static StaticString Name = "EventConstructionStopped";

    public EventConstructionStopped.StopCause Cause { get; private set; }

    /// <summary>
    /// The four stop reasons a caller can choose from; the chosen value is exposed as Cause.
    /// </summary>
    public enum StopCause
    {
        UniqueConstruction,
        FalsePrerequisites,
        Besiege,
        OccupiedSpawnLocation
    }
}
/// <summary>
/// Takes no arguments and derives from Event, so it signals only through its Name.
/// </summary>
public class EventDealtWithGameEndingConditions : Event
{
    public EventDealtWithGameEndingConditions()
        : base(EventDealtWithGameEndingConditions.Name)
    {
    }

    public static StaticString Name = "EventDealtWithGameEndingConditions";
}
public class EventDiplomacyClaimSucceeded : EventInteractionComplete
{
    /// <summary>
    /// The base EventInteractionComplete gets the Name first and the instigator GUID second; the
    /// droppables array is stored as passed, not copied.
    /// </summary>
    public EventDiplomacyClaimSucceeded(GameEntityGUID instigatorGUID, IDroppable[] droppables)
        : base(EventDiplomacyClaimSucceeded.Name, instigatorGUID)
    {
        this.Droppables = droppables;
    }

    public static StaticString Name = "EventDiplomacyClaimSucceeded";

    public IDroppable[] Droppables { get; private set; }
}
public class EventDiplomaticContractStateChange : Event
{
    /// <summary>
    /// Derives from Event, so no empire is attached; only the contract and the state given as its
    /// previous one are stored.
    /// </summary>
    public EventDiplomaticContractStateChange(DiplomaticContract diplomaticContract, DiplomaticContractState lastState)
        : base(EventDiplomaticContractStateChange.Name)
    {
        this.DiplomaticContract = diplomaticContract;
        this.LastState = lastState;
    }

    public static StaticString Name = "EventDiplomaticContractStateChange";

    public DiplomaticContract DiplomaticContract { get; private set; }

    public DiplomaticContractState LastState { get; private set; }
}
public class EventDiplomaticRelationStateChange : GameEvent
{
    /// <summary>
    /// Both the new and the previous relation state names are stored with the other empire, so a
    /// handler can compare them without looking anything up.
    /// </summary>
    public EventDiplomaticRelationStateChange(Cyrotor.Unity.Game.Empire empire, Empire empireWithWhichTheStatusChange, StaticString diplomaticRelationStateName, StaticString previousDiplomaticRelationStateName)
        : base(empire, EventDiplomaticRelationStateChange.Name)
    {
        this.EmpireWithWhichTheStatusChange = empireWithWhichTheStatusChange;
        this.DiplomaticRelationStateName = diplomaticRelationStateName;
        this.PreviousDiplomaticRelationStateName = previousDiplomaticRelationStateName;
    }

    public static StaticString Name = "EventDiplomaticRelationStateChange";

    public Empire EmpireWithWhichTheStatusChange { get; private set; }

    public StaticString DiplomaticRelationStateName { get; private set; }

    public StaticString PreviousDiplomaticRelationStateName { get; private set; }
}
/// <summary>
/// DiplomaticTermProposal keeps a public setter, so handlers may replace it after creation.
/// </summary>
public class EventDiplomaticTermProposalSigned : GameEvent
{
    public EventDiplomaticTermProposalSigned(Empire empire, DiplomaticTermProposal diplomaticTerm)
        : base(empire, EventDiplomaticTermProposalSigned.Name)
    {
        this.DiplomaticTermProposal = diplomaticTerm;
    }

    public static StaticString Name = "EventDiplomaticTermProposalSigned";

    public DiplomaticTermProposal DiplomaticTermProposal { get; set; }
}
/// <summary>
/// Like the other two dismantle events, this only hands its Name to EventDismantleDeviceUpdate as
/// the title.
/// </summary>
public class EventDismantleDeviceStarted : EventDismantleDeviceUpdate
{
    public EventDismantleDeviceStarted(Cyrotor.Unity.Game.Empire empire, Army instigator, WorldPosition devicePosition)
	    : base(empire, instigator, devicePosition, EventDismantleDeviceStarted.Name)
    {
    }

    /// <summary>
    /// Declared static readonly, so this Name cannot be reassigned after type initialization.
    /// </summary>
    public static readonly StaticString Name = "EventDismantleDeviceStarted";
}
public class EventDismantleDeviceSucceed : EventDismantleDeviceUpdate
{
    public EventDismantleDeviceSucceed(Cyrotor.Unity.Game.Empire empire, Army instigator, WorldPosition devicePosition)
	    : base(empire, instigator, devicePosition, EventDismantleDeviceSucceed.Name)
    {
    }

    public static readonly StaticString Name = "EventDismantleDeviceSucceed";
}
public class EventDismantleDeviceSuffered : EventDismantleDeviceUpdate
{
    public EventDismantleDeviceSuffered(Cyrotor.Unity.Game.Empire empire, Army instigator, WorldPosition devicePosition)
	    : base(empire, instigator, devicePosition, EventDismantleDeviceSuffered.Name)
    {
    }

    public static readonly StaticString Name = "EventDismantleDeviceSuffered";
}
/// <summary>
/// Shared base for the dismantle events: the title argument becomes the base event name, and the
/// instigating army and device position are stored for subclasses.
/// </summary>
public class EventDismantleDeviceUpdate : GameEvent
{
    public EventDismantleDeviceUpdate(Cyrotor.Unity.Game.Empire empire, Army instigator, WorldPosition devicePosition, StaticString title)
	    : base(empire, title)
    {
        this.Instigator = instigator;
        this.DevicePosition = devicePosition;
    }

    public Army Instigator { get; private set; }

    public WorldPosition DevicePosition { get; private set; }
}
public class EventDistrictLevelUp : GameEvent
{
    /// <summary>
    /// The owning empire is read from district.Empire in the base call; levels arrive old first, so
    /// a district going from level 1 to 2 is built with (district, 1, 2, city).
    /// </summary>
    public EventDistrictLevelUp(District district, int oldLevel, int newLevel, City city)
        : base(district.Empire, EventDistrictLevelUp.Name)
    {
        this.District = district;
        this.NewLevel = newLevel;
        this.OldLevel = oldLevel;
        this.City = city;
    }

    public static StaticString Name = "EventDistrictLevelUp";

    public District District { get; private set; }

    public int NewLevel { get; private set; }

    public int OldLevel { get; private set; }

    public City City { get; private set; }
}
/// <summary>
/// Derives from Event, so no empire is attached; it wraps only the content object being presented.
/// </summary>
public class EventDownloadableContentPresentation : Event
{
    public EventDownloadableContentPresentation(DownloadableContent downloadableContent)
        : base(EventDownloadableContentPresentation.Name)
    {
        this.DownloadableContent = downloadableContent;
    }

    public static StaticString Name = "EventDownloadableContentPresentation";

    public DownloadableContent DownloadableContent { get; private set; }
}
/// <summary>
/// HPLost is stored as given, with no clamp or sign check.
/// </summary>
public class EventDustConsumptionHPLost : GameEvent
{
    public EventDustConsumptionHPLost(Cyrotor.Unity.Game.Empire empire, float hpLost)
	    : base(empire, EventDustConsumptionHPLost.Name)
    {
        this.HPLost = hpLost;
    }

    public static StaticString Name = "EventDustConsumptionHPLost";

    public float HPLost { get; private set; }
}
/// <summary>
/// Payload-free; like EventDustStolen below, it carries only the empire and Name.
/// </summary>
public class EventDustDepositSearched : GameEvent
{
    public EventDustDepositSearched(Cyrotor.Unity.Game.Empire empire)
	    : base(empire, EventDustDepositSearched.Name)
    {
    }

    public static StaticString Name = "EventDustDepositSearched";
}
public class EventDustStolen : GameEvent
{
    public EventDustStolen(Cyrotor.Unity.Game.Empire empire)
        : base(empire, EventDustStolen.Name)
    {
    }

    public static StaticString Name = "EventDustStolen";
}
