/*
 * Declares a framework service made of read-write boolean settings, one property for each
 * notification kind. Each property except one carries an OptionTypeToggle attribute whose key
 * string is spelled exactly like the property name, and some also carry OptionTypeConstrained.
 * These attributes are the only metadata declared here, so any code that finds or labels these
 * options has to work from them. A class that implements the interface must supply both a getter
 * and a setter for every property, so adding a member here forces each implementer to add it as
 * well.
 */
using Cyrotor.Unity.Options;

/// <summary>
/// Because this interface inherits IService, any implementation is also a framework service. The
/// interface adds no methods of its own, only the flag properties below.
/// </summary>
public interface IGuiNotificationSettingsService : Cyrotor.Unity.Framework.IService
{
	/// <summary>
	/// Each toggle key in this interface repeats its property name character for character.
	/// Renaming a property without changing its key, or changing the key without renaming the
	/// property, puts the two out of step.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationAIAttitudeFeedbackReceived")]
	bool AutoPopupNotificationAIAttitudeFeedbackReceived { get; set; }

	/// <summary>
	/// Across this file, OptionTypeConstrained sometimes sits above the toggle attribute and
	/// sometimes below it. C# attaches both attributes either way, so the order they are written in
	/// carries no meaning to the language.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationAltarOfAuriga")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationAltarOfAuriga { get; set; }

	[OptionTypeToggle("AutoPopupNotificationArmyDrowned")]
	bool AutoPopupNotificationArmyDrowned { get; set; }

	[OptionTypeToggle("AutoPopupNotificationArmyHit")]
	bool AutoPopupNotificationArmyHit { get; set; }

	[OptionTypeToggle("AutoPopupNotificationAssimilationLost")]
	bool AutoPopupNotificationAssimilationLost { get; set; }

	[OptionTypeToggle("AutoPopupNotificationBailiffWarning")]
	bool AutoPopupNotificationBailiffWarning { get; set; }

	[OptionTypeToggle("AutoPopupNotificationBailiffReport")]
	bool AutoPopupNotificationBailiffReport { get; set; }

	[OptionTypeToggle("AutoPopupNotificationBoosterEnded")]
	bool AutoPopupNotificationBoosterEnded { get; set; }

	[OptionTypeToggle("AutoPopupNotificationBoosterUnused")]
	bool AutoPopupNotificationBoosterUnused { get; set; }

	[OptionTypeToggle("AutoPopupNotificationCamouflagedArmyDetected")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationCamouflagedArmyDetected { get; set; }

	[OptionTypeToggle("AutoPopupNotificationCityCaptured")]
	bool AutoPopupNotificationCityCaptured { get; set; }

	[OptionTypeToggle("AutoPopupNotificationCityIdle")]
	bool AutoPopupNotificationCityIdle { get; set; }

	[OptionTypeToggle("AutoPopupNotificationCityRazed")]
	bool AutoPopupNotificationCityRazed { get; set; }

	[OptionTypeToggle("AutoPopupNotificationCityStarvation")]
	bool AutoPopupNotificationCityStarvation { get; set; }

	[OptionTypeToggle("AutoPopupNotificationConstructionEnded")]
	bool AutoPopupNotificationConstructionEnded { get; set; }

	[OptionTypeToggle("AutoPopupNotificationConstructionStopped")]
	bool AutoPopupNotificationConstructionStopped { get; set; }

	[OptionTypeToggle("AutoPopupNotificationDiplomaticContractStateChange")]
	bool AutoPopupNotificationDiplomaticContractStateChange { get; set; }

	[OptionTypeToggle("AutoPopupNotificationDiplomaticRelationStateChange")]
	bool AutoPopupNotificationDiplomaticRelationStateChange { get; set; }

	/// <summary>
	/// The Started, Succeed and Suffered dismantle flags are three separate properties, each with
	/// its own key and each constrained. Nothing in this interface ties their values together.
	/// </summary>
	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationDismantleDeviceStarted")]
	bool AutoPopupNotificationDismantleDeviceStarted { get; set; }
	
	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationDismantleDeviceSucceed")]
	bool AutoPopupNotificationDismantleDeviceSucceed { get; set; }

	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationDismantleDeviceSuffered")]
	bool AutoPopupNotificationDismantleDeviceSuffered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationDownloadableContentPresentation")]
	bool AutoPopupNotificationDownloadableContentPresentation { get; set; }

	[OptionTypeToggle("AutoPopupNotificationFactionPresentation")]
	bool AutoPopupNotificationFactionPresentation { get; set; }

	[OptionTypeToggle("AutoPopupNotificationEmpirePlanImminent")]
	bool AutoPopupNotificationEmpirePlanImminent { get; set; }

	[OptionTypeToggle("AutoPopupNotificationEmpireDefeat")]
	bool AutoPopupNotificationEmpireDefeat { get; set; }

	[OptionTypeToggle("AutoPopupNotificationEncounter")]
	bool AutoPopupNotificationEncounter { get; set; }

	/// <summary>
	/// FirstColossusCreated is constrained as well as toggled. Among the hero flags that follow,
	/// only HeroExfiltrated and HeroInfiltrated are also constrained; HeroAvailable, HeroInjured,
	/// HeroRecovered, HeroLevelUp and HeroUnassigned carry the toggle alone.
	/// </summary>
	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationFirstColossusCreated")]
	bool AutoPopupNotificationFirstColossusCreated { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroAvailable")]
	bool AutoPopupNotificationHeroAvailable { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroExfiltrated")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationHeroExfiltrated { get; set; }

	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationHeroInfiltrated")]
	bool AutoPopupNotificationHeroInfiltrated { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroInjured")]
	bool AutoPopupNotificationHeroInjured { get; set; }

	/// <summary>
	/// The two prisoner flags sit among the hero flags but are keyed separately. Captured and
	/// Released are distinct settings, not one shared switch.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationPrisonerCaptured")]
	bool AutoPopupNotificationPrisonerCaptured { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPrisonerReleased")]
	bool AutoPopupNotificationPrisonerReleased { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroRecovered")]
	bool AutoPopupNotificationHeroRecovered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroLevelUp")]
	bool AutoPopupNotificationHeroLevelUp { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroUnassigned")]
	bool AutoPopupNotificationHeroUnassigned { get; set; }

	[OptionTypeToggle("AutoPopupNotificationInteractionComplete")]
	bool AutoPopupNotificationInteractionComplete { get; set; }


	/// <summary>
	/// InfiltratedHeroesRevealed and the three infiltration flags below it are all constrained, in
	/// line with HeroExfiltrated and HeroInfiltrated above.
	/// </summary>
	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationInfiltratedHeroesRevealed")]
	bool AutoPopupNotificationInfiltratedHeroesRevealed { get; set; }

	[OptionTypeToggle("AutoPopupNotificationInfiltrationActionResult")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationInfiltrationActionResult { get; set; }

	[OptionTypeToggle("AutoPopupNotificationInfiltrationLevelProgress")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationInfiltrationLevelProgress { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMajorFactionDiscovery")]
	bool AutoPopupNotificationMajorFactionDiscovery { get; set; }

	[OptionTypeToggle("AutoPopupNotificationFomoriansEncountered")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationFomoriansEncountered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMedalCompleted")]
	bool AutoPopupNotificationMedalCompleted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMedalFailed")]
	bool AutoPopupNotificationMedalFailed { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMinorFactionDiscovery")]
	bool AutoPopupNotificationMinorFactionDiscovery { get; set; }

	/// <summary>
	/// NewEra and NewEraGlobal are separate properties with separate keys, and this interface does
	/// not derive either one from the other. A caller must read the one that matches the case it
	/// handles.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationNewEra")]
	bool AutoPopupNotificationNewEra { get; set; }

	[OptionTypeToggle("AutoPopupNotificationNewEraGlobal")]
	bool AutoPopupNotificationNewEraGlobal { get; set; }

	/// <summary>
	/// The pillage trio follows the same shape as the dismantle trio: Started, Succeed and Suffered
	/// are independent, and each is constrained.
	/// </summary>
	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationPillageStarted")]
	bool AutoPopupNotificationPillageStarted { get; set; }
	
	[OptionTypeToggle("AutoPopupNotificationPillageSucceed")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationPillageSucceed { get; set; }
	
	[OptionTypeToggle("AutoPopupNotificationPillageSuffered")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationPillageSuffered { get; set; }

	/// <summary>
	/// PillarEnded and PillarUnused mirror the BoosterEnded and BoosterUnused pair above: two
	/// unconstrained settings, each with its own key.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationPillarEnded")]
	bool AutoPopupNotificationPillarEnded { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPillarUnused")]
	bool AutoPopupNotificationPillarUnused { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPopulationModified")]
	bool AutoPopupNotificationPopulationModified { get; set; }

	[OptionTypeToggle("AutoPopupNotificationQuest")]
	bool AutoPopupNotificationQuest { get; set; }

	[OptionTypeToggle("AutoPopupNotificationQuestWorldEvent")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationQuestWorldEvent { get; set; }

	[OptionTypeToggle("AutoPopupNotificationRegionalBuildingDestroyed")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationRegionalBuildingDestroyed { get; set; }

	[OptionTypeToggle("AutoPopupNotificationResourceTypeLuxuryDiscovered")]
	bool AutoPopupNotificationResourceTypeLuxuryDiscovered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationResourceTypeStrategicDiscovered")]
	bool AutoPopupNotificationResourceTypeStrategicDiscovered { get; set; }

	/// <summary>
	/// The round-up pair splits into an initiator flag and a target flag. Both are constrained and
	/// keyed separately.
	/// </summary>
	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationRoundUpEndInitiator")]
	bool AutoPopupNotificationRoundUpEndInitiator { get; set; }
	
	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationRoundUpEndTarget")]
	bool AutoPopupNotificationRoundUpEndTarget { get; set; }

	[OptionTypeToggle("AutoPopupNotificationSeasonChange")]
	bool AutoPopupNotificationSeasonChange { get; set; }

	[OptionTypeToggle("AutoPopupNotificationTechnologyEnded")]
	bool AutoPopupNotificationTechnologyEnded { get; set; }

	[OptionTypeToggle("AutoPopupNotificationUnitLevelUp")]
	bool AutoPopupNotificationUnitLevelUp { get; set; }

	[OptionTypeToggle("AutoPopupNotificationVictoryConditionAlert")]
	bool AutoPopupNotificationVictoryConditionAlert { get; set; }

	[OptionTypeToggle("AutoPopupNotificationVillageConverted")]
	bool AutoPopupNotificationVillageConverted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationVillageDissent")]
	bool AutoPopupNotificationVillageDissent { get; set; }

	[OptionTypeToggle("AutoPopupNotificationVillageUnitSpawned")]
	bool AutoPopupNotificationVillageUnitSpawned { get; set; }

	/// <summary>
	/// Unlike every other property in this interface, WinterImmunityBidRefund has neither an
	/// OptionTypeToggle nor an OptionTypeConstrained attribute, so it has no toggle key. Code that
	/// gathers options by those attributes will not see it, but implementers must still provide its
	/// getter and setter.
	/// </summary>
	bool AutoPopupNotificationWinterImmunityBidRefund { get; set; }

	/// <summary>
	/// From Wonder to the end of the interface, every property carries OptionTypeConstrained
	/// alongside its toggle.
	/// </summary>
	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationWonder")]
	bool AutoPopupNotificationWonder { get; set; }

	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationFirstOceanicRegionControlled")]
	bool AutoPopupNotificationFirstOceanicRegionControlled { get; set; }

	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationFacilityRevealed")]
	bool AutoPopupNotificationFacilityRevealed { get; set; }

	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationWeatherControlStarted")]
	bool AutoPopupNotificationWeatherControlStarted { get; set; }

	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationWeatherControlEnded")]
	bool AutoPopupNotificationWeatherControlEnded { get; set; }

	[OptionTypeToggle("AutoPopupNotificationBlackSpotUsed")]
	[OptionTypeConstrained]
	bool AutoPopupNotificationBlackSpotUsed { get; set; }

	[OptionTypeConstrained]
	[OptionTypeToggle("AutoPopupNotificationBlackSpotRemoved")]
	bool AutoPopupNotificationBlackSpotRemoved { get; set; }
}
