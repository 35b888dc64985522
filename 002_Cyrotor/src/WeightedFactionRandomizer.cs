/*
 * Picks factions at random with weights that shrink the chance of repeating a faction already
 * chosen or already in use. Every weight starts at 1 and accumulator always holds their sum. A
 * pick, or an AddRef for a known faction, multiplies every other weight by 4.
 */
using System;
using System.Linq;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class WeightedFactionRandomizer : FactionRandomizer
{
    private int accumulator;

    private int[] weights;

    public WeightedFactionRandomizer(Session session) : base(session)
    {
        this.weights = new int[this.factions.Length];

        for (int i = 0; i < this.weights.Length; i++)
            this.weights[i] = 1;

        this.accumulator = this.weights.Length;
    }

    public override Faction Next()
    {
        Faction selection = null;

        // The draw lies in [0, accumulator), and the loop subtracts weights until it falls below
        // one of them. Example with weights 1, 1, 1 and a draw of 1: index 0 is skipped and grows
        // to 4, index 1 is chosen and stays 1, and index 2 grows to 4, giving 4, 1, 4 with a sum
        // of 9.
        int rng = UnityEngine.Random.Range(0, this.accumulator);

        // Look for the index to get the faction
        for (int i = 0; i < this.weights.Length; i++)
        {
            if (selection == null)
            {
                if (rng < this.weights[i])
                {
                    selection = this.factions[i];
                    // The chosen faction's weight is left unchanged.
                    continue;
                }

                rng -= this.weights[i];
            }

            this.accumulator -= this.weights[i];
            this.weights[i] *= 4;
            this.accumulator += this.weights[i];
        }

        return selection;
    }

    internal override void AddRef(Faction faction)
    {
        if (faction == null)
            return;

        // Factions are matched by name; null or unknown factions leave the weights untouched.
        if (this.factions.FirstOrDefault(match => match.Name == faction.Name) == null)
            return;

        for (int i = 0; i < this.factions.Length; i++)
        {
            // Every faction except the named one gets four times its weight, the same effect as
            // picking it in Next.
            if (this.factions[i].Name == faction.Name)
                continue;

            this.accumulator -= this.weights[i];
            this.weights[i] *= 4;
            this.accumulator += this.weights[i];
        }
    }
}
