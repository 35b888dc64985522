/*
 * Service that tracks cullable world entities through Register, Unregister and Touch. It raises
 * WorldEntityCullingUpdate, and TryGetVisibleEntities hands back a read-only collection per type
 * through an out parameter.
 */
using System;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;

public interface IWorldEntityCullingService : IService
{
	event EventHandler<WorldEntityCullingUpdateEventArgs> WorldEntityCullingUpdate;

	void Register(IWorldEntityWithCulling worldEntity);

	void Touch(IWorldEntityWithCulling worldEntity);

	bool TryGetVisibleEntities<T>(out ReadOnlyCollection<IWorldEntityWithCulling> collection) where T : IWorldEntityWithCulling;

	void Unregister(IWorldEntityWithCulling worldEntity);
}
