using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using Cyrotor.Xml.Serialization;

public abstract class AICommanderMission_MinorEmpire : AICommanderMission
{
	
	protected AICommanderMission_MinorEmpire()
	{
	}
	
	public abstract WorldPosition TargetPosition { get; }
	
	/// <summary>
	/// Keeps the army already assigned while the base lookup still finds it. Otherwise it claims a
	/// free army of this empire, one with no commander mission.
	/// </summary>
	protected override bool TryGetArmyData()
	{
		if (this.AIDataArmyGUID.IsValid && base.TryGetArmyData())
		{
			return true;
		}
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		IWorldPositionningService service2 = service.Game.Services.GetService<IWorldPositionningService>();
		DepartmentOfDefense agency = this.Commander.Empire.GetAgency<DepartmentOfDefense>();
		// Starts at float.MaxValue so the first free army measured always becomes the best so far.
		Single num = 3.40282347E+38f;
		GameEntityGUID zero = GameEntityGUID.Zero;
		AIData_Army aidata_Army2 = null;
		for (Int32 i = 0; i < agency.Armies.Count; i++)
		{
			AIData_Army aidata_Army;
			if (this.aiDataRepository.TryGetAIData<AIData_Army>(agency.Armies[i].GUID, out aidata_Army) && aidata_Army.CommanderMission == null)
			{
				// With a valid target, the nearest free army wins. With no target, as in roaming,
				// the first free army is taken.
				if (this.TargetPosition.IsValid)
				{
					Single distance = service2.GetDistance(agency.Armies[i].WorldPosition, this.TargetPosition);
					if (distance < num)
					{
						num = distance;
						zero = agency.Armies[i].GUID;
						aidata_Army2 = aidata_Army;
					}
				}
				else
				{
					zero = agency.Armies[i].GUID;
					aidata_Army2 = aidata_Army;
					break;
				}
			}
		}
		// Zero means no free army was found, and the mission stays without an army.
		if (zero != GameEntityGUID.Zero)
		{
			aidata_Army2.AssignCommanderMission(this);
			this.AIDataArmyGUID = zero;
			return true;
		}
		return false;
	}
}
