using UnityEngine;

/// <summary>
/// Allows a sound to begin silent and only start being heard once the emitter can be
/// seen by a player.
/// </summary>
public class WorldVisibilityConstrainedAudioEmitter : AudioEmitter
{
    // Is the emitter currently audible?
    int explorationBits;
    /// <summary>
    /// Any set bit means the position is explored by at least one empire in the mask; zero means
    /// never explored, so the emitter stays silent.
    /// </summary>
    private bool Audible
    {
        get
        {
            return explorationBits != 0;
        }
    }

    // When we're disabled we pause ourselves if we should do.
    protected override void OnDisable()
    {
        // Before the base class is ready there is nothing playing to pause.
        if (!IsReady)
        {
            return;
        }
        PauseAutomaticEvents();
    }

    // When we're enabled we play ourselves if we should do and if isn't already done.
    protected override void OnEnable()
    {
        if (!IsReady)
        {
            return;
        }
        // Resuming on enable only when audible keeps an unexplored emitter silent after being
        // reactivated.
        if (Audible)
        {
            PlayAutomaticEvents(true);
        }
    }

    // Called by WorldVisibilityRefreshedListener when the emitter's grid position is explored.
    protected virtual void OnWorldPositionExplored(int explorationBits)
    {
        // The bits are stored even when not ready so that Awake or Start can use them later.
        this.explorationBits = explorationBits;
        // We wait Start() to do the sound's play or pause if the fast OnEnable resume doesn't happen.
        if (!IsReady)
        {
            // Not ready yet: record the decision so Start plays or stays paused instead of calling
            // into an uninitialised emitter.
            playAutomaticEventsAtStart = Audible;
            return;
        }
        if (Audible)
        {
            PlayAutomaticEvents(true);
        }
        else
        {
            PauseAutomaticEvents();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Bits delivered before Awake are carried into the start-up play decision here.
        playAutomaticEventsAtStart = Audible;
    }
}
