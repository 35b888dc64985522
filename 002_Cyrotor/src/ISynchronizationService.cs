/*
 * Has a synchronization state event, plus a notify method that takes a sender and arguments in
 * event-handler form.
 */
using Cyrotor.Unity.Framework;
using System;

public interface ISynchronizationService : IService
{
  event EventHandler<SynchronizationStateChangedArgs> SynchronizationStateChanged;

  void NotifySynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e);
}
