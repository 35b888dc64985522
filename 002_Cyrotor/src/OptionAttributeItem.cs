/*
 * Base row for one option in the options panel. Initialize stores the option and the parent panel,
 * sets a localization key as the title, and adds a description tooltip when one exists.
 * CheckConstraint sets the row's enable and visibility state from the option's constraint. The
 * checkbox and drop-list rows extend this class and call these bases first.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;
using UnityEngine;

public class OptionAttributeItem : MonoBehaviour
{
	public AgePrimitiveLabel TitleLabel;

	protected OptionsModalPanel parent;

	public Option Option
	{
		get;
		protected set;
	}

	public virtual void Initialize(Option option, OptionsModalPanel parent)
	{
		Cyrotor.Diagnostics.Assert(option != null);
		this.Option = option;
		this.parent = parent;
		this.TitleLabel.Text = "%Option" + this.Option.OptionTypeAttribute.Title + "Title";
		string text = "%Option" + this.Option.OptionTypeAttribute.Title + "Description";
		// The tooltip is set only when localizing the key gives text different from the key
		// itself; for title VSync, %OptionVSyncDescription must resolve to a translation.
		if (text != AgeLocalizer.Instance.LocalizeString(text))
		{
			this.TitleLabel.AgeTransform.AgeTooltip.Content = text;
		}
		this.CheckConstraint();
	}

	public virtual void RefreshContent()
	{
		this.CheckConstraint();
	}

	public virtual bool CheckConstraint()
	{
		// Unconstrained options leave the row untouched. Success shows and enables the row, Hidden
		// hides it but keeps it enabled, and any other result shows it disabled. Every path
		// returns true.
		if (this.Option != null && this.Option.Constrained)
		{
			Cyrotor.Unity.Options.OptionTypeConstrainedResult optionTypeConstrainedResult = this.Option.CheckConstraint();
			if (optionTypeConstrainedResult == Cyrotor.Unity.Options.OptionTypeConstrainedResult.Success)
			{
				base.GetComponent<AgeTransform>().Enable = true;
				base.GetComponent<AgeTransform>().Visible = true;
			}
			else if (optionTypeConstrainedResult == Cyrotor.Unity.Options.OptionTypeConstrainedResult.Hidden)
			{
				base.GetComponent<AgeTransform>().Enable = true;
				base.GetComponent<AgeTransform>().Visible = false;
			}
			else
			{
				base.GetComponent<AgeTransform>().Enable = false;
				base.GetComponent<AgeTransform>().Visible = true;
			}
		}
		return true;
	}
}
