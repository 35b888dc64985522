/*
 * Checks city-swap events for a capture by the quest initiator and records the captured city in an
 * output quest variable. Initialize turns the target city and region variables into CityGUID and
 * RegionIndex. When a CityGUID is already known but the output variable is missing, it rebuilds
 * that variable from the game entity repository. Execute filters by region, new owner and target
 * city, then stores the city and its GUID. RegionIndex -1 and the zero GUID mean no constraint.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor;

public class QuestBehaviourTreeNode_Decorator_CaptureCity : QuestBehaviourTreeNode_Decorator<EventSwapCity>
{
    public QuestBehaviourTreeNode_Decorator_CaptureCity()
	{
        this.RegionIndex = -1;
        this.CityGUID = (ulong)GameEntityGUID.Zero;
        this.TargetCityVarName = string.Empty;
        this.TargetRegionVarName = string.Empty;
	}

    [XmlAttribute]
    public string Output_CapturedCityVarName { get; set; }

    [XmlAttribute]
    public string TargetCityVarName { get; set; }

    [XmlAttribute]
    public string TargetRegionVarName { get; set; }

    [XmlElement]
    public ulong CityGUID { get; set; }

    [XmlElement]
    public short RegionIndex { get; set; }


    protected override State Execute(QuestBehaviour questBehaviour, EventSwapCity e, params object[] parameters)
    {
        Diagnostics.Assert(e.City != null);

        // Both target variables are named but neither resolved, so any swap succeeds without an
        // owner check and without writing the output variable.
        if ((ulong)GameEntityGUID.Zero == this.CityGUID && -1 == this.RegionIndex && !string.IsNullOrEmpty(this.TargetCityVarName) && !string.IsNullOrEmpty(this.TargetRegionVarName))
        {
            return State.Success;
        }

        if (-1 != this.RegionIndex && this.RegionIndex != e.City.Region.Index)
        {
            return State.Failure;
        }

        // Only captures by the initiator count; every other swap fails.
        if (e.NewOwnerEmpireIndex == questBehaviour.Initiator.Index)
        {
            City targetCity;
            // City filters apply only when a target city variable is named; otherwise any city in
            // the allowed region passes.
            if (this.TargetCityVarName != string.Empty)
            {
                if ((ulong)GameEntityGUID.Zero != this.CityGUID && this.CityGUID != (ulong)e.City.GUID)
                {
                    return State.Failure;
                }

                // The variable is read again here, so its current value decides; if it cannot be
                // read, only the stored GUID check applies.
                if (questBehaviour.TryGetQuestVariableValueByName<City>(this.TargetCityVarName, out targetCity))
                {
                    if (targetCity.GUID != e.City.GUID)
                    {
                        return State.Failure;
                    }
                }
            }

            // The existing output variable is reused if one has this name, else a new one is
            // added; every success path writes the city into it.
            QuestVariable variable = questBehaviour.QuestVariables.FirstOrDefault(match => match.Name == this.Output_CapturedCityVarName);
            if (variable == null)
            {
                variable = new QuestVariable(this.Output_CapturedCityVarName);
                questBehaviour.QuestVariables.Add(variable);
            }

            variable.Object = e.City;
            // Storing the GUID lets a later Initialize restore the output variable from the
            // repository.
            this.CityGUID = (ulong)e.City.GUID;

            return State.Success;
        }

        return State.Failure;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // Restores the output variable when a GUID is known but no variable of that name exists; a
        // missing service makes Initialize return false.
        if (this.CityGUID != (ulong)GameEntityGUID.Zero && !questBehaviour.QuestVariables.Exists(match => match.Name == this.Output_CapturedCityVarName))
        {
            Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
            if (gameService == null)
            {
                Diagnostics.LogError("Unable to retrieve the game service.");
                return false;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            if (gameEntityRepositoryService == null)
            {
                Diagnostics.LogError("Unable to retrieve the game entity repository service.");
                return false;
            }

            IGameEntity gameEntity;
            // An unknown GUID or a non-City entity leaves the variable absent without any error.
            if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)this.CityGUID, out gameEntity))
            {
                City city = gameEntity as City;
                if (city != null)
                {
                    QuestVariable variable = new QuestVariable(this.Output_CapturedCityVarName);
                    variable.Object = city;
                    questBehaviour.QuestVariables.Add(variable);
                }
            }
        }

        City targetCity = null;
        // CityGUID is only filled while still zero, so a GUID from XML or from an earlier capture
        // takes precedence over the variable.
        if (!string.IsNullOrEmpty(this.TargetCityVarName)
            && questBehaviour.TryGetQuestVariableValueByName<City>(this.TargetCityVarName, out targetCity)
            && (ulong)GameEntityGUID.Zero == this.CityGUID
            && targetCity != null
            )
        {
            this.CityGUID = (ulong)targetCity.GUID;
        }

        Region targetRegion;
        // The region variable is used only while RegionIndex is -1; in every other case a resolved
        // target city's region overwrites RegionIndex, e.g. 5 from XML becomes 3 if the target
        // city lies in region 3.
        if (-1 == this.RegionIndex
            && !string.IsNullOrEmpty(this.TargetRegionVarName)
            && questBehaviour.TryGetQuestVariableValueByName<Region>(this.TargetRegionVarName, out targetRegion)
            )
        {
            if (null != targetRegion)
            {
                this.RegionIndex = (short)targetRegion.Index;
            }
        }
        else if (targetCity != null && targetCity.Region != null)
        {
            this.RegionIndex = (short)targetCity.Region.Index;
        }

        // With no constraint resolved, only a warning is logged, since other decorators may fill
        // the variables later; Initialize still continues.
        if ((ulong)GameEntityGUID.Zero == this.CityGUID && -1 == this.RegionIndex)
        {
            if (!string.IsNullOrEmpty(this.TargetCityVarName) || !string.IsNullOrEmpty(this.TargetRegionVarName))
            {
                Diagnostics.LogWarning("Decorator_CaptureCity: no city or regiond found (ignore this if variables are outputed from other decorators)");
            }
        }

        return base.Initialize(questBehaviour);
    }
}
