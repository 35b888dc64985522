/*
 * Binds a boolean option to a toggle. RefreshContent copies the option's value into the toggle,
 * and a switch writes the toggle state back and tells the parent panel that the option changed.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class OptionAttributeCheckbox : OptionAttributeItem
{
	public AgeControlToggle Toggle;

	public override void Initialize(Cyrotor.Unity.Options.Option option, OptionsModalPanel parent)
	{
		base.Initialize(option, parent);
		Cyrotor.Unity.Options.OptionTypeToggleAttribute optionTypeToggleAttribute = base.Option.OptionTypeAttribute as Cyrotor.Unity.Options.OptionTypeToggleAttribute;
		// The option must carry a toggle attribute, because this control reads it as one.
		Cyrotor.Diagnostics.Assert(optionTypeToggleAttribute != null);
		if (optionTypeToggleAttribute.Group != string.Empty)
		{
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.Toggle.State = base.Option.GetValue<bool>();
	}

	private void OnSwitchCB(GameObject obj)
	{
		base.Option.Value = this.Toggle.State;
		this.parent.OnOptionChanged(base.Option);
	}
}
