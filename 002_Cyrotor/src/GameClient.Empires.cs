using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Each client's processing of the orders on an empire as a whole and on a city's
/// administration.
/// </summary>
[OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire")]
[OrderProcessor(typeof(OrderChangeAdministrationSpeciality), "ChangeAdministrationSpeciality")]
[OrderProcessor(typeof(OrderSelectAffinityStrategicResource), "SelectAffinityStrategicResource")]
[OrderProcessor(typeof(OrderRemoveAffinityStrategicResource), "RemoveAffinityStrategicResource")]
public partial class GameClient
{
	/// <summary>
	/// The empire is marked eliminated as the quest marked it on the server: by the
	/// EmpireEliminated descriptor, or its tag alone when the database has none; once.
	/// </summary>
	private IEnumerator EliminateEmpireProcessor(OrderEliminateEmpire order)
	{
		global::Empire empire = (this.Game != null && order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length) ? this.Game.Empires[order.EmpireIndex] : null;
		if (empire == null || empire.SimulationObject.Tags.Contains(global::Empire.TagEmpireEliminated))
		{
			yield break;
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		if (database != null && database.TryGetValue(global::Empire.TagEmpireEliminated, out descriptor))
		{
			empire.AddDescriptor(descriptor, false);
			empire.Refresh(true);
		}
		else
		{
			empire.SimulationObject.Tags.AddTag(global::Empire.TagEmpireEliminated);
		}
	}

	/// <summary>
	/// The city takes the speciality its AI governor administers it by (none: the player's hand
	/// again).
	/// </summary>
	private IEnumerator ChangeAdministrationSpecialityProcessor(OrderChangeAdministrationSpeciality order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = (this.Game != null) ? this.Game.GetService<IGameEntityRepositoryService>() : null;
		City city;
		if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue<City>(order.CityGuid, out city))
		{
			city.AdministrationSpeciality = order.AdministrationSpeciality;
		}
		yield break;
	}

	/// <summary>
	/// The empire takes the resource's affinity descriptor ("Affinity" and the resource's name:
	/// its effect) and the one that marks its choice made, and is told.
	/// </summary>
	private IEnumerator SelectAffinityStrategicResourceProcessor(OrderSelectAffinityStrategicResource order)
	{
		this.ChangeAffinityStrategicResource(order.EmpireIndex, order.ResourceName, true);
		yield break;
	}

	/// <summary>
	/// The empire gives the resource's affinity descriptors back, and is told.
	/// </summary>
	private IEnumerator RemoveAffinityStrategicResourceProcessor(OrderRemoveAffinityStrategicResource order)
	{
		this.ChangeAffinityStrategicResource(order.EmpireIndex, order.ResourceName, false);
		yield break;
	}

	private void ChangeAffinityStrategicResource(int empireIndex, string resourceName, bool select)
	{
		global::Empire empire = this.GetEmpire(empireIndex);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (empire == null || database == null)
		{
			return;
		}
		foreach (StaticString descriptorName in new StaticString[] { new StaticString("Affinity" + resourceName), OrderSelectAffinityStrategicResource.AffinityResourceChosenDescriptor })
		{
			SimulationDescriptor descriptor;
			if (!database.TryGetValue(descriptorName, out descriptor))
			{
				continue;
			}
			if (select)
			{
				empire.AddDescriptor(descriptor, false);
			}
			else
			{
				empire.RemoveDescriptor(descriptor);
			}
		}
		empire.Refresh(true);
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventAffinityStrategicResourceChanged(empire));
		}
	}
}
