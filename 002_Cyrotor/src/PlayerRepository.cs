/*
 * Keeps the game's players in a list and raises OnChange after each registration or removal;
 * lookups by Steam ID and by empire index scan the whole list.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

public class PlayerRepository : GameAncillary, IPlayerRepositoryService, IRepositoryService<Player>, IEnumerable
{
    private List<Player> players = new List<Player>();
    private EventHandler<PlayerRepositoryChangeEventArgs> onChange;

    public event EventHandler<PlayerRepositoryChangeEventArgs> OnChange
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add => 
            this.onChange += value;
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove => 
            this.onChange -= value;
    }

    IEnumerator IEnumerable.GetEnumerator() => 
        this.players.GetEnumerator();

    /// <summary>
    /// This is an explicit interface member, so Register and Unregister cast this to reach it.
    /// Outside callers holding the interface can also raise it.
    /// </summary>
    void IPlayerRepositoryService.NotifyChange(PlayerRepositoryChangeAction action, Player player)
    {
        if (this.onChange != null)
        {
            this.onChange(this, new PlayerRepositoryChangeEventArgs(action, player));
        }
    }

    public int Count =>
        this.players.Count;

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        serviceContainer.AddService<IPlayerRepositoryService>(this);
        yield break;
    }

    public IEnumerator<Player> GetEnumerator() => 
        this.players.GetEnumerator();

    /// <summary>
    /// Duplicates are allowed. The log line reads player.Empire.Index, so a player without an
    /// empire throws after the add and the notification.
    /// </summary>
    public void Register(Player player)
    {
        this.players.Add(player);
        (this as IPlayerRepositoryService).NotifyChange(PlayerRepositoryChangeAction.Add, player);
        Diagnostics.Log("[PlayerRepository] Player '{0}' has been registered ({1}/{2}) on Empire #{3}.", new object[] { player.LocalizedName, player.Type, player.Location, player.Empire.Index });
    }

    /// <summary>
    /// List.Remove drops only the first equal entry, and the Remove notification is raised even
    /// when the player was not in the list.
    /// </summary>
    public void Unregister(Player player)
    {
        this.players.Remove(player);
        (this as IPlayerRepositoryService).NotifyChange(PlayerRepositoryChangeAction.Remove, player);
        Diagnostics.Log("[PlayerRepository] Player '{0}' has been unregistered ({1}/{2}) from Empire #{3}.", new object[] { player.LocalizedName, player.Type, player.Location, player.Empire.Index });
    }

    public Player GetPlayerBySteamID(SteamID steamIDUser)
    {
        // Returns null when no player matches, and throws InvalidOperationException when more than
        // one does.
        return this.players.SingleOrDefault<Player>(p => p.SteamID == steamIDUser);
    }

    public Player[] GetPlayersByEmpireIndex(int empireIndex)
    {
        return this.players.Where<Player>(p => p.Empire.Index == empireIndex).ToArray<Player>();
    }

    /// <summary>
    /// A read-only view over the live list, so later registrations show through it.
    /// </summary>
    public IList<Player> AsReadOnlyList() => 
        this.players.AsReadOnly();

    protected override void Releasing()
    {
        base.Releasing();
        this.players.Clear();
    }
}
