/*
 * Builds one settings tab for a single service type: it reads that service's options and creates
 * one row per option. The prefab for each row is chosen by the option's attribute type, and rows
 * are ordered by attribute priority. BackupSettings, CommitSettings and RestoreSettings walk the
 * same rows to store, apply or roll back values. When the service is the audio settings service
 * and audio could not start, RefreshContent shows an error and dims the list instead.
 */
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;
using System;
using System.Collections;
using System.Collections.Generic;

public class OptionsTabPanel : GuiPanel
{
	public AgeTransform OptionsTable;

	public AgeControlScrollView OptionsScrollView;

	public AgeTransform ErrorGroup;

	public AgePrimitiveLabel ErrorLabel;

	public UnityEngine.Transform OptionCheckboxPrefab;

	public UnityEngine.Transform OptionDropListPrefab;

	public UnityEngine.Transform OptionSliderPrefab;

	public UnityEngine.Transform OptionDoubleTextFieldsPrefab;

	private OptionsModalPanel parent;

	public Option[] Options
	{
		get;
		private set;
	}

	public IService ServiceProvider
	{
		get;
		private set;
	}

	/// <summary>
	/// Store runs on every row, so a later RestoreSettings can roll back every option in the tab.
	/// </summary>
	public void BackupSettings()
	{
		for (int i = 0; i < this.OptionsTable.GetChildren().Count; i++)
		{
			OptionAttributeItem optionItem = this.OptionsTable.GetChildren()[i].GetComponent<OptionAttributeItem>();
			optionItem.Option.Store();
		}
	}

	/// <summary>
	/// Only latent options are committed here. The result is true if at least one Commit returned
	/// true, and false for an empty table.
	/// </summary>
	public bool CommitSettings()
	{
		bool anyCommitted = false;
		for (int i = 0; i < this.OptionsTable.GetChildren().Count; i++)
		{
			OptionAttributeItem optionItem = this.OptionsTable.GetChildren()[i].GetComponent<OptionAttributeItem>();
			if (optionItem.Option.OptionTypeAttribute.Latent)
			{
				anyCommitted |= optionItem.Option.Commit();
			}
		}
		return anyCommitted;
	}

	public void RestoreSettings()
	{
		for (int i = 0; i < this.OptionsTable.GetChildren().Count; i++)
		{
			OptionAttributeItem optionItem = this.OptionsTable.GetChildren()[i].GetComponent<OptionAttributeItem>();
			optionItem.Option.Restore();
		}
	}

	/// <summary>
	/// Stops with a logged error if the type is null or no service is registered for it. Rows are
	/// then never created and Options stays unset.
	/// </summary>
	public void Initialize(Type typeOfServiceProvider, OptionsModalPanel parent)
	{
		if (typeOfServiceProvider == null)
		{
			global::Cyrotor.Diagnostics.LogError("Service provider type is null.");
			return;
		}
		this.ServiceProvider = global::Cyrotor.Unity.Framework.Services.GetService(typeOfServiceProvider);
		if (this.ServiceProvider == null)
		{
			global::Cyrotor.Diagnostics.LogError("Service provider is null for type '{0}'.", new object[]
			{
				typeOfServiceProvider
			});
			return;
		}
		this.Options = Option.GetOptions(this.ServiceProvider, typeOfServiceProvider, true, true);
		this.parent = parent;
		// The index is prefixed to each row name, so rows stay distinct even when option property
		// names repeat across attribute types.
		int optionIndex = 0;
		foreach (Option option in this.Options)
		{
			this.AddOptionTypeAttribute(optionIndex, option);
			optionIndex++;
		}
		if (this.OptionsTable.GetChildren().Count > 0)
		{
			// The height assumes every row matches the first one. For example, a 30 high row with
			// margin 2 and spacing 4 gives 36 per row, so five rows make 180.
			float rowHeight = this.OptionsTable.GetChildren()[0].Height + this.OptionsTable.VerticalMargin + this.OptionsTable.VerticalSpacing;
			this.OptionsTable.Height = rowHeight * this.OptionsTable.GetChildren().Count;
		}
		this.OptionsTable.ChildrenComparer = new OptionsTabPanel.AttributeItemsComparer();
		this.OptionsTable.Sort();
	}

	public override void RefreshContent()
	{
		List<OptionAttributeItem> children = this.OptionsTable.GetChildren<OptionAttributeItem>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].RefreshContent();
		}
		// Only an audio service that reports itself unavailable triggers the error state. Every
		// other provider clears it.
		if (this.ServiceProvider is IAudioSettingsService && !((IAudioSettingsService)this.ServiceProvider).IsAudioSettingsServiceAvailable)
		{
			this.ErrorGroup.Visible = true;
			this.ErrorGroup.Visible = true;
			this.OptionsScrollView.AgeTransform.Alpha = 0.3f;
			// The label height is reset before ForceText, and the top offset is then taken from
			// the height after ForceText, shifting the label up by half of it.
			this.ErrorLabel.AgeTransform.Height = 0f;
			this.ErrorLabel.ForceText("%OptionErrorCouldNotInitializeSoundSystem");
			this.ErrorLabel.AgeTransform.PixelOffsetTop = -this.ErrorLabel.AgeTransform.Height / 2f;
			return;
		}
		this.ErrorGroup.Visible = false;
		this.OptionsScrollView.AgeTransform.Alpha = 1f;
	}

	public override void Show(params object[] parameters)
	{
		// Incoming parameters are ignored, and content is refreshed right after the base show.
		base.Show(new object[0]);
		this.RefreshContent();
	}

	protected override void OnUnload()
	{
		this.OptionsTable.DestroyAllChildren();
		base.OnUnload();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		yield break;
	}

	private void AddOptionTypeAttribute(int index, Option option)
	{
		UnityEngine.Transform prefab = null;
		string itemName = string.Empty;
		if (option.OptionTypeAttribute is OptionTypeDropListAttribute)
		{
			prefab = this.OptionDropListPrefab;
			itemName = index.ToString() + option.PropertyName + "DropList";
		}
		else if (option.OptionTypeAttribute is OptionTypeSliderAttribute)
		{
			prefab = this.OptionSliderPrefab;
			itemName = index.ToString() + option.PropertyName + "Slider";
		}
		else if (option.OptionTypeAttribute is OptionTypeToggleAttribute)
		{
			prefab = this.OptionCheckboxPrefab;
			itemName = index.ToString() + option.PropertyName + "Checkbox";
		}
		else if (option.OptionTypeAttribute is OptionTypeTextfieldAttribute)
		{
			prefab = this.OptionDoubleTextFieldsPrefab;
			itemName = index.ToString() + option.PropertyName + "TextField";
		}
		else
		{
			// Key mapping options reuse the double text field prefab. Any other unknown attribute
			// is logged and gets no row.
			if (!(option.OptionTypeAttribute is OptionTypeKeyMappingAttribute))
			{
				global::Cyrotor.Diagnostics.LogError("Unsupported attribute (type: '{0}') for option (name: '{1}').", new object[]
				{
					option.OptionTypeAttribute.GetType(),
					option.PropertyName
				});
				return;
			}
			prefab = this.OptionDoubleTextFieldsPrefab;
			itemName = index.ToString() + option.PropertyName + "KeyMapping";
		}
		AgeTransform ageTransform = this.OptionsTable.InstanciateChild(prefab, itemName);
		global::Cyrotor.Diagnostics.Assert(ageTransform != null, "Failed to instanciate the option type attribute (name: '{0}') from prefab (name: '{1}').", new object[]
		{
			itemName,
			prefab.name
		});
		OptionAttributeItem optionItem = ageTransform.GetComponent<OptionAttributeItem>();
		global::Cyrotor.Diagnostics.Assert(optionItem != null, "Failed to retrieve the item component in the instanciated prefab (name: '{0}') from prefab (name: '{1}').", new object[]
		{
			prefab.name
		});
		optionItem.Initialize(option, parent);
	}

	/// <summary>
	/// Orders rows by ascending attribute priority. A row whose option is null on the left sorts
	/// first, which is checked before the right side.
	/// </summary>
	private class AttributeItemsComparer : IComparer<AgeTransform>
	{
		public int Compare(AgeTransform left, AgeTransform right)
		{
			OptionAttributeItem leftItem = left.GetComponent<OptionAttributeItem>();
			OptionAttributeItem rightItem = right.GetComponent<OptionAttributeItem>();
			if (leftItem.Option == null)
			{
				return -1;
			}
			if (rightItem.Option == null)
			{
				return 1;
			}
			return leftItem.Option.OptionTypeAttribute.Priority.CompareTo(rightItem.Option.OptionTypeAttribute.Priority);
		}
	}
}
