/*
 * A service with one call that returns an InstanciedMeshHolders object.
 */
using Cyrotor.Unity.Framework;

public interface IInstancingRendererService : IService
{
	InstanciedMeshHolders GetInstanciedMeshHolders();
}
