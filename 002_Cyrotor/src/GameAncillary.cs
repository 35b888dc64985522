/*
 * Once base ignition succeeds, keeps the service container as its Game and records error 2 if the
 * container is not a Game. The load and world-loaded hooks are empty coroutines for subclasses to
 * override.
 */
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Framework;

public class GameAncillary : Ancillary
{
    public GameAncillary()
    {
    }

    protected Game Game { get; private set; }

    public override IEnumerator Ignite(global::Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
    {
        // Returning early keeps a second call from re-running base ignition or replacing Game.
        if (this.HasBeenIgnited)
        {
            yield break;
        }

        yield return base.Ignite(serviceContainer);

        if (this.HasBeenIgnited)
        {
            this.Game = serviceContainer as Game;
            if(this.Game == null)
            {
                SetLastError(2, "Cannot cast the service container into a game interface.");
            }
        }
    }

    public virtual IEnumerator LoadGame(Game game)
    {
        yield break;
    }

    public virtual IEnumerator OnWorldLoaded(World world)
    {
        yield break;
    }

    protected override void Releasing()
    {
        base.Releasing();
        this.Game = null;
    }
}
