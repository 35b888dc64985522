/*
 * A strategic input that takes the strongest war need over every major empire. Each need comes
 * from AILayer_War's status toward that empire and from the diplomacy AMAS agent group for that
 * empire. Initialize gathers the war layer, the diplomacy layer from the player's AIEntity_Amas
 * and the current Game, and skips all of them when the empire is missing.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Diplomacy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class StrategicInputAgent_DiplomaticWarNeed : StrategicInputAgent
{
    // Fields
    private AILayer_DiplomacyAmas aiLayerDiplomacyAmas;
    private AILayer_War aiLayerWar;
    private Empire empire;
    private Game game;
    
    // Methods
    public StrategicInputAgent_DiplomaticWarNeed()
    {
    }
    
    public override void ComputeInitialValue()
    {
        base.ComputeInitialValue();
        float maximumWarNeed = 0f;
        int index = 0;
        while (index < this.game.Empires.Length)
        {
            Empire empire = this.game.Empires[index];
            if (empire is MajorEmpire)
            {
                float warNeed = 0f;
                // The loop position doubles as the empire index for the war status lookup. Any
                // status other than War or Preparing leaves the need at 0.
                switch (this.aiLayerWar.GetWarStatusWithEmpire(index))
                {
                    case AILayer_War.WarStatusType.War:
                    {
                        AgentGroup agentGroup = this.aiLayerDiplomacyAmas.GetAgentGroupForEmpire(empire);
                        // At war, the need is high while the truce term agent's criticity is low:
                        // a criticity of 0.3 gives 0.7.
                        warNeed = 1f - agentGroup.GetAgentCriticityMaxIntensity(AILayer_DiplomacyAmas.AgentNames.TruceTermAgent);
                        break;
                    }
                    case AILayer_War.WarStatusType.Preparing:
                    {
                        AgentGroup agentGroup = this.aiLayerDiplomacyAmas.GetAgentGroupForEmpire(empire);
                        // While preparing, the war term agent's criticity is used as is.
                        warNeed = agentGroup.GetAgentCriticityMaxIntensity(AILayer_DiplomacyAmas.AgentNames.WarTermAgent);
                        break;
                    }
                }
                maximumWarNeed = Mathf.Max(warNeed, maximumWarNeed);
            }
            ++index;
        }
        // Example: one war at 0.7 and one preparation at 0.4 give 0.7; with no major empires the
        // result is 0.
        this.InitialValue = maximumWarNeed;
    }
    
    public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
    {
        base.Initialize(network, agentDefinition);
        this.empire = base.network.Entity.Empire;
        if (this.empire == null)
        {
            Diagnostics.LogError("Can't retrieve the empire.");
        }
        else
        {
            this.aiLayerWar = base.network.Entity.GetLayer<AILayer_War>();
            AIEntity_Amas entityAmas = base.network.Entity.AIPlayer.GetEntity<AIEntity_Amas>();
            this.aiLayerDiplomacyAmas = entityAmas.GetLayer<AILayer_DiplomacyAmas>();
            IGameService service = Services.GetService<IGameService>();
            this.game = (service.Game as Game);
        }
    }
}
