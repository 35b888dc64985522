using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// The infiltration actions of one kind (those sharing a first name, one a level) as the espionage
/// panel lists them: the action of the highest level the spy's infiltration reaches (or the first
/// level if it reaches none), why it can't be done now, and what each level costs.
/// </summary>
public class GuiInfiltrationActionGroup
{
	public GuiInfiltrationActionGroup(string firstName)
	{
		this.FirstName = firstName;
		this.InfiltrationActions = new List<InfiltrationAction>();
		this.FailuresFlags = new List<StaticString>();
		this.InfiltrationActionCostString = new string[0];
	}

	public string FirstName { get; private set; }

	public List<InfiltrationAction> InfiltrationActions { get; private set; }

	public InfiltrationAction CurrentAction { get; private set; }

	public GuiElement GuiElement { get; private set; }

	public List<StaticString> FailuresFlags { get; private set; }

	/// <summary>
	/// The costs of each action of the group (by its index in InfiltrationActions), formatted.
	/// </summary>
	public string[] InfiltrationActionCostString { get; private set; }

	/// <summary>
	/// Whether the spy's infiltration reaches the level of the current action.
	/// </summary>
	public bool IsValid { get; private set; }

	/// <summary>
	/// The GUI element of the action (found by the action's name, else by its first name).
	/// </summary>
	public static bool ComputeInfiltrationActionGuiElement(Cyrotor.Unity.Gui.IGuiService guiService, InfiltrationAction infiltrationAction, out GuiElement guiElement)
	{
		guiElement = null;
		if (guiService == null || guiService.GuiPanelHelper == null || infiltrationAction == null)
		{
			return false;
		}
		if (guiService.GuiPanelHelper.TryGetGuiElement(infiltrationAction.Name, out guiElement))
		{
			return true;
		}
		return !string.IsNullOrEmpty(infiltrationAction.FirstName) && guiService.GuiPanelHelper.TryGetGuiElement(infiltrationAction.FirstName, out guiElement);
	}

	/// <summary>
	/// The description of the action as shown to the empire: its GUI element's description,
	/// localized, with the action's level in place of $Level.
	/// </summary>
	public static string GenerateInfiltrationElementDescription(Empire empire, InfiltrationAction infiltrationAction, GuiElement guiElement)
	{
		if (guiElement == null)
		{
			return (infiltrationAction != null) ? infiltrationAction.Name.ToString() : string.Empty;
		}
		string description = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
		if (infiltrationAction != null && description != null)
		{
			description = description.Replace("$Level", infiltrationAction.Level.ToString());
		}
		return description;
	}

	/// <summary>
	/// Picks the current action for the infiltration level, gathers why it can't be done in the
	/// context and formats the costs of every level (the shared InfiltrationAction.Context keeps
	/// the current action's costs).
	/// </summary>
	public void RefreshActionAvailability(DepartmentOfTheTreasury departmentOfTheTreasury, int infiltrationLevel, InterpreterContext interpreterContext, Cyrotor.Unity.Gui.IGuiService guiService)
	{
		this.FailuresFlags.Clear();
		this.CurrentAction = null;
		for (int index = 0; index < this.InfiltrationActions.Count; index++)
		{
			InfiltrationAction action = this.InfiltrationActions[index];
			if (action.Level <= infiltrationLevel && (this.CurrentAction == null || action.Level > this.CurrentAction.Level))
			{
				this.CurrentAction = action;
			}
		}
		this.IsValid = (this.CurrentAction != null);
		if (this.CurrentAction == null)
		{
			for (int index = 0; index < this.InfiltrationActions.Count; index++)
			{
				if (this.CurrentAction == null || this.InfiltrationActions[index].Level < this.CurrentAction.Level)
				{
					this.CurrentAction = this.InfiltrationActions[index];
				}
			}
		}
		GuiElement guiElement;
		GuiInfiltrationActionGroup.ComputeInfiltrationActionGuiElement(guiService, this.CurrentAction, out guiElement);
		this.GuiElement = guiElement;
		this.InfiltrationActionCostString = new string[this.InfiltrationActions.Count];
		if (this.CurrentAction == null)
		{
			return;
		}
		for (int index = 0; index < this.InfiltrationActions.Count; index++)
		{
			this.InfiltrationActions[index].ComputeConstructionCost(interpreterContext);
			this.InfiltrationActionCostString[index] = GuiInfiltrationActionGroup.FormatCosts(InfiltrationAction.Context.ConstructionCosts, guiService);
		}
		this.CurrentAction.ComputeConstructionCost(interpreterContext);
		if (interpreterContext != null)
		{
			List<StaticString> failureFlags = this.FailuresFlags;
			this.CurrentAction.CanExecute(interpreterContext, ref failureFlags);
		}
	}

	private static string FormatCosts(ConstructionCost[] costs, Cyrotor.Unity.Gui.IGuiService guiService)
	{
		if (costs == null || costs.Length == 0)
		{
			return string.Empty;
		}
		List<string> texts = new List<string>();
		for (int index = 0; index < costs.Length; index++)
		{
			string symbol = (guiService != null) ? guiService.FormatSymbol(costs[index].ResourceName) : costs[index].ResourceName.ToString();
			texts.Add(GuiFormater.FormatGui(costs[index].Value, false, true, false, 1) + symbol);
		}
		return string.Join(" ", texts.ToArray());
	}
}
