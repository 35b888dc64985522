/*
 * Handles a unit's death. The alteration's own event stops every fx on the object through the
 * alteration controller, and the death-end event makes the attached battle pawn perform its death
 * with false.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class Alteration_Death : Alteration
{
    private readonly StaticString name = new StaticString("Alteration_Death");

    public override StaticString Name { get { return name; } }

    public WorldBattlePawn BattlePawn { get; private set; }

    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        // The pawn is looked up only when the object has a parent; otherwise BattlePawn stays null
        // and the death-end event does nothing.
        if (base.gameObject.transform.parent != null)
        {
            this.BattlePawn = base.gameObject.GetComponent<WorldBattlePawn>();
        }
    }

    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Name)
        {
            AlterationController.NotifyEvent(Alteration.Events.StopAllFx);
        }

        if (eventName == Alteration.Events.AlterationDeathEnd)
        {
            if (this.BattlePawn != null)
            {
                this.BattlePawn.PerformDeath(false);
            }
        }

        return Alteration.Response.Pass;
    }
}
