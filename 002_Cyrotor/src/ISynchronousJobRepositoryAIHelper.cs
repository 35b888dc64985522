/*
 * Registers SynchronousJob instances and exposes an IsEmpty flag.
 */
using Cyrotor.Unity.Framework;

public interface ISynchronousJobRepositoryAIHelper : IService
{
  bool IsEmpty { get; }

  void RegisterSynchronousJob(SynchronousJob job);
}
