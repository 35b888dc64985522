/*
 * Holds a hero's chosen infiltration action against a spied garrison: the action's names, its
 * utility and a utility threshold, as plain auto-properties with no logic.
 */
using Cyrotor.Unity.Game;

public class InfiltrationActionData
{
    public Cyrotor.StaticString ChosenActionFirstName
    {
        get;
        set;
    }

    public Cyrotor.StaticString ChosenActionName
    {
        get;
        set;
    }

    public float ChosenActionUtility
    {
        get;
        set;
    }

    public GameEntityGUID HeroGuid
    {
        get;
        set;
    }

    public GameEntityGUID SpiedGarrisonGuid
    {
        get;
        set;
    }

    public float UtilityThreshold
    {
        get;
        set;
    }
}
