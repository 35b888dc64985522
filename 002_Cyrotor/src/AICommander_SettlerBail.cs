/*
 * AI commander that picks one of its empire's cities and creates a single mission of its own
 * category aimed at it. The city is either set from outside or found as the nearest city to the
 * commander's forced army. Refresh runs base refresh, populate, evaluate and promote in that
 * order, so a new mission is evaluated in the same pass.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

public class AICommander_SettlerBail : AICommander
{
	private IAIDataRepositoryAIHelper aiDataRepository;
	private IWorldPositionningService worldPositionningService;
	public City CityToBail { get; set; }

	public AICommander_SettlerBail() 
		: base(AICommanderMissionDefinition.AICommanderCategory.SettlerBail)
	{
	}
	
	public override float GetPriority(AICommanderMission mission)
	{
		return 0.1f;
	}

	public override void Initialize()
	{
		base.Initialize();
		this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
		this.worldPositionningService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService> ();
	}
	
	public override bool IsMissionFinished(bool forceStop)
	{
		return base.IsMissionFinished(forceStop);
	}

	public override void PopulateMission()
	{
		// Only one mission is kept; once one exists, the target city is not re-chosen.
		if (Missions.Count > 0) 
		{
			return;
		}

		if (CityToBail == null) 
		{
			// The city found here is cached in CityToBail for later calls.
			CityToBail = FindNearestCity();
		}

		if (CityToBail != null) 
		{
			// With no city found, Missions stays empty and the next refresh retries.
			PopulationFirstMissionFromCategory(base.Category.ToString(), CityToBail);
		}
	}

	public override void RefreshMission()
	{
		base.RefreshMission();
		PopulateMission();
		EvaluateMission();
		PromoteMission();
	}
	
	public override void Release()
	{
		base.Release();
	}

	private City FindNearestCity()
	{
		City bestCity = null;
		AIData_Army aiData = this.aiDataRepository.GetAIData<AIData_Army> (ForceArmyGUID);

		if (aiData != null) {
			DepartmentOfTheInterior agency = Empire.GetAgency<DepartmentOfTheInterior> ();

			if (agency != null && agency.Cities.Count > 0) {
				// Starting at Single.MaxValue lets the first city always win; strict less-than
				// keeps the earlier city on ties, so distances 5, 3, 3 pick the second.
				float bestDistance = Single.MaxValue;
				for (int i = 0; i < agency.Cities.Count; i++) {
					float distance = this.worldPositionningService.GetDistance (aiData.Army.WorldPosition, agency.Cities [i].WorldPosition);
					if (distance < bestDistance) {
						bestDistance = distance;
						bestCity = agency.Cities [i];
					}
				}
			}
		}
		// Null when the army has no AI data or the empire has no cities.
		return bestCity;
	}
}
