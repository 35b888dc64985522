using Cyrotor.Unity.Xml;

/// <summary>
/// Provides the named reference of a battle action.
/// </summary>
public interface IBattleActionProvider
{
	XmlNamedReference BattleActionName { get; }
}
