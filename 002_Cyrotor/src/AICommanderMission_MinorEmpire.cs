/*
 * Abstract base for minor empire missions that picks their army. A valid army that the base class
 * still finds is kept. Otherwise the mission takes the empire's free army, one with no commander
 * mission, nearest to TargetPosition, or the first free one when that position is invalid. It then
 * assigns itself to that army.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;

public abstract class AICommanderMission_MinorEmpire : AICommanderMission
{
	
	protected AICommanderMission_MinorEmpire()
	{
	}
	
	public abstract WorldPosition TargetPosition { get; }
	
	protected override bool TryGetArmyData()
	{
		if (this.AIDataArmyGUID.IsValid && base.TryGetArmyData())
		{
			return true;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		DepartmentOfDefense departmentOfDefense = this.Commander.Empire.GetAgency<DepartmentOfDefense>();
		// The search starts at float.MaxValue, so the first free army is always taken, and a later
		// one replaces it only when strictly nearer. With distances 4, 2 and 2, the second army
		// wins.
		Single bestDistance = float.MaxValue;
		GameEntityGUID bestArmyGUID = GameEntityGUID.Zero;
		AIData_Army bestArmyData = null;
		for (Int32 i = 0; i < departmentOfDefense.Armies.Count; i++)
		{
			AIData_Army armyData;
			if (this.aiDataRepository.TryGetAIData<AIData_Army>(departmentOfDefense.Armies[i].GUID, out armyData) && armyData.CommanderMission == null)
			{
				if (this.TargetPosition.IsValid)
				{
					Single distance = worldPositionningService.GetDistance(departmentOfDefense.Armies[i].WorldPosition, this.TargetPosition);
					if (distance < bestDistance)
					{
						bestDistance = distance;
						bestArmyGUID = departmentOfDefense.Armies[i].GUID;
						bestArmyData = armyData;
					}
				}
				else
				{
					bestArmyGUID = departmentOfDefense.Armies[i].GUID;
					bestArmyData = armyData;
					break;
				}
			}
		}
		// GameEntityGUID.Zero is left only when no free army was found.
		if (bestArmyGUID != GameEntityGUID.Zero)
		{
			bestArmyData.AssignCommanderMission(this);
			this.AIDataArmyGUID = bestArmyGUID;
			return true;
		}
		return false;
	}
}
