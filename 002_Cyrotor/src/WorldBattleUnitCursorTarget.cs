/// <summary>
/// Shows the tooltip and the mouse cursor for a battle unit on the world battlefield. Start looks
/// up the WorldBattleUnit component on the same game object and logs an error when there is none.
/// The tooltip class depends on the unit's contender state: RoundInProgress, Survived and Defeated
/// give UnitBattlefield, while Deployment, ReadyForBattle, Invalid, any other state or no unit give
/// UnitBattlefieldDeployment. The tooltip context is the unit, or null. On highlight, if the target
/// is not selected, it adds one mouse key: the player key when the encounter unit's empire index
/// equals the active player's empire index, otherwise the other-player key; unhighlighting removes
/// it.
/// </summary>
public class WorldBattleUnitCursorTarget : CursorTarget
{
    public static readonly Cyrotor.StaticString UnitBattlefield = new Cyrotor.StaticString("UnitBattlefield");
    public static readonly Cyrotor.StaticString UnitBattlefieldDeployment = new Cyrotor.StaticString("UnitBattlefieldDeployment");
    private static readonly Cyrotor.StaticString PlayerBattleUnitMouseCursorKey = (Cyrotor.StaticString)"PlayerBattleUnit";

    private static readonly Cyrotor.StaticString OtherPlayerBattleUnitMouseCursorKey = (Cyrotor.StaticString)"OtherPlayerBattleUnit";

    public override Cyrotor.StaticString TooltipClass
    {
        get
        {
            if (this.WorldBattleUnit != null)
            {
                switch (this.WorldBattleUnit.ContenderState)
                {
                    case ContenderState.RoundInProgress:
                    case ContenderState.Survived:
                    case ContenderState.Defeated:
                        return WorldBattleUnitCursorTarget.UnitBattlefield;
                    case ContenderState.Deployment:
                    case ContenderState.ReadyForBattle:
                        return WorldBattleUnitCursorTarget.UnitBattlefieldDeployment;
                    case ContenderState.Invalid:
                        return WorldBattleUnitCursorTarget.UnitBattlefieldDeployment;
                    default:
                        break;
                }
            }
            return WorldBattleUnitCursorTarget.UnitBattlefieldDeployment;
        }
    }


    public override object TooltipContext
    {
        get
        {
            if (this.WorldBattleUnit != null)
            {
                return this.WorldBattleUnit.Unit;
            }
            return null;
        }
    }

    public WorldBattleUnit WorldBattleUnit
    {
        get;
        private set;
    }

    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        if (highlighted)
        {
            if (this.WorldBattleUnit != null && this.WorldBattleUnit.EncounterUnit != null && this.WorldBattleUnit.EncounterUnit.Empire != null && !base.Selected)
            {
                Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
                Cyrotor.Diagnostics.Assert(gameService != null);
                IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                Cyrotor.Diagnostics.Assert(playerControllerRepositoryService != null);
                Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
                if (this.WorldBattleUnit.EncounterUnit.Empire.Index == empire.Index)
                {
                    base.AddMouseKey(WorldBattleUnitCursorTarget.PlayerBattleUnitMouseCursorKey);
                }
                else
                {
                    base.AddMouseKey(WorldBattleUnitCursorTarget.OtherPlayerBattleUnitMouseCursorKey);
                }
            }
        }
        else
        {
            base.RemoveMouseKeyAdded();
        }
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
    }



    protected override System.Collections.IEnumerator Start()
    {
        yield return base.Start();
        this.WorldBattleUnit = base.GetComponent<WorldBattleUnit>();
        if (this.WorldBattleUnit == null)
        {
            Cyrotor.Diagnostics.LogError("Cannot find a sibbling world battle unit component on parent game object.");
        }
        yield break;
    }
}
