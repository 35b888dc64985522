/*
 * Lays out one infiltration action line. Initialize must run first to store the GUI service and
 * cache this object's AgeTransform. Show then fills the title, description and optional cost, and
 * sizes the item. The layout is stacked top-down: the title, then the description sized from its
 * wrapped lines, then the cost group placed directly below both.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;

public class InfiltrationActionItem : Behaviour
{
	public AgePrimitiveLabel InfiltrationActionTitle;

	public AgePrimitiveLabel InfiltrationActionDescription;

	public AgeTransform CostGroup;

	public AgePrimitiveLabel CostTitle;

	public AgePrimitiveLabel CostValue;

	private Cyrotor.Unity.Gui.IGuiService guiService;

	public AgeTransform AgeTransform
	{
		get;
		private set;
	}

	public void Initialize(Cyrotor.Unity.Gui.IGuiService guiService)
	{
		this.guiService = guiService;
		this.AgeTransform = base.GetComponent<AgeTransform>();
	}

	public void Show(Empire activeEmpire, InfiltrationAction infiltrationAction, GuiInfiltrationActionGroup group, int index)
	{
		GuiElement guiElement;
		GuiInfiltrationActionGroup.ComputeInfiltrationActionGuiElement(this.guiService, infiltrationAction, out guiElement);
		// The height is zeroed before the new text is set, then recomputed below from the
		// resulting line count.
		this.InfiltrationActionDescription.AgeTransform.Height = 0f;
		this.InfiltrationActionTitle.Text = AgeLocalizer.Instance.LocalizeString("%EffectPerLevelTitle").Replace("$LevelNumber", infiltrationAction.Level.ToString());
		this.InfiltrationActionDescription.Text = GuiInfiltrationActionGroup.GenerateInfiltrationElementDescription(activeEmpire, infiltrationAction, guiElement);
		// Example: a line height of 20 with 3 wrapped lines gives a description height of 60.
		this.InfiltrationActionDescription.AgeTransform.Height = this.InfiltrationActionDescription.Font.LineHeight * this.InfiltrationActionDescription.TextLines.Count;
		this.CostGroup.Y = this.InfiltrationActionTitle.AgeTransform.Height + this.InfiltrationActionDescription.AgeTransform.Height;
		// At this point the item's height covers only the title and description; the cost row's
		// height is added only when a cost exists.
		this.AgeTransform.Height = this.CostGroup.Y;
		this.CostGroup.Visible = false;
		// index selects this action's entry in the group's cost strings. A null or empty entry
		// hides the cost group and clears its value.
		if (!string.IsNullOrEmpty(group.InfiltrationActionCostString[index]))
		{
			this.CostValue.Text = group.InfiltrationActionCostString[index];
			this.AgeTransform.Height += this.CostTitle.AgeTransform.Height;
			this.CostGroup.Visible = true;
		}
		else
		{
			this.CostValue.Text = string.Empty;
		}
	}
}
