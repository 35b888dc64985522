/*
 * Lets the player rebind one key action, which has a primary (left) slot and a secondary (right)
 * slot, from a row of the options panel. Initialize finds the action from the option's property
 * name and greys out any slot the service marks as uneditable. When a slot gains focus,
 * StartMapping runs. Key-down events then gather a key and a modifier into tempKeyConfig, and
 * key-up calls TryBinding. TryBinding binds directly, asks for confirmation when another action
 * already uses the combination, or ends when nothing changed. Every path ends in StopMapping,
 * which resets the shared state and notifies the parent panel.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Runtime;
using UnityEngine;


public class OptionAttributeKeyMapping : OptionAttributeItem
{
	/// <summary>
	/// Records which slot is capturing input; None means both labels show the stored bindings.
	/// </summary>
	private enum State
	{
		None,
		FocusLeft,
		FocusRight
	}

	public KeyBindingTextField LeftKeyMapField;
	public KeyBindingTextField RightKeyMapField;
	public AgePrimitiveImage LeftImage;
	public AgePrimitiveImage RightImage;
	public AgePrimitiveLabel LeftTextFieldLabel;
	public AgePrimitiveLabel RightTextFieldLabel;

	private IKeyMappingService keyMappingService;
	private KeyAction keyConfigIndex;
	/// <summary>
	/// Set while a bind is being applied or a conflict prompt is open, so focus-lost and key-up
	/// events that arrive meanwhile are ignored instead of cancelling or retrying; StartMapping
	/// clears it.
	/// </summary>
	private bool isApplyingBind;
	private State focus;
	/// <summary>
	/// Holds the combination being captured; it is reset by ToDefault at start-up and in every
	/// StopMapping.
	/// </summary>
	private KeyConfig tempKeyConfig;

	public override void Initialize(Option option, OptionsModalPanel parent)
	{
		base.Initialize(option, parent);
		var type = Option.OptionTypeAttribute as OptionTypeKeyMappingAttribute;
		Diagnostics.Assert(type != null);

		this.keyMappingService = Services.GetService<IKeyMappingService>();
		Diagnostics.Assert(this.keyMappingService != null);

		// The option's property name must match a KeyAction name, case ignored, or Enum.Parse
		// throws. The enum value then indexes both the primary and secondary key-code arrays.
		this.keyConfigIndex = (KeyAction)Enum.Parse(typeof(KeyAction), this.Option.PropertyName, true);
		this.tempKeyConfig.ToDefault();
		var mapping = keyMappingService.TemporaryMapping;
		if (!mapping.PrimaryKeyCodes[(int)this.keyConfigIndex].IsEditable)
		{
			this.LeftKeyMapField.AgeTransform.Enable = false;
			this.LeftKeyMapField.AgeTransform.Alpha = 0.5f;
		}
		if (!this.keyMappingService.TemporaryMapping.SecondaryKeyCodes[(int)this.keyConfigIndex].IsEditable)
		{
			this.RightKeyMapField.AgeTransform.Enable = false;
			this.RightKeyMapField.AgeTransform.Alpha = 0.5f;
		}
		// int.MaxValue marks a field with no pending key press; EnterNewInput stamps Time.time
		// when a key arrives.
		this.LeftKeyMapField.KeyMapStartTime = int.MaxValue;
		this.RightKeyMapField.KeyMapStartTime = int.MaxValue;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.keyMappingService == null)
		{
			return;
		}
		// While a slot is capturing, its label shows the partial capture, with " + ?" appended
		// when the config is not IsComplete. When neither key nor modifier is set yet, it shows
		// the localized press-a-key prompt.
		if (this.focus == State.FocusLeft)
		{
			if (this.tempKeyConfig.Key != KeyCode.None || this.tempKeyConfig.Modifier != KeyCode.None)
			{
				this.LeftTextFieldLabel.Text = (!this.tempKeyConfig.IsComplete) ? (this.tempKeyConfig.ToString() + " + ?") : this.tempKeyConfig.ToString();
			}
			else
			{
				this.LeftTextFieldLabel.Text = AgeLocalizer.Instance.LocalizeString("%OptionControlBindingsPressAKeyTitle");
			}
		}
		else
		{
			this.LeftTextFieldLabel.Text = this.keyMappingService.TemporaryMapping.PrimaryKeyCodes[(int)this.keyConfigIndex].ToString();
		}
		if (this.focus == State.FocusRight)
		{
			if (this.tempKeyConfig.Key != KeyCode.None || this.tempKeyConfig.Modifier != KeyCode.None)
			{
				this.RightTextFieldLabel.Text = (!this.tempKeyConfig.IsComplete) ? (this.tempKeyConfig.ToString() + " + ?") : this.tempKeyConfig.ToString();
			}
			else
			{
				this.RightTextFieldLabel.Text = AgeLocalizer.Instance.LocalizeString("%OptionControlBindingsPressAKeyTitle");
			}
		}
		else
		{
			this.RightTextFieldLabel.Text = this.keyMappingService.TemporaryMapping.SecondaryKeyCodes[(int)this.keyConfigIndex].ToString();
		}
	}

	/// <summary>
	/// If the service marks the focused slot as uneditable, mapping ends at once instead of
	/// starting.
	/// </summary>
	private void OnLeftTextFieldFocusGain(GameObject obj)
	{
		if (!this.keyMappingService.TemporaryMapping.PrimaryKeyCodes[(int)this.keyConfigIndex].IsEditable)
		{
			this.StopMapping();
		}
		else
		{
			this.StartMapping(false);
		}
	}

	private void OnRightTextFieldFocusGain(GameObject obj)
	{
		if (!this.keyMappingService.TemporaryMapping.SecondaryKeyCodes[(int)this.keyConfigIndex].IsEditable)
		{
			this.StopMapping();
		}
		else
		{
			this.StartMapping(true);
		}
	}

	/// <summary>
	/// Returns early while a bind is pending or when no slot is capturing, so focus changes after
	/// StopMapping do not run it a second time.
	/// </summary>
	private void OnLeftTextFieldFocusLost(GameObject obj)
	{
		if (this.isApplyingBind || this.focus == State.None)
		{
			return;
		}
		this.StopMapping();
	}

	private void OnRightTextFieldFocusLost(GameObject obj)
	{
		if (this.isApplyingBind || this.focus == State.None)
		{
			return;
		}
		this.StopMapping();
	}

	private void OnKeyDownLeftTextField(GameObject obj)
	{
		this.EnterNewInput(true);
	}

	private void OnKeyDownRightTextField(GameObject obj)
	{
		this.EnterNewInput(false);
	}

	/// <summary>
	/// Binding is tried on release, after the presses have been gathered. It is skipped while a
	/// bind is pending or when the captured key is forbidden.
	/// </summary>
	private void OnKeyUpLeftTextField(GameObject obj)
	{
		if (this.isApplyingBind || this.keyMappingService.ForbiddenKeys.Contains(this.tempKeyConfig.Key))
		{
			return;
		}
		this.TryBinding();
	}

	private void OnKeyUpRightTextField(GameObject obj)
	{
		if (this.isApplyingBind || this.keyMappingService.ForbiddenKeys.Contains(this.tempKeyConfig.Key))
		{
			return;
		}
		this.TryBinding();
	}

	/// <summary>
	/// Ignores forbidden keys and repeats of the key or modifier already held. A code listed in
	/// Modifiers replaces Modifier and any other code replaces Key, so pressing a modifier and then
	/// a letter yields that modifier plus the letter.
	/// </summary>
	private void EnterNewInput(bool isModifyingLeft)
	{
		KeyCode keyCode = this.keyMappingService.FetchKey();
		if (this.keyMappingService.ForbiddenKeys.Contains(keyCode) || keyCode == this.tempKeyConfig.Key || keyCode == this.tempKeyConfig.Modifier)
		{
			return;
		}
		if (this.keyMappingService.Modifiers.Contains(keyCode))
		{
			this.tempKeyConfig.Modifier = keyCode;
		}
		else
		{
			this.tempKeyConfig.Key = keyCode;
		}
		if (isModifyingLeft)
		{
			this.LeftKeyMapField.KeyMapStartTime = Time.time;
		}
		else
		{
			this.RightKeyMapField.KeyMapStartTime = Time.time;
		}
		this.RefreshContent();
	}

	private void TryBinding()
	{
		// Entering the slot's current binding again changes nothing, so mapping simply ends.
		if ((this.focus == State.FocusLeft && this.keyMappingService.TemporaryMapping.PrimaryKeyCodes[(int)this.keyConfigIndex].Equals(this.tempKeyConfig)) || (this.focus == State.FocusRight && this.keyMappingService.TemporaryMapping.SecondaryKeyCodes[(int)this.keyConfigIndex].Equals(this.tempKeyConfig)))
		{
			this.StopMapping();
			return;
		}
		// Raised before the conflict check, so events during the prompt are ignored until
		// ApplyNewBind or StopMapping ends the flow.
		this.isApplyingBind = true;
		int keyIndex = this.keyMappingService.GetKeyIndex(this.tempKeyConfig);
		// int.MaxValue means no other action uses the combination. Any other value is read as the
		// conflicting KeyAction, and its localized title goes into the Yes/No prompt.
		if (keyIndex != int.MaxValue)
		{
			this.LeftKeyMapField.KeyMapStartTime = int.MaxValue;
			this.RightKeyMapField.KeyMapStartTime = int.MaxValue;
			string keyConfigText = this.tempKeyConfig.ToString();
			string conflictingActionTitle = AgeLocalizer.Instance.LocalizeString("%Option" + ((KeyAction)keyIndex).ToString() + "Title");
			string message = string.Format(AgeLocalizer.Instance.LocalizeString("%SameBindingConfirmMessage"), keyConfigText, conflictingActionTitle);
			MessagePanel.Instance.Show(message, string.Empty, MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.OnOverrideKey), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
		}
		else
		{
			this.ApplyNewBind();
		}
	}

	private void ApplyNewBind()
	{
		// The last argument picks the primary slot when the left field is capturing and the
		// secondary slot otherwise.
		this.keyMappingService.Bind(this.keyConfigIndex, this.tempKeyConfig, this.focus == State.FocusLeft);
		this.StopMapping();
	}

	private void StartMapping(bool rightField)
	{
		this.tempKeyConfig.Context = ((!rightField) ? this.keyMappingService.TemporaryMapping.SecondaryKeyCodes[(int)this.keyConfigIndex].Context : this.keyMappingService.TemporaryMapping.PrimaryKeyCodes[(int)this.keyConfigIndex].Context);
		// The right field sets FocusRight and the left sets FocusLeft; IsBinding tells the service
		// that a capture is under way.
		this.focus = ((!rightField) ? State.FocusLeft : State.FocusRight);
		this.isApplyingBind = false;
		this.keyMappingService.IsBinding = true;
		this.RefreshContent();
	}

	private void StopMapping()
	{
		// focus becomes None before RefreshContent, so both labels go back to the stored bindings.
		// For the same reason, a focus-lost callback arriving later returns early.
		this.tempKeyConfig.ToDefault();
		this.LeftKeyMapField.KeyMapStartTime = int.MaxValue;
		this.RightKeyMapField.KeyMapStartTime = int.MaxValue;
		this.focus = State.None;
		this.RefreshContent();
		if (this.keyMappingService != null)
		{
			this.keyMappingService.IsBinding = false;
		}
		if (this.parent != null)
		{
			this.parent.OnOptionChanged(this.Option);
			this.parent.RefreshContent();
		}
		AgeManager.Instance.FocusedControl = null;
	}

	/// <summary>
	/// Yes applies the bind over the conflicting action; any other result discards the capture.
	/// </summary>
	private void OnOverrideKey(object sender, MessagePanelResultEventArgs e)
	{
		if (e.Result == MessagePanelResult.Yes)
		{
			this.ApplyNewBind();
		}
		else
		{
			this.StopMapping();
		}
	}
}
