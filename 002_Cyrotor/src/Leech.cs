/*
 * Holds the data of one leech: its definition, the leecher empire, the leeched entity and context,
 * the starting turn and duration, and the simulation objects on both sides. Between Initialize and
 * Release it listens to the leeched entity's Refreshed event when that entity is a
 * SimulationObjectWrapper, and passes each refresh on as NeedRefresh.
 */
using System;
using System.Runtime.CompilerServices;
using Cyrotor.Unity.Simulation;

public class Leech : IGameEntity
{
	public event EventHandler NeedRefresh;

	public GameEntityGUID GUID
	{
		get;
		set;
	}

	public LeechDefinition LeechDefinition
	{
		get;
		set;
	}

	public IGameEntity LeechedEntity
	{
		get;
		set;
	}

	public SimulationObject LeechedContext
	{
		get;
		set;
	}

	public Empire LeecherEmpire
	{
		get;
		set;
	}

	public int StartingTurn
	{
		get;
		set;
	}

	public int Duration
	{
		get;
		set;
	}

	public SimulationObject LeechedSimulationObject
	{
		get;
		set;
	}

	public SimulationObject LeecherSimulationObject
	{
		get;
		set;
	}

	public Leech(GameEntityGUID guid)
	{
		GUID = guid;
	}

	public void Initialize()
	{
		SimulationObjectWrapper simulationObjectWrapper = LeechedEntity as SimulationObjectWrapper;
		if (simulationObjectWrapper != null)
		{
			simulationObjectWrapper.Refreshed += Wrapper_Refreshed;
		}
	}

	public void Release()
	{
		// Release must see the same LeechedEntity that Initialize saw; otherwise the handler stays
		// attached to the earlier wrapper.
		SimulationObjectWrapper simulationObjectWrapper = LeechedEntity as SimulationObjectWrapper;
		if (simulationObjectWrapper != null)
		{
			simulationObjectWrapper.Refreshed -= Wrapper_Refreshed;
		}
	}

	private void Wrapper_Refreshed(object sender)
	{
		if (NeedRefresh != null)
		{
			NeedRefresh(this, new EventArgs());
		}
	}
}
