/*
 * Starts visual effect chains on a battle unit and advances them every frame. An event with this
 * alteration's own name and exactly four parameters creates a BattleVisualEffectChain tied to the
 * unit, the world parameters and the position service. Update then ticks every chain and drops
 * each one that reports IsFinished.
 */
using System.Collections.Generic;

using Cyrotor;

public class Alteration_BattleVisualEffectChain : Alteration
{
    private readonly StaticString name = new StaticString("Alteration_BattleVisualEffectChain");
    private readonly List<BattleVisualEffectChain> chains = new List<BattleVisualEffectChain>();

    public override StaticString Name { get { return this.name; } }

    public WorldBattleUnit WorldBattleUnit { get; set; }

    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        this.WorldBattleUnit = base.GetComponent<WorldBattleUnit>();
    }

    public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        // The parameters are cast without type checks, so the sender must pass a string, a string,
        // an int and a float, in that order.
        if (eventName == Name && this.worldPositionningService != null && parameters.Length == 4 && this.WorldBattleUnit != null)
        {
            string effectName = (string)parameters[0];
            StaticString soundEventName = new StaticString((string)parameters[1]);
            int numberOfBounces = (int)parameters[2];
            float timeBetweenBounces = (float)parameters[3];
            WorldParameters worldParameters = this.worldPositionningService.World.WorldParameters;
            this.chains.Add(new BattleVisualEffectChain(
                effectName,
                soundEventName,
                numberOfBounces,
                timeBetweenBounces,
                WorldBattleUnit,
                worldParameters,
                this.positionService));
        }

        return Alteration.Response.Pass;
    }

    public void Update()
    {
        for (int i = 0; i < this.chains.Count; i++)
        {
            this.chains[i].Update();
            if (this.chains[i].IsFinished)
            {
                // Stepping i back after RemoveAt makes the loop revisit this index, which now
                // holds the next chain, so no chain misses its tick this frame.
                this.chains.RemoveAt(i);
                i--;
            }
        }
    }
}
