/*
 * Maps game actions to keyboard and mouse keys and answers per-frame key queries for those
 * actions. BindServices builds a table of built-in defaults, then Initialize overlays stored
 * primary and secondary bindings from the application registry onto a working copy and applies it.
 * Three mappings share the state: defaultMapping is built once, temporaryMapping is the one edited
 * by Bind, RevertBindings and ResetDefault, and currentMapping is what GetKeyDown, GetKey and
 * GetKeyUp read. ApplyBindings moves the working copy into currentMapping and writes every slot
 * back to the registry, so edits take effect and persist only after it is called.
 */
namespace Cyrotor.Unity.Input
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Options;
	using UnityEngine;

	public class KeyMappingManager : Manager, IService, IKeyMappingService, IKeyMappingSettingsServices
	{
		/// <summary>
		/// Registry paths under which bindings are stored; per-action entries are formed by
		/// appending the KeyAction name to PrimaryKey or SecondaryKey.
		/// </summary>
		public static class Registers
		{
			public static StaticString Root = new StaticString("Settings/KeyMapper");

			public static StaticString PrimaryKey = new StaticString("Settings/KeyMapper/PrimaryKeys");

			public static StaticString SecondaryKey = new StaticString("Settings/KeyMapper/SecondaryKeys");
		}

		/// <summary>
		/// Selects which phase of a key press IsDoubleKeyConfigCall tests against a modifier
		/// combination.
		/// </summary>
		public enum InputState
		{
			Down, 

			Stay, 

			Up
		}

		/// <summary>
		/// Live mapping read by GetKeyDown, GetKey, GetKeyUp and IsDoubleKeyConfigCall; it changes
		/// only through ApplyBindings.
		/// </summary>
		private KeyMapping currentMapping;

		/// <summary>
		/// Working mapping edited by Bind, RevertBindings, ResetDefault and the registry load; its
		/// contents reach currentMapping only via ApplyBindings.
		/// </summary>
		private KeyMapping temporaryMapping;

		/// <summary>
		/// Built-in bindings created once in BindServices; Initialize and ResetDefault both start
		/// from it.
		/// </summary>
		private KeyMapping defaultMapping;

		/// <summary>
		/// Keys that Bind refuses and the registry load ignores; the defaults still assign some of
		/// them directly, such as Escape and Tab.
		/// </summary>
		private List<KeyCode> forbiddenKeys;

		private List<KeyCode> modifiers;

		/// <summary>
		/// Every KeyCode value, cached by Initialize for FetchKey, so FetchKey needs Initialize to
		/// have run first.
		/// </summary>
		private KeyCode[] unityKeyCodes;

		/// <summary>
		/// While true, GetKeyDown, GetKey and GetKeyUp all return false, so a key pressed to
		/// capture a new binding does not also fire its current action.
		/// </summary>
		public bool IsBinding { get; set; }

		public KeyMapping CurrentMapping
		{
			get
			{
				return this.currentMapping;
			}
		}

		public KeyMapping TemporaryMapping
		{
			get
			{
				return this.temporaryMapping;
			}
		}

		public KeyMapping DefaultMapping
		{
			get
			{
				return this.defaultMapping;
			}
		}

		public List<KeyCode> ForbiddenKeys
		{
			get
			{
				return this.forbiddenKeys;
			}
		}

		public List<KeyCode> Modifiers
		{
			get
			{
				return this.modifiers;
			}
		}

		/// <summary>
		/// The base services are awaited first; then the defaults and key lists are built,
		/// Initialize loads the stored bindings, and only after that is this registered as both
		/// services, so anyone resolving them gets a populated currentMapping.
		/// </summary>
		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			this.IsBinding = false;
			this.defaultMapping = default(KeyMapping);
			// Both arrays get one slot per KeyAction value, and a slot's index is the action's
			// integer value; the fixed indices below, up to 50, need KeyAction to have at least 51
			// values or these writes throw.
			int count = System.Enum.GetValues(typeof(KeyAction)).Length;
			this.defaultMapping.PrimaryKeyCodes = new KeyConfig[count];
			this.defaultMapping.SecondaryKeyCodes = new KeyConfig[count];
			// Every slot starts from the ToDefault value before the specific defaults are written,
			// so actions given no default below have nothing bound.
			for (int index = 0; index < this.defaultMapping.PrimaryKeyCodes.Length; index++)
			{
				this.defaultMapping.PrimaryKeyCodes[index].ToDefault();
				this.defaultMapping.SecondaryKeyCodes[index].ToDefault();
			}

			this.defaultMapping.PrimaryKeyCodes[0] = new KeyConfig(KeyCode.Escape, false);
			this.defaultMapping.PrimaryKeyCodes[1] = new KeyConfig(KeyCode.F1);
			this.defaultMapping.PrimaryKeyCodes[2] = new KeyConfig(KeyCode.F2);
			this.defaultMapping.PrimaryKeyCodes[3] = new KeyConfig(KeyCode.F3);
			this.defaultMapping.PrimaryKeyCodes[4] = new KeyConfig(KeyCode.F4);
			this.defaultMapping.PrimaryKeyCodes[5] = new KeyConfig(KeyCode.F5);
			this.defaultMapping.PrimaryKeyCodes[6] = new KeyConfig(KeyCode.F6);
			this.defaultMapping.PrimaryKeyCodes[7] = new KeyConfig(KeyCode.F7);
			this.defaultMapping.PrimaryKeyCodes[8] = new KeyConfig(KeyCode.F8);
			this.defaultMapping.PrimaryKeyCodes[9] = new KeyConfig(KeyCode.F9);
			this.defaultMapping.PrimaryKeyCodes[10] = new KeyConfig(KeyCode.F10);
			// Indices 10 and 11 share F10, the second with LeftControl; GetKeyDown for index 10
			// relies on IsDoubleKeyConfigCall to stay false while the index 11 combination is
			// down.
			this.defaultMapping.PrimaryKeyCodes[11] = new KeyConfig(KeyCode.F10, KeyCode.LeftControl);
			this.defaultMapping.PrimaryKeyCodes[49] = new KeyConfig(KeyCode.O, "SteamController");
			this.defaultMapping.PrimaryKeyCodes[12] = new KeyConfig(KeyCode.F11);
			this.defaultMapping.PrimaryKeyCodes[13] = new KeyConfig(KeyCode.Return);
			this.defaultMapping.PrimaryKeyCodes[14] = new KeyConfig(KeyCode.KeypadEnter, "All");
			this.defaultMapping.PrimaryKeyCodes[15] = new KeyConfig(KeyCode.KeypadEnter, "BattleView");
			this.defaultMapping.PrimaryKeyCodes[16] = new KeyConfig(KeyCode.Mouse0, KeyCode.LeftAlt, false, "City");
			this.defaultMapping.PrimaryKeyCodes[17] = new KeyConfig(KeyCode.Mouse0, KeyCode.LeftControl, false, "City");
			this.defaultMapping.PrimaryKeyCodes[18] = new KeyConfig(KeyCode.Mouse0, KeyCode.LeftShift, false, "City");
			this.defaultMapping.PrimaryKeyCodes[19] = new KeyConfig(KeyCode.Home, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[20] = new KeyConfig(KeyCode.End, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[21] = new KeyConfig(KeyCode.UpArrow, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[22] = new KeyConfig(KeyCode.DownArrow, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[23] = new KeyConfig(KeyCode.LeftArrow, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[24] = new KeyConfig(KeyCode.RightArrow, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[25] = new KeyConfig(KeyCode.PageUp, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[26] = new KeyConfig(KeyCode.PageDown, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[27] = new KeyConfig(KeyCode.LeftArrow, "AcademyScreen");
			this.defaultMapping.PrimaryKeyCodes[28] = new KeyConfig(KeyCode.RightArrow, "AcademyScreen");
			this.defaultMapping.PrimaryKeyCodes[29] = new KeyConfig(KeyCode.UpArrow, "Console");
			this.defaultMapping.PrimaryKeyCodes[30] = new KeyConfig(KeyCode.DownArrow, "Console");
			this.defaultMapping.PrimaryKeyCodes[31] = new KeyConfig(KeyCode.UpArrow, "CityListScreen");
			this.defaultMapping.PrimaryKeyCodes[32] = new KeyConfig(KeyCode.DownArrow, "CityListScreen");
			this.defaultMapping.PrimaryKeyCodes[33] = new KeyConfig(KeyCode.Backspace);
			this.defaultMapping.PrimaryKeyCodes[34] = new KeyConfig(KeyCode.Tab, false, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[35] = new KeyConfig(KeyCode.Tab, KeyCode.LeftShift, false, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[36] = new KeyConfig(KeyCode.Tab, false, "Console");
			this.defaultMapping.PrimaryKeyCodes[37] = new KeyConfig(KeyCode.W, KeyCode.LeftControl, "Console");
			this.defaultMapping.PrimaryKeyCodes[38] = new KeyConfig(KeyCode.Space, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[39] = new KeyConfig(KeyCode.Space, KeyCode.LeftShift, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[40] = new KeyConfig(KeyCode.V, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[41] = new KeyConfig(KeyCode.V, KeyCode.LeftShift, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[42] = new KeyConfig(KeyCode.F, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[43] = new KeyConfig(KeyCode.N);
			this.defaultMapping.PrimaryKeyCodes[44] = new KeyConfig(KeyCode.Mouse1, KeyCode.LeftAlt, false, "BattleView");
			this.defaultMapping.PrimaryKeyCodes[45] = new KeyConfig(KeyCode.Mouse1, KeyCode.LeftControl, false, "BattleView");
			this.defaultMapping.PrimaryKeyCodes[46] = new KeyConfig(KeyCode.C, "WorldView");
			this.defaultMapping.PrimaryKeyCodes[47] = new KeyConfig(KeyCode.I, KeyCode.LeftShift, "SteamController");
			this.defaultMapping.PrimaryKeyCodes[48] = new KeyConfig(KeyCode.I, "SteamController");
			this.defaultMapping.SecondaryKeyCodes[14] = new KeyConfig(KeyCode.Return, KeyCode.LeftControl, "All");
			this.defaultMapping.SecondaryKeyCodes[15] = new KeyConfig(KeyCode.Return, KeyCode.LeftControl, "BattleView");
			this.defaultMapping.SecondaryKeyCodes[17] = new KeyConfig(KeyCode.None, false);
			this.defaultMapping.SecondaryKeyCodes[16] = new KeyConfig(KeyCode.None, false);
			this.defaultMapping.SecondaryKeyCodes[18] = new KeyConfig(KeyCode.None, false);
			this.defaultMapping.SecondaryKeyCodes[21] = new KeyConfig(KeyCode.W, "WorldView");
			this.defaultMapping.SecondaryKeyCodes[22] = new KeyConfig(KeyCode.S, "WorldView");
			this.defaultMapping.SecondaryKeyCodes[23] = new KeyConfig(KeyCode.A, "WorldView");
			this.defaultMapping.SecondaryKeyCodes[24] = new KeyConfig(KeyCode.D, "WorldView");
			this.defaultMapping.SecondaryKeyCodes[36] = new KeyConfig(KeyCode.None, false);
			this.defaultMapping.SecondaryKeyCodes[44] = new KeyConfig(KeyCode.None, false);
			this.defaultMapping.SecondaryKeyCodes[45] = new KeyConfig(KeyCode.None, false);
			this.defaultMapping.SecondaryKeyCodes[50] = new KeyConfig(KeyCode.Y);
			this.forbiddenKeys = new List<KeyCode>();
			this.forbiddenKeys.Add(KeyCode.None);
			this.forbiddenKeys.Add(KeyCode.Mouse0);
			this.forbiddenKeys.Add(KeyCode.Mouse1);
			this.forbiddenKeys.Add(KeyCode.Escape);
			this.forbiddenKeys.Add(KeyCode.Tab);
			this.modifiers = new List<KeyCode>();
			this.modifiers.Add(KeyCode.LeftControl);
			this.modifiers.Add(KeyCode.RightControl);
			this.modifiers.Add(KeyCode.AltGr);
			this.modifiers.Add(KeyCode.LeftAlt);
			this.modifiers.Add(KeyCode.RightAlt);
			this.modifiers.Add(KeyCode.LeftShift);
			this.modifiers.Add(KeyCode.RightShift);
			// Initialize must come after defaultMapping is built, since it loads the working
			// mapping from it.
			this.Initialize();
			Services.AddService<IKeyMappingService>(this);
			Services.AddService<IKeyMappingSettingsServices>(this);
		}

		/// <summary>
		/// Order matters: the working mapping starts as the defaults, stored primary entries are
		/// overlaid first and secondary entries second, so a secondary entry can clear a primary
		/// slot holding the same config; ApplyBindings then makes the result live and rewrites the
		/// registry.
		/// </summary>
		public void Initialize()
		{
			this.unityKeyCodes = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));
			this.temporaryMapping.Clone(this.DefaultMapping);
			this.InitKeyMappingTable(true);
			this.InitKeyMappingTable(false);
			this.ApplyBindings();
		}

		/// <summary>
		/// Makes the working mapping live and persists every slot through RegisterChange.
		/// </summary>
		public void ApplyBindings()
		{
			this.currentMapping.Clone(this.temporaryMapping);
			this.RegisterChange();
		}

		/// <summary>
		/// Discards unapplied edits by reloading the working mapping from currentMapping.
		/// </summary>
		public void RevertBindings()
		{
			this.temporaryMapping.Clone(this.currentMapping);
		}

		/// <summary>
		/// Loads the defaults into the working mapping and applies them at once, overwriting every
		/// stored registry entry.
		/// </summary>
		public void ResetDefault()
		{
			this.temporaryMapping.Clone(this.defaultMapping);
			this.ApplyBindings();
		}

		/// <summary>
		/// Edits only temporaryMapping; ApplyBindings is needed before queries see the change. A
		/// forbidden key is rejected with no change. If the config already sits at some action
		/// index, the slot at that first index is reset in each array where the config occurs,
		/// unless that slot is not editable, and the result becomes OverrideOfAnotherKey. Binding a
		/// config to the action that already holds it also reports an override.
		/// </summary>
		public KeyBindingResult Bind(KeyAction index, KeyConfig keyConfig, bool isPrimaryKey)
		{
			if (this.ForbiddenKeys.Contains(keyConfig.Key))
			{
				return KeyBindingResult.ForbiddenKey;
			}

			KeyBindingResult result = KeyBindingResult.Success;
			// GetKeyIndex returns int.MaxValue when no slot in either array matches, and always
			// for DefaultKeyConfig.
			int keyIndex = this.GetKeyIndex(keyConfig);
			if (keyIndex != int.MaxValue)
			{
				if (this.ContainedByPrimaryKey(keyConfig) && this.temporaryMapping.PrimaryKeyCodes[keyIndex].IsEditable)
				{
					this.temporaryMapping.PrimaryKeyCodes[keyIndex].ToDefault();
				}

				if (this.ContainedBySecondaryKey(keyConfig) && this.temporaryMapping.SecondaryKeyCodes[keyIndex].IsEditable)
				{
					this.temporaryMapping.SecondaryKeyCodes[keyIndex].ToDefault();
				}

				// Reported even when the old slot was not editable and so kept its binding.
				result = KeyBindingResult.OverrideOfAnotherKey;
			}

			if (isPrimaryKey)
			{
				this.temporaryMapping.PrimaryKeyCodes[(int)index] = keyConfig;
			}
			else
			{
				this.temporaryMapping.SecondaryKeyCodes[(int)index] = keyConfig;
			}

			return result;
		}

		/// <summary>
		/// Returns false while binding or when both slots hold DefaultKeyConfig. Otherwise true if
		/// either slot is down, except that a pressed slot without a modifier is suppressed when
		/// any modifier combination in currentMapping contains its key and is also down. Example:
		/// index 10 is F10 and index 11 is F10 with LeftControl; while the index 11 combination
		/// reports Down, GetKeyDown for index 10 is false.
		/// </summary>
		public bool GetKeyDown(KeyAction keyaction)
		{
			if (IsBinding)
			{
				return false;
			}

			int index = (int)keyaction;
			KeyConfig primaryConfig = this.currentMapping.PrimaryKeyCodes[index];
			KeyConfig secondaryConfig = this.currentMapping.SecondaryKeyCodes[index];
			if (primaryConfig.Equals(KeyConfig.DefaultKeyConfig) && secondaryConfig.Equals(KeyConfig.DefaultKeyConfig))
			{
				return false;
			}

			// If either slot is suppressed the whole result is false, even when the other slot is
			// pressed on its own.
			return (primaryConfig.Down && !primaryConfig.HasModifier && this.IsDoubleKeyConfigCall(primaryConfig.Key, InputState.Down))
				|| (secondaryConfig.Down && !secondaryConfig.HasModifier && this.IsDoubleKeyConfigCall(secondaryConfig.Key, InputState.Down))
				? false : (primaryConfig.Down || secondaryConfig.Down);
		}

		/// <summary>
		/// Same rules as GetKeyDown, tested against the held state through Stay.
		/// </summary>
		public bool GetKey(KeyAction keyaction)
		{
			if (IsBinding)
			{
				return false;
			}

			int index = (int)keyaction;
			KeyConfig primaryConfig = this.currentMapping.PrimaryKeyCodes[index];
			KeyConfig secondaryConfig = this.currentMapping.SecondaryKeyCodes[index];
			if (primaryConfig.Equals(KeyConfig.DefaultKeyConfig) && secondaryConfig.Equals(KeyConfig.DefaultKeyConfig))
			{
				return false;
			}

			return (primaryConfig.Stay && !primaryConfig.HasModifier && this.IsDoubleKeyConfigCall(primaryConfig.Key, InputState.Stay))
				|| (secondaryConfig.Stay && !secondaryConfig.HasModifier && this.IsDoubleKeyConfigCall(secondaryConfig.Key, InputState.Stay)) ? false : (primaryConfig.Stay || secondaryConfig.Stay);
		}

		/// <summary>
		/// Same rules as GetKeyDown, tested against the release through Up.
		/// </summary>
		public bool GetKeyUp(KeyAction keyaction)
		{
			if (IsBinding)
			{
				return false;
			}

			int index = (int)keyaction;
			KeyConfig primaryConfig = this.currentMapping.PrimaryKeyCodes[index];
			KeyConfig secondaryConfig = this.currentMapping.SecondaryKeyCodes[index];
			if (primaryConfig.Equals(KeyConfig.DefaultKeyConfig) && secondaryConfig.Equals(KeyConfig.DefaultKeyConfig))
			{
				return false;
			}

			return (primaryConfig.Up && !primaryConfig.HasModifier && this.IsDoubleKeyConfigCall(primaryConfig.Key, InputState.Up))
				|| (secondaryConfig.Up && !secondaryConfig.HasModifier && this.IsDoubleKeyConfigCall(secondaryConfig.Key, InputState.Up)) ? false : (primaryConfig.Up || secondaryConfig.Up);
		}

		/// <summary>
		/// Returns the first KeyCode, in enum order, that went down or up this frame; with nothing
		/// pressed FirstOrDefault yields default(KeyCode), which is KeyCode.None, a forbidden key
		/// that Bind rejects.
		/// </summary>
		public KeyCode FetchKey()
		{
			KeyCode pressedKeyCode = (from key in this.unityKeyCodes
									  where Input.GetKeyDown(key) || Input.GetKeyUp(key)
									  select key).FirstOrDefault();
			return pressedKeyCode;
		}

		/// <summary>
		/// Linear search of temporaryMapping for the first index whose primary or secondary equals
		/// keyConfig; int.MaxValue is the not-found sentinel, and DefaultKeyConfig never matches so
		/// empty slots are not treated as duplicates.
		/// </summary>
		public int GetKeyIndex(KeyConfig keyConfig)
		{
			for (int index = 0; index < this.temporaryMapping.PrimaryKeyCodes.Length; index++)
			{
				bool containedBydefault = keyConfig.Equals(KeyConfig.DefaultKeyConfig);
				bool containedByPrimaryKey = this.temporaryMapping.PrimaryKeyCodes[index].Equals(keyConfig);
				bool containedBySecondaryKey = this.temporaryMapping.SecondaryKeyCodes[index].Equals(keyConfig);
				if (containedBydefault == false && (containedByPrimaryKey || containedBySecondaryKey))
				{
					return index;
				}
			}

			return int.MaxValue;
		}
		/// <summary>
		/// Yields Disabled when the application's Accessibility value, as an int, is above 1, and
		/// the zero value of OptionTypeConstrainedResult otherwise.
		/// </summary>
		private OptionTypeConstrainedResult CheckControlBindingsScreenshot()
		{
			return !((int)Cyrotor.Unity.Framework.Application.Version.Accessibility > 1)
				? (OptionTypeConstrainedResult)0 : OptionTypeConstrainedResult.Disabled;
		}

		private OptionTypeConstrainedResult CheckControlBindingsEspionage()
		{
			return this.CheckDownloadableContentConstraint(DownloadableContent11.ReadOnlyName);
		}

		/// <summary>
		/// With no IDownloadableContentService registered the result is Hidden; otherwise it is the
		/// zero value when name is subscribed and Disabled when not.
		/// </summary>
		private OptionTypeConstrainedResult CheckDownloadableContentConstraint(StaticString name)
		{
			global::IDownloadableContentService service = Services.GetService<global::IDownloadableContentService>();
			if (service != null)
			{
				return !service.IsSubscribed(name) ? OptionTypeConstrainedResult.Disabled : (OptionTypeConstrainedResult)0;
			}

			return OptionTypeConstrainedResult.Hidden;
		}

		/// <summary>
		/// Reads one registry entry per action for the chosen array into temporaryMapping. Slots
		/// that are not editable are never read, so their defaults stay fixed. Entries that parse
		/// to DefaultKeyConfig or to a forbidden key are skipped, leaving the slot as it was.
		/// </summary>
		private void InitKeyMappingTable(bool isPrimaryMapping)
		{
			string registerKey;
			KeyConfig keyConfig = new KeyConfig(KeyCode.None);
			int duplicateIndex = int.MaxValue;
			string registerPath = isPrimaryMapping ? Registers.PrimaryKey : Registers.SecondaryKey;
			for (int index = 0; index < this.temporaryMapping.PrimaryKeyCodes.Length; index++)
			{
				if ((isPrimaryMapping && !this.temporaryMapping.PrimaryKeyCodes[index].IsEditable) || (!isPrimaryMapping && !this.temporaryMapping.SecondaryKeyCodes[index].IsEditable))
				{
					continue;
				}

				// The key is the chosen register path followed by the KeyAction name for this
				// index; a missing entry reads as the supplied fallback.
				registerKey = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(registerPath + KeyAction.GetName(typeof(KeyAction), index), string.Empty);
				keyConfig.FromString(registerKey);
				if (keyConfig.Equals(KeyConfig.DefaultKeyConfig) || this.ForbiddenKeys.Contains(keyConfig.Key))
				{
					continue;
				}

				// A stored config already held at another index wins for the action being loaded:
				// that other index is reset in each array where the config occurs, with no
				// IsEditable check, unlike Bind.
				duplicateIndex = this.GetKeyIndex(keyConfig);
				if (duplicateIndex != index && duplicateIndex != int.MaxValue)
				{
					if (this.ContainedByPrimaryKey(keyConfig))
					{
						this.temporaryMapping.PrimaryKeyCodes[duplicateIndex].ToDefault();
					}

					if (this.ContainedBySecondaryKey(keyConfig))
					{
						this.temporaryMapping.SecondaryKeyCodes[duplicateIndex].ToDefault();
					}
				}

				if (isPrimaryMapping)
				{
					this.temporaryMapping.PrimaryKeyCodes[index] = keyConfig;
				}
				else
				{
					this.temporaryMapping.SecondaryKeyCodes[index] = keyConfig;
				}
			}
		}

		/// <summary>
		/// True when any primary slot of temporaryMapping equals keyConfig; used to decide which
		/// array to reset at a duplicate index.
		/// </summary>
		private bool ContainedByPrimaryKey(KeyConfig keyConfig)
		{
			for (int index = 0; index < this.temporaryMapping.PrimaryKeyCodes.Length; index++)
			{
				if (this.temporaryMapping.PrimaryKeyCodes[index].Equals(keyConfig))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same search as ContainedByPrimaryKey, over the secondary slots.
		/// </summary>
		private bool ContainedBySecondaryKey(KeyConfig keyConfig)
		{
			for (int index = 0; index < this.temporaryMapping.SecondaryKeyCodes.Length; index++)
			{
				if (this.temporaryMapping.SecondaryKeyCodes[index].Equals(keyConfig))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Collects every modifier combination from both arrays of currentMapping, rebuilt on each
		/// call, and returns true if one of them contains keycode and is in checkedState. The key
		/// queries pass only keys of slots without a modifier, so a combination never suppresses
		/// itself.
		/// </summary>
		private bool IsDoubleKeyConfigCall(KeyCode keycode, InputState checkedState)
		{
			KeyConfig[] combinationKeys = (from key in this.currentMapping.PrimaryKeyCodes
										   where key.HasModifier
										   select key).
										   Concat(from key in this.currentMapping.SecondaryKeyCodes
												  where key.HasModifier
												  select key).ToArray();
			for (int index = 0; index < combinationKeys.Length; index++)
			{
				switch (checkedState)
				{
					case InputState.Down:
						if (combinationKeys[index].PossessKeyCode(keycode) && combinationKeys[index].Down)
						{
							return true;
						}

						break;
					case InputState.Stay:
						if (combinationKeys[index].PossessKeyCode(keycode) && combinationKeys[index].Stay)
						{
							return true;
						}

						break;
					case InputState.Up:
						if (combinationKeys[index].PossessKeyCode(keycode) && combinationKeys[index].Up)
						{
							return true;
						}

						break;
					default:
						break;
				}
			}

			return false;
		}

		/// <summary>
		/// Writes the Serialized form of every primary and secondary slot of currentMapping,
		/// editable or not, to the registry under the same keys InitKeyMappingTable reads.
		/// </summary>
		private void RegisterChange()
		{
			for (int index = 0; index < this.currentMapping.PrimaryKeyCodes.Length; index++)
			{
				string keyAction = KeyAction.GetName(typeof(KeyAction), index);
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.PrimaryKey + keyAction, this.currentMapping.PrimaryKeyCodes[index].Serialized);
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.SecondaryKey + keyAction, this.currentMapping.SecondaryKeyCodes[index].Serialized);
			}

		}

		/// <summary>
		/// One KeyConfig auto-property per named binding; they are stored apart from the mapping
		/// arrays, so setting one does not change what Bind or the key queries use.
		/// </summary>
		public KeyConfig ControlBindingsCancel { get; set; }

		public KeyConfig ControlBindingsEmpire { get; set; }

		public KeyConfig ControlBindingsCityList { get; set; }

		public KeyConfig ControlBindingsResearch { get; set; }

		public KeyConfig ControlBindingsQuest { get; set; }

		public KeyConfig ControlBindingsAcademy { get; set; }

		public KeyConfig ControlBindingsMilitary { get; set; }

		public KeyConfig ControlBindingsDiplomacy { get; set; }

		public KeyConfig ControlBindingsMarket { get; set; }

		public KeyConfig ControlBindingsEspionage { get; set; }

		public KeyConfig ControlBindingsGameStatus { get; set; }

		public KeyConfig ControlBindingsGUIDisplay { get; set; }

		public KeyConfig ControlBindingsControlBanner { get; set; }

		public KeyConfig ControlBindingsNextItem { get; set; }

		public KeyConfig ControlBindingsPreviousItem { get; set; }

		public KeyConfig ControlBindingsScreenshot { get; set; }

		public KeyConfig ControlBindingsConsole { get; set; }

		public KeyConfig ControlBindingsEndOfTurn { get; set; }

		public KeyConfig ControlBindingsEndOfPhase { get; set; }

		public KeyConfig ControlBindingsQueueOnTop { get; set; }

		public KeyConfig ControlBindingsQueueOnAll { get; set; }

		public KeyConfig ControlBindingsQueueOnTopOfAll { get; set; }

		public KeyConfig ControlBindingsRotateLeft { get; set; }

		public KeyConfig ControlBindingsRotateRight { get; set; }

		public KeyConfig ControlBindingsCameraUp { get; set; }

		public KeyConfig ControlBindingsCameraDown { get; set; }

		public KeyConfig ControlBindingsCameraLeft { get; set; }

		public KeyConfig ControlBindingsCameraRight { get; set; }

		public KeyConfig ControlBindingsCameraZoomIn { get; set; }

		public KeyConfig ControlBindingsCameraZoomOut { get; set; }

		public KeyConfig ControlBindingsHeroLeft { get; set; }

		public KeyConfig ControlBindingsHeroRight { get; set; }

		public KeyConfig ControlBindingsHistoryUp { get; set; }

		public KeyConfig ControlBindingsHistoryDown { get; set; }

		public KeyConfig ControlBindingsNavigateUp { get; set; }

		public KeyConfig ControlBindingsNavigateDown { get; set; }

		public KeyConfig ControlBindingsMinMaxNotification { get; set; }

		public KeyConfig ControlBindingsNextCity { get; set; }

		public KeyConfig ControlBindingsPreviousCity { get; set; }

		public KeyConfig ControlBindingsWhisper { get; set; }

		public KeyConfig ControlBindingsAutoCompletion { get; set; }

		public KeyConfig ControlBindingsWorldArmySelect { get; set; }

		public KeyConfig ControlBindingsPreviousWorldArmySelect { get; set; }

		public KeyConfig ControlBindingsEmpireArmySelect { get; set; }

		public KeyConfig ControlBindingsPreviousEmpireArmySelect { get; set; }

		public KeyConfig ControlBindingsFIDSIDisplay { get; set; }

		public KeyConfig ControlBindingsNotificationPopUp { get; set; }

		public KeyConfig ControlBindingsForceMove { get; set; }

		public KeyConfig ControlBindingsMultiTargeting { get; set; }

		public KeyConfig ControlBindingsContinueArmiesInstructions { get; set; }

		public KeyConfig ControlBindingsAcceptNotification { get; set; }
	}
}
