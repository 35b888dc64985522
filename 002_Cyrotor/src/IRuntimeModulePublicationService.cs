/*
 * Publishes a runtime module with change notes, exposes the current publication task, and raises
 * progress, submitted and submission-failed events.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using System;

public interface IRuntimeModulePublicationService : IService
{
  event EventHandler<RuntimeModulePublicationProgressEventArgs> RuntimeModulePublicationProgress;

  event EventHandler<RuntimeModulePublicationSubmitedEventArgs> RuntimeModulePublicationSubmited;

  event EventHandler<RuntimeModulePublicationSubmitionFailedEventArgs> RuntimeModulePublicationSubmitionFailed;

  IRuntimeModulePublicationTask CurrentRuntimeModulePublicationTask { get; }

  /// <summary>
  /// Publish returns a bool, and its callback is optional and null by default.
  /// </summary>
  bool Publish(RuntimeModuleEx runtimeModule, string changeNotes, RuntimeModulePublicationEventHandler callback = null);
}
