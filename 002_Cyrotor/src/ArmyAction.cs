/*
 * Defines the base army action, a constructible element whose costs and prerequisites decide
 * whether an army may act. Callers ask CanExecute, which appends reason keys to a failure list and
 * can still return true, or MayExecuteSomewhereLater for a flag-free answer, then call Execute,
 * which subclasses override to post orders. The cost helpers total the Costs entries per resource,
 * and the protected checks compare those totals against the army's action points or the empire's
 * treasury. SpendSomeNumberOfActionPoints writes spent points back onto a garrison's units or onto
 * a single simulation object.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ArmyAction : ConstructibleElement
{
	/// <summary>
	/// The constructor uses this as both Category and TooltipClass, so every instance shares this
	/// category name.
	/// </summary>
	public static readonly string ReadonlyCategory = "ArmyAction";

	public static readonly StaticString NoCanDoWhileSystemError = new StaticString("ArmyActionSystemError");

	public static readonly StaticString NoCanDoWhileMoving = new StaticString("ArmyActionMoving");

	// CanExecute returns false immediately if this check fails
	public static readonly StaticString NoCanDoWhileHidden = new StaticString("ArmyActionHidden");

	public static readonly StaticString NoCanDoWhileWorkInProgress = new StaticString("WIP");
	
	public static readonly StaticString NoCanDoWhileLockedInBattle = new StaticString("ArmyLockedInBattle");

	public static readonly StaticString NoCanDoWhileSailsSet = new StaticString("ArmySetSails");
	
	public static readonly StaticString NoCanDoWhileNotEnoughActionPointsLeft = new StaticString("ArmyNotEnoughActionPoints");
	
	public static readonly StaticString NoCanDoWhileNotEnoughResources = new StaticString("ArmyActionNotEnoughResources");
	
	public static readonly StaticString NoCanDoWhileTutorial = new StaticString("ArmyActionTutorialLocked");
	
	public static readonly StaticString NoCanDoWhileSieging = new StaticString("ArmyActionSieging");

	public static readonly StaticString NoCanDoWhilePillaging = new StaticString("ArmyActionPillaging");

	public static readonly StaticString NoCanDoWhileAspirating = new StaticString("ArmyActionAspirating");

	public static readonly StaticString NoCanDoWhileDismantlingDevice = new StaticString("ArmyActionDismantlingDevice");

	public static readonly StaticString NoCanDoWhileOnFrozenWaterTile = new StaticString("ArmyActionOnFrozenWaterTile");

	public static readonly StaticString NoCanDoWhileSeafaring = new StaticString("ArmySeafaring");

	public static readonly StaticString CannotAfford = new StaticString("ArmyActionCannotAfford");

	/// <summary>
	/// Static list shared by all actions and armies; ArmyAction_Aspirate clears it before posting a
	/// start order.
	/// </summary>
	public static List<StaticString> FailureFlags = new List<StaticString>();
	[XmlElement]
	public string AnimationParameterName { get; set; }

	[XmlElement]
	public string AnimationParameterType { get; set; }

	[XmlElement]
	public string WorldFX { get; set; }

	public ArmyAction()
	{
		Category = ReadonlyCategory; 
		DefaultClass = "ClassEmpire";
		TooltipClass = ReadonlyCategory;
	}
	
	/// <summary>
	/// Adds the amount to ActionPointsSpent. Zero does nothing and a negative amount throws. A
	/// garrison gets the amount added on each of its units. Any other wrapper is changed only when
	/// its property exists and has literal composition; otherwise nothing happens.
	/// </summary>
	public static void SpendSomeNumberOfActionPoints(IGameEntity gameEntity, float numberOfActionPointsToSpend)
	{
		if (gameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}
		if (numberOfActionPointsToSpend < 0f)
		{
			throw new ArgumentOutOfRangeException("actionPoints");
		}
		if (numberOfActionPointsToSpend > 0f)
		{
			if (gameEntity is Garrison garrison)
			{
				foreach (Unit unit in garrison.Units)
				{
					float actionPointsSpent = unit.GetPropertyValue(SimulationProperties.ActionPointsSpent);
					actionPointsSpent += numberOfActionPointsToSpend;
					unit.SetPropertyBaseValue(SimulationProperties.ActionPointsSpent, actionPointsSpent);
				}
				// Refresh is called once, after every unit has been updated, not once per unit.
				garrison.Refresh(false);
			}
			else if (gameEntity is SimulationObjectWrapper simulationObjectWrapper)
			{
				SimulationProperty property = simulationObjectWrapper.SimulationObject.GetProperty(SimulationProperties.ActionPointsSpent);
				if (property != null && property.PropertyDescriptor != null && property.PropertyDescriptor.Composition == SimulationPropertyComposition.Literal)
				{
					float actionPointsSpent = property.Value;
					actionPointsSpent += numberOfActionPointsToSpend;
					simulationObjectWrapper.SetPropertyBaseValue(SimulationProperties.ActionPointsSpent, actionPointsSpent);
				}
			}
		}
	}

	/// <summary>
	/// A null army, a missing empire or an empire that is not major fails at once with a system
	/// error. The moving and tutorial checks only add flags and still return true, so callers must
	/// inspect failureFlags as well as the result. failureFlags must not be null.
	/// </summary>
	public virtual bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (army == null || army.Empire == null || !(army.Empire is MajorEmpire))
		{
			failureFlags.Add(NoCanDoWhileSystemError);
			return false;
		}
		// Only an army that is moving and still has movement left is flagged.
		if (army.IsMoving && army.SimulationObject.GetPropertyValue(SimulationProperties.Movement) > 0f)
		{
			failureFlags.Add(NoCanDoWhileMoving);
		}
		if (!this.CheckPrerequisites(army))
		{ // checks this's (action's) inner-prereqs against the army in question
			failureFlags.Add(NoCanDoWhileHidden);
			return false;
		}
		// The tutorial value is keyed by the concrete type's full name. A flag is added only when
		// a value exists and is false, so a missing key leaves the action unlocked.
		if (TutorialManager.IsActivated)
		{
			IGameService gameService = Services.GetService<IGameService>();
			if (gameService != null && gameService.Game != null && gameService.Game is Game)
			{
				ITutorialService tutorialService = gameService.Game.Services.GetService<ITutorialService>();
				bool isUnlocked = false;
				if (tutorialService != null && tutorialService.TryGetValue<bool>(GetType().ToString(), out isUnlocked) && !isUnlocked)
				{
					failureFlags.Add(NoCanDoWhileTutorial);
				}
			}
		}
		return true;
	}
	
	public virtual StaticString MouseCursorKey()
	{
		return null;
	}
	
	/// <summary>
	/// Runs the same prerequisite and tutorial tests as CanExecute, but adds no flags and skips the
	/// army, empire and moving checks. Here a locked tutorial returns false.
	/// </summary>
	public virtual bool MayExecuteSomewhereLater(Army army)
	{
		if (!this.CheckPrerequisites(army))
		{
			return false;
		}
		if (TutorialManager.IsActivated)
		{
			IGameService gameService = Services.GetService<IGameService>();
			if (gameService != null && gameService.Game != null && gameService.Game is Game)
			{
				ITutorialService tutorialService = gameService.Game.Services.GetService<ITutorialService>();
				bool isUnlocked = false;
				if (tutorialService != null && tutorialService.TryGetValue<bool>(GetType().ToString(), out isUnlocked) && !isUnlocked)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// The base does nothing and leaves ticket null; subclasses post their orders here.
	/// </summary>
	public virtual void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
	}
	
	/// <summary>
	/// Convenience overload that discards the ticket and passes no handler.
	/// </summary>
	public virtual void Execute(Army army, PlayerController playerController, params object[] parameters)
	{
		Ticket ticket;
		this.Execute(army, playerController, out ticket, null, parameters);
	}
	
	public virtual string FormatDescription(string description)
	{
		return description;
	}

	public float GetCostInActionPoints()
	{
		return GetCostForResource(Unit.ResourceNameActionPoint);
	}
	
	/// <summary>
	/// Sums every cost entry with this resource name. For example, entries of 1 and 2 action points
	/// plus 5 of another resource give 3 for action points. With no Costs or no match the result is
	/// 0.
	/// </summary>
	public float GetCostForResource(string resource)
	{
		if (this.Costs != null)
		{
			float totalCost = 0f;
			for (int i = 0; i < this.Costs.Length; i++)
			{
				IConstructionCost constructionCost = this.Costs[i];
				if (constructionCost.ResourceName == resource)
				{
					float cost = constructionCost.GetValue();
					totalCost += cost;
				}
			}
			return totalCost;
		}
		return 0f;
	}
	
	public virtual bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
	{
		return false; // action template has no concern
	}
	
	public virtual bool IsConcernedByResource(Army army, StaticString resourcePropertyName)
	{
		return false;
	}
	
	/// <summary>
	/// Passes when the cost fits the points left. With cost 2, maximum 5 and 4 spent, only 1 point
	/// remains, so the check fails. A zero cost always passes.
	/// </summary>
	protected bool CheckActionPointsPrerequisites(SimulationObjectWrapper context)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		float costInActionPoints = this.GetCostInActionPoints();
		if (costInActionPoints > 0f)
		{
			float maximumActionPoints = context.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
			float actionPointsSpent = context.GetPropertyValue(SimulationProperties.ActionPointsSpent);
			if (costInActionPoints > maximumActionPoints - actionPointsSpent)
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Every prerequisite must pass against the context; when none are configured, the check
	/// passes.
	/// </summary>
	protected bool CheckPrerequisites(SimulationObjectWrapper context)
	{
		if (this.Prerequisites == null || this.Prerequisites.Length == 0)
		{
			return true;
		}
		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			if (!this.Prerequisites[i].Check(context))
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Checks each resource other than action points against the empire's treasury. Because
	/// GetCostForResource totals all entries with a name, a resource listed twice is checked twice,
	/// each time against its full total.
	/// </summary>
	protected bool CheckResourcesPrerequisites(Army army)
	{
		if (army == null)
		{
			throw new ArgumentNullException("army");
		}
		Empire empire = army.Empire;
		Diagnostics.Assert(empire != null);
		if (this.Costs == null)
		{
			return true;
		}
		for (int i = 0; i < this.Costs.Length; i++)
		{
			IConstructionCost constructionCost = this.Costs[i];
			string resourceName = constructionCost.ResourceName;
			// Empty names and action points are skipped here; action points are compared against
			// the army's own properties in CheckActionPointsPrerequisites.
			if (string.IsNullOrEmpty(resourceName) || resourceName.Equals((string)DepartmentOfTheTreasury.Resources.ActionPoint))
			{
				continue;
			}
			float costForResource = this.GetCostForResource(resourceName);
			if (costForResource == 0f)
			{
				continue;
			}
			DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			float stockValue = 0f;
			// The stock value itself is never compared. A failed lookup alone logs a warning and
			// rejects, and CanAfford decides whether the amount is covered.
			if (!departmentOfTheTreasury.TryGetResourceStockValue(empire.SimulationObject, resourceName, out stockValue, false))
			{
				Diagnostics.LogWarning("Could not get the resource '{0}' stock value.", new object[]
				{
					resourceName
				});
				return false;
			}
			if (!departmentOfTheTreasury.CanAfford(costForResource, resourceName))
			{
				return false;
			}
		}
		return true;
	}

}
