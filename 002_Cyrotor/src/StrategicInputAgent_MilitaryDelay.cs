/*
 * A strategic input that compares this empire's MilitaryPower with that of the strongest other
 * major empire. It maps the gap into a value from 0 to 1, where 0.5 means equal power. Initialize
 * needs the empire and the current Game; when the empire is missing it returns before fetching the
 * Game.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class StrategicInputAgent_MilitaryDelay : StrategicInputAgent
{
    // Fields
    private Empire empire;
    private Game game;
    
    // Methods
    public StrategicInputAgent_MilitaryDelay()
    {
    }
    
    public override void ComputeInitialValue()
    {
        base.ComputeInitialValue();
        float ownMilitaryPower = 0f;
        float strongestRivalMilitaryPower = 0f;
        for (int i = 0; i < this.game.Empires.Length; i++)
        {
            if (this.game.Empires[i] is MajorEmpire)
            {
                float propertyValue = this.game.Empires[i].GetPropertyValue(SimulationProperties.MilitaryPower);
                // The loop position is compared with the empire's Index, so the code treats
                // Empires as ordered by index.
                if (i == this.empire.Index)
                {
                    ownMilitaryPower = propertyValue;
                }
                else
                {
                    if (strongestRivalMilitaryPower < propertyValue)
                    {
                        strongestRivalMilitaryPower = propertyValue;
                    }
                }
            }
        }
        float militaryPowerGap = strongestRivalMilitaryPower - ownMilitaryPower;
        float ratio = 1f;
        // Having no military power of its own counts as the largest gap, giving 1, and avoids
        // dividing by zero.
        if (ownMilitaryPower == 0f)
        {
            ratio = 1f;
        }
        else
        {
            ratio = militaryPowerGap / ownMilitaryPower;
            ratio = Mathf.Min(1f, Mathf.Max(-1f, ratio));
        }
        // Example: own power of 100 against a rival at 150 gives a ratio of 0.5 and a value of
        // 0.75; a rival at 0 gives a ratio of -1 and a value of 0.
        this.InitialValue = 0.5f * (1f + ratio);
    }
    
    public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
    {
        base.Initialize(network, agentDefinition);
        this.empire = base.network.Entity.Empire;
        if (this.empire == null)
        {
            Diagnostics.LogError("Can't retrieve the empire.");
            return;
        }
        
        IGameService service = Services.GetService<IGameService>();
        this.game = (service.Game as Game);
    }
}
