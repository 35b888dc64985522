/*
 * Gates a city attack or siege branch of an AI behaviour tree on how many turns have passed since
 * a turn stamp kept in the tree's "LastTurnNumber" variable. Execute requires the army, target and
 * siege-turn variables and a City target, then compares the elapsed turns with the configured
 * siege length. In Siege mode it succeeds while the siege is still shorter than that length. In
 * Attack mode it succeeds once the length is reached and clears the stamp so the next cycle starts
 * fresh.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using System.Xml.Serialization;

public class AIBehaviorTreeNode_Decorator_CityInteractionCheck : AIBehaviorTreeNode_Decorator
{
    public AIBehaviorTreeNode_Decorator_CityInteractionCheck()
    { }

    [XmlAttribute]
    public InteractionsType CityInteractionType { get; set; }

    [XmlAttribute]
    public string SiegeTurnsNumberVarName { get; set; }

    [XmlAttribute]
    public string TargetVarName { get; set; }

    public enum InteractionsType
    {
        Attack,
        Siege
    }

    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        if(aiBehaviorTree.Variables.ContainsKey("$Army") == false)
        {
            aiBehaviorTree.LogError("$Army not set");
            return State.Failure;
        }

        if (aiBehaviorTree.Variables.ContainsKey(this.TargetVarName) == false)
        {
            aiBehaviorTree.LogError("$Target not set");
            return State.Failure;
        }

        if (aiBehaviorTree.Variables.ContainsKey(this.SiegeTurnsNumberVarName) == false)
        {
            aiBehaviorTree.LogError("$SiegeTurnsNumberVarName");
            return State.Failure;
        }

        if (aiBehaviorTree.Variables.ContainsKey("LastTurnNumber") == false)
        {
            // -1 means no stamp yet; the first run below replaces it with the current turn.
            aiBehaviorTree.Variables.Add("LastTurnNumber", -1);
        }

        IWorldPositionable worldPositionnable = aiBehaviorTree.Variables[this.TargetVarName] as IWorldPositionable;
        if (worldPositionnable == null)
        {
            // A target that has no world position and a target that is not a City both report
            // error code 10 to the tree.
            aiBehaviorTree.ErrorCode = 10;
            return State.Failure;
        }

        City targetCity = worldPositionnable as City;
        if (targetCity == null)
        {
            aiBehaviorTree.ErrorCode = 10;
            return State.Failure;
        }

        IGameService service = Services.GetService<IGameService>();
        Game session = service.Game as Game;

        // These are unboxing casts, so both variables must hold boxed ints or the cast throws.
        int siegeTurn = (int)aiBehaviorTree.Variables[this.SiegeTurnsNumberVarName];
        int lastTurnNumber = (int)aiBehaviorTree.Variables["LastTurnNumber"];

        bool result = false;

        if (lastTurnNumber == -1)
        {
            lastTurnNumber = session.Turn;
        }

        // Example: siege length 3 and stamp set on turn 10. Turns 10 to 12 give 0 to 2, so Siege
        // succeeds and Attack fails. On turn 13 the difference is 3, so Attack succeeds and the
        // stamp resets, and the next Siege run stamps the current turn again.
        int diffTurns = session.Turn - lastTurnNumber;
        if(this.CityInteractionType == InteractionsType.Attack)
        {
            if(diffTurns >= siegeTurn)
            {
                lastTurnNumber = -1;
               result = true;
            }
            else
            {
                result = false;
            }
        }
        else if(this.CityInteractionType == InteractionsType.Siege)
        {
            if (diffTurns < siegeTurn)
            {
                result = true;
            }
            else
            {
                result = false;
            }
        }

        // The key is fixed, so every node of this type in one tree shares a single stamp. Writing
        // it back keeps the first stamp from being retaken on every run.
        aiBehaviorTree.Variables["LastTurnNumber"] = lastTurnNumber;
        if(result)
        { return State.Success; }

        return State.Failure;
    }

}
