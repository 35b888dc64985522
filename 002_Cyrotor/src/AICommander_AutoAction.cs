/*
 * Base for commanders that follow one army's automatic action, identified by ArmyGuid and saved as
 * a ulong attribute. It fetches the game's entity repository once at construction, so a game must
 * be running then. The mission counts as finished as soon as the army leaves the repository, is
 * not an Army, or has its auto action set back to None; otherwise the base decision applies.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;

public abstract class AICommander_AutoAction : AICommander
{
    private IGameEntityRepositoryService gameEntityRepositoryService;

    public AICommander_AutoAction()
        : base(AICommanderMissionDefinition.AICommanderCategory.Undefined)
    {
        IGameService service = Services.GetService<IGameService>();
        Cyrotor.Diagnostics.Assert(service != null);
        this.gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
        Cyrotor.Diagnostics.Assert(gameEntityRepositoryService != null);
    }

    public GameEntityGUID ArmyGuid { get; set; }

    public override float GetPriority(AICommanderMission mission)
    {
        // Every mission of this commander gets the same priority.
        return 1f;
    }

    public override bool IsMissionFinished(bool forceStop)
    {
        if (!gameEntityRepositoryService.Contains(ArmyGuid))
        {
            return true;
        }
        Army army = gameEntityRepositoryService[ArmyGuid] as Army;
        if (army == null)
        {
            return true;
        }
        if(army.CurrentAutoAction == Army.AutoActionsEnum.None)
        {
            return true;
        }
        return base.IsMissionFinished(forceStop);
    }

    public override void Release()
    {
        base.Release();
    }

    public override void ReadXml(XmlReader reader)
    {
        this.ArmyGuid = (GameEntityGUID)reader.GetAttribute<ulong>("ArmyGuid");
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("ArmyGuid", (ulong)this.ArmyGuid);
        base.WriteXml(writer);
    }
}
