/*
 * Service contract that keeps roads under ushort indices and raises events as roads are
 * registered, unregistered or modified. It also connects or disconnects a City for a given
 * movement capacity.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public interface ICadasterService : IService, IDumpable
{
	event EventHandler<RoadEventArgs> RoadRegistered;
	event EventHandler<RoadEventArgs> RoadUnregistered;
	event EventHandler<RoadEventArgs> RoadModified;

	int Count { get; }

	Road this[ushort index] { get; }

	/// <summary>
	/// Returns a ushort array, the same key type used by the indexer, Register and Unregister.
	/// </summary>
	ushort[] Connect(City city, PathfindingMovementCapacity movementCapacity, bool proxied);
	void Disconnect(City city, PathfindingMovementCapacity movementCapacity, bool cityAboutToBeDestroyed);
	Road GetRoadByIndex(ushort index);
	void Register(ushort index, Road road);
	void RefreshCadasterMap();
	void Unregister(ushort index);
}
