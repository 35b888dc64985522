/// <summary>
/// Subclasses the framework debug manager without adding any members.
/// </summary>
public class DebugManager : Cyrotor.Unity.Debug.DebugManager
{
}
