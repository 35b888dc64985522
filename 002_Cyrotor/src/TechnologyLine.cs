/*
 * A list row that shows one technology's name, era, small icon and tooltip, filled in by
 * RefreshContent. Selection is shared through the static CurrentTechnology field. A double click
 * always selects this row's technology, while a switch toggles it on or off, and both then notify
 * the owning TechnologyListPanel. RefreshContent must run before either handler, since it stores
 * the technology and parent they use.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TechnologyLine : MonoBehaviour
{
	/// <summary>
	/// Static, so every TechnologyLine reads and writes the same selection; OnSwitchLine compares
	/// against it to choose between selecting and deselecting.
	/// </summary>
	public static ConstructibleElement CurrentTechnology;

	public AgePrimitiveLabel TechnologyNameLabel;

	public AgePrimitiveImage TechnologyImage;

	public AgePrimitiveLabel EraLabel;

	public AgeControlButton DoubleClickButton;

	public AgeControlToggle SelectionToggle;

	private TechnologyListPanel parent;

	public DepartmentOfScience.ConstructibleElement Technology
	{
		get;
		private set;
	}

	public IComparable Comparable
	{
		get;
		set;
	}

	public AgeTransform AgeTransform
	{
		get
		{
			AgeTransform component = this.GetComponent<AgeTransform>();
			if (component == null)
			{
				// The assert only fires when the component is missing, and the null is still
				// returned to the caller.
				Diagnostics.Assert(component != null, "The TechnologyLine does not contain a AgeTransform component");
			}
			return component;
		}
	}

	public bool ReadOnly
	{
		get;
		set;
	}

	public void RefreshContent(DepartmentOfScience.ConstructibleElement technology, IGuiPanelHelper guiPanelHelper, TechnologyListPanel parent, Empire empire)
	{
		this.Technology = technology;
		// The cast yields null when the element is not a TechnologyDefinition, and that null is
		// passed to the era, image and tooltip helpers.
		TechnologyDefinition technologyDefinition = this.Technology as TechnologyDefinition;
		this.parent = parent;
		this.AgeTransform.Enable = true;
		this.AgeTransform.StopSearchingForTooltips = false;
		// Clearing first means nothing from an earlier refresh stays in the tooltip that
		// BuildTechnologyTooltip fills.
		this.AgeTransform.AgeTooltip.Content = string.Empty;
		GuiElement guiElement;
		// The name label changes only when a GuiElement is found for the technology name;
		// otherwise it keeps its previous text.
		if (this.TechnologyNameLabel != null && guiPanelHelper.TryGetGuiElement(this.Technology.Name, out guiElement))
		{
			this.TechnologyNameLabel.Text = guiElement.Title;
		}
		if (this.EraLabel != null)
		{
			this.EraLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationSimpleEraNumberFormat"), AgeUtils.ToRoman(DepartmentOfScience.GetTechnologyEraNumber(technologyDefinition)));
		}
		if (this.TechnologyImage != null)
		{
			this.TechnologyImage.Image = DepartmentOfScience.GetTechnologyImage(technologyDefinition, GuiPanel.IconSize.Small);
		}
		DepartmentOfScience.BuildTechnologyTooltip(technologyDefinition, empire, this.AgeTransform.AgeTooltip, MultipleConstructibleTooltipData.TechnologyState.Normal);
		// Every refresh leaves the row unchecked, even when CurrentTechnology still holds this
		// technology.
		this.SelectionToggle.State = false;
	}

	private void OnDoubleClickLineCB(GameObject obj)
	{
		// Unlike OnSwitchLine, a double click never clears the selection.
		TechnologyLine.CurrentTechnology = this.Technology;
		this.SelectionToggle.State = true;
		if (this.parent != null)
		{
			this.parent.OnDoubleClickLine();
		}
	}

	private void OnSwitchLine(GameObject obj)
	{
		// Switching the row that is already current clears the shared selection and unchecks it;
		// any other technology becomes current.
		if (this.Technology != TechnologyLine.CurrentTechnology)
		{
			TechnologyLine.CurrentTechnology = this.Technology;
			this.SelectionToggle.State = true;
		}
		else
		{
			TechnologyLine.CurrentTechnology = null;
			this.SelectionToggle.State = false;
		}
		if (this.parent != null)
		{
			this.parent.OnToggleLine();
		}
	}
}
