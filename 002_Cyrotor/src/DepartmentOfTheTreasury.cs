using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department that keeps the empire's resources. A resource (ResourceDefinition) lives at one
/// or more locations (the empire, a city...): each location names the simulation property that holds
/// its stock, the property of its net income per turn and the bounds of its stock. Transfers move
/// a stock within its bounds; the prerequisites of constructible elements are checked here too.
/// </summary>
public partial class DepartmentOfTheTreasury : Agency, IXmlSerializable
{
	public DepartmentOfTheTreasury(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// Raised after a transfer changed a resource's stock.
	/// </summary>
	public event EventHandler<ResourcePropertyChangeEventArgs> ResourcePropertyChange;

	/// <summary>
	/// Checks the element's prerequisites against the empire; with flags, only the prerequisites
	/// that carry one of them are checked.
	/// </summary>
	public static bool CheckConstructiblePrerequisites(Cyrotor.Unity.Game.Empire empire, ConstructibleElement constructibleElement, params string[] flags)
	{
		List<StaticString> failureFlags = null;
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, constructibleElement, ref failureFlags, flags);
	}

	/// <summary>
	/// Checks the element's prerequisites against the empire (with flags, only those that carry one
	/// of them); the flags of every prerequisite that fails are added to failureFlags (Discard, for
	/// instance, tells the element must not even be shown).
	/// </summary>
	public static bool CheckConstructiblePrerequisites(Cyrotor.Unity.Game.Empire empire, ConstructibleElement constructibleElement, ref List<StaticString> failureFlags, params string[] flags)
	{
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites((SimulationObjectWrapper)empire, constructibleElement, ref failureFlags, flags);
	}

	/// <summary>
	/// Checks the element's prerequisites against another context than an empire (a city, for
	/// instance: the prerequisites' paths start from its simulation object).
	/// </summary>
	public static bool CheckConstructiblePrerequisites(SimulationObjectWrapper context, ConstructibleElement constructibleElement, params string[] flags)
	{
		List<StaticString> failureFlags = null;
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(context, constructibleElement, ref failureFlags, flags);
	}

	public static bool CheckConstructiblePrerequisites(SimulationObjectWrapper context, ConstructibleElement constructibleElement, ref List<StaticString> failureFlags, params string[] flags)
	{
		if (context == null || constructibleElement == null)
		{
			return false;
		}
		Prerequisite[] prerequisites = constructibleElement.Prerequisites;
		if (prerequisites == null)
		{
			return true;
		}
		bool result = true;
		for (int index = 0; index < prerequisites.Length; index++)
		{
			Prerequisite prerequisite = prerequisites[index];
			if (prerequisite == null)
			{
				continue;
			}
			if (flags != null && flags.Length > 0 && (prerequisite.Flags == null || !prerequisite.Flags.Any((StaticString flag) => flags.Contains((string)flag))))
			{
				continue;
			}
			if (prerequisite.Check(context.SimulationObject))
			{
				continue;
			}
			result = false;
			if (failureFlags != null && prerequisite.Flags != null)
			{
				for (int flagIndex = 0; flagIndex < prerequisite.Flags.Length; flagIndex++)
				{
					if (!failureFlags.Contains(prerequisite.Flags[flagIndex]))
					{
						failureFlags.Add(prerequisite.Flags[flagIndex]);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Whether the empire holds enough of each resource to pay the costs.
	/// </summary>
	public bool CanAfford(ConstructionCost[] costs)
	{
		if (costs == null)
		{
			return true;
		}
		SimulationObject context = base.Empire.SimulationObject;
		Dictionary<StaticString, float> totals = new Dictionary<StaticString, float>();
		for (int index = 0; index < costs.Length; index++)
		{
			if (costs[index] == null)
			{
				continue;
			}
			float total;
			totals.TryGetValue(costs[index].ResourceName, out total);
			totals[costs[index].ResourceName] = total + costs[index].GetValue(context);
		}
		foreach (KeyValuePair<StaticString, float> pair in totals)
		{
			if (!this.CanAfford(pair.Value, pair.Key))
			{
				return false;
			}
		}
		return true;
	}

	public bool CanAfford(ConstructionCost cost)
	{
		return cost == null || this.CanAfford(cost.GetValue(base.Empire.SimulationObject), cost.ResourceName);
	}

	public bool CanAfford(float amount, StaticString resourceName)
	{
		if (amount <= 0f)
		{
			return true;
		}
		float withdrawal = -amount;
		return this.IsTransferOfResourcePossible(base.Empire.SimulationObject, resourceName, ref withdrawal) && Math.Abs(withdrawal + amount) < 1E-05f;
	}

	/// <summary>
	/// Whether the amount can be added to (positive) or taken from (negative) the stock: taking
	/// more than the stock above its minimum fails; adding beyond the maximum is cut to the
	/// maximum (amount is then lowered).
	/// </summary>
	public bool IsTransferOfResourcePossible(SimulationObject context, StaticString resourceName, ref float amount)
	{
		SimulationObject location;
		ResourceLocationDefinition resourceLocation;
		ResourceDefinition resourceDefinition;
		if (!this.TryGetResourceLocation(context, resourceName, out resourceDefinition, out resourceLocation, out location, false))
		{
			return false;
		}
		float stock = location.GetPropertyValue(resourceLocation.ResourceStockPropertyName);
		float minimum = StaticString.IsNullOrEmpty(resourceLocation.MinimumResourceStockPropertyName) ? 0f : location.GetPropertyValue(resourceLocation.MinimumResourceStockPropertyName);
		if (stock + amount < minimum - 1E-05f)
		{
			return false;
		}
		if (!StaticString.IsNullOrEmpty(resourceLocation.MaximumResourceStockPropertyName))
		{
			float maximum = location.GetPropertyValue(resourceLocation.MaximumResourceStockPropertyName);
			if (stock + amount > maximum)
			{
				amount = Math.Max(0f, maximum - stock);
			}
		}
		return true;
	}

	/// <summary>
	/// Moves the amount into (positive) or out of (negative) the resource's stock at the context's
	/// location, if the stock's bounds allow it.
	/// </summary>
	public bool TryTransferResources(SimulationObject context, StaticString resourceName, float amount)
	{
		SimulationObject location;
		ResourceLocationDefinition resourceLocation;
		ResourceDefinition resourceDefinition;
		if (!this.TryGetResourceLocation(context, resourceName, out resourceDefinition, out resourceLocation, out location, false))
		{
			return false;
		}
		if (!this.IsTransferOfResourcePossible(context, resourceName, ref amount))
		{
			return false;
		}
		float stock = location.GetPropertyBaseValue(resourceLocation.ResourceStockPropertyName);
		location.SetPropertyBaseValue(resourceLocation.ResourceStockPropertyName, stock + amount);
		location.Refresh();
		if (this.ResourcePropertyChange != null)
		{
			this.ResourcePropertyChange(this, new ResourcePropertyChangeEventArgs(resourceDefinition, resourceLocation.ResourceStockPropertyName, location, amount));
		}
		return true;
	}

	public bool TryGetResourceStockValue(SimulationObject context, StaticString resourceName, out float value, bool silent = true)
	{
		value = 0f;
		SimulationObject location;
		ResourceLocationDefinition resourceLocation;
		ResourceDefinition resourceDefinition;
		if (!this.TryGetResourceLocation(context, resourceName, out resourceDefinition, out resourceLocation, out location, silent))
		{
			return false;
		}
		value = location.GetPropertyValue(resourceLocation.ResourceStockPropertyName);
		return true;
	}

	public bool TryGetNetResourceName(SimulationObject context, StaticString resourceName, out StaticString netResourceName, bool silent = true)
	{
		netResourceName = StaticString.Empty;
		SimulationObject location;
		ResourceLocationDefinition resourceLocation;
		ResourceDefinition resourceDefinition;
		if (!this.TryGetResourceLocation(context, resourceName, out resourceDefinition, out resourceLocation, out location, silent) || StaticString.IsNullOrEmpty(resourceLocation.NetResourcePropertyName))
		{
			return false;
		}
		netResourceName = resourceLocation.NetResourcePropertyName;
		return true;
	}

	public bool TryGetNetResourceValue(SimulationObject context, StaticString resourceName, out float value, bool silent = true)
	{
		value = 0f;
		SimulationObject location;
		ResourceLocationDefinition resourceLocation;
		ResourceDefinition resourceDefinition;
		if (!this.TryGetResourceLocation(context, resourceName, out resourceDefinition, out resourceLocation, out location, silent) || StaticString.IsNullOrEmpty(resourceLocation.NetResourcePropertyName))
		{
			return false;
		}
		value = location.GetPropertyValue(resourceLocation.NetResourcePropertyName);
		return true;
	}

	/// <summary>
	/// Finds where the resource lives for the context: the resource definition (an alias resolved
	/// to the resource it stands for), the first of its locations whose path leads from the context
	/// to an object, and that object.
	/// </summary>
	private bool TryGetResourceLocation(SimulationObject context, StaticString resourceName, out ResourceDefinition resourceDefinition, out ResourceLocationDefinition resourceLocation, out SimulationObject location, bool silent)
	{
		resourceDefinition = null;
		resourceLocation = null;
		location = null;
		if (context == null || StaticString.IsNullOrEmpty(resourceName))
		{
			return false;
		}
		IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
		if (database == null || !database.TryGetValue(resourceName, out resourceDefinition))
		{
			if (!silent)
			{
				Diagnostics.LogWarning("Unknown resource '{0}'.", new object[]
				{
					resourceName
				});
			}
			return false;
		}
		if (resourceDefinition.ResourceLocationDefinitions == null)
		{
			return false;
		}
		for (int index = 0; index < resourceDefinition.ResourceLocationDefinitions.Length; index++)
		{
			ResourceLocationDefinition candidate = resourceDefinition.ResourceLocationDefinitions[index];
			if (candidate == null || candidate.LocationPath == null)
			{
				continue;
			}
			SimulationObject[] validatedObjects = candidate.LocationPath.GetValidatedObjects(context, PathNavigatorSemantic.None);
			if (validatedObjects == null || validatedObjects.Length == 0)
			{
				continue;
			}
			if (resourceDefinition.ResourceType == ResourceDefinition.Type.Alias || resourceDefinition.ResourceType == ResourceDefinition.Type.StaticAlias)
			{
				if (candidate.Name != resourceName)
				{
					return this.TryGetResourceLocation(context, candidate.Name, out resourceDefinition, out resourceLocation, out location, silent);
				}
				continue;
			}
			if (StaticString.IsNullOrEmpty(candidate.ResourceStockPropertyName))
			{
				continue;
			}
			resourceLocation = candidate;
			location = validatedObjects[0];
			return true;
		}
		if (!silent)
		{
			Diagnostics.LogWarning("The resource '{0}' has no location for the context '{1}'.", new object[]
			{
				resourceName,
				context.Name
			});
		}
		return false;
	}

	/// <summary>
	/// Names of the resources the game's rules move.
	/// </summary>
	public static class Resources
	{
		public static readonly StaticString ActionPoint = new StaticString("ActionPoint");

		public static readonly StaticString Buyout = new StaticString("Buyout");

		public static readonly StaticString CityGrowth = new StaticString("CityGrowth");

		public static readonly StaticString EmpireMoney = new StaticString("EmpireMoney");

		public static readonly StaticString EmpirePoint = new StaticString("EmpirePoint");

		/// <summary>
		/// What technologies cost: the empire's research (its net research a turn is NetEmpireResearch).
		/// </summary>
		public static readonly StaticString EmpireResearch = new StaticString("EmpireResearch");

		public static readonly StaticString InfiltrationCost = new StaticString("InfiltrationCost");

		public static readonly StaticString InfiltrationPoint = new StaticString("InfiltrationPoint");

		public static readonly StaticString Lavapool = new StaticString("Lavapool");

		public static readonly StaticString Orb = new StaticString("Orb");

		public static readonly StaticString Production = new StaticString("Production");

		public static readonly StaticString QueuedFreeBorough = new StaticString("QueuedFreeBorough");
	}
}
