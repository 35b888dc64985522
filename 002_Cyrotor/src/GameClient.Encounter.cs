using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The client's processing of the orders that open and close a battle: the encounter that the
/// panels, the world view and the AI read, its contenders' garrisons locked in it while it lasts,
/// and the battle's toll on them once it ends.
/// </summary>
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderEndEncounter), "EndEncounter")]
public partial class GameClient
{
	/// <summary>
	/// The encounter is registered with its contenders (the attacker in group 0, the others in
	/// group 1), whose garrisons join it; it starts with its setup.
	/// </summary>
	private IEnumerator CreateEncounterProcessor(OrderCreateEncounter order)
	{
		IEncounterRepositoryService encounterRepositoryService = this.Game.GetService<IEncounterRepositoryService>();
		Diagnostics.Assert(encounterRepositoryService != null);
		Encounter encounter = new Encounter(order.EncounterGUID);
		encounter.OrderCreateEncounter = order;
		for (int index = 0; index < order.ContenderGUIDs.Length; index++)
		{
			encounter.AddContender(order.ContenderGUIDs[index], (byte)((index == 0) ? 0 : 1), false);
		}

		encounter.SetContendersState(ContenderState.Setup);
		encounterRepositoryService.Register(encounter);
		encounter.EncounterState = EncounterState.Setup;
		yield break;
	}

	/// <summary>
	/// The battle has ended: each contender's garrison keeps the health its units have left and
	/// loses its dead; a contender with a living unit survived, the others are defeated; the
	/// garrisons leave the encounter, which stays in the repository (ended) until the turn ends.
	/// </summary>
	private IEnumerator EndEncounterProcessor(OrderEndEncounter order)
	{
		IEncounterRepositoryService encounterRepositoryService = this.Game.GetService<IEncounterRepositoryService>();
		Encounter encounter;
		if (encounterRepositoryService == null || !encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			Diagnostics.LogError("[Net] The encounter {0} is unknown.", order.EncounterGUID);
			yield break;
		}

		for (int index = 0; index < encounter.Contenders.Count; index++)
		{
			Contender contender = encounter.Contenders[index];
			IGarrison garrison = contender.Garrison;
			if (garrison == null)
			{
				continue;
			}

			DepartmentOfDefense departmentOfDefense = garrison.Empire.GetAgency<DepartmentOfDefense>();
			departmentOfDefense.UpdateLifeAfterEncounter(garrison);
			bool survived = garrison.Units.Any((Unit unit) => unit.GetPropertyValue(SimulationProperties.Health) > 0f);
			encounter.SetContenderState(contender, survived ? ContenderState.Survived : ContenderState.Defeated);
			departmentOfDefense.CleanGarrisonAfterEncounter(garrison);
			garrison.CleanAfterEncounter(encounter);
		}

		encounter.EncounterState = EncounterState.BattleHasEnded;
	}
}
