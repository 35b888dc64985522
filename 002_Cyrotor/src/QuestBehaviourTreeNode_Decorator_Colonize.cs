/*
 * Succeeds on a colonize event and publishes the new city, and the villages of its region's minor
 * empire, as quest variables. Initialize resolves the target region from a quest variable. When a
 * city GUID is stored and the city variable is absent, it rebuilds that variable through the game
 * entity repository. Execute stores the city GUID and, if the region is unset, the city's region
 * index, so later runs are tied to the first colonized region.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Linq;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_Colonize : QuestBehaviourTreeNode_Decorator<EventColonize>
{
    public QuestBehaviourTreeNode_Decorator_Colonize()
    {
        // -1 means no region is pinned; Execute and Initialize both test for this value.
        RegionIndex = -1;
        CityGUID = (ulong)GameEntityGUID.Zero;
        TargetRegionVarName = string.Empty;
    }

    [XmlAttribute]
    public string Output_ColonizedCityVarName { get; set; }

    [XmlAttribute]
    public string Output_ColonizedCityVillagesVarName { get; set; }

    [XmlAttribute]
    public string TargetRegionVarName { get; set; }

    [XmlElement]
    public ulong CityGUID { get; set; }

    [XmlElement]
    public short RegionIndex { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventColonize e, params object[] parameters)
    {
        Diagnostics.Assert(e.City != null);
        // A region mismatch fails only when a target region variable name is set; with that name
        // empty, a city in any region passes.
        if (RegionIndex != -1 && RegionIndex != e.City.Region.Index && !string.IsNullOrEmpty(TargetRegionVarName))
        {
            return State.Failure;
        }

        // An existing variable with the output name is reused, so repeated colonizations overwrite
        // one entry instead of adding duplicates.
        QuestVariable variable = questBehaviour.QuestVariables
            .Where((QuestVariable match) => match.Name == Output_ColonizedCityVarName)
            .FirstOrDefault();
        if (variable == null)
        {
            variable = new QuestVariable(Output_ColonizedCityVarName);
            questBehaviour.QuestVariables.Add(variable);
        }
        variable.Object = e.City;
        // Stored so that Initialize can rebuild the city variable from the repository.
        this.CityGUID = (ulong)e.City.GUID;

        if (!string.IsNullOrEmpty(Output_ColonizedCityVillagesVarName))
        {
            AddCitiesVillagesToQuestVariable(questBehaviour, e.City);
        }

        // Pins the region on the first success: colonizing in region 7 sets RegionIndex to 7, so a
        // later event in region 3 fails when TargetRegionVarName is set.
        if (RegionIndex == -1)
        {
            RegionIndex = (short)e.City.Region.Index;
        }
        return State.Success;
    }

    protected void AddCitiesVillagesToQuestVariable(QuestBehaviour questBehaviour, City city)
    {
        // Returns without change when there is no minor empire or no BarbarianCouncil villages,
        // which leaves any earlier villages variable untouched.
        if (city == null || city.Region == null || city.Region.MinorEmpire == null)
        {
            return;
        }

        var bc = city.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
        if (bc == null || bc.Villages == null )
        {
            return;
        }

        QuestVariable variable = questBehaviour.QuestVariables
            .Where((QuestVariable match) => match.Name == Output_ColonizedCityVillagesVarName)
            .FirstOrDefault();
        if (variable == null)
        {
            variable = new QuestVariable(Output_ColonizedCityVillagesVarName);
            questBehaviour.QuestVariables.Add(variable);
        }
        variable.Object = bc.Villages;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        IGameService service = Services.GetService<IGameService>();
        if (service == null)
        {
            Diagnostics.LogError("Unable to retrieve the game service.");
            return false;
        }

        var repo = service.Game.Services.GetService<IGameEntityRepositoryService>();
        if (repo == null)
        {
            Diagnostics.LogError("Unable to retrieve the game entity repository service.");
            return false;
        }

        // A serialized RegionIndex wins; the variable is read only while the index is still -1.
        if (RegionIndex == -1 && !string.IsNullOrEmpty(TargetRegionVarName))
        {
            Region region;
            if (questBehaviour.TryGetQuestVariableValueByName((StaticString)TargetRegionVarName, out region) && region != null)
            {
                RegionIndex = (short)region.Index;
            }
        }

        // Rebuilds only when the variable is missing and the GUID still resolves to a City.
        if ((GameEntityGUID)CityGUID != GameEntityGUID.Zero && !questBehaviour.QuestVariables.Exists((QuestVariable match) => match.Name == Output_ColonizedCityVarName))
        {
            IGameEntity entity;
            if (repo.TryGetValue((GameEntityGUID)CityGUID, out entity))
            {
                City city = entity as City;
                if (city != null)
                {
                    QuestVariable variable = new QuestVariable(Output_ColonizedCityVarName);
                    variable.Object = city;
                    questBehaviour.QuestVariables.Add(variable);
                    this.AddCitiesVillagesToQuestVariable(questBehaviour, city);
                }
            }
        }

        return base.Initialize(questBehaviour);
    }
}
