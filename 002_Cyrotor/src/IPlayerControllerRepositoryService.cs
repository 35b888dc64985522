/*
 * Repository of PlayerController instances that also holds one active controller. The active
 * controller is set through SetActivePlayerController and has a change event.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public interface IPlayerControllerRepositoryService : IService, IEnumerable, IRepositoryService<PlayerController>, IEnumerable<PlayerController>
{
  event EventHandler<ActivePlayerControllerChangeEventArgs> ActivePlayerControllerChange;

  PlayerController ActivePlayerController { get; }

  void SetActivePlayerController(PlayerController playerController);
}
