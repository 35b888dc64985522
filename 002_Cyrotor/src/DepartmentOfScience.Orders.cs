/*
 * Handles four research orders: queueing a technology, cancelling a queued one, buying out an orb
 * technology, and force-unlocking one. Each order has a preprocessor that validates it and returns
 * false to refuse it, and a processor coroutine that applies it. Processors look the technology or
 * construction up again and do nothing if it has gone. Both routines work on the same shared
 * state: ResearchQueue, OrbUnlockQueue and the researched set, read through GetTechnologyState and
 * changed through UnlockTechnology. The queue processor builds its construction with the GUID its
 * preprocessor wrote into the order.
 */
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of science's processors of the orders on the research queue (a technology
/// queued, or cancelled), and of those that unlock a technology at once: bought out with orbs at
/// the altar, or given by a quest.
/// </summary>
[OrderProcessor(typeof(OrderQueueResearch), "QueueResearch")]
[OrderProcessor(typeof(OrderCancelResearch), "CancelResearch")]
[OrderProcessor(typeof(OrderBuyOutTechnology), "BuyOutTechnology")]
[OrderProcessor(typeof(OrderForceUnlockTechnology), "ForceUnlockTechnology")]
public partial class DepartmentOfScience
{
	/// <summary>
	/// A technology (not an era, nor one unlocked with orbs) that the empire may research now:
	/// its prerequisites hold, it is neither researched nor queued. The order gets the GUID of
	/// the research's construction.
	/// </summary>
	private bool QueueResearchPreprocessor(OrderQueueResearch order)
	{
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		DepartmentOfScience.ConstructibleElement technology;
		// A nonzero AND with OrbUnlock means the technology is unlocked with orbs, so it may not
		// enter the research queue; it goes through OrbUnlockQueue and the buy-out order instead.
		if (database == null || !database.TryGetValue(order.TechnologyDefinitionName, out technology) || !(technology is TechnologyDefinition) || (technology.TechnologyFlags & DepartmentOfScience.ConstructibleElement.TechnologyFlag.OrbUnlock) != DepartmentOfScience.ConstructibleElement.TechnologyFlag.None)
		{
			Diagnostics.LogError("Order preprocessing failed because '{0}' is not a technology to research.", order.TechnologyDefinitionName);
			return false;
		}
		// Only Available passes, so a technology that is researched, already InProgress in either
		// queue, or blocked by its prerequisites is refused.
		if (this.GetTechnologyState(technology) != DepartmentOfScience.ConstructibleElement.State.Available)
		{
			Diagnostics.LogError("Order preprocessing failed because '{0}' is researched, queued or out of reach.", order.TechnologyDefinitionName);
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = DepartmentOfEducation.GetGameEntityRepositoryService();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Order preprocessing failed because there is no game entity repository to give the research a GUID.");
			return false;
		}
		// Cancel orders later find the construction by this GUID, so it must be unique per queued
		// research.
		order.ConstructionGameEntityGUID = gameEntityRepositoryService.GenerateGUID();
		return true;
	}

	/// <summary>
	/// The technology goes at the end of the research queue.
	/// </summary>
	private IEnumerator QueueResearchProcessor(OrderQueueResearch order)
	{
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		DepartmentOfScience.ConstructibleElement technology;
		// By processing time the technology may have been bought out or force-unlocked; if so, the
		// processor returns and the queue is left unchanged.
		if (database == null || !database.TryGetValue(order.TechnologyDefinitionName, out technology) || this.GetTechnologyState(technology) == DepartmentOfScience.ConstructibleElement.State.Researched)
		{
			yield break;
		}
		global::Empire empire = base.Empire as global::Empire;
		// The affinity falls back to StaticString.Empty when the empire, its faction or its
		// affinity mapping is missing.
		StaticString affinityMappingName = (empire != null && empire.Faction != null && empire.Faction.AffinityMapping != null) ? empire.Faction.AffinityMapping.Name : StaticString.Empty;
		this.ResearchQueue.Enqueue(Construction.Instantiate(technology, order.ConstructionGameEntityGUID, affinityMappingName, base.Empire.SimulationObject));
		if (this.ResearchQueueChanged != null)
		{
			// The event carries the construction read back from the queue by technology, the one
			// just appended.
			this.ResearchQueueChanged(this, new ConstructionChangeEventArgs(ConstructionChangeEventAction.Started, null, this.ResearchQueue.Get(technology)));
		}
	}

	private bool CancelResearchPreprocessor(OrderCancelResearch order)
	{
		// Cancellation matches on the construction GUID, not on the technology name.
		if (this.ResearchQueue.Get((Construction match) => match.GUID == order.ConstructionGameEntityGUID) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the research {0} is not queued.", order.ConstructionGameEntityGUID);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The research leaves the queue; what it had stocked is lost.
	/// </summary>
	private IEnumerator CancelResearchProcessor(OrderCancelResearch order)
	{
		// The research may have completed at turn end in the meantime, since UnlockTechnology
		// removes it from the queue; the processor then does nothing.
		Construction construction = this.ResearchQueue.Get((Construction match) => match.GUID == order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			yield break;
		}
		this.ResearchQueue.Remove(construction);
		if (this.ResearchQueueChanged != null)
		{
			this.ResearchQueueChanged(this, new ConstructionChangeEventArgs(ConstructionChangeEventAction.Cancelled, null, construction));
		}
		// The construction is disposed only after the event, so listeners still receive it intact.
		construction.Dispose();
	}

	/// <summary>
	/// A technology queued for orbs, in an empire that has built the altar, whose orb cost the
	/// empire can pay.
	/// </summary>
	private bool BuyOutTechnologyPreprocessor(OrderBuyOutTechnology order)
	{
		Construction construction = this.OrbUnlockQueue.Get((Construction match) => match.ConstructibleElement.Name == order.TechnologyDefinitionName);
		if (construction == null)
		{
			Diagnostics.LogError("Order preprocessing failed because '{0}' is not queued for orbs.", order.TechnologyDefinitionName);
			return false;
		}
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		// Any district of any city carrying the altar tag counts as the altar.
		if (departmentOfTheInterior == null || !departmentOfTheInterior.Cities.Any((City city) => city.Districts.Any((District district) => district.SimulationObject.Tags.Contains(GameAltarOfAurigaScreen.DistrictImprovementAltarOfAurigaTagName))))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire has no altar.");
			return false;
		}
		// Transfers are signed, so the cost is negated to test a withdrawal: a 30-orb cost is
		// checked as -30. The value is passed by ref.
		float cost = -DepartmentOfTheTreasury.GetProductionCostWithBonus(base.Empire.SimulationObject, construction.ConstructibleElement, DepartmentOfTheTreasury.Resources.Orb);
		if (!base.Empire.GetAgency<DepartmentOfTheTreasury>().IsTransferOfResourcePossible(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.Orb, ref cost))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot pay the orbs of '{0}'.", order.TechnologyDefinitionName);
			return false;
		}
		return true;
	}

	private IEnumerator BuyOutTechnologyProcessor(OrderBuyOutTechnology order)
	{
		Construction construction = this.OrbUnlockQueue.Get((Construction match) => match.ConstructibleElement.Name == order.TechnologyDefinitionName);
		if (construction == null)
		{
			yield break;
		}
		// The cost is recomputed here and kept positive, then negated in the call. If the
		// withdrawal fails, the technology stays queued and locked.
		float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(base.Empire.SimulationObject, construction.ConstructibleElement, DepartmentOfTheTreasury.Resources.Orb);
		if (!base.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.Orb, -cost))
		{
			Diagnostics.LogError("The orbs of '{0}' could not be paid.", order.TechnologyDefinitionName);
			yield break;
		}
		// UnlockTechnology also takes the construction out of OrbUnlockQueue and raises
		// TechnologyUnlocked.
		this.UnlockTechnology(construction.ConstructibleElement.Name, true);
	}

	/// <summary>
	/// A technology of the database that the empire has not researched yet.
	/// </summary>
	private bool ForceUnlockTechnologyPreprocessor(OrderForceUnlockTechnology order)
	{
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		if (database == null || !database.ContainsKey(order.TechnologyDefinitionName))
		{
			Diagnostics.LogError("Order preprocessing failed because '{0}' is not a technology.", order.TechnologyDefinitionName);
			return false;
		}
		// An already researched technology is refused without a log. Neither the OrbUnlock flag
		// nor the queues are checked, so any technology in the database may pass.
		return this.GetTechnologyState(order.TechnologyDefinitionName) != DepartmentOfScience.ConstructibleElement.State.Researched;
	}

	private IEnumerator ForceUnlockTechnologyProcessor(OrderForceUnlockTechnology order)
	{
		// A repeated unlock has no effect, because UnlockTechnology returns when the name is
		// already in the researched set.
		this.UnlockTechnology(order.TechnologyDefinitionName, true);
		yield break;
	}
}
