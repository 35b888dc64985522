/// <summary>
/// Gives read-only access to an AICommanderMission held by the implementer.
/// </summary>
public interface ICommanderMissionProvider
{
    // Properties
    AICommanderMission CommanderMission { get; }
}
