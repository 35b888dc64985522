/*
 * Shows a unit design's name, portrait, description, affinity and class inside the unit design
 * modal, and lets the player name the design. The modal calls Bind first, then shows the panel
 * with the design as its only parameter. OnShow fills the widgets through RefreshContent and
 * checks the name. Text-field callbacks pass edits to ValidateDesignName, which tints the name and
 * reports validity to the parent, and to ChangeDesignNameIfValid, which saves a trimmed name or
 * restores the stored one. Name checks apply only in the modal's create mode; otherwise every name
 * is accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class UnitInfoPanel : GuiPanel
{
	public UnitInfoPanel()
	{
	}

	/// <summary>
	/// Copied into the text field's maximum length in OnLoad, so changing it afterwards does not
	/// affect a field that is already loaded.
	/// </summary>
	public static int DesignNameMaxLength = 20;

	public UnitDesign UnitDesign { get; private set; }

	private bool IsNameValid
	{
		get;
		set;
	}

	/// <summary>
	/// Must run before any name is checked or saved, because those steps use parent and
	/// unitDesignDatabase; Unbind sets both to null again.
	/// </summary>
	public void Bind(UnitDesignModalPanel parent, Empire empire)
	{
		this.parent = parent;
		this.unitDesignDatabase = empire.GetAgency<DepartmentOfDefense>();
	}

	public void Unbind()
	{
		this.unitDesignDatabase = null;
		this.parent = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
        // In create mode an empty label gets the localized placeholder prompt, which
        // IsDesignNameAlreadyUsed then treats as taken; outside create mode the label always shows
        // the design's truncated title.
        if (this.GuiService.GetGuiPanel<UnitDesignModalPanel>().CreateMode)
        {
            if (string.IsNullOrEmpty(this.UnitName.Text))
            {
                this.UnitName.Text = AgeLocalizer.Instance.LocalizeString("%UnitDesignEnterName");
            }
        }
        else
        {
            this.UnitName.Text = GuiUnitDesign.GetTruncatedTitle(this.UnitDesign, UnitName);
        }
        GuiElement guiElement;
        // Portrait and description come from the GUI element keyed by the body definition name;
        // when there is none, the portrait is cleared but the earlier description text stays.
        if ( base.GuiService.GuiPanelHelper.TryGetGuiElement( this.UnitDesign.UnitBodyDefinition.Name, out guiElement))
        {
            Texture2D texture;
            if ( base.GuiService.GuiPanelHelper.TryGetTextureFromIcon( guiElement, GuiPanel.IconSize.Large, out texture))
            {
                this.UnitPortrait.Image = texture;
            }
            // The height is zeroed before the new text is set, and the scroll view is reset to the
            // top once the text is in.
            this.UnitDescriptionLabel.AgeTransform.Height = 0f;
            this.UnitDescriptionLabel.Text = guiElement.Description;
            this.UnitDescriptionScrollView.ResetUp();
        }
        else
        {
            this.UnitPortrait.Image = null;
        }
        this.ShowUnitDesignAffinity();
		this.ShowUnitDesignClass();
    }

	protected override IEnumerator OnHide(bool instant)
	{
		// Clearing UnitDesign makes ChangeDesignNameIfValid return early if a focus callback fires
		// after the panel is hidden.
		this.UnitNameTF.AgeTransform.Enable = false;
		this.UnitDesign = null;
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Only a UnitDesign is accepted; a null or other object hides the panel again instead of
		// refreshing.
		Diagnostics.Assert(parameters.Length == 1, "Invalid parameters in UnitInfoPanel.OnShow");
		this.UnitDesign = (parameters[0] as UnitDesign);
		if (this.UnitDesign == null)
		{
			this.Hide(false);
		}
		else
		{
			this.RefreshContent();
            this.ValidateDesignName();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.UnitNameTF.ValidChars = AgeLocalizer.Instance.LocalizeString("%UnitDesignValidChars");
		// LocalizeString evidently returns the key unchanged when no entry exists, so equality
		// with the key signals missing localization.
		Diagnostics.Assert(this.UnitNameTF.ValidChars != "%UnitDesignValidChars", "No localization found for %UnitDesignValidChars");
        this.UnitNameTF.TextMaxLength = UnitInfoPanel.DesignNameMaxLength;
	}

	/// <summary>
	/// An invalid name is rolled back to the stored UserDefinedName, and an empty result shows the
	/// placeholder again; whenever a design is present, the parent is told afterwards.
	/// </summary>
	private void ChangeDesignNameIfValid()
    {
        if (this.UnitDesign == null)
        {
            return;
        }
        if (this.ValidateDesignName())
        {
            this.UnitDesign.UserDefinedName = this.UnitName.Text.Trim();
        }
        else
        {
            this.UnitName.Text = this.UnitDesign.UserDefinedName;
        }
        if (string.IsNullOrEmpty(this.UnitName.Text))
        {
            this.UnitName.Text = AgeLocalizer.Instance.LocalizeString("%UnitDesignEnterName");
        }
        this.parent.OnChangeDesignName();
    }

	private bool IsDesignNameAlreadyUsed()
	{
        // The comparison ignores case and surrounding spaces: "  Scout " becomes "scout" and
        // clashes with any other design whose name, localized name or GUI title lowercases to
        // "scout".
        string enteredName = this.UnitName.Text.Trim().ToLower();
        // The placeholder prompt itself counts as taken, so it can never be saved as a real name.
        if (enteredName == AgeLocalizer.Instance.LocalizeString("%UnitDesignEnterName").ToLower())
        {
            return true;
        }
        IEnumerable<UnitDesign> registeredUnitDesignsAsEnumerable = this.unitDesignDatabase.GetRegisteredUnitDesignsAsEnumerable();
        using (IEnumerator<UnitDesign> enumerator = registeredUnitDesignsAsEnumerable.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                UnitDesign unitDesign = enumerator.Current;
                // The design being edited is skipped so that its own current name does not count
                // as a clash.
                if (unitDesign != this.UnitDesign)
                {
                    if (unitDesign.Name.ToString().ToLower() == enteredName)
                    {
                        return true;
                    }
                    if (unitDesign.LocalizedName.ToLower() == enteredName)
                    {
                        return true;
                    }
                    GuiElement guiElement;
                    if (base.GuiService.GuiPanelHelper.TryGetGuiElement(unitDesign.Name, out guiElement))
                    {
                        string localizedTitle = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
                        if (localizedTitle.ToLower() == enteredName.ToLower())
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
	}

	private void OnChangeNameCB(GameObject obj)
	{
		this.ValidateDesignName();
	}

	private void OnNameFocusCB(GameObject obj)
	{
		// Focusing a field that shows only the placeholder empties it so the player types from
		// scratch.
		if (this.UnitName.Text == AgeLocalizer.Instance.LocalizeString("%UnitDesignEnterName"))
		{
			this.UnitNameTF.ReplaceInputText(string.Empty);
		}
	}

	private void OnNameFocustLostCB(GameObject obj)
	{
        this.ChangeDesignNameIfValid();
	}

	private void OnValidateNameCB(GameObject obj)
	{
		// Pressing validate drops keyboard focus, then saves the name the same way losing focus
		// does.
		AgeManager.Instance.FocusedControl = null;
		this.ChangeDesignNameIfValid();
	}

	private void ShowUnitDesignAffinity()
    {
        // Only the first descriptor of type Affinity that has a GUI element is shown; if none
        // matches, the faction label keeps its previous text and tooltip.
        IEnumerable<SimulationDescriptor> descriptors = ((IDescriptorEffectProvider)this.UnitDesign.UnitBodyDefinition).GetDescriptors();
        foreach (SimulationDescriptor simulationDescriptor in descriptors)
        {
            GuiElement guiElement;
            if (simulationDescriptor.Type == "Affinity" && base.GuiService.GuiPanelHelper.TryGetGuiElement(simulationDescriptor.Name, out guiElement))
            {
                this.UnitFaction.Text = guiElement.Title;
                this.UnitFaction.AgeTransform.AgeTooltip.Content = guiElement.Description;
                return;
            }
        }
	}

	private void ShowUnitDesignClass()
	{
        GuiElement guiElement;
        if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.UnitDesign.UnitBodyDefinition.SubCategory, out guiElement))
        {
			// The localized class title is truncated with '.' using the UnitName label as the
			// measuring control, and the result lands in temp.
			AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.UnitName, out this.temp, '.');
			this.UnitClass.Text = this.temp;
            this.UnitClass.AgeTransform.AgeTooltip.Content = guiElement.Description;
        }
        else
        {
            this.UnitClass.Text = string.Empty;
        }
    }

	private bool ValidateDesignName()
	{
		// Outside create mode the selection frame is made fully transparent and the parent is
		// always told the name is valid.
		if (!this.GuiService.GetGuiPanel<UnitDesignModalPanel>().CreateMode)
		{
			this.UnitName.TintColor = Color.white;
			this.UnitNameSelectionFrame.TintColor = new Color(1f, 1f, 1f, 0f);
            this.UnitNameTooltip.Content = "%UnitDesignNameDescription";
            this.parent.SetNameValid(true);
			return true;
		}
		bool isNameValid = true;
		if (this.UnitName.Text.Trim().Length == 0)
		{
			isNameValid = false;
			this.UnitNameTooltip.Content = "%UnitDesignNameCannotBeEmptyDescription";
		}
		else
		{
			if (this.IsDesignNameAlreadyUsed())
			{
				isNameValid = false;
				this.UnitNameTooltip.Content = "%UnitDesignNameAlreadyExistsDescription";
			}
		}
		// A valid name gets white tints and its own tooltip; an invalid one keeps the empty or
		// duplicate tooltip set above and turns red.
		if (isNameValid)
		{
			this.UnitName.TintColor = Color.white;
			this.UnitNameSelectionFrame.TintColor = Color.white;
			this.UnitNameTooltip.Content = "%UnitDesignNameCannotBeChangedDescription";
            this.parent.SetNameValid(true);
		}
		else
		{
			this.UnitName.TintColor = Color.red;
			this.UnitNameSelectionFrame.TintColor = Color.red;
			this.parent.SetNameValid(false);
		}
		return isNameValid;
	}

	public AgeControlTextField UnitNameTF;

	public AgePrimitiveLabel UnitName;

	public AgePrimitiveImage UnitNameSelectionFrame;

	public AgeTooltip UnitNameTooltip;

	public AgePrimitiveLabel UnitFaction;

	public AgePrimitiveLabel UnitClass;

	public AgePrimitiveImage UnitPortrait;

	public AgeControlScrollView UnitDescriptionScrollView;

	public AgePrimitiveLabel UnitDescriptionLabel;

	private UnitDesignModalPanel parent;

	private IUnitDesignDatabase unitDesignDatabase;

	/// <summary>
	/// Scratch output for AgeUtils.TruncateString, overwritten on each class refresh.
	/// </summary>
	private string temp = string.Empty;
}
