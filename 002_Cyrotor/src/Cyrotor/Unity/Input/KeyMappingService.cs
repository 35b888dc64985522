/*
 * Declares the vocabulary for remappable controls: the actions that can be bound, the outcomes of
 * a binding attempt, a settings contract holding one KeyConfig per action, and a service contract
 * for binding, committing and querying keys. Each KeyAction member has a settings property of the
 * same name, and each property's OptionTypeKeyMapping string repeats that name. The three stay
 * aligned only if a new action is added to all of them. The Priority values follow an order of
 * their own, which differs from the enum's declaration order.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

namespace Cyrotor.Unity.Input
{
	/// <summary>
	/// Members take implicit values from 0 in declaration order, from ControlBindingsCancel as 0 to
	/// ControlBindingsAcceptNotification as 50. Inserting a member shifts every later value, so any
	/// stored number would then name a different action; adding at the end keeps existing values.
	/// </summary>
	public enum KeyAction
	{
		ControlBindingsCancel,
		ControlBindingsEmpire,
		ControlBindingsCityList,
		ControlBindingsResearch,
		ControlBindingsQuest,
		ControlBindingsAcademy,
		ControlBindingsMilitary,
		ControlBindingsDiplomacy,
		ControlBindingsMarket,
		ControlBindingsEspionage,
		ControlBindingsGameStatus,
		ControlBindingsGUIDisplay,
		ControlBindingsScreenshot,
		ControlBindingsConsole,
		ControlBindingsEndOfTurn,
		ControlBindingsEndOfPhase,
		ControlBindingsQueueOnTop,
		ControlBindingsQueueOnAll,
		ControlBindingsQueueOnTopOfAll,
		ControlBindingsRotateLeft,
		ControlBindingsRotateRight,
		ControlBindingsCameraUp,
		ControlBindingsCameraDown,
		ControlBindingsCameraLeft,
		ControlBindingsCameraRight,
		ControlBindingsCameraZoomIn,
		ControlBindingsCameraZoomOut,
		ControlBindingsHeroLeft,
		ControlBindingsHeroRight,
		ControlBindingsHistoryUp,
		ControlBindingsHistoryDown,
		ControlBindingsNavigateUp,
		ControlBindingsNavigateDown,
		ControlBindingsMinMaxNotification,
		ControlBindingsNextCity,
		ControlBindingsPreviousCity,
		ControlBindingsAutoCompletion,
		ControlBindingsWhisper,
		ControlBindingsWorldArmySelect,
		ControlBindingsPreviousWorldArmySelect,
		ControlBindingsEmpireArmySelect,
		ControlBindingsPreviousEmpireArmySelect,
		ControlBindingsFIDSIDisplay,
		ControlBindingsNotificationPopUp,
		ControlBindingsForceMove,
		ControlBindingsMultiTargeting,
		ControlBindingsContinueArmiesInstructions,
        ControlBindingsPreviousItem,
        ControlBindingsNextItem,
        ControlBindingsControlBanner,
		ControlBindingsAcceptNotification
	}

	/// <summary>
	/// Only ForbiddenKey is negative; Success takes 0 and OverrideOfAnotherKey 1 by implicit
	/// numbering, so a test of result &lt; 0 detects the refusal alone.
	/// </summary>
	public enum KeyBindingResult
	{
		ForbiddenKey = -1,
		Success,
		OverrideOfAnotherKey
	}

	/// <summary>
	/// One KeyConfig property per KeyAction member, each tagged with its own name and a Priority.
	/// Priorities step by 10 from 10 to 450, with in-between values such as 121–123, 251, 261 and
	/// 271 used where an entry sits between two steps. Every Priority here is distinct, so a new
	/// entry can take a free number between neighbours without renumbering others.
	/// </summary>
	public interface IKeyMappingSettingsServices : IService
	{
		[OptionTypeKeyMapping("ControlBindingsCancel", Priority = 10)]
		KeyConfig ControlBindingsCancel { get; set; }

		[OptionTypeKeyMapping("ControlBindingsEmpire", Priority = 20)]
		KeyConfig ControlBindingsEmpire { get; set; }

		[OptionTypeKeyMapping("ControlBindingsCityList", Priority = 30)]
		KeyConfig ControlBindingsCityList { get; set; }

		[OptionTypeKeyMapping("ControlBindingsResearch", Priority = 40)]
		KeyConfig ControlBindingsResearch { get; set; }

		[OptionTypeKeyMapping("ControlBindingsQuest", Priority = 50)]
		KeyConfig ControlBindingsQuest { get; set; }

		[OptionTypeKeyMapping("ControlBindingsAcademy", Priority = 60)]
		KeyConfig ControlBindingsAcademy { get; set; }

		[OptionTypeKeyMapping("ControlBindingsMilitary", Priority = 70)]
		KeyConfig ControlBindingsMilitary { get; set; }

		[OptionTypeKeyMapping("ControlBindingsDiplomacy", Priority = 80)]
		KeyConfig ControlBindingsDiplomacy { get; set; }
		
		[OptionTypeKeyMapping("ControlBindingsMarket", Priority = 90)]
		KeyConfig ControlBindingsMarket { get; set; }

		/// <summary>
		/// Only this property and ControlBindingsScreenshot carry OptionTypeConstrainedAttribute;
		/// every other binding has the mapping attribute alone.
		/// </summary>
		[OptionTypeConstrainedAttribute]
		[OptionTypeKeyMapping("ControlBindingsEspionage", Priority = 100)]
		KeyConfig ControlBindingsEspionage { get; set; }

		[OptionTypeKeyMapping("ControlBindingsGameStatus", Priority = 110)]
		KeyConfig ControlBindingsGameStatus { get; set; }

		[OptionTypeKeyMapping("ControlBindingsGUIDisplay", Priority = 120)]
		KeyConfig ControlBindingsGUIDisplay { get; set; }

        /// <summary>
        /// Priorities 121 to 123 place these three between GUIDisplay (120) and Screenshot (130).
        /// NextItem gets 122 and PreviousItem 123, the reverse of their order in KeyAction, so
        /// sorting by Priority and sorting by enum value give different sequences.
        /// </summary>
        [OptionTypeKeyMapping("ControlBindingsControlBanner", Priority = 121)]
        KeyConfig ControlBindingsControlBanner { get; set; }

        [OptionTypeKeyMapping("ControlBindingsNextItem", Priority = 122)]
        KeyConfig ControlBindingsNextItem { get; set; }

        [OptionTypeKeyMapping("ControlBindingsPreviousItem", Priority = 123)]
        KeyConfig ControlBindingsPreviousItem { get; set; }

        [OptionTypeConstrainedAttribute]
		[OptionTypeKeyMapping("ControlBindingsScreenshot", Priority = 130)]
		KeyConfig ControlBindingsScreenshot { get; set; }

		[OptionTypeKeyMapping("ControlBindingsConsole", Priority = 140)]
		KeyConfig ControlBindingsConsole { get; set; }

		[OptionTypeKeyMapping("ControlBindingsEndOfTurn", Priority = 150)]
		KeyConfig ControlBindingsEndOfTurn { get; set; }

		[OptionTypeKeyMapping("ControlBindingsEndOfPhase", Priority = 160)]
		KeyConfig ControlBindingsEndOfPhase { get; set; }

		[OptionTypeKeyMapping("ControlBindingsRotateLeft", Priority = 170)]
		KeyConfig ControlBindingsRotateLeft { get; set; }

		[OptionTypeKeyMapping("ControlBindingsRotateRight", Priority = 180)]
		KeyConfig ControlBindingsRotateRight { get; set; }

		[OptionTypeKeyMapping("ControlBindingsCameraUp", Priority = 190)]
		KeyConfig ControlBindingsCameraUp { get; set; }

		[OptionTypeKeyMapping("ControlBindingsCameraDown", Priority = 200)]
		KeyConfig ControlBindingsCameraDown { get; set; }

		[OptionTypeKeyMapping("ControlBindingsCameraLeft", Priority = 210)]
		KeyConfig ControlBindingsCameraLeft { get; set; }

		[OptionTypeKeyMapping("ControlBindingsCameraRight", Priority = 220)]
		KeyConfig ControlBindingsCameraRight { get; set; }

		[OptionTypeKeyMapping("ControlBindingsCameraZoomIn", Priority = 230)]
		KeyConfig ControlBindingsCameraZoomIn { get; set; }

		[OptionTypeKeyMapping("ControlBindingsCameraZoomOut", Priority = 240)]
		KeyConfig ControlBindingsCameraZoomOut { get; set; }

		/// <summary>
		/// Each "previous" variant from here takes its partner's Priority plus one (250/251,
		/// 260/261, 270/271), which keeps each pair adjacent while leaving the tens free.
		/// </summary>
		[OptionTypeKeyMapping("ControlBindingsNextCity", Priority = 250)]
        KeyConfig ControlBindingsNextCity { get; set; }

        [OptionTypeKeyMapping("ControlBindingsPreviousCity", Priority = 251)]
        KeyConfig ControlBindingsPreviousCity { get; set; }

        [OptionTypeKeyMapping("ControlBindingsWorldArmySelect", Priority = 260)]
		KeyConfig ControlBindingsWorldArmySelect { get; set; }

		[OptionTypeKeyMapping("ControlBindingsPreviousWorldArmySelect", Priority = 261)]
        KeyConfig ControlBindingsPreviousWorldArmySelect { get; set; }

        [OptionTypeKeyMapping("ControlBindingsEmpireArmySelect", Priority = 270)]
		KeyConfig ControlBindingsEmpireArmySelect { get; set; }

        [OptionTypeKeyMapping("ControlBindingsPreviousEmpireArmySelect", Priority = 271)]
        KeyConfig ControlBindingsPreviousEmpireArmySelect { get; set; }

        [OptionTypeKeyMapping("ControlBindingsFIDSIDisplay", Priority = 280)]
		KeyConfig ControlBindingsFIDSIDisplay { get; set; }

		[OptionTypeKeyMapping("ControlBindingsQueueOnTop", Priority = 290)]
		KeyConfig ControlBindingsQueueOnTop { get; set; }

		[OptionTypeKeyMapping("ControlBindingsQueueOnAll", Priority = 300)]
		KeyConfig ControlBindingsQueueOnAll { get; set; }

		[OptionTypeKeyMapping("ControlBindingsQueueOnTopOfAll", Priority = 310)]
		KeyConfig ControlBindingsQueueOnTopOfAll { get; set; }

		[OptionTypeKeyMapping("ControlBindingsMinMaxNotification", Priority = 320)]
		KeyConfig ControlBindingsMinMaxNotification { get; set; }

		[OptionTypeKeyMapping("ControlBindingsNotificationPopUp", Priority = 330)]
		KeyConfig ControlBindingsNotificationPopUp { get; set; }

		[OptionTypeKeyMapping("ControlBindingsHeroLeft", Priority = 340)]
		KeyConfig ControlBindingsHeroLeft { get; set; }

		[OptionTypeKeyMapping("ControlBindingsHeroRight", Priority = 350)]
		KeyConfig ControlBindingsHeroRight { get; set; }

		[OptionTypeKeyMapping("ControlBindingsNavigateUp", Priority = 360)]
		KeyConfig ControlBindingsNavigateUp { get; set; }

		[OptionTypeKeyMapping("ControlBindingsNavigateDown", Priority = 370)]
		KeyConfig ControlBindingsNavigateDown { get; set; }

		[OptionTypeKeyMapping("ControlBindingsHistoryUp", Priority = 380)]
		KeyConfig ControlBindingsHistoryUp { get; set; }

		[OptionTypeKeyMapping("ControlBindingsHistoryDown", Priority = 390)]
		KeyConfig ControlBindingsHistoryDown { get; set; }

		[OptionTypeKeyMapping("ControlBindingsAutoCompletion", Priority = 400)]
		KeyConfig ControlBindingsAutoCompletion { get; set; }

		[OptionTypeKeyMapping("ControlBindingsWhisper", Priority = 410)]
		KeyConfig ControlBindingsWhisper { get; set; }
	
		[OptionTypeKeyMapping("ControlBindingsForceMove", Priority = 420)]
		KeyConfig ControlBindingsForceMove { get; set; }

		[OptionTypeKeyMapping("ControlBindingsMultiTargeting", Priority = 430)]
		KeyConfig ControlBindingsMultiTargeting { get; set; }

		[OptionTypeKeyMapping("ControlBindingsContinueArmiesInstructions", Priority = 440)]
		KeyConfig ControlBindingsContinueArmiesInstructions { get; set; }

		[OptionTypeKeyMapping("ControlBindingsAcceptNotification", Priority = 450)]
		KeyConfig ControlBindingsAcceptNotification { get; set; }
    }

	/// <summary>
	/// Contract for the binding service: callers pass KeyAction values, not raw key codes, to bind
	/// and to query key state. Both mappings are read through getters, and the interface offers no
	/// setter for either of them.
	/// </summary>
	public interface IKeyMappingService : IService
	{
		/// <summary>
		/// The only property here with a setter, so callers outside the service can switch this
		/// flag.
		/// </summary>
		bool IsBinding
		{
			get;
			set;
		}

		KeyMapping CurrentMapping
		{
			get;
		}

		KeyMapping TemporaryMapping
		{
			get;
		}

		List<KeyCode> ForbiddenKeys
		{
			get;
		}
		
		List<KeyCode> Modifiers 
		{
			get;
		}

		void ApplyBindings();

		void RevertBindings();

		void ResetDefault();

		/// <summary>
		/// Parameter index is a KeyAction, not a number. The outcome is reported only through the
		/// returned KeyBindingResult, whose ForbiddenKey value is the one negative case.
		/// </summary>
		KeyBindingResult Bind(KeyAction index, KeyConfig keyCode, bool isPrimaryKey);

		/// <summary>
		/// These three share the names of UnityEngine.Input's per-frame queries but take a
		/// KeyAction, so callers ask about an action and never name a physical key themselves.
		/// </summary>
		bool GetKeyDown(KeyAction keyAction);

		bool GetKey(KeyAction keyAction);

		bool GetKeyUp(KeyAction keyAction);

		int GetKeyIndex(KeyConfig keyConfig);

		/// <summary>
		/// Takes no arguments and is the only member here that returns a single KeyCode.
		/// </summary>
		KeyCode FetchKey();
	}
}
