using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The treasury's processor of the order that moves an amount of a resource into (positive) or
/// out of (negative) its stock, at the empire or at one of its entities (a city...).
/// </summary>
[OrderProcessor(typeof(OrderTransferResources), "TransferResources")]
public partial class DepartmentOfTheTreasury
{
	/// <summary>
	/// A resource the context (the empire, or its entity the order names) holds a stock of, whose
	/// bounds let the amount in or out; an amount beyond the stock's maximum is cut to it.
	/// </summary>
	private bool TransferResourcesPreprocessor(OrderTransferResources order)
	{
		SimulationObject context = this.GetTransferContext(order.ContextGUID);
		float amount = order.Amount;
		if (context == null || !this.IsTransferOfResourcePossible(context, order.ResourceName, ref amount))
		{
			Diagnostics.LogError("Order preprocessing failed because {0} '{1}' cannot be moved at {2}.", order.Amount, order.ResourceName, order.ContextGUID);
			return false;
		}
		order.Amount = amount;
		return true;
	}

	private IEnumerator TransferResourcesProcessor(OrderTransferResources order)
	{
		SimulationObject context = this.GetTransferContext(order.ContextGUID);
		if (context == null || !this.TryTransferResources(context, order.ResourceName, order.Amount))
		{
			Diagnostics.LogError("{0} '{1}' could not be moved.", order.Amount, order.ResourceName);
		}
		yield break;
	}

	/// <summary>
	/// The empire for no GUID; else an entity of the empire with a simulation object.
	/// </summary>
	private SimulationObject GetTransferContext(GameEntityGUID contextGUID)
	{
		if (!contextGUID.IsValid)
		{
			return base.Empire.SimulationObject;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = DepartmentOfEducation.GetGameEntityRepositoryService();
		IGameEntity gameEntity;
		SimulationObjectWrapper wrapper = (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(contextGUID, out gameEntity)) ? gameEntity as SimulationObjectWrapper : null;
		if (wrapper == null || wrapper.SimulationObject == null || !this.IsOfEmpire(wrapper.SimulationObject))
		{
			return null;
		}
		return wrapper.SimulationObject;
	}

	private bool IsOfEmpire(SimulationObject simulationObject)
	{
		for (SimulationObject current = simulationObject; current != null; current = current.Parent)
		{
			if (current == base.Empire.SimulationObject)
			{
				return true;
			}
		}
		return false;
	}
}
