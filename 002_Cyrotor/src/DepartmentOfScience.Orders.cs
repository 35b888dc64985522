using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of science's processors of the orders that unlock a technology at once: bought
/// out with orbs at the altar, or given by a quest.
/// </summary>
[OrderProcessor(typeof(OrderBuyOutTechnology), "BuyOutTechnology")]
[OrderProcessor(typeof(OrderForceUnlockTechnology), "ForceUnlockTechnology")]
public partial class DepartmentOfScience
{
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
		if (departmentOfTheInterior == null || !departmentOfTheInterior.Cities.Any((City city) => city.Districts.Any((District district) => district.SimulationObject.Tags.Contains(GameAltarOfAurigaScreen.DistrictImprovementAltarOfAurigaTagName))))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire has no altar.");
			return false;
		}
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
		float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(base.Empire.SimulationObject, construction.ConstructibleElement, DepartmentOfTheTreasury.Resources.Orb);
		if (!base.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.Orb, -cost))
		{
			Diagnostics.LogError("The orbs of '{0}' could not be paid.", order.TechnologyDefinitionName);
			yield break;
		}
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
		return this.GetTechnologyState(order.TechnologyDefinitionName) != DepartmentOfScience.ConstructibleElement.State.Researched;
	}

	private IEnumerator ForceUnlockTechnologyProcessor(OrderForceUnlockTechnology order)
	{
		this.UnlockTechnology(order.TechnologyDefinitionName, true);
		yield break;
	}
}
