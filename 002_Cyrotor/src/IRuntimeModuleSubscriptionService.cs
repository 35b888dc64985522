/*
 * Manages module items by published file id: subscribing and unsubscribing, checking whether an
 * item is installed, subscribed or downloading, and listing downloads with a progress event.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public interface IRuntimeModuleSubscriptionService : IService
{
  event EventHandler<ItemDownloadProgressEventArgs> ItemDownloadProgress;

  ReadOnlyCollection<ulong> Downloads { get; }

  /// <summary>
  /// For a list of module ids, returns a configuration state and splits the missing ids into
  /// workshop and non-workshop arrays through the out parameters.
  /// </summary>
  RuntimeModuleConfigurationState GetRuntimeModuleListState(IEnumerable<string> runtimeModuleIds, out string[] missingWorkshopItems, out string[] missingNonWorkshopItems);

  bool IsInstalled(ulong publishedFileId);

  bool IsSubscribed(ulong publishedFileId);

  bool IsDownloading(ulong publishedFileId);

  void Subscribe(ulong publishedFileId);

  void Unsubscribe(ulong publishedFileId);
}
