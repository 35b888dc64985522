using Cyrotor;
using System.Collections.Generic;

/// <summary>
/// Army action that fills a target list for an army and collects failure flags.
/// </summary>
public interface IArmyActionWithTargetSelection
{
	void FillTargets(Army army, List<IGameEntity> targets, ref List<StaticString> failureFlags);
}
