/*
 * Succeeds when the quest initiator razes a city, and is limited to one region once RegionIndex is
 * set. Initialize resolves the city GUID and the region index from quest variables. When the
 * region variable does not resolve, it takes the resolved city's own region. If neither a city nor
 * a region could be found, it only logs a warning.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_DestroyCity : QuestBehaviourTreeNode_Decorator<EventCityRazed>
{
    public QuestBehaviourTreeNode_Decorator_DestroyCity()
    {
        RegionIndex = -1;
        CityGUID = (ulong)GameEntityGUID.Zero;
        TargetCityVarName = string.Empty;
        TargetRegionVarName = string.Empty;
    }

    [XmlAttribute]
    public string TargetCityVarName { get; set; }

    [XmlAttribute]
    public string TargetRegionVarName { get; set; }

    [XmlElement]
    public ulong CityGUID { get; set; }

    [XmlElement]
    public short RegionIndex { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventCityRazed e, params object[] parameters)
    {
        Diagnostics.Assert(e.Region != null);
        if ((GameEntityGUID)CityGUID == GameEntityGUID.Zero && RegionIndex == -1 && !string.IsNullOrEmpty(TargetCityVarName) && !string.IsNullOrEmpty(TargetRegionVarName))
        {
            return State.Success;
        }

        // -1 accepts a city razed in any region; with RegionIndex 4, an event in region 5 fails
        // before the destroyer is checked.
        if (RegionIndex != -1 && RegionIndex != e.Region.Index)
        {
            return State.Failure;
        }

        // Empires are matched by index, not by reference.
        if (e.Destroyer.Index == questBehaviour.Initiator.Index)
        {
            return State.Success;
        }
        return State.Failure;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // city stays null unless the variable resolves, and the region fallback below depends on
        // that.
        City city = null;
        if (!string.IsNullOrEmpty(TargetCityVarName) && questBehaviour.TryGetQuestVariableValueByName((StaticString)TargetCityVarName, out city) && (GameEntityGUID)CityGUID == GameEntityGUID.Zero && city != null)
        {
            CityGUID = (ulong)city.GUID;
        }

        // The else branch runs whenever this condition fails, including when RegionIndex is
        // already set, so the region of a resolved city then replaces the stored index.
        Region region;
        if (RegionIndex == -1 && !string.IsNullOrEmpty(TargetRegionVarName) && questBehaviour.TryGetQuestVariableValueByName((StaticString)TargetRegionVarName, out region))
        {
            if (region != null)
            {
                RegionIndex = (short)region.Index;
            }
        }
        else if (city != null && city.Region != null)
        {
            RegionIndex = (short)city.Region.Index;
        }

        // This only warns and still goes on to the base Initialize.
        if ((GameEntityGUID)CityGUID == GameEntityGUID.Zero && RegionIndex == -1)
        {
            if ( !string.IsNullOrEmpty(TargetCityVarName) || !string.IsNullOrEmpty(TargetRegionVarName))
            {
                Diagnostics.LogWarning("Decorator_CaptureCity: no city or regiond found (ignore this if variables are outputed from other decorators)");
            }
        }
        return base.Initialize(questBehaviour);
    }
}
