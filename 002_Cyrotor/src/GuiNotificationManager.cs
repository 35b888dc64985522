/*
 * Holds the player's per-event choices about which notifications pop up on their own, keeps each
 * choice in the application registry, and tells the base notification manager which GUI
 * notification type to build for each event name. BindServices drives start-up: it runs the base
 * binding, fills the event-to-type map, loads the flags from the registry with a per-option
 * default, binds the end-turn service, publishes this object as the notification settings service
 * and then subscribes to that service's two events. Incoming events pass through ParseEvent, which
 * drops game events of other empires once GameService_GameChange has supplied the current game's
 * player controller repository. Turn-state changes then either clear the notification list or
 * reorder it by priority, and an end-turn request dismisses everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Options;

/// <summary>
/// Derives from the framework manager that has the same simple name, so inside this class the bare
/// name GuiNotificationManager means this class and the base is only reached through its full
/// namespace. Each auto-popup option is made of four parts that must stay in step: a key in
/// Registers, a backing field, a property whose setter persists the value, and a load line in
/// BindServices.
/// </summary>
public class GuiNotificationManager : Cyrotor.Unity.Gui.GuiNotificationManager, IService, IGuiNotificationSettingsService
{
	/// <summary>
	/// Registry keys for the auto-popup options. The string value, not the field name, decides
	/// which registry entry is read and written, so changing a string makes the option read and
	/// write a different entry than before, and renaming a field alone changes nothing that is
	/// stored.
	/// </summary>
	public static class Registers
	{
		/// <summary>
		/// Every key shares the same settings path prefix and ends in one segment for its option;
		/// the property of the same name writes this key on each set, and BindServices reads it
		/// with GetValue&lt;bool&gt; at start-up.
		/// </summary>
		public static StaticString AutoPopupNotificationAssimilationLost = new StaticString("Settings/Notifications/NotificationsCategory/AssimilationLost");

		public static StaticString AutoPopupNotificationAltarOfAuriga = new StaticString("Settings/Notifications/NotificationsCategory/AltarOfAuriga");

		public static StaticString AutoPopupNotificationArmyDrowned = new StaticString("Settings/Notifications/NotificationsCategory/ArmyDrowned");

		public static StaticString AutoPopupNotificationArmyHit = new StaticString("Settings/Notifications/NotificationsCategory/ArmyHit");

		public static StaticString AutoPopupNotificationAIAttitudeFeedbackReceived = new StaticString("Settings/Notifications/NotificationsCategory/AIAttitudeFeedbackReceived");

		public static StaticString AutoPopupNotificationBailiffReport = new StaticString("Settings/Notifications/NotificationsCategory/BailiffReport");

		public static StaticString AutoPopupNotificationBailiffWarning = new StaticString("Settings/Notifications/NotificationsCategory/BailiffWarning");

		public static StaticString AutoPopupNotificationBlackSpotRemoved = new StaticString("Settings/Notifications/NotificationsCategory/BlackSpotRemoved");

		public static StaticString AutoPopupNotificationBlackSpotUsed = new StaticString("Settings/Notifications/NotificationsCategory/BlackSpotUsed");

		public static StaticString AutoPopupNotificationBoosterEnded = new StaticString("Settings/Notifications/NotificationsCategory/BoosterEnded");

		public static StaticString AutoPopupNotificationBoosterUnused = new StaticString("Settings/Notifications/NotificationsCategory/BoosterUnused");

		public static StaticString AutoPopupNotificationCamouflagedArmyDetected = new StaticString("Settings/Notifications/NotificationsCategory/CamouflagedArmyDetected");

		public static StaticString AutoPopupNotificationCityCaptured = new StaticString("Settings/Notifications/NotificationsCategory/CityCaptured");

		public static StaticString AutoPopupNotificationCityIdle = new StaticString("Settings/Notifications/NotificationsCategory/CityIdle");

		public static StaticString AutoPopupNotificationCityRazed = new StaticString("Settings/Notifications/NotificationsCategory/CityRazed");

		public static StaticString AutoPopupNotificationCityStarvation = new StaticString("Settings/Notifications/NotificationsCategory/CityStarvation");

		public static StaticString AutoPopupNotificationConstructionEnded = new StaticString("Settings/Notifications/NotificationsCategory/ConstructionEnded");

		public static StaticString AutoPopupNotificationConstructionStopped = new StaticString("Settings/Notifications/NotificationsCategory/ConstructionStopped");

		public static StaticString AutoPopupNotificationDiplomaticContractStateChange = new StaticString("Settings/Notifications/NotificationsCategory/DiplomaticContractStateChange");

		public static StaticString AutoPopupNotificationDiplomaticRelationStateChange = new StaticString("Settings/Notifications/NotificationsCategory/DiplomaticRelationStateChange");

		public static StaticString AutoPopupNotificationDismantleDeviceStarted = new StaticString("Settings/Notifications/NotificationsCategory/DismantleDeviceStarted");

		public static StaticString AutoPopupNotificationDismantleDeviceSucceed = new StaticString("Settings/Notifications/NotificationsCategory/DismantleDeviceSucceed");

		public static StaticString AutoPopupNotificationDismantleDeviceSuffered = new StaticString("Settings/Notifications/NotificationsCategory/DismantleDeviceSuffered");

		public static StaticString AutoPopupNotificationDownloadableContentPresentation = new StaticString("Settings/Notifications/NotificationsCategory/DownloadableContentPresentation");

		public static StaticString AutoPopupNotificationEmpireDefeat = new StaticString("Settings/Notifications/NotificationsCategory/EmpireDefeat");

		public static StaticString AutoPopupNotificationEmpirePlanImminent = new StaticString("Settings/Notifications/NotificationsCategory/EmpirePlanImminent");

		public static StaticString AutoPopupNotificationEncounter = new StaticString("Settings/Notifications/NotificationsCategory/Encounter");

		public static StaticString AutoPopupNotificationFacilityRevealed = new StaticString("Settings/Notifications/NotificationsCategory/FacilityRevealed");

		public static StaticString AutoPopupNotificationFactionPresentation = new StaticString("Settings/Notifications/NotificationsCategory/FactionPresentation");

		public static StaticString AutoPopupNotificationFirstColossusCreated = new StaticString("Settings/Notifications/NotificationsCategory/FirstColossusCreated");

		public static StaticString AutoPopupNotificationFirstOceanicRegionControlled = new StaticString("Settings/Notifications/NotificationsCategory/FirstOceanicRegionControlled");

		public static StaticString AutoPopupNotificationFomoriansEncountered = new StaticString("Settings/Notifications/NotificationsCategory/FomoriansEncountered");

		public static StaticString AutoPopupNotificationHeroAvailable = new StaticString("Settings/Notifications/NotificationsCategory/HeroAvailable");

		public static StaticString AutoPopupNotificationHeroExfiltrated = new StaticString("Settings/Notifications/NotificationsCategory/HeroExfiltrated");

		public static StaticString AutoPopupNotificationHeroInfiltrated = new StaticString("Settings/Notifications/NotificationsCategory/HeroInfiltrated");

		public static StaticString AutoPopupNotificationHeroInjured = new StaticString("Settings/Notifications/NotificationsCategory/HeroInjured");

		public static StaticString AutoPopupNotificationHeroLevelUp = new StaticString("Settings/Notifications/NotificationsCategory/HeroLevelUp");

		public static StaticString AutoPopupNotificationHeroRecovered = new StaticString("Settings/Notifications/NotificationsCategory/HeroRecovered");

		public static StaticString AutoPopupNotificationHeroUnassigned = new StaticString("Settings/Notifications/NotificationsCategory/HeroAssigned");

		public static StaticString AutoPopupNotificationInfiltratedHeroesRevealed = new StaticString("Settings/Notifications/NotificationsCategory/InfiltratedHeroesRevealed");

		public static StaticString AutoPopupNotificationInfiltrationActionResult = new StaticString("Settings/Notifications/NotificationsCategory/InfiltrationActionResult");

		public static StaticString AutoPopupNotificationInfiltrationLevelProgress = new StaticString("Settings/Notifications/NotificationsCategory/InfiltrationLevelProgress");

		public static StaticString AutoPopupNotificationInteractionComplete = new StaticString("Settings/Notifications/NotificationsCategory/InteractionComplete");

		public static StaticString AutoPopupNotificationMajorFactionDiscovery = new StaticString("Settings/Notifications/NotificationsCategory/MajorFactionDiscovery");

		public static StaticString AutoPopupNotificationMedalCompleted = new StaticString("Settings/Notifications/NotificationsCategory/MedalCompleted");

		public static StaticString AutoPopupNotificationMedalFailed = new StaticString("Settings/Notifications/NotificationsCategory/MedalFailed");

		public static StaticString AutoPopupNotificationMinorFactionDiscovery = new StaticString("Settings/Notifications/NotificationsCategory/MinorFactionDiscovery");

		public static StaticString AutoPopupNotificationPillageStarted = new StaticString("Settings/Notifications/NotificationsCategory/PillageStarted");

		public static StaticString AutoPopupNotificationPillageSucceed = new StaticString("Settings/Notifications/NotificationsCategory/PillageSucceed");

		public static StaticString AutoPopupNotificationPillageSuffered = new StaticString("Settings/Notifications/NotificationsCategory/PillageSuffered");

		public static StaticString AutoPopupNotificationPillarEnded = new StaticString("Settings/Notifications/NotificationsCategory/PillarEnded");

		public static StaticString AutoPopupNotificationPillarUnused = new StaticString("Settings/Notifications/NotificationsCategory/PillarUnused");

		public static StaticString AutoPopupNotificationNewEra = new StaticString("Settings/Notifications/NotificationsCategory/NewEra");

		public static StaticString AutoPopupNotificationNewEraGlobal = new StaticString("Settings/Notifications/NotificationsCategory/NewEraGlobal");

		public static StaticString AutoPopupNotificationPopulationModified = new StaticString("Settings/Notifications/NotificationsCategory/PopulationModified");

		public static StaticString AutoPopupNotificationPrisonerCaptured = new StaticString("Settings/Notifications/NotificationsCategory/PrisonerCaptured");

		public static StaticString AutoPopupNotificationPrisonerReleased = new StaticString("Settings/Notifications/NotificationsCategory/PrisonerReleased");

		public static StaticString AutoPopupNotificationQuest = new StaticString("Settings/Notifications/NotificationsCategory/QuestWorldEvent");

		public static StaticString AutoPopupNotificationQuestWorldEvent = new StaticString("Settings/Notifications/NotificationsCategory/Quest");

		public static StaticString AutoPopupNotificationRegionalBuildingDestroyed = new StaticString("Settings/Notifications/NotificationsCategory/RegionalBuildingDestroyed");

		public static StaticString AutoPopupNotificationResourceTypeLuxuryDiscovered = new StaticString("Settings/Notifications/NotificationsCategory/ResourceTypeLuxuryDiscovered");

		public static StaticString AutoPopupNotificationResourceTypeStrategicDiscovered = new StaticString("Settings/Notifications/NotificationsCategory/ResourceTypeStrategicDiscovered");

		public static StaticString AutoPopupNotificationRoundUpEndInitiator = new StaticString("Settings/Notifications/NotificationsCategory/RoundUpEndInitiator");

		public static StaticString AutoPopupNotificationRoundUpEndTarget = new StaticString("Settings/Notifications/NotificationsCategory/RoundUpEndTarget");

		public static StaticString AutoPopupNotificationSeasonChange = new StaticString("Settings/Notifications/NotificationsCategory/SeasonChange");

		public static StaticString AutoPopupNotificationTechnologyEnded = new StaticString("Settings/Notifications/NotificationsCategory/TechnologyEnded");

		public static StaticString AutoPopupNotificationUnitLevelUp = new StaticString("Settings/Notifications/NotificationsCategory/UnitLevelUp");

		public static StaticString AutoPopupNotificationVictoryConditionAlert = new StaticString("Settings/Notifications/NotificationsCategory/VictoryConditionAlert");

		public static StaticString AutoPopupNotificationVillageConverted = new StaticString("Settings/Notifications/NotificationsCategory/VillageConverted");

		public static StaticString AutoPopupNotificationVillageDissent = new StaticString("Settings/Notifications/NotificationsCategory/VillageDissent");

		public static StaticString AutoPopupNotificationVillageUnitSpawned = new StaticString("Settings/Notifications/NotificationsCategory/VillageUnitSpawned");

		public static StaticString AutoPopupNotificationWeatherControlStarted = new StaticString("Settings/Notifications/NotificationsCategory/WeatherStarted");

		public static StaticString AutoPopupNotificationWeatherControlEnded = new StaticString("Settings/Notifications/NotificationsCategory/WeatherEnded");

		public static StaticString AutoPopupNotificationWinterImmunityBidRefund = new StaticString("Settings/Notifications/NotificationsCategory/WinterImmunityBidRefund");

		public static StaticString AutoPopupNotificationWonder = new StaticString("Settings/Notifications/NotificationsCategory/Wonder");
	}

	/// <summary>
	/// Backing flags for the auto-popup options, one per Registers key. They hold the live values
	/// the properties return; BindServices fills them from the registry, and until that happens
	/// each is false, the C# default for bool.
	/// </summary>
	private bool autoPopupNotificationAIAttitudeFeedbackReceived;
	private bool autoPopupNotificationAltarOfAuriga;
	private bool autoPopupNotificationArmyDrowned;
	private bool autoPopupNotificationArmyHit;
	private bool autoPopupNotificationAssimilationLost;
	private bool autoPopupNotificationBailiffReport;
	private bool autoPopupNotificationBailiffWarning;
	private bool autoPopupNotificationBlackSpotRemoved;
	private bool autoPopupNotificationBlackSpotUsed;
	private bool autoPopupNotificationBoosterEnded;
	private bool autoPopupNotificationBoosterUnused;
	private bool autoPopupNotificationCamouflagedArmyDetected;
	private bool autoPopupNotificationCityCaptured;
	private bool autoPopupNotificationCityIdle;
	private bool autoPopupNotificationCityRazed;
	private bool autoPopupNotificationCityStarvation;
	private bool autoPopupNotificationConstructionEnded;
	private bool autoPopupNotificationConstructionStopped;
	private bool autoPopupNotificationDiplomaticContractStateChange;
	private bool autoPopupNotificationDiplomaticRelationStateChange;
	private bool autoPopupNotificationDismantleDeviceStarted;
	private bool autoPopupNotificationDismantleDeviceSucceed;
	private bool autoPopupNotificationDismantleDeviceSuffered;
	private bool autoPopupNotificationDownloadableContentPresentation;
	private bool autoPopupNotificationEmpireDefeat;
	private bool autoPopupNotificationEmpirePlanImminent;
	private bool autoPopupNotificationEncounter;
	private bool autoPopupNotificationFacilityRevealed;
	private bool autoPopupNotificationFactionPresentation;
	private bool autoPopupNotificationFirstColossusCreated;
	private bool autoPopupNotificationFirstOceanicRegionControlled;
	private bool autoPopupNotificationFomoriansEncountered;
	private bool autoPopupNotificationHeroAvailable;
	private bool autoPopupNotificationHeroExfiltrated;
	private bool autoPopupNotificationHeroInfiltrated;
	private bool autoPopupNotificationHeroLevelUp;
	private bool autoPopupNotificationHeroRecovered;
	private bool autoPopupNotificationHeroUnassigned;
	private bool autoPopupNotificationHeroInjured;
	private bool autoPopupNotificationInteractionComplete;
	private bool autoPopupNotificationInfiltratedHeroesRevealed;
	private bool autoPopupNotificationInfiltrationActionResult;
	private bool autoPopupNotificationInfiltrationLevelProgress;
	private bool autoPopupNotificationMajorFactionDiscovery;
	private bool autoPopupNotificationMedalCompleted;
	private bool autoPopupNotificationMedalFailed;
	private bool autoPopupNotificationMinorFactionDiscovery;
	private bool autoPopupNotificationNewEra;
	private bool autoPopupNotificationNewEraGlobal;
	private bool autoPopupNotificationPillageStarted;
	private bool autoPopupNotificationPillageSucceed;
	private bool autoPopupNotificationPillageSuffered;
	private bool autoPopupNotificationPillarEnded;
	private bool autoPopupNotificationPillarUnused;
	private bool autoPopupNotificationPopulationModified;
	private bool autoPopupNotificationPrisonerCaptured;
	private bool autoPopupNotificationPrisonerReleased;
	private bool autoPopupNotificationQuest;
	private bool autoPopupNotificationQuestWorldEvent;
	private bool autoPopupNotificationRegionalBuildingDestroyed;
	private bool autoPopupNotificationResourceTypeLuxuryDiscovered;
	private bool autoPopupNotificationResourceTypeStrategicDiscovered;
	private bool autoPopupNotificationRoundUpEndInitiator;
	private bool autoPopupNotificationRoundUpEndTarget;
	private bool autoPopupNotificationSeasonChange;
	private bool autoPopupNotificationTechnologyEnded;
	private bool autoPopupNotificationUnitLevelUp;
	private bool autoPopupNotificationVictoryConditionAlert;
	private bool autoPopupNotificationVillageConverted;
	private bool autoPopupNotificationVillageDissent;
	private bool autoPopupNotificationVillageUnitSpawned;
	private bool autoPopupNotificationWeatherControlStarted;
	private bool autoPopupNotificationWeatherControlEnded;
	private bool autoPopupNotificationWinterImmunityBidRefund;
	private bool autoPopupNotificationWonder;
	/// <summary>
	/// Player controller repository of the current game, set and cleared by GameService_GameChange.
	/// While it is null, or has no active player controller, ParseEvent lets every event through
	/// without the empire check.
	/// </summary>
	private IPlayerControllerRepositoryService playerControllerRepositoryService;
	/// <summary>
	/// End-turn service stored by the bind callback in BindServices; its EndTurnRequested and
	/// GameClientStateChange events drive DismissAll, Clear and the priority sort at the end of
	/// this class.
	/// </summary>
	private IEndTurnService endTurnService;

	/// <summary>
	/// Auto-popup option for AI attitude feedback, loaded with a default of true. The getter only
	/// reads the field, while the setter stores the field and then writes the registry on every
	/// assignment, even when the value does not change.
	/// </summary>
	public bool AutoPopupNotificationAIAttitudeFeedbackReceived
	{
		get
		{
			return this.autoPopupNotificationAIAttitudeFeedbackReceived;
		}
		set
		{
			// The field is set before the registry call, so the getter returns the new value at
			// once, independent of the write that follows.
			this.autoPopupNotificationAIAttitudeFeedbackReceived = value;
			// The registry receives text here: bool.ToString gives "True" or "False". BindServices
			// reads the same key back through GetValue<bool>, so the key used here and the key
			// used there must be the same Registers field.
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationAIAttitudeFeedbackReceived, this.autoPopupNotificationAIAttitudeFeedbackReceived.ToString());
		}
	}

	/// <summary>
	/// Altar of Auriga option, default true; CheckAutoPopupNotificationAltarOfAuriga tests a
	/// DownloadableContent13 subscription for it.
	/// </summary>
	public bool AutoPopupNotificationAltarOfAuriga
	{
		get
		{
			return this.autoPopupNotificationAltarOfAuriga;
		}
		set
		{
			this.autoPopupNotificationAltarOfAuriga = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationAltarOfAuriga, this.autoPopupNotificationAltarOfAuriga.ToString());
		}
	}

	/// <summary>
	/// Army drowned option, loaded through this property with a default of true, so start-up writes
	/// the loaded value back to the registry.
	/// </summary>
	public bool AutoPopupNotificationArmyDrowned
	{
		get
		{
			return this.autoPopupNotificationArmyDrowned;
		}
		set
		{
			this.autoPopupNotificationArmyDrowned = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationArmyDrowned, this.autoPopupNotificationArmyDrowned.ToString());
		}
	}

	/// <summary>
	/// Army hit option, default true at load; the setter rewrites the ArmyHit key each time it is
	/// assigned.
	/// </summary>
	public bool AutoPopupNotificationArmyHit
	{
		get
		{
			return this.autoPopupNotificationArmyHit;
		}
		set
		{
			this.autoPopupNotificationArmyHit = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationArmyHit, this.autoPopupNotificationArmyHit.ToString());
		}
	}

	/// <summary>
	/// Assimilation lost option, default true; its Registers field is declared first in Registers
	/// although this property comes later, so order in the two lists does not matter.
	/// </summary>
	public bool AutoPopupNotificationAssimilationLost
	{
		get
		{
			return this.autoPopupNotificationAssimilationLost;
		}
		set
		{
			this.autoPopupNotificationAssimilationLost = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationAssimilationLost, this.autoPopupNotificationAssimilationLost.ToString());
		}
	}

	/// <summary>
	/// Bailiff report option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationBailiffReport
	{
		get
		{
			return this.autoPopupNotificationBailiffReport;
		}
		set
		{
			this.autoPopupNotificationBailiffReport = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationBailiffReport, this.autoPopupNotificationBailiffReport.ToString());
		}
	}

	/// <summary>
	/// Bailiff warning option, default true at load; it has its own key separate from the bailiff
	/// report option.
	/// </summary>
	public bool AutoPopupNotificationBailiffWarning
	{
		get
		{
			return this.autoPopupNotificationBailiffWarning;
		}
		set
		{
			this.autoPopupNotificationBailiffWarning = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationBailiffWarning, this.autoPopupNotificationBailiffWarning.ToString());
		}
	}

	/// <summary>
	/// Black spot removed option, default true; its Check method tests DownloadableContent16.
	/// </summary>
	public bool AutoPopupNotificationBlackSpotRemoved
	{
		get
		{
			return this.autoPopupNotificationBlackSpotRemoved;
		}
		set
		{
			this.autoPopupNotificationBlackSpotRemoved = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationBlackSpotRemoved, this.autoPopupNotificationBlackSpotRemoved.ToString());
		}
	}

	/// <summary>
	/// Black spot used option, default true; like the removed option, its Check method tests
	/// DownloadableContent16.
	/// </summary>
	public bool AutoPopupNotificationBlackSpotUsed
	{
		get
		{
			return this.autoPopupNotificationBlackSpotUsed;
		}
		set
		{
			this.autoPopupNotificationBlackSpotUsed = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationBlackSpotUsed, this.autoPopupNotificationBlackSpotUsed.ToString());
		}
	}

	/// <summary>
	/// Booster ended option, one of the few that load with a default of false.
	/// </summary>
	public bool AutoPopupNotificationBoosterEnded
	{
		get
		{
			return this.autoPopupNotificationBoosterEnded;
		}
		set
		{
			this.autoPopupNotificationBoosterEnded = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationBoosterEnded, this.autoPopupNotificationBoosterEnded.ToString());
		}
	}

	/// <summary>
	/// Booster unused option, default true. Its setter behaves like the others, but BindServices
	/// loads it by writing the field directly, so start-up does not write it back to the registry;
	/// only later sets through this property do.
	/// </summary>
	public bool AutoPopupNotificationBoosterUnused
	{
		get
		{
			return this.autoPopupNotificationBoosterUnused;
		}
		set
		{
			this.autoPopupNotificationBoosterUnused = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationBoosterUnused, this.autoPopupNotificationBoosterUnused.ToString());
		}
	}

	/// <summary>
	/// Camouflaged army detected option, default true; its Check method tests
	/// DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationCamouflagedArmyDetected
	{
		get
		{
			return this.autoPopupNotificationCamouflagedArmyDetected;
		}
		set
		{
			this.autoPopupNotificationCamouflagedArmyDetected = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationCamouflagedArmyDetected, this.autoPopupNotificationCamouflagedArmyDetected.ToString());
		}
	}

	/// <summary>
	/// City captured option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationCityCaptured
	{
		get
		{
			return this.autoPopupNotificationCityCaptured;
		}
		set
		{
			this.autoPopupNotificationCityCaptured = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationCityCaptured, this.autoPopupNotificationCityCaptured.ToString());
		}
	}

	/// <summary>
	/// City idle option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationCityIdle
	{
		get
		{
			return this.autoPopupNotificationCityIdle;
		}
		set
		{
			this.autoPopupNotificationCityIdle = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationCityIdle, this.autoPopupNotificationCityIdle.ToString());
		}
	}

	/// <summary>
	/// City razed option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationCityRazed
	{
		get
		{
			return this.autoPopupNotificationCityRazed;
		}
		set
		{
			this.autoPopupNotificationCityRazed = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationCityRazed, this.autoPopupNotificationCityRazed.ToString());
		}
	}

	/// <summary>
	/// City starvation option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationCityStarvation
	{
		get
		{
			return this.autoPopupNotificationCityStarvation;
		}
		set
		{
			this.autoPopupNotificationCityStarvation = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationCityStarvation, this.autoPopupNotificationCityStarvation.ToString());
		}
	}

	/// <summary>
	/// Construction ended option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationConstructionEnded
	{
		get
		{
			return this.autoPopupNotificationConstructionEnded;
		}
		set
		{
			this.autoPopupNotificationConstructionEnded = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationConstructionEnded, this.autoPopupNotificationConstructionEnded.ToString());
		}
	}

	/// <summary>
	/// Construction stopped option, default true at load; kept under its own key, apart from
	/// construction ended.
	/// </summary>
	public bool AutoPopupNotificationConstructionStopped
	{
		get
		{
			return this.autoPopupNotificationConstructionStopped;
		}
		set
		{
			this.autoPopupNotificationConstructionStopped = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationConstructionStopped, this.autoPopupNotificationConstructionStopped.ToString());
		}
	}

	/// <summary>
	/// Diplomatic contract state change option, loaded with a default of false.
	/// </summary>
	public bool AutoPopupNotificationDiplomaticContractStateChange
	{
		get
		{
			return this.autoPopupNotificationDiplomaticContractStateChange;
		}
		set
		{
			this.autoPopupNotificationDiplomaticContractStateChange = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationDiplomaticContractStateChange, this.autoPopupNotificationDiplomaticContractStateChange.ToString());
		}
	}

	/// <summary>
	/// Diplomatic relation state change option, loaded with a default of false like the contract
	/// option.
	/// </summary>
	public bool AutoPopupNotificationDiplomaticRelationStateChange
	{
		get
		{
			return this.autoPopupNotificationDiplomaticRelationStateChange;
		}
		set
		{
			this.autoPopupNotificationDiplomaticRelationStateChange = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationDiplomaticRelationStateChange, this.autoPopupNotificationDiplomaticRelationStateChange.ToString());
		}
	}

	/// <summary>
	/// Dismantle device started option, default true; its Check method tests DownloadableContent19.
	/// </summary>
	public bool AutoPopupNotificationDismantleDeviceStarted
	{
		get
		{
			return this.autoPopupNotificationDismantleDeviceStarted;
		}
		set
		{
			this.autoPopupNotificationDismantleDeviceStarted = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationDismantleDeviceStarted, this.autoPopupNotificationDismantleDeviceStarted.ToString());
		}
	}

	/// <summary>
	/// Dismantle device succeed option, default true; also checked against DownloadableContent19.
	/// </summary>
	public bool AutoPopupNotificationDismantleDeviceSucceed
	{
		get
		{
			return this.autoPopupNotificationDismantleDeviceSucceed;
		}
		set
		{
			this.autoPopupNotificationDismantleDeviceSucceed = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationDismantleDeviceSucceed, this.autoPopupNotificationDismantleDeviceSucceed.ToString());
		}
	}

	/// <summary>
	/// Dismantle device suffered option, default true; the third option checked against
	/// DownloadableContent19.
	/// </summary>
	public bool AutoPopupNotificationDismantleDeviceSuffered
	{
		get
		{
			return this.autoPopupNotificationDismantleDeviceSuffered;
		}
		set
		{
			this.autoPopupNotificationDismantleDeviceSuffered = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationDismantleDeviceSuffered, this.autoPopupNotificationDismantleDeviceSuffered.ToString());
		}
	}

	/// <summary>
	/// Downloadable content presentation option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationDownloadableContentPresentation
	{
		get
		{
			return this.autoPopupNotificationDownloadableContentPresentation;
		}
		set
		{
			this.autoPopupNotificationDownloadableContentPresentation = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationDownloadableContentPresentation, this.autoPopupNotificationDownloadableContentPresentation.ToString());
		}
	}

	/// <summary>
	/// Empire defeat option, default false; the event mapped to the GuiNotificationEmpireDefeat
	/// type is EventEmpireEliminated.
	/// </summary>
	public bool AutoPopupNotificationEmpireDefeat
	{
		get
		{
			return this.autoPopupNotificationEmpireDefeat;
		}
		set
		{
			this.autoPopupNotificationEmpireDefeat = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationEmpireDefeat, this.autoPopupNotificationEmpireDefeat.ToString());
		}
	}

	/// <summary>
	/// Empire plan imminent option, default false; the separate EmpirePlanNeeded notification has
	/// no option of its own here.
	/// </summary>
	public bool AutoPopupNotificationEmpirePlanImminent
	{
		get
		{
			return this.autoPopupNotificationEmpirePlanImminent;
		}
		set
		{
			this.autoPopupNotificationEmpirePlanImminent = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationEmpirePlanImminent, this.autoPopupNotificationEmpirePlanImminent.ToString());
		}
	}

	/// <summary>
	/// Encounter option, default true; EventEncounterStateChange is the event mapped to
	/// GuiNotificationEncounter.
	/// </summary>
	public bool AutoPopupNotificationEncounter
	{
		get
		{
			return this.autoPopupNotificationEncounter;
		}
		set
		{
			this.autoPopupNotificationEncounter = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationEncounter, this.autoPopupNotificationEncounter.ToString());
		}
	}

	/// <summary>
	/// Facility revealed option, default true; its Check method tests DownloadableContent16.
	/// </summary>
	public bool AutoPopupNotificationFacilityRevealed
	{
		get
		{
			return this.autoPopupNotificationFacilityRevealed;
		}
		set
		{
			this.autoPopupNotificationFacilityRevealed = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationFacilityRevealed, this.autoPopupNotificationFacilityRevealed.ToString());
		}
	}

	/// <summary>
	/// Faction presentation option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationFactionPresentation
	{
		get
		{
			return this.autoPopupNotificationFactionPresentation;
		}
		set
		{
			this.autoPopupNotificationFactionPresentation = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationFactionPresentation, this.autoPopupNotificationFactionPresentation.ToString());
		}
	}

	/// <summary>
	/// First colossus created option, default true; its Check method tests DownloadableContent9.
	/// </summary>
	public bool AutoPopupNotificationFirstColossusCreated
	{
		get
		{
			return this.autoPopupNotificationFirstColossusCreated;
		}
		set
		{
			this.autoPopupNotificationFirstColossusCreated = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationFirstColossusCreated, this.autoPopupNotificationFirstColossusCreated.ToString());
		}
	}

	/// <summary>
	/// First oceanic region controlled option, default true; its Check method tests
	/// DownloadableContent16.
	/// </summary>
	public bool AutoPopupNotificationFirstOceanicRegionControlled
	{
		get
		{
			return this.autoPopupNotificationFirstOceanicRegionControlled;
		}
		set
		{
			this.autoPopupNotificationFirstOceanicRegionControlled = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationFirstOceanicRegionControlled, this.autoPopupNotificationFirstOceanicRegionControlled.ToString());
		}
	}

	/// <summary>
	/// Fomorians encountered option, default true; its Check method tests DownloadableContent16.
	/// </summary>
	public bool AutoPopupNotificationFomoriansEncountered
	{
		get
		{
			return this.autoPopupNotificationFomoriansEncountered;
		}
		set
		{
			this.autoPopupNotificationFomoriansEncountered = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationFomoriansEncountered, this.autoPopupNotificationFomoriansEncountered.ToString());
		}
	}

	/// <summary>
	/// Hero available option, first of the hero options that load with a default of false.
	/// </summary>
	public bool AutoPopupNotificationHeroAvailable
	{
		get
		{
			return this.autoPopupNotificationHeroAvailable;
		}
		set
		{
			this.autoPopupNotificationHeroAvailable = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationHeroAvailable, this.autoPopupNotificationHeroAvailable.ToString());
		}
	}

	/// <summary>
	/// Hero exfiltrated option, default false; its Check method tests DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationHeroExfiltrated
	{
		get
		{
			return this.autoPopupNotificationHeroExfiltrated;
		}
		set
		{
			this.autoPopupNotificationHeroExfiltrated = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationHeroExfiltrated, this.autoPopupNotificationHeroExfiltrated.ToString());
		}
	}

	/// <summary>
	/// Hero infiltrated option, default false; its Check method tests DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationHeroInfiltrated
	{
		get
		{
			return this.autoPopupNotificationHeroInfiltrated;
		}
		set
		{
			this.autoPopupNotificationHeroInfiltrated = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationHeroInfiltrated, this.autoPopupNotificationHeroInfiltrated.ToString());
		}
	}

	/// <summary>
	/// Hero injured option, default false at load.
	/// </summary>
	public bool AutoPopupNotificationHeroInjured
	{
		get
		{
			return this.autoPopupNotificationHeroInjured;
		}
		set
		{
			this.autoPopupNotificationHeroInjured = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationHeroInjured, this.autoPopupNotificationHeroInjured.ToString());
		}
	}

	/// <summary>
	/// Hero level-up option, default false at load.
	/// </summary>
	public bool AutoPopupNotificationHeroLevelUp
	{
		get
		{
			return this.autoPopupNotificationHeroLevelUp;
		}
		set
		{
			this.autoPopupNotificationHeroLevelUp = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationHeroLevelUp, this.autoPopupNotificationHeroLevelUp.ToString());
		}
	}

	/// <summary>
	/// Hero recovered option, default false at load.
	/// </summary>
	public bool AutoPopupNotificationHeroRecovered
	{
		get
		{
			return this.autoPopupNotificationHeroRecovered;
		}
		set
		{
			this.autoPopupNotificationHeroRecovered = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationHeroRecovered, this.autoPopupNotificationHeroRecovered.ToString());
		}
	}

	/// <summary>
	/// Hero unassigned option, default false at load, the last hero option loaded as off.
	/// </summary>
	public bool AutoPopupNotificationHeroUnassigned
	{
		get
		{
			return this.autoPopupNotificationHeroUnassigned;
		}
		set
		{
			this.autoPopupNotificationHeroUnassigned = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationHeroUnassigned, this.autoPopupNotificationHeroUnassigned.ToString());
		}
	}

	/// <summary>
	/// Infiltrated heroes revealed option, default true; its Check method tests
	/// DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationInfiltratedHeroesRevealed
	{
		get
		{
			return this.autoPopupNotificationInfiltratedHeroesRevealed;
		}
		set
		{
			this.autoPopupNotificationInfiltratedHeroesRevealed = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationInfiltratedHeroesRevealed, this.autoPopupNotificationInfiltratedHeroesRevealed.ToString());
		}
	}

	/// <summary>
	/// Infiltration action result option, default true; its Check method tests
	/// DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationInfiltrationActionResult
	{
		get
		{
			return this.autoPopupNotificationInfiltrationActionResult;
		}
		set
		{
			this.autoPopupNotificationInfiltrationActionResult = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationInfiltrationActionResult, this.autoPopupNotificationInfiltrationActionResult.ToString());
		}
	}

	/// <summary>
	/// Infiltration level progress option, default false, unlike the two infiltration options
	/// above; its Check method also tests DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationInfiltrationLevelProgress
	{
		get
		{
			return this.autoPopupNotificationInfiltrationLevelProgress;
		}
		set
		{
			this.autoPopupNotificationInfiltrationLevelProgress = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationInfiltrationLevelProgress, this.autoPopupNotificationInfiltrationLevelProgress.ToString());
		}
	}

	/// <summary>
	/// Interaction complete option, default true; four map entries in BindServices build the
	/// matching GuiNotificationInteractionComplete type.
	/// </summary>
	public bool AutoPopupNotificationInteractionComplete
	{
		get
		{
			return this.autoPopupNotificationInteractionComplete;
		}
		set
		{
			this.autoPopupNotificationInteractionComplete = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationInteractionComplete, this.autoPopupNotificationInteractionComplete.ToString());
		}
	}

	/// <summary>
	/// Major faction discovery option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationMajorFactionDiscovery
	{
		get
		{
			return this.autoPopupNotificationMajorFactionDiscovery;
		}
		set
		{
			this.autoPopupNotificationMajorFactionDiscovery = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationMajorFactionDiscovery, this.autoPopupNotificationMajorFactionDiscovery.ToString());
		}
	}

	/// <summary>
	/// Medal completed option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationMedalCompleted
	{
		get
		{
			return this.autoPopupNotificationMedalCompleted;
		}
		set
		{
			this.autoPopupNotificationMedalCompleted = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationMedalCompleted, this.autoPopupNotificationMedalCompleted.ToString());
		}
	}

	/// <summary>
	/// Medal failed option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationMedalFailed
	{
		get
		{
			return this.autoPopupNotificationMedalFailed;
		}
		set
		{
			this.autoPopupNotificationMedalFailed = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationMedalFailed, this.autoPopupNotificationMedalFailed.ToString());
		}
	}

	/// <summary>
	/// Minor faction discovery option, default true; the assimilable minor faction notification has
	/// no option of its own.
	/// </summary>
	public bool AutoPopupNotificationMinorFactionDiscovery
	{
		get
		{
			return this.autoPopupNotificationMinorFactionDiscovery;
		}
		set
		{
			this.autoPopupNotificationMinorFactionDiscovery = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationMinorFactionDiscovery, this.autoPopupNotificationMinorFactionDiscovery.ToString());
		}
	}

	/// <summary>
	/// New era option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationNewEra
	{
		get
		{
			return this.autoPopupNotificationNewEra;
		}
		set
		{
			this.autoPopupNotificationNewEra = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationNewEra, this.autoPopupNotificationNewEra.ToString());
		}
	}

	/// <summary>
	/// Global new era option, default true, stored under its own key apart from the plain new era
	/// option.
	/// </summary>
	public bool AutoPopupNotificationNewEraGlobal
	{
		get
		{
			return this.autoPopupNotificationNewEraGlobal;
		}
		set
		{
			this.autoPopupNotificationNewEraGlobal = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationNewEraGlobal, this.autoPopupNotificationNewEraGlobal.ToString());
		}
	}

	/// <summary>
	/// Pillage started option, default true; its Check method tests DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationPillageStarted
	{
		get
		{
			return this.autoPopupNotificationPillageStarted;
		}
		set
		{
			this.autoPopupNotificationPillageStarted = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationPillageStarted, this.autoPopupNotificationPillageStarted.ToString());
		}
	}

	/// <summary>
	/// Pillage succeed option, default true; its Check method tests DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationPillageSucceed
	{
		get
		{
			return this.autoPopupNotificationPillageSucceed;
		}
		set
		{
			this.autoPopupNotificationPillageSucceed = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationPillageSucceed, this.autoPopupNotificationPillageSucceed.ToString());
		}
	}

	/// <summary>
	/// Pillage suffered option, default true; its Check method tests DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationPillageSuffered
	{
		get
		{
			return this.autoPopupNotificationPillageSuffered;
		}
		set
		{
			this.autoPopupNotificationPillageSuffered = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationPillageSuffered, this.autoPopupNotificationPillageSuffered.ToString());
		}
	}

	/// <summary>
	/// Pillar ended option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationPillarEnded
	{
		get
		{
			return this.autoPopupNotificationPillarEnded;
		}
		set
		{
			this.autoPopupNotificationPillarEnded = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationPillarEnded, this.autoPopupNotificationPillarEnded.ToString());
		}
	}

	/// <summary>
	/// Pillar unused option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationPillarUnused
	{
		get
		{
			return this.autoPopupNotificationPillarUnused;
		}
		set
		{
			this.autoPopupNotificationPillarUnused = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationPillarUnused, this.autoPopupNotificationPillarUnused.ToString());
		}
	}

	/// <summary>
	/// Population modified option, loaded with a default of false.
	/// </summary>
	public bool AutoPopupNotificationPopulationModified
	{
		get
		{
			return this.autoPopupNotificationPopulationModified;
		}
		set
		{
			this.autoPopupNotificationPopulationModified = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationPopulationModified, this.autoPopupNotificationPopulationModified.ToString());
		}
	}

	/// <summary>
	/// Prisoner captured option, loaded with a default of false.
	/// </summary>
	public bool AutoPopupNotificationPrisonerCaptured
	{
		get
		{
			return this.autoPopupNotificationPrisonerCaptured;
		}
		set
		{
			this.autoPopupNotificationPrisonerCaptured = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationPrisonerCaptured, this.autoPopupNotificationPrisonerCaptured.ToString());
		}
	}

	/// <summary>
	/// Prisoner released option, loaded with a default of false.
	/// </summary>
	public bool AutoPopupNotificationPrisonerReleased
	{
		get
		{
			return this.autoPopupNotificationPrisonerReleased;
		}
		set
		{
			this.autoPopupNotificationPrisonerReleased = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationPrisonerReleased, this.autoPopupNotificationPrisonerReleased.ToString());
		}
	}

	/// <summary>
	/// Quest option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationQuest
	{
		get
		{
			return this.autoPopupNotificationQuest;
		}
		set
		{
			this.autoPopupNotificationQuest = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationQuest, this.autoPopupNotificationQuest.ToString());
		}
	}

	/// <summary>
	/// Quest world event option, default true; its Check method tests DownloadableContent9.
	/// </summary>
	public bool AutoPopupNotificationQuestWorldEvent
	{
		get
		{
			return this.autoPopupNotificationQuestWorldEvent;
		}
		set
		{
			this.autoPopupNotificationQuestWorldEvent = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationQuestWorldEvent, this.autoPopupNotificationQuestWorldEvent.ToString());
		}
	}

	/// <summary>
	/// Regional building destroyed option, default true; its Check method tests
	/// DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationRegionalBuildingDestroyed
	{
		get
		{
			return this.autoPopupNotificationRegionalBuildingDestroyed;
		}
		set
		{
			this.autoPopupNotificationRegionalBuildingDestroyed = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationRegionalBuildingDestroyed, this.autoPopupNotificationRegionalBuildingDestroyed.ToString());
		}
	}

	/// <summary>
	/// Luxury resource discovered option, loaded with a default of false.
	/// </summary>
	public bool AutoPopupNotificationResourceTypeLuxuryDiscovered
	{
		get
		{
			return this.autoPopupNotificationResourceTypeLuxuryDiscovered;
		}
		set
		{
			this.autoPopupNotificationResourceTypeLuxuryDiscovered = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationResourceTypeLuxuryDiscovered, this.autoPopupNotificationResourceTypeLuxuryDiscovered.ToString());
		}
	}

	/// <summary>
	/// Strategic resource discovered option, loaded with a default of false.
	/// </summary>
	public bool AutoPopupNotificationResourceTypeStrategicDiscovered
	{
		get
		{
			return this.autoPopupNotificationResourceTypeStrategicDiscovered;
		}
		set
		{
			this.autoPopupNotificationResourceTypeStrategicDiscovered = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationResourceTypeStrategicDiscovered, this.autoPopupNotificationResourceTypeStrategicDiscovered.ToString());
		}
	}

	/// <summary>
	/// Round-up end option for the initiating side, default false; its Check method tests
	/// DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationRoundUpEndInitiator
	{
		get
		{
			return this.autoPopupNotificationRoundUpEndInitiator;
		}
		set
		{
			this.autoPopupNotificationRoundUpEndInitiator = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationRoundUpEndInitiator, this.autoPopupNotificationRoundUpEndInitiator.ToString());
		}
	}

	/// <summary>
	/// Round-up end option for the target side, default false; its Check method tests
	/// DownloadableContent11.
	/// </summary>
	public bool AutoPopupNotificationRoundUpEndTarget
	{
		get
		{
			return this.autoPopupNotificationRoundUpEndTarget;
		}
		set
		{
			this.autoPopupNotificationRoundUpEndTarget = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationRoundUpEndTarget, this.autoPopupNotificationRoundUpEndTarget.ToString());
		}
	}

	/// <summary>
	/// Season change option, default true at load.
	/// </summary>
	public bool AutoPopupNotificationSeasonChange
	{
		get
		{
			return this.autoPopupNotificationSeasonChange;
		}
		set
		{
			this.autoPopupNotificationSeasonChange = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationSeasonChange, this.autoPopupNotificationSeasonChange.ToString());
		}
	}

	/// <summary>
	/// Technology ended option, default true; the technology needed notification has no option of
	/// its own.
	/// </summary>
	public bool AutoPopupNotificationTechnologyEnded
	{
		get
		{
			return this.autoPopupNotificationTechnologyEnded;
		}
		set
		{
			this.autoPopupNotificationTechnologyEnded = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationTechnologyEnded, this.autoPopupNotificationTechnologyEnded.ToString());
		}
	}

	/// <summary>
	/// Unit level-up option, the last one loaded with a default of false.
	/// </summary>
	public bool AutoPopupNotificationUnitLevelUp
	{
		get
		{
			return this.autoPopupNotificationUnitLevelUp;
		}
		set
		{
			this.autoPopupNotificationUnitLevelUp = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationUnitLevelUp, this.autoPopupNotificationUnitLevelUp.ToString());
		}
	}

	/// <summary>
	/// Victory condition alert option, default true; BindServices loads it into the field directly,
	/// so only sets through this property write its key.
	/// </summary>
	public bool AutoPopupNotificationVictoryConditionAlert
	{
		get
		{
			return this.autoPopupNotificationVictoryConditionAlert;
		}
		set
		{
			this.autoPopupNotificationVictoryConditionAlert = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationVictoryConditionAlert, this.autoPopupNotificationVictoryConditionAlert.ToString());
		}
	}

	/// <summary>
	/// Village converted option, default true; also loaded into the field directly, bypassing the
	/// registry write at start-up.
	/// </summary>
	public bool AutoPopupNotificationVillageConverted
	{
		get
		{
			return this.autoPopupNotificationVillageConverted;
		}
		set
		{
			this.autoPopupNotificationVillageConverted = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationVillageConverted, this.autoPopupNotificationVillageConverted.ToString());
		}
	}

	/// <summary>
	/// Village dissent option, default true, loaded into the field directly; its Check method tests
	/// DownloadableContent16.
	/// </summary>
	public bool AutoPopupNotificationVillageDissent
	{
		get
		{
			return this.autoPopupNotificationVillageDissent;
		}
		set
		{
			this.autoPopupNotificationVillageDissent = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationVillageDissent, this.autoPopupNotificationVillageDissent.ToString());
		}
	}

	/// <summary>
	/// Village unit spawned option, default true, loaded into the field directly without a
	/// write-back.
	/// </summary>
	public bool AutoPopupNotificationVillageUnitSpawned
	{
		get
		{
			return this.autoPopupNotificationVillageUnitSpawned;
		}
		set
		{
			this.autoPopupNotificationVillageUnitSpawned = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationVillageUnitSpawned, this.autoPopupNotificationVillageUnitSpawned.ToString());
		}
	}

	/// <summary>
	/// Weather control started option, default true and loaded through this property; its Check
	/// method tests DownloadableContent16.
	/// </summary>
	public bool AutoPopupNotificationWeatherControlStarted
	{
		get
		{
			return this.autoPopupNotificationWeatherControlStarted;
		}
		set
		{
			this.autoPopupNotificationWeatherControlStarted = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationWeatherControlStarted, this.autoPopupNotificationWeatherControlStarted.ToString());
		}
	}

	/// <summary>
	/// Weather control ended option, default true and loaded through this property; its Check
	/// method tests DownloadableContent16.
	/// </summary>
	public bool AutoPopupNotificationWeatherControlEnded
	{
		get
		{
			return this.autoPopupNotificationWeatherControlEnded;
		}
		set
		{
			this.autoPopupNotificationWeatherControlEnded = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationWeatherControlEnded, this.autoPopupNotificationWeatherControlEnded.ToString());
		}
	}

	/// <summary>
	/// Winter immunity bid refund option, default true, loaded into the field directly; its Check
	/// method tests DownloadableContent13.
	/// </summary>
	public bool AutoPopupNotificationWinterImmunityBidRefund
	{
		get
		{
			return this.autoPopupNotificationWinterImmunityBidRefund;
		}
		set
		{
			this.autoPopupNotificationWinterImmunityBidRefund = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationWinterImmunityBidRefund, this.autoPopupNotificationWinterImmunityBidRefund.ToString());
		}
	}

	/// <summary>
	/// Wonder option, default true, loaded into the field directly; its Check method tests
	/// DownloadableContent9.
	/// </summary>
	public bool AutoPopupNotificationWonder
	{
		get
		{
			return this.autoPopupNotificationWonder;
		}
		set
		{
			this.autoPopupNotificationWonder = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiNotificationManager.Registers.AutoPopupNotificationWonder, this.autoPopupNotificationWonder.ToString());
		}
	}

	/// <summary>
	/// Coroutine that sets this manager up in order. The map, the flags, the service registration
	/// and the end-turn hookup are only complete once the whole enumerator has been run to the end,
	/// so code that reads them before that sees an empty map, all-false flags or no subscriptions.
	/// </summary>
	public override IEnumerator BindServices()
	{
		// The base binding is yielded before anything else. The map additions that follow act on
		// whatever the base binding left in GuiNotificationByEvent.
		yield return base.BindServices();
		// Maps each event name to the notification type built for it. Each line uses a different
		// event member as its key, and Alert has no auto-popup option in this class.
		base.GuiNotificationByEvent.Add(EventAlert.Name, typeof(GuiNotificationAlert));
		base.GuiNotificationByEvent.Add(EventAIAttitudeFeedbackReceived.Name, typeof(GuiNotificationAIAttitudeFeedbackReceived));
		base.GuiNotificationByEvent.Add(EventAltarOfAuriga.Name, typeof(GuiNotificationAltarOfAuriga));
		base.GuiNotificationByEvent.Add(EventArmyDrowned.Name, typeof(GuiNotificationArmyDrowned));
		base.GuiNotificationByEvent.Add(EventArmyHit.Name, typeof(GuiNotificationArmyHit));
		base.GuiNotificationByEvent.Add(EventAssimilationLost.Name, typeof(GuiNotificationAssimilationLost));
		base.GuiNotificationByEvent.Add(EventBailiffReport.Name, typeof(GuiNotificationBailiffReport));
		base.GuiNotificationByEvent.Add(EventBailiffWarning.Name, typeof(GuiNotificationBailiffWarning));
		base.GuiNotificationByEvent.Add(EventBlackSpotRemoved.Name, typeof(GuiNotificationBlackSpotRemoved));
		base.GuiNotificationByEvent.Add(EventBlackSpotUsed.Name, typeof(GuiNotificationBlackSpotUsed));
		base.GuiNotificationByEvent.Add(EventBoosterEnded.Name, typeof(GuiNotificationBoosterEnded));
		base.GuiNotificationByEvent.Add(EventBoosterUnused.Name, typeof(GuiNotificationBoosterUnused));
		base.GuiNotificationByEvent.Add(EventCamouflagedArmyDetected.Name, typeof(GuiNotificationCamouflagedArmyDetected));
		base.GuiNotificationByEvent.Add(EventConstructionEnded.Name, typeof(GuiNotificationConstructionEnded));
		base.GuiNotificationByEvent.Add(EventConstructionStopped.Name, typeof(GuiNotificationConstructionStopped));
		base.GuiNotificationByEvent.Add(EventCityCaptured.Name, typeof(GuiNotificationCityCaptured));
		base.GuiNotificationByEvent.Add(EventCityIdle.Name, typeof(GuiNotificationCityIdle));
		base.GuiNotificationByEvent.Add(EventCityRazed.Name, typeof(GuiNotificationCityRazed));
		// Siege updates, like alerts, signed proposals, empire plan requests, game end,
		// assimilable minor factions and technology requests, map to a type that no
		// AutoPopupNotification property shares a suffix with.
		base.GuiNotificationByEvent.Add(EventCitySiegeUpdate.Name, typeof(GuiNotificationCitySiegeUpdate));
		base.GuiNotificationByEvent.Add(EventCityStarvation.Name, typeof(GuiNotificationCityStarvation));
		// The event and type names differ here: a signed term proposal is shown with the
		// diplomatic interaction proposal type.
		base.GuiNotificationByEvent.Add(EventDiplomaticTermProposalSigned.Name, typeof(GuiNotificationDiplomaticInteraction_Proposal));
		base.GuiNotificationByEvent.Add(EventDiplomaticContractStateChange.Name, typeof(GuiNotificationDiplomaticContractStateChange));
		base.GuiNotificationByEvent.Add(EventDiplomaticRelationStateChange.Name, typeof(GuiNotificationDiplomaticRelationStateChange));
		base.GuiNotificationByEvent.Add(EventDismantleDeviceStarted.Name, typeof(GuiNotificationDismantleDeviceStarted));
		base.GuiNotificationByEvent.Add(EventDismantleDeviceSucceed.Name, typeof(GuiNotificationDismantleDeviceSucceed));
		base.GuiNotificationByEvent.Add(EventDismantleDeviceSuffered.Name, typeof(GuiNotificationDismantleDeviceSuffered));
		base.GuiNotificationByEvent.Add(EventDownloadableContentPresentation.Name, typeof(GuiNotificationDownloadableContentPresentation));
		// Empire elimination is shown with the EmpireDefeat type, which shares its suffix with the
		// AutoPopupNotificationEmpireDefeat option rather than with the event name.
		base.GuiNotificationByEvent.Add(EventEmpireEliminated.Name, typeof(GuiNotificationEmpireDefeat));
		base.GuiNotificationByEvent.Add(EventEmpirePlanNeeded.Name, typeof(GuiNotificationEmpirePlanNeeded));
		base.GuiNotificationByEvent.Add(EventEmpirePlanImminent.Name, typeof(GuiNotificationEmpirePlanImminent));
		// The encounter state change event builds GuiNotificationEncounter, matching the Encounter
		// option.
		base.GuiNotificationByEvent.Add(EventEncounterStateChange.Name, typeof(GuiNotificationEncounter));
		base.GuiNotificationByEvent.Add(EventFacilityRevealed.Name, typeof(GuiNotificationFacilityRevealed));
		base.GuiNotificationByEvent.Add(EventFactionPresentation.Name, typeof(GuiNotificationFactionPresentation));
		base.GuiNotificationByEvent.Add(EventFirstColossusCreated.Name, typeof(GuiNotificationFirstColossusCreated));
		base.GuiNotificationByEvent.Add(EventFirstOceanicRegionControlled.Name, typeof(GuiNotificationFirstOceanicRegionControlled));
		base.GuiNotificationByEvent.Add(EventFomoriansEncountered.Name, typeof(GuiNotificationFomoriansEncountered));
		base.GuiNotificationByEvent.Add(EventGameEnded.Name, typeof(GuiNotificationGameEnded));
		base.GuiNotificationByEvent.Add(EventHeroAvailable.Name, typeof(GuiNotificationHeroAvailable));
		base.GuiNotificationByEvent.Add(EventHeroExfiltrated.Name, typeof(GuiNotificationHeroExfiltrated));
		base.GuiNotificationByEvent.Add(EventHeroInfiltrated.Name, typeof(GuiNotificationHeroInfiltrated));
		base.GuiNotificationByEvent.Add(EventHeroInjured.Name, typeof(GuiNotificationHeroInjured));
		base.GuiNotificationByEvent.Add(EventHeroLevelUp.Name, typeof(GuiNotificationHeroLevelUp));
		base.GuiNotificationByEvent.Add(EventHeroRecovered.Name, typeof(GuiNotificationHeroRecovered));
		base.GuiNotificationByEvent.Add(EventHeroUnassigned.Name, typeof(GuiNotificationHeroUnassigned));
		base.GuiNotificationByEvent.Add(EventInfiltratedHeroesRevealed.Name, typeof(GuiNotificationInfiltratedHeroesRevealed));
		base.GuiNotificationByEvent.Add(EventInfiltrationActionResult.Name, typeof(GuiNotificationInfiltrationActionResult));
		base.GuiNotificationByEvent.Add(EventInfiltrationLevelProgress.Name, typeof(GuiNotificationInfiltrationLevelProgress));
		// Failed and succeeded interactions, the DustEclipseOverride key of the succeeded event
		// and a successful diplomacy claim all build the same GuiNotificationInteractionComplete
		// type, matching the single InteractionComplete option.
		base.GuiNotificationByEvent.Add(EventInteractionFailed.Name, typeof(GuiNotificationInteractionComplete));
		base.GuiNotificationByEvent.Add(EventInteractionSucceeded.Name, typeof(GuiNotificationInteractionComplete));
		// This key comes from the DustEclipseOverride member rather than Name, giving
		// EventInteractionSucceeded a second entry in the map.
		base.GuiNotificationByEvent.Add(EventInteractionSucceeded.DustEclipseOverride, typeof(GuiNotificationInteractionComplete));
		base.GuiNotificationByEvent.Add(EventDiplomacyClaimSucceeded.Name, typeof(GuiNotificationInteractionComplete));
		base.GuiNotificationByEvent.Add(EventMajorFactionDiscovery.Name, typeof(GuiNotificationMajorFactionDiscovery));
		base.GuiNotificationByEvent.Add(EventMedalCompleted.Name, typeof(GuiNotificationMedalCompleted));
		base.GuiNotificationByEvent.Add(EventMedalFailed.Name, typeof(GuiNotificationMedalFailed));
		base.GuiNotificationByEvent.Add(EventMinorFactionAssimilable.Name, typeof(GuiNotificationMinorFactionAssimilable));
		base.GuiNotificationByEvent.Add(EventMinorFactionDiscovery.Name, typeof(GuiNotificationMinorFactionDiscovery));
		base.GuiNotificationByEvent.Add(EventNewEra.Name, typeof(GuiNotificationNewEra));
		base.GuiNotificationByEvent.Add(EventNewEraGlobal.Name, typeof(GuiNotificationNewEraGlobal));
		base.GuiNotificationByEvent.Add(EventPillageStarted.Name, typeof(GuiNotificationPillageStarted));
		base.GuiNotificationByEvent.Add(EventPillageSucceed.Name, typeof(GuiNotificationPillageSucceed));
		base.GuiNotificationByEvent.Add(EventPillageSuffered.Name, typeof(GuiNotificationPillageSuffered));
		base.GuiNotificationByEvent.Add(EventPillarEnded.Name, typeof(GuiNotificationPillarEnded));
		base.GuiNotificationByEvent.Add(EventPillarUnused.Name, typeof(GuiNotificationPillarUnused));
		base.GuiNotificationByEvent.Add(EventPopulationModified.Name, typeof(GuiNotificationPopulationModified));
		base.GuiNotificationByEvent.Add(EventPrisonerCaptured.Name, typeof(GuiNotificationPrisonerCaptured));
		base.GuiNotificationByEvent.Add(EventPrisonerReleased.Name, typeof(GuiNotificationPrisonerReleased));
		// Quest begin, completion, failure and step change each get their own type, while the
		// world-wide quest event uses GuiNotificationQuestWorldEvent.
		base.GuiNotificationByEvent.Add(EventQuestBegun.Name, typeof(GuiNotificationQuestBegun));
		base.GuiNotificationByEvent.Add(EventQuestComplete.Name, typeof(GuiNotificationQuestComplete));
		base.GuiNotificationByEvent.Add(EventQuestFailed.Name, typeof(GuiNotificationQuestFailed));
		base.GuiNotificationByEvent.Add(EventQuestStepChanged.Name, typeof(GuiNotificationQuestStepChanged));
		// EventQuestGlobalEvent is shown with the QuestWorldEvent type.
		base.GuiNotificationByEvent.Add(EventQuestGlobalEvent.Name, typeof(GuiNotificationQuestWorldEvent));
		base.GuiNotificationByEvent.Add(EventRegionalBuildingDestroyed.Name, typeof(GuiNotificationRegionalBuildingDestroyed));
		base.GuiNotificationByEvent.Add(EventResourceTypeLuxuryDiscovered.Name, typeof(GuiNotificationResourceTypeLuxuryDiscovered));
		base.GuiNotificationByEvent.Add(EventResourceTypeStrategicDiscovered.Name, typeof(GuiNotificationResourceTypeStrategicDiscovered));
		base.GuiNotificationByEvent.Add(EventRoundUpEndInitiator.Name, typeof(GuiNotificationRoundUpEndInitiator));
		base.GuiNotificationByEvent.Add(EventRoundUpEndTarget.Name, typeof(GuiNotificationRoundUpEndTarget));
		base.GuiNotificationByEvent.Add(EventSeasonChange.Name, typeof(GuiNotificationSeasonChange));
		base.GuiNotificationByEvent.Add(EventTechnologyEnded.Name, typeof(GuiNotificationTechnologyEnded));
		base.GuiNotificationByEvent.Add(EventTechnologyNeeded.Name, typeof(GuiNotificationTechnologyNeeded));
		base.GuiNotificationByEvent.Add(EventUnitLevelUp.Name, typeof(GuiNotificationUnitLevelUp));
		base.GuiNotificationByEvent.Add(EventVictoryConditionAlert.Name, typeof(GuiNotificationVictoryConditionAlert));
		base.GuiNotificationByEvent.Add(EventVillageConverted.Name, typeof(GuiNotificationVillageConverted));
		base.GuiNotificationByEvent.Add(EventVillageDissent.Name, typeof(GuiNotificationVillageDissent));
		base.GuiNotificationByEvent.Add(EventVillageUnitSpawned.Name, typeof(GuiNotificationVillageUnitSpawned));
		base.GuiNotificationByEvent.Add(EventWinterImmunityBidRefund.Name, typeof(GuiNotificationWinterImmunityBidRefund));
		base.GuiNotificationByEvent.Add(EventWonder.Name, typeof(GuiNotificationWonder));
		base.GuiNotificationByEvent.Add(EventWeatherControlStarted.Name, typeof(GuiNotificationWeatherControlStarted));
		base.GuiNotificationByEvent.Add(EventWeatherControlEnded.Name, typeof(GuiNotificationWeatherControlEnded));
		// From here each option is loaded with GetValue<bool>, the second argument being the
		// default passed to the registry. Lines that assign through the property also run its
		// setter, so the loaded value is written straight back as text; for example, if GetValue
		// falls back to the default true, the setter then stores "True" under the key.
		this.AutoPopupNotificationAIAttitudeFeedbackReceived = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationAIAttitudeFeedbackReceived, true);
		this.AutoPopupNotificationAltarOfAuriga = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationAltarOfAuriga, true);
		this.AutoPopupNotificationArmyDrowned = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationArmyDrowned, true);
		this.AutoPopupNotificationArmyHit = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationArmyHit, true);
		this.AutoPopupNotificationAssimilationLost = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationAssimilationLost, true);
		this.AutoPopupNotificationBailiffReport = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationBailiffReport, true);
		this.AutoPopupNotificationBailiffWarning = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationBailiffWarning, true);
		this.AutoPopupNotificationBlackSpotRemoved = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationBlackSpotRemoved, true);
		this.AutoPopupNotificationBlackSpotUsed = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationBlackSpotUsed, true);
		// Booster-ended pop-ups default to off, unlike the booster-unused option on the next line.
		this.AutoPopupNotificationBoosterEnded = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationBoosterEnded, false);
		// Assigns the field, not the property, so no registry write happens for this option during
		// loading.
		this.autoPopupNotificationBoosterUnused = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationBoosterUnused, true);
		this.AutoPopupNotificationCamouflagedArmyDetected = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationCamouflagedArmyDetected, true);
		this.AutoPopupNotificationCityCaptured = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationCityCaptured, true);
		this.AutoPopupNotificationCityIdle = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationCityIdle, true);
		this.AutoPopupNotificationCityRazed = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationCityRazed, true);
		this.AutoPopupNotificationCityStarvation = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationCityStarvation, true);
		this.AutoPopupNotificationConstructionEnded = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationConstructionEnded, true);
		this.AutoPopupNotificationConstructionStopped = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationConstructionStopped, true);
		// Both diplomatic state-change options default to off.
		this.AutoPopupNotificationDiplomaticContractStateChange = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationDiplomaticContractStateChange, false);
		this.AutoPopupNotificationDiplomaticRelationStateChange = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationDiplomaticRelationStateChange, false);
		this.AutoPopupNotificationDismantleDeviceStarted = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationDismantleDeviceStarted, true);
		this.AutoPopupNotificationDismantleDeviceSucceed = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationDismantleDeviceSucceed, true);
		this.AutoPopupNotificationDismantleDeviceSuffered = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationDismantleDeviceSuffered, true);
		this.AutoPopupNotificationDownloadableContentPresentation = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationDownloadableContentPresentation, true);
		// Empire defeat and empire plan imminent both default to off.
		this.AutoPopupNotificationEmpireDefeat = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationEmpireDefeat, false);
		this.AutoPopupNotificationEmpirePlanImminent = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationEmpirePlanImminent, false);
		this.AutoPopupNotificationEncounter = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationEncounter, true);
		this.AutoPopupNotificationFacilityRevealed = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationFacilityRevealed, true);
		this.AutoPopupNotificationFactionPresentation = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationFactionPresentation, true);
		this.AutoPopupNotificationFirstColossusCreated = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationFirstColossusCreated, true);
		this.AutoPopupNotificationFirstOceanicRegionControlled = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationFirstOceanicRegionControlled, true);
		this.AutoPopupNotificationFomoriansEncountered = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationFomoriansEncountered, true);
		// The seven hero options from here to HeroUnassigned default to off, while
		// InfiltratedHeroesRevealed and InfiltrationActionResult after them default to on.
		this.AutoPopupNotificationHeroAvailable = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationHeroAvailable, false);
		this.AutoPopupNotificationHeroExfiltrated = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationHeroExfiltrated, false);
		this.AutoPopupNotificationHeroInfiltrated = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationHeroInfiltrated, false);
		this.AutoPopupNotificationHeroInjured = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationHeroInjured, false);
		this.AutoPopupNotificationHeroLevelUp = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationHeroLevelUp, false);
		this.AutoPopupNotificationHeroRecovered = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationHeroRecovered, false);
		this.AutoPopupNotificationHeroUnassigned = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationHeroUnassigned, false);
		this.AutoPopupNotificationInfiltratedHeroesRevealed = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationInfiltratedHeroesRevealed, true);
		this.AutoPopupNotificationInfiltrationActionResult = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationInfiltrationActionResult, true);
		// Infiltration level progress defaults to off, unlike the two infiltration options above
		// it.
		this.AutoPopupNotificationInfiltrationLevelProgress = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationInfiltrationLevelProgress, false);
		// Interaction complete and the discovery, medal, era, pillage and pillar options that
		// follow all default to on.
		this.AutoPopupNotificationInteractionComplete = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationInteractionComplete, true);
		this.AutoPopupNotificationMajorFactionDiscovery = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationMajorFactionDiscovery, true);
		this.AutoPopupNotificationMedalCompleted = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationMedalCompleted, true);
		this.AutoPopupNotificationMedalFailed = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationMedalFailed, true);
		this.AutoPopupNotificationMinorFactionDiscovery = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationMinorFactionDiscovery, true);
		this.AutoPopupNotificationNewEra = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationNewEra, true);
		this.AutoPopupNotificationNewEraGlobal = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationNewEraGlobal, true);
		this.AutoPopupNotificationPillageStarted = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationPillageStarted, true);
		this.AutoPopupNotificationPillageSucceed = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationPillageSucceed, true);
		this.AutoPopupNotificationPillageSuffered = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationPillageSuffered, true);
		this.AutoPopupNotificationPillarEnded = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationPillarEnded, true);
		this.AutoPopupNotificationPillarUnused = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationPillarUnused, true);
		// Population changes and both prisoner options default to off.
		this.AutoPopupNotificationPopulationModified = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationPopulationModified, false);
		this.AutoPopupNotificationPrisonerCaptured = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationPrisonerCaptured, false);
		this.AutoPopupNotificationPrisonerReleased = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationPrisonerReleased, false);
		this.AutoPopupNotificationQuest = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationQuest, true);
		this.AutoPopupNotificationQuestWorldEvent = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationQuestWorldEvent, true);
		this.AutoPopupNotificationRegionalBuildingDestroyed = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationRegionalBuildingDestroyed, true);
		// Both resource discovery options default to off, and so do both round-up options that
		// follow.
		this.AutoPopupNotificationResourceTypeLuxuryDiscovered = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationResourceTypeLuxuryDiscovered, false);
		this.AutoPopupNotificationResourceTypeStrategicDiscovered = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationResourceTypeStrategicDiscovered, false);
		this.AutoPopupNotificationRoundUpEndInitiator = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationRoundUpEndInitiator, false);
		this.AutoPopupNotificationRoundUpEndTarget = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationRoundUpEndTarget, false);
		// Season change and technology completion default to on.
		this.AutoPopupNotificationSeasonChange = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationSeasonChange, true);
		this.AutoPopupNotificationTechnologyEnded = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationTechnologyEnded, true);
		// Unit level-up defaults to off; every option loaded after it defaults to on.
		this.AutoPopupNotificationUnitLevelUp = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationUnitLevelUp, false);
		// The four lines from the victory condition alert to village units spawned assign fields
		// directly, so loading leaves their registry entries as they were.
		this.autoPopupNotificationVictoryConditionAlert = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationVictoryConditionAlert, true);
		this.autoPopupNotificationVillageConverted = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationVillageConverted, true);
		this.autoPopupNotificationVillageDissent = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationVillageDissent, true);
		this.autoPopupNotificationVillageUnitSpawned = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationVillageUnitSpawned, true);
		// The weather control options go through their properties and so are written back, while
		// the two options after them are assigned as fields.
		this.AutoPopupNotificationWeatherControlStarted = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationWeatherControlStarted, true);
		this.AutoPopupNotificationWeatherControlEnded = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationWeatherControlEnded, true);
		this.autoPopupNotificationWinterImmunityBidRefund = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationWinterImmunityBidRefund, true);
		this.autoPopupNotificationWonder = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiNotificationManager.Registers.AutoPopupNotificationWonder, true);
		// Binds the end-turn service and stores it through the delegate. The subscriptions below
		// read endTurnService, so they rely on this callback having run by the time the coroutine
		// resumes.
		yield return base.BindService<IEndTurnService>(delegate(IEndTurnService service)
		{
			this.endTurnService = service;
		});
		// Publishes this manager as the IGuiNotificationSettingsService, so settings code reaches
		// the options through that interface. It follows the flag loading, so the service is
		// published with stored or default values already in place.
		Cyrotor.Unity.Framework.Services.AddService<IGuiNotificationSettingsService>(this);
		// An end-turn request triggers EndTurnService_EndTurnRequested, which dismisses all
		// notifications.
		this.endTurnService.EndTurnRequested += new EventHandler(this.EndTurnService_EndTurnRequested);
		// Client state changes are routed to EndTurnService_GameClientStateChange, which clears or
		// re-sorts the list depending on the state name.
		this.endTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
	}

	/// <summary>
	/// Filter in front of the base parser: game events belonging to another empire are dropped,
	/// everything else goes on to base.ParseEvent. For example, with the active player on empire A,
	/// a GameEvent whose Empire is B returns early and produces no notification, while a
	/// notification that is not a GameEvent is passed on whatever the empire.
	/// </summary>
	protected override void ParseEvent(Cyrotor.Unity.Event.Event notification)
	{
		// The empire check only runs when all three hold: the event is a GameEvent, a game has
		// supplied the repository, and that repository has an active player controller; before a
		// game is set, every event reaches the base.
		if (notification is GameEvent && this.playerControllerRepositoryService != null && this.playerControllerRepositoryService.ActivePlayerController != null)
		{
			GameEvent gameEvent = notification as GameEvent;
			// Any event whose Empire is not the active controller's Empire is discarded here
			// without reaching the base.
			if (gameEvent.Empire != this.playerControllerRepositoryService.ActivePlayerController.Empire)
			{
				return;
			}
		}
		// Reached for non-game events, for game events of the active empire, and whenever the
		// filter could not run.
		base.ParseEvent(notification);
	}

	/// <summary>
	/// Keeps the player controller repository in step with the game reported by the game service.
	/// </summary>
	protected override void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		// The base handler runs first, so its own reaction to the change happens before the
		// repository field is updated.
		base.GameService_GameChange(sender, e);
		// Only Set and Releasing are acted on; any other action leaves the current repository
		// reference as it was.
		switch (e.Action)
		{
		case GameChangeAction.Set:
			// Taken from the new game's own service container, so each game that is set supplies
			// the repository used by ParseEvent.
			this.playerControllerRepositoryService = e.Game.Services.GetService<IPlayerControllerRepositoryService>();
			break;
		case GameChangeAction.Releasing:
			// Clearing the reference turns the empire filter in ParseEvent off once the game is
			// being released, so no controller of that game is compared against afterwards.
			this.playerControllerRepositoryService = null;
			break;
		}
	}

	/// <summary>
	/// Each Check method reports whether its option's downloadable content is subscribed by passing
	/// one content name to CheckDownloadableContentConstraint; this one names
	/// DownloadableContent13.
	/// </summary>
	private OptionTypeConstrainedResult CheckAutoPopupNotificationAltarOfAuriga()
	{
		return CheckDownloadableContentConstraint(DownloadableContent13.ReadOnlyName);
	}

	/// <summary>
	/// BlackSpotRemoved and BlackSpotUsed both depend on DownloadableContent16.
	/// </summary>
	private OptionTypeConstrainedResult CheckAutoPopupNotificationBlackSpotRemoved()
	{
		return CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationBlackSpotUsed()
	{
		return CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
	}

	/// <summary>
	/// Camouflaged army detection names DownloadableContent11, as do the infiltration, pillage,
	/// regional building and round-up checks further down.
	/// </summary>
	private OptionTypeConstrainedResult CheckAutoPopupNotificationCamouflagedArmyDetected()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	/// <summary>
	/// All three dismantle-device checks name DownloadableContent19.
	/// </summary>
	private OptionTypeConstrainedResult CheckAutoPopupNotificationDismantleDeviceStarted()
	{
		return CheckDownloadableContentConstraint(DownloadableContent19.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationDismantleDeviceSucceed()
	{
		return CheckDownloadableContentConstraint(DownloadableContent19.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationDismantleDeviceSuffered()
	{
		return CheckDownloadableContentConstraint(DownloadableContent19.ReadOnlyName);
	}

	/// <summary>
	/// Facility reveal, like the oceanic region, Fomorian, village dissent and weather control
	/// checks, names DownloadableContent16.
	/// </summary>
	private OptionTypeConstrainedResult CheckAutoPopupNotificationFacilityRevealed()
	{
		return CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
	}

	/// <summary>
	/// The first colossus, quest world event and wonder checks name DownloadableContent9.
	/// </summary>
	private OptionTypeConstrainedResult CheckAutoPopupNotificationFirstColossusCreated()
	{
		return CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationFirstOceanicRegionControlled()
	{
		return CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationFomoriansEncountered()
	{
		return CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationHeroInfiltrated()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationHeroExfiltrated()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationInfiltratedHeroesRevealed()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationInfiltrationActionResult()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationInfiltrationLevelProgress()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationPillageStarted()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationPillageSucceed()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationPillageSuffered()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationQuestWorldEvent()
	{
		return CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationRoundUpEndInitiator()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationRegionalBuildingDestroyed()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationRoundUpEndTarget()
	{
		return CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationVillageDissent()
	{
		return CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationWeatherControlStarted()
	{
		return CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationWeatherControlEnded()
	{
		return CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
	}

	/// <summary>
	/// Winter immunity bid refund shares DownloadableContent13 with the Altar of Auriga check.
	/// </summary>
	private OptionTypeConstrainedResult CheckAutoPopupNotificationWinterImmunityBidRefund()
	{
		return CheckDownloadableContentConstraint(DownloadableContent13.ReadOnlyName);
	}

	private OptionTypeConstrainedResult CheckAutoPopupNotificationWonder()
	{
		return CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
	}

	/// <summary>
	/// Turns a content subscription into a constraint result: Satisfied when subscribed,
	/// ConstraintUnsatisfied when the service exists but the content is not subscribed, and
	/// ConstraintNotFound when no IDownloadableContentService is registered.
	/// </summary>
	private OptionTypeConstrainedResult CheckDownloadableContentConstraint(StaticString name)
	{
		// Looked up from the global service registry on every call rather than cached, so the
		// result reflects whichever service is registered at the moment of the check.
		IDownloadableContentService service = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
		if (service != null)
		{
			if (service.IsSubscribed(name))
			{
				return OptionTypeConstrainedResult.Satisfied;
			}
			return OptionTypeConstrainedResult.ConstraintUnsatisfied;
		}
		// A missing service is reported as not found rather than unsatisfied, letting callers tell
		// the two cases apart.
		return OptionTypeConstrainedResult.ConstraintNotFound;
	}

	/// <summary>
	/// Runs on each end-turn request raised by the bound end-turn service.
	/// </summary>
	private void EndTurnService_EndTurnRequested(object sender, EventArgs e)
	{
		// Dismisses every notification through the base class as soon as the turn end is
		// requested.
		base.DismissAll();
	}

	/// <summary>
	/// Reacts to client state changes by name: in the finished-and-locked turn state the list is
	/// cleared, and in the main turn state the remaining notifications are reordered by priority;
	/// every other state leaves the list untouched.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// The match is on the plain name string, so a state whose name differs by any character
		// falls through every case.
		string stateName = e.GameClientStateType.Name;
		switch (stateName)
		{
		case "GameClientState_Turn_FinishedAndLocked":
			// Calls the base Clear once the turn is finished and locked.
			Clear();
			break;
		case "GameClientState_Turn_Main":
		{
			// Counter captured by the selector below; it starts at zero on each pass through this
			// case.
			int index = 0;
			// Records each notification's current position. ToDictionary walks the list in order
			// and the element selector increments index, so the first notification gets 0, the
			// second 1 and so on; each notification must be in the list only once, since
			// ToDictionary throws on a duplicate key.
			Dictionary<GuiNotification, int> indexedNotifications = GuiNotifications.ToDictionary((GuiNotification notif) => notif, (GuiNotification notif) => index++);
			// Sorts by priority, highest first, breaking ties by the recorded position, so the
			// result does not depend on how the sort itself treats equal elements. For example, A
			// with priority 1 at position 0, B with priority 2 at position 1 and C with priority 1
			// at position 2 come out as B, A, C.
			GuiNotifications.Sort((GuiNotification a, GuiNotification b) => {
				// Comparing b to a instead of a to b puts the higher priority first.
				int priorityComparison = b.Priority.CompareTo(a.Priority);
				if (priorityComparison != 0)
				{
					return priorityComparison;
				}
				// Equal priorities keep their earlier order; the lookups succeed because the
				// dictionary was built from this same list just before the sort.
				return indexedNotifications[a].CompareTo(indexedNotifications[b]);
			});
			break;
		}
		}
	}
}
