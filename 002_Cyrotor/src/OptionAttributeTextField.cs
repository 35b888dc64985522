/*
 * Edits a string option through a text field whose length and allowed characters come from the
 * option's attribute.
 */
using Cyrotor;
using Cyrotor.Unity.Options;
using UnityEngine;

public class OptionAttributeTextField : OptionAttributeItem
{
	public AgeControlTextField TextField;
	public AgePrimitiveLabel TextFieldLabel;

	public override void Initialize(Option option, OptionsModalPanel parent)
	{
		base.Initialize(option, parent);
		var textfieldAttribute = Option.OptionTypeAttribute as OptionTypeTextfieldAttribute;
		Diagnostics.Assert(textfieldAttribute != null);
		this.TextField.TextMaxLength = textfieldAttribute.MaxLength;
		this.TextField.ValidChars = textfieldAttribute.ValidChars;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.TextFieldLabel.Text = this.Option.GetValue<string>();
	}

	/// <summary>
	/// The label text is committed only when focus leaves the field, and then the parent panel is
	/// notified.
	/// </summary>
	private void OnTextFieldFocusLost(GameObject obj)
	{
		this.Option.Value = this.TextFieldLabel.Text;
		this.parent.OnOptionChanged(this.Option);
	}

	/// <summary>
	/// Validating only drops focus from the field.
	/// </summary>
	private void OnValidateTextField(GameObject obj)
	{
		AgeManager.Instance.FocusedControl = null;
	}
}
