/*
 * A quest decorator that succeeds when an infiltration action of a given name and level is carried
 * out against a city the acting empire does not own, optionally a specific one. Initialize
 * requires SpyActionVarName and resolves the optional target city variable to a GUID kept in a
 * private field. Execute looks that city up again on each event and filters on it.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_SpyAction : QuestBehaviourTreeNode_Decorator<EventInfiltrationActionResult>
{
    /// <summary>
    /// GUID of the target city resolved in Initialize. Zero means no city filter.
    /// </summary>
    private ulong cityGUID;
    public QuestBehaviourTreeNode_Decorator_SpyAction()
    {
        this.cityGUID = (ulong)GameEntityGUID.Zero;
        this.TargetCityVarName = string.Empty;
        this.SpyActionVarName = string.Empty;
    }

    [XmlAttribute("SpyActionVarName")]
    public string SpyActionVarName { get; set; }

    [XmlAttribute("TargetCityVarName")]
    public string TargetCityVarName { get; set; }

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, EventInfiltrationActionResult e, params object[] parameters)
    {
        IGameService gameService = Services.GetService<IGameService>();
        City city = null;
        if (gameService != null)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity = null;
            if (gameEntityRepositoryService != null)
            {
                gameEntityRepositoryService.TryGetValue((GameEntityGUID)this.cityGUID, out gameEntity);
            }
            city = (gameEntity as City);
        }
        // A target city was named, but its GUID does not resolve to a City now, so the node fails
        // rather than waiting.
        if (city == null && this.TargetCityVarName != string.Empty)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }
        DepartmentOfTheInterior departmentOfTheInterior = e.Empire.GetAgency<DepartmentOfTheInterior>();
        // Actions against a city owned by the event's empire are ignored.
        if (departmentOfTheInterior != null && departmentOfTheInterior.Cities.FirstOrDefault((c) => c.GUID == e.InfiltratedCityGUID) != null) return Cyrotor.Unity.AI.BehaviourTree.State.Running;
        if (this.cityGUID != (ulong)GameEntityGUID.Zero && (ulong)e.InfiltratedCityGUID != this.cityGUID) return Cyrotor.Unity.AI.BehaviourTree.State.Running;

        // SpyActionVarName is matched as text, not looked up as a variable. It must contain both
        // the action's FirstName and its Level as a string, so a value made of that name followed
        // by 2 matches the action at level 2.
        if (SpyActionVarName.Contains(e.InfiltrationAction.FirstName))
        {
            if (SpyActionVarName.Contains(e.InfiltrationAction.Level.ToString()))
            {
                return Cyrotor.Unity.AI.BehaviourTree.State.Success;
            }
        }
        return Cyrotor.Unity.AI.BehaviourTree.State.Running;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        if (string.IsNullOrEmpty(this.SpyActionVarName))
        {
            Diagnostics.LogError("No SpyAction specified.");
            return false;
        }
        City city = null;
        // A named variable that cannot be read is tolerated here. Only a variable holding a null
        // city or a zero-GUID city fails initialization.
        if (!string.IsNullOrEmpty(this.TargetCityVarName) && questBehaviour.TryGetQuestVariableValueByName<City>(this.TargetCityVarName, out city))
        {
            if (city == null)
            {
                Diagnostics.LogError("City not found.");
                return false;
            }
            this.cityGUID = (ulong)city.GUID;
            if (this.cityGUID == (ulong)GameEntityGUID.Zero)
            {
                Diagnostics.LogError("City not found.");
                return false;
            }
        }
        return base.Initialize(questBehaviour);
    }
}
