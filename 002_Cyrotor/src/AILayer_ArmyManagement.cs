using System;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The armies of a major empire's AI, shared between the layers that lead commanders toward
/// objectives: each such layer tells, for its objective type, how many commanders it may lead at
/// once.
/// </summary>
public class AILayer_ArmyManagement : AILayer
{
	private readonly Dictionary<StaticString, Func<int>> commanderLimitDelegates = new Dictionary<StaticString, Func<int>>();

	public AILayer_ArmyManagement()
	{
	}

	/// <summary>
	/// The commanders the layer of that objective type may lead at once; 0 for a type no layer
	/// registered.
	/// </summary>
	public int GetCommanderLimit(StaticString objectiveType)
	{
		Func<int> commanderLimit;
		if (objectiveType == null || !this.commanderLimitDelegates.TryGetValue(objectiveType, out commanderLimit))
		{
			return 0;
		}
		return commanderLimit();
	}

	/// <summary>
	/// The delegate that tells the commander limit of the objective type (a later one replaces
	/// it).
	/// </summary>
	public void RegisterCommanderLimitDelegate(StaticString objectiveType, Func<int> commanderLimit)
	{
		if (objectiveType == null)
		{
			throw new ArgumentNullException("objectiveType");
		}
		this.commanderLimitDelegates[objectiveType] = commanderLimit;
	}

	public override void Release()
	{
		this.commanderLimitDelegates.Clear();
		base.Release();
	}
}
