/*
 * Repository of Player instances with a count, lookups by SteamID or by empire index, and a
 * read-only list view. It has an OnChange event and a NotifyChange method that takes an action and
 * a player.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public interface IPlayerRepositoryService : IService, IEnumerable, IEnumerable<Player>, IRepositoryService<Player>
{
  event EventHandler<PlayerRepositoryChangeEventArgs> OnChange;

  int Count { get; }

  void NotifyChange(PlayerRepositoryChangeAction action, Player player);

  Player GetPlayerBySteamID(Cyrotor.Interop.Steamworks.SteamID steamIDUser);

  /// <summary>
  /// Returns an array, so an empire index can yield zero, one or several players.
  /// </summary>
  Player[] GetPlayersByEmpireIndex(int empireIndex);

  IList<Player> AsReadOnlyList();
}
