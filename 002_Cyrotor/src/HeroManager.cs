using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The game's management of heroes: the names heroes are given (each hero a design of its own,
/// named after its profile and the number of heroes named before it), the skill points a hero
/// spends by itself, and the pool of heroes no empire holds (those the marketplace has on sale),
/// from which a hero may be picked.
/// </summary>
public class HeroManager : GameAncillary, IHeroManagementService, IXmlSerializable
{
	/// <summary>
	/// The number of heroes named so far.
	/// </summary>
	public int GenerationNumber { get; private set; }

	/// <summary>
	/// The last turn a hero joined the pool (went on sale); -1 while none has.
	/// </summary>
	public int TurnWhenLastRefilled
	{
		get
		{
			List<TradableHero> pool = this.GetPool();
			return (pool.Count > 0) ? pool.Max((TradableHero tradableHero) => tradableHero.TurnWhenFirstPlacedOnMarket) : -1;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IHeroManagementService>(this);
	}

	/// <summary>
	/// The hero gets a design of its own, named after its profile and its number among the heroes
	/// named.
	/// </summary>
	public void AssignNewUserDefinedName(Unit unit)
	{
		if (unit == null || unit.UnitDesign == null)
		{
			return;
		}
		UnitDesign unitDesign = (UnitDesign)unit.UnitDesign.Clone();
		this.GenerationNumber++;
		unitDesign.UserDefinedName = string.Format("{0} {1}", unit.UnitDesign.LocalizedName, this.GenerationNumber);
		unit.UnitDesign = unitDesign;
	}

	/// <summary>
	/// Spends the hero's skill points left (its maximum less those spent) on the skills of its
	/// tree it may take, a level at a time, in the tree's order; true when one was spent.
	/// </summary>
	public bool TryAllocateSkillPoints(Unit unit)
	{
		if (unit == null)
		{
			return false;
		}
		bool allocated = false;
		UnitSkill[] unitSkills = DepartmentOfEducation.GetAvailableUnitSkills(unit);
		for (int index = 0; index < unitSkills.Length; index++)
		{
			if (unit.GetPropertyValue(SimulationProperties.MaximumSkillPoints) - unit.GetPropertyValue(SimulationProperties.SkillPointsSpent) < 1f)
			{
				break;
			}
			int level = unit.GetSkillLevel(unitSkills[index].Name) + 1;
			if (level < unitSkills[index].LevelCount && DepartmentOfEducation.IsUnitSkillUnlockable(unit, unitSkills[index].Name))
			{
				unit.UnlockSkill(unitSkills[index].Name, level);
				unit.Refresh(false);
				allocated = true;
			}
		}
		return allocated;
	}

	public bool TryPick(GameEntityGUID gameEntityGUID, out Unit unit)
	{
		return this.TryPick(gameEntityGUID, out unit, null);
	}

	/// <summary>
	/// Takes the hero out of the pool (off the market), when its design has every tag asked.
	/// </summary>
	public bool TryPick(GameEntityGUID gameEntityGUID, out Unit unit, Tags tags)
	{
		unit = null;
		ITradeManagementService tradeManagementService = (this.Game != null) ? this.Game.Services.GetService<ITradeManagementService>() : null;
		TradableHero tradableHero = this.GetPool().FirstOrDefault((TradableHero match) => match.GameEntityGUID == gameEntityGUID);
		Unit hero;
		if (tradableHero == null || !tradeManagementService.TryRetrieveUnit(gameEntityGUID, out hero) || (tags != null && !hero.UnitDesign.Tags.Contains(tags)))
		{
			return false;
		}
		if (!tradeManagementService.TryConsumeTradable(tradableHero.UID, tradableHero.Quantity))
		{
			return false;
		}
		unit = hero;
		return true;
	}

	public void ReadXml(XmlReader reader)
	{
		this.GenerationNumber = reader.GetAttribute<int>("GenerationNumber");
		reader.ReadStartElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
		writer.WriteAttributeString<int>("GenerationNumber", this.GenerationNumber);
	}

	private List<TradableHero> GetPool()
	{
		ITradeManagementService tradeManagementService = (this.Game != null) ? this.Game.Services.GetService<ITradeManagementService>() : null;
		List<ITradable> tradables;
		if (tradeManagementService == null || !tradeManagementService.TryGetTradables(TradableHero.ReadOnlyCategory, out tradables))
		{
			return new List<TradableHero>();
		}
		return tradables.OfType<TradableHero>().ToList();
	}
}
