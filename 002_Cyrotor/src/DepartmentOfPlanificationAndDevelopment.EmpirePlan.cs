using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The empire plans: for each class of plans, the plan (a level of the class) that works for the
/// empire, level 0 until another is chosen. On the turn of choice, the last turn of each period,
/// the player orders the plans wanted (OrderChangeEmpirePlan): each becomes the class's projected
/// plan, its cost taken from the empire's stock (what an earlier order of the same class took is
/// given back); when that turn ends, the projected plans become the current ones and their
/// descriptors go to the empire plan's simulation object.
/// </summary>
[OrderProcessor(typeof(OrderChangeEmpirePlan), "ChangeEmpirePlan")]
public partial class DepartmentOfPlanificationAndDevelopment : IEmpirePlanProvider
{
	private readonly Dictionary<StaticString, EmpirePlanDefinition> currentEmpirePlanDefinitions = new Dictionary<StaticString, EmpirePlanDefinition>();

	private readonly Dictionary<StaticString, EmpirePlanDefinition> projectedEmpirePlanDefinitions = new Dictionary<StaticString, EmpirePlanDefinition>();

	/// <summary>
	/// What the orders of this period took from the empire's stock, for each class.
	/// </summary>
	private readonly Dictionary<StaticString, ConstructionResourceStock[]> empirePlanInvestments = new Dictionary<StaticString, ConstructionResourceStock[]>();

	/// <summary>
	/// Raised when a plan is ordered (it becomes its class's projected plan) and when the projected
	/// plans take effect.
	/// </summary>
	public event EventHandler<ConstructionChangeEventArgs> EmpirePlanQueueChanged;

	/// <summary>
	/// Whether this turn is the turn of choice of the empire plans (the last of its period).
	/// </summary>
	public bool IsEmpirePlanChoiceTurn
	{
		get
		{
			return this.EmpirePlanChoiceRemainingTurn == 0;
		}
	}

	/// <summary>
	/// Whether the player has made this period's choice (set once the panel has posted the
	/// orders); cleared when the plans chosen take effect.
	/// </summary>
	public bool IsEmpirePlanChoiced { get; set; }

	/// <summary>
	/// The classes of the empire plans of the database, each once, in the database's order.
	/// </summary>
	public StaticString[] GetEmpirePlanClasses()
	{
		return this.GetEmpirePlanDefinitions().Select((EmpirePlanDefinition definition) => definition.EmpirePlanClass).Where((StaticString empirePlanClass) => !StaticString.IsNullOrEmpty(empirePlanClass)).Distinct().ToArray();
	}

	/// <summary>
	/// The plans of the class, by level.
	/// </summary>
	public EmpirePlanDefinition[] GetEmpirePlanDefinitionByClass(StaticString empirePlanClass)
	{
		return this.GetEmpirePlanDefinitions().Where((EmpirePlanDefinition definition) => definition.EmpirePlanClass == empirePlanClass).OrderBy((EmpirePlanDefinition definition) => definition.EmpirePlanLevel).ToArray();
	}

	/// <summary>
	/// The deepest level of the class; -1 for a class without plans.
	/// </summary>
	public int ComputePlanDepth(StaticString empirePlanClass)
	{
		EmpirePlanDefinition[] definitions = this.GetEmpirePlanDefinitionByClass(empirePlanClass);
		return (definitions.Length > 0) ? definitions[definitions.Length - 1].EmpirePlanLevel : -1;
	}

	/// <summary>
	/// The highest level of the class the empire may choose: the levels from 0 up whose
	/// prerequisites it meets, until the first it does not (level 0 at least).
	/// </summary>
	public int GetEmpirePlanAvailableLevel(StaticString empirePlanClass)
	{
		int availableLevel = 0;
		for (int level = 1; ; level++)
		{
			EmpirePlanDefinition definition = this.GetEmpirePlanDefinition(empirePlanClass, level);
			if (definition == null || !DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Empire, definition, new string[]
			{
				ConstructionFlags.Prerequisite
			}))
			{
				return availableLevel;
			}
			availableLevel = level;
		}
	}

	/// <summary>
	/// The plan of the class that works for the empire: the one chosen last, or the class's level
	/// 0.
	/// </summary>
	public EmpirePlanDefinition GetCurrentEmpirePlanDefinition(StaticString empirePlanClass)
	{
		EmpirePlanDefinition empirePlanDefinition;
		if (this.currentEmpirePlanDefinitions.TryGetValue(empirePlanClass, out empirePlanDefinition))
		{
			return empirePlanDefinition;
		}
		return this.GetEmpirePlanDefinition(empirePlanClass, 0);
	}

	/// <summary>
	/// The plan of the class that will work once this period's choice takes effect: the one
	/// ordered this period, or else the current one.
	/// </summary>
	public EmpirePlanDefinition GetProjectedEmpirePlanDefinition(StaticString empirePlanClass)
	{
		EmpirePlanDefinition empirePlanDefinition;
		if (this.projectedEmpirePlanDefinitions.TryGetValue(empirePlanClass, out empirePlanDefinition))
		{
			return empirePlanDefinition;
		}
		return this.GetCurrentEmpirePlanDefinition(empirePlanClass);
	}

	public EmpirePlanDefinition GetProjectedOrCurrentEmpirePlanDefinition(StaticString empirePlanClass)
	{
		return this.GetProjectedEmpirePlanDefinition(empirePlanClass);
	}

	/// <summary>
	/// The plan the panels start from: the projected one (the current one when none was ordered).
	/// </summary>
	public EmpirePlanDefinition GetCurrentProjectedEmpirePlanDefinition(StaticString empirePlanClass)
	{
		return this.GetProjectedOrCurrentEmpirePlanDefinition(empirePlanClass);
	}

	/// <summary>
	/// What this period's orders took from the empire's stock of the resource (given back if the
	/// plans are ordered again), for all classes.
	/// </summary>
	public float GetCurrentEmpirePlanInvestment(StaticString resourceName, SimulationObject context)
	{
		float investment = 0f;
		foreach (ConstructionResourceStock[] stocks in this.empirePlanInvestments.Values)
		{
			for (int index = 0; stocks != null && index < stocks.Length; index++)
			{
				if (stocks[index] != null && stocks[index].PropertyName == resourceName)
				{
					investment += stocks[index].Stock;
				}
			}
		}
		return investment;
	}

	/// <summary>
	/// Makes the plan its class's projected plan (as an order processed does, without its cost).
	/// </summary>
	public void SubmitPlan(EmpirePlanDefinition empirePlanDefinition)
	{
		if (empirePlanDefinition == null)
		{
			throw new ArgumentNullException("empirePlanDefinition");
		}
		this.projectedEmpirePlanDefinitions[empirePlanDefinition.EmpirePlanClass] = empirePlanDefinition;
		this.OnEmpirePlanQueueChanged(ConstructionChangeEventAction.Started);
	}

	/// <summary>
	/// The projected plans become the current ones: the descriptors of the plans that go leave the
	/// empire plan's simulation object, those of the plans that come join it; the investments of the
	/// period are spent.
	/// </summary>
	private void ApplyProjectedEmpirePlans()
	{
		if (this.projectedEmpirePlanDefinitions.Count == 0 && this.empirePlanInvestments.Count == 0)
		{
			this.IsEmpirePlanChoiced = false;
			return;
		}
		foreach (KeyValuePair<StaticString, EmpirePlanDefinition> projected in this.projectedEmpirePlanDefinitions.ToArray())
		{
			EmpirePlanDefinition current = this.GetCurrentEmpirePlanDefinition(projected.Key);
			if (current == projected.Value)
			{
				continue;
			}
			if (this.EmpirePlanSimulationWrapper != null)
			{
				if (current != null && current.Descriptors != null)
				{
					foreach (SimulationDescriptor descriptor in current.Descriptors)
					{
						if (descriptor != null)
						{
							this.EmpirePlanSimulationWrapper.RemoveDescriptor(descriptor);
						}
					}
				}
				if (projected.Value != null && projected.Value.Descriptors != null)
				{
					foreach (SimulationDescriptor descriptor in projected.Value.Descriptors)
					{
						if (descriptor != null)
						{
							this.EmpirePlanSimulationWrapper.AddDescriptor(descriptor, false);
						}
					}
				}
			}
			this.currentEmpirePlanDefinitions[projected.Key] = projected.Value;
		}
		this.projectedEmpirePlanDefinitions.Clear();
		this.empirePlanInvestments.Clear();
		this.IsEmpirePlanChoiced = false;
		if (this.EmpirePlanSimulationWrapper != null)
		{
			this.EmpirePlanSimulationWrapper.Refresh(false);
		}
		this.OnEmpirePlanQueueChanged(ConstructionChangeEventAction.Completed);
	}

	/// <summary>
	/// A plan is ordered only on the turn of choice, for a plan of the database; the order gets the
	/// plan's costs for the empire, which its stock (with what an earlier order of the class took)
	/// must cover.
	/// </summary>
	private bool ChangeEmpirePlanPreprocessor(OrderChangeEmpirePlan order)
	{
		EmpirePlanDefinition empirePlanDefinition = this.GetEmpirePlanDefinition(order.EmpirePlanClass, order.EmpirePlanLevel);
		if (empirePlanDefinition == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the empire plan (class: '{0}', level: {1}) is unknown.", order.EmpirePlanClass, order.EmpirePlanLevel);
			return false;
		}
		if (!this.IsEmpirePlanChoiceTurn)
		{
			Diagnostics.LogError("Order preprocessing failed because this turn is not the turn of choice of the empire plans.");
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		List<ConstructionResourceStock> stocks = new List<ConstructionResourceStock>();
		if (empirePlanDefinition.Costs != null)
		{
			for (int index = 0; index < empirePlanDefinition.Costs.Length; index++)
			{
				IConstructionCost cost = empirePlanDefinition.Costs[index];
				if (cost == null)
				{
					continue;
				}
				float value = DepartmentOfTheTreasury.GetProductionCostWithBonus(base.Empire.SimulationObject, empirePlanDefinition, cost, true);
				ConstructionResourceStock stock = stocks.Find((ConstructionResourceStock match) => match.PropertyName == cost.ResourceName);
				if (stock == null)
				{
					stock = new ConstructionResourceStock(cost.ResourceName, base.Empire.SimulationObject);
					stocks.Add(stock);
				}
				stock.Stock += value;
			}
		}
		for (int index = 0; index < stocks.Count; index++)
		{
			float available;
			if (departmentOfTheTreasury == null || !departmentOfTheTreasury.TryGetResourceStockValue(base.Empire.SimulationObject, stocks[index].PropertyName, out available, false))
			{
				available = 0f;
			}
			available += this.GetEmpirePlanInvestment(order.EmpirePlanClass, stocks[index].PropertyName);
			if (stocks[index].Stock > available)
			{
				Diagnostics.LogError("Order preprocessing failed because the empire cannot pay the empire plan.");
				return false;
			}
		}
		order.ConstructibleElementName = empirePlanDefinition.Name;
		order.ResourceStocks = stocks.ToArray();
		return true;
	}

	/// <summary>
	/// What an earlier order of the class took is given back, the order's costs are taken, and the
	/// plan becomes the class's projected plan.
	/// </summary>
	private IEnumerator ChangeEmpirePlanProcessor(OrderChangeEmpirePlan order)
	{
		EmpirePlanDefinition empirePlanDefinition = this.GetEmpirePlanDefinition(order.EmpirePlanClass, order.EmpirePlanLevel);
		if (empirePlanDefinition == null)
		{
			yield break;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		ConstructionResourceStock[] previousStocks;
		if (departmentOfTheTreasury != null && this.empirePlanInvestments.TryGetValue(order.EmpirePlanClass, out previousStocks))
		{
			for (int index = 0; previousStocks != null && index < previousStocks.Length; index++)
			{
				departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, previousStocks[index].PropertyName, previousStocks[index].Stock);
			}
		}
		ConstructionResourceStock[] stocks = order.ResourceStocks ?? new ConstructionResourceStock[0];
		for (int index = 0; departmentOfTheTreasury != null && index < stocks.Length; index++)
		{
			if (!departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, stocks[index].PropertyName, -stocks[index].Stock))
			{
				Diagnostics.LogError("Order processing: the empire {0} can't pay {1} {2} for the empire plan.", base.Empire.Index, stocks[index].Stock, stocks[index].PropertyName);
			}
		}
		this.empirePlanInvestments[order.EmpirePlanClass] = stocks;
		this.projectedEmpirePlanDefinitions[order.EmpirePlanClass] = empirePlanDefinition;
		this.OnEmpirePlanQueueChanged(ConstructionChangeEventAction.Started);
	}

	private float GetEmpirePlanInvestment(StaticString empirePlanClass, StaticString resourceName)
	{
		ConstructionResourceStock[] stocks;
		if (!this.empirePlanInvestments.TryGetValue(empirePlanClass, out stocks) || stocks == null)
		{
			return 0f;
		}
		return stocks.Where((ConstructionResourceStock stock) => stock != null && stock.PropertyName == resourceName).Sum((ConstructionResourceStock stock) => stock.Stock);
	}

	private IEnumerable<EmpirePlanDefinition> GetEmpirePlanDefinitions()
	{
		IDatabase<DepartmentOfIndustry.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false);
		if (database == null)
		{
			return Enumerable.Empty<EmpirePlanDefinition>();
		}
		return database.OfType<EmpirePlanDefinition>();
	}

	private void OnEmpirePlanQueueChanged(ConstructionChangeEventAction action)
	{
		if (this.EmpirePlanQueueChanged != null)
		{
			this.EmpirePlanQueueChanged(this, new ConstructionChangeEventArgs(action, base.Empire as IGameEntity, null));
		}
	}

	/// <summary>
	/// At the end of the turn of choice, the plans chosen take effect.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ApplyEmpirePlans(string context, string name)
	{
		if (this.IsEmpirePlanChoiceTurn)
		{
			this.ApplyProjectedEmpirePlans();
		}
		yield break;
	}
}
