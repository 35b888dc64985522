/*
 * Raider navy army: it roams by default, keeps a roaming target that starts out invalid and is
 * reset to invalid on unassignment, and scores its commander's navy tasks whenever tasks are
 * filtered.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleStateMachine;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.AI;
using Cyrotor.Unity.Game.Movement;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;


public class RaidersArmy : BaseNavyArmy
{
    #region Constructors

    public RaidersArmy()
    {
        RoamingNextPosition = WorldPosition.Invalid;
    }

    #endregion

    #region Properties

    public RaidersCommander RaidersCommander
    { get { return this.Commander as RaidersCommander; } }

    #endregion

    #region Methods

    public override void Unassign()
    {
        base.Unassign();
        // Clears the roaming target so that a reassigned army chooses a new one instead of heading
        // to an old position.
        this.RoamingNextPosition = WorldPosition.Invalid;
    }

    protected override ArmyBehavior GetDefaultBehavior()
    {
        return new RaidersBehavior_Roaming();
    }

    protected override void FilterTasks()
    {
        this.TaskEvaluations.Clear();
        // An army without a commander or with an empty garrison gets no evaluations at all, since
        // the list was just cleared.
        if (Commander != null && Garrison.CurrentUnitSlot > 0)
        {
            for (int i = 0; i < (Commander as RaidersCommander).NavyTasks.Count; i++)
            {
                if (RaidersCommander.NavyTasks[i].CheckValidity())
                {
                    NavyTaskEvaluation evaluation = RaidersCommander.NavyTasks[i].ComputeFitness(this);
                    if (CurrentMainTask == RaidersCommander.NavyTasks[i] || RaidersCommander.NavyTasks[i].AssignedArmy == this)
                    {
                        // Tasks this army already holds get a 0.2 boost unless rated negative,
                        // which marks the army as unfit. An interception task assigned to this
                        // army is boosted again inside its own ComputeFitness.
                        if (evaluation.Fitness.Value >= 0)
                            evaluation.Fitness.Boost(0.2f, "Already assigned");
                    }

                    TaskEvaluations.Add(evaluation);
                }
            }
        }
    }

    #endregion
}
