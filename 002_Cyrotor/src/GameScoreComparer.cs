/*
 * Pairs an empire with a snapshot and caches in Score a value read from that snapshot. The
 * constructor rejects null for either argument.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using System;

public class GameScoreComparer
{
    public GameScoreComparer(MajorEmpire majorEmpire, Snapshot snapshot)
    {
        if (majorEmpire == null)
        {
            throw new ArgumentNullException("majorEmpire");
        }

        if (snapshot == null)
        {
            throw new ArgumentNullException("snapshot");
        }

        this.MajorEmpire = majorEmpire;
        this.Snapshot = snapshot;
    }

    public MajorEmpire MajorEmpire { get; private set; }

    public float Score { get; set; }

    public Snapshot Snapshot { get; private set; }

    public float Reset(StaticString name)
    {
        // The success flag is ignored: a missing name, or a snapshot with no values, leaves score
        // at 0, and that 0 is stored and returned.
        float score;
        this.Snapshot.TryRead(name, out score);
        this.Score = score;
        return score;
    }
}
