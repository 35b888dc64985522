/*
 * Looks up the WorldBattleUnit on its parent object when added, and passes every event through
 * unchanged.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;

using UnityEngine;

public class Alteration_Hit : Alteration
{
    private readonly StaticString name = new StaticString("Alteration_Hit");

    protected WorldBattleUnit worldBattleUnit;

    public override StaticString Name { get { return name; } }

    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        // Without a parent object, worldBattleUnit stays null.
        if (base.gameObject.transform.parent != null)
        {
            this.worldBattleUnit = base.gameObject.transform.parent.GetComponent<WorldBattleUnit>();
        }
    }

    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        return Response.Pass;
    }
}
