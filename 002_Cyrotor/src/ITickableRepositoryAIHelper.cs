/*
 * Registers and unregisters ITickable instances.
 */
using Cyrotor.Unity.Framework;

public interface ITickableRepositoryAIHelper : IService
{
  void Register(ITickable tickable);

  void Unregister(ITickable tickable);
}
