using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of education's processors of the orders on the fate of a hero: injured (locked
/// while it heals), restored to health, captured by another empire (held there while it heals),
/// and a prisoner released by the empire that holds it.
/// </summary>
[OrderProcessor(typeof(OrderInjureHero), "InjureHero")]
[OrderProcessor(typeof(OrderRestoreHero), "RestoreHero")]
[OrderProcessor(typeof(OrderCaptureHero), "CaptureHero")]
[OrderProcessor(typeof(OrderReleasePrisoner), "ReleasePrisoner")]
public partial class DepartmentOfEducation
{
	/// <summary>
	/// A hero of the empire that is not locked already.
	/// </summary>
	private bool InjureHeroPreprocessor(OrderInjureHero order)
	{
		Unit hero = this.heroes.Find((Unit match) => match.GUID == order.HeroGUID);
		if (hero == null || DepartmentOfEducation.IsLocked(hero))
		{
			Diagnostics.LogError("Order preprocessing failed because the hero is not one of the empire's or is locked already.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The hero leaves its garrison and is locked for its turns of healing; the empire is told.
	/// </summary>
	private IEnumerator InjureHeroProcessor(OrderInjureHero order)
	{
		Unit hero = this.heroes.Find((Unit match) => match.GUID == order.HeroGUID);
		if (hero != null)
		{
			this.InjureHero(hero, true);
			this.Notify(new EventHeroInjured(base.Empire, hero));
		}
		yield break;
	}

	/// <summary>
	/// A hero of the empire that heals, and that no empire holds captive.
	/// </summary>
	private bool RestoreHeroPreprocessor(OrderRestoreHero order)
	{
		Unit hero = this.heroes.Find((Unit match) => match.GUID == order.HeroGUID);
		if (hero == null || !DepartmentOfEducation.IsLocked(hero) || DepartmentOfEducation.IsCaptured(hero))
		{
			Diagnostics.LogError("Order preprocessing failed because the hero is not one of the empire's that heals.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The hero is healed at once: no turn of healing left, its health whole; the empire is told.
	/// </summary>
	private IEnumerator RestoreHeroProcessor(OrderRestoreHero order)
	{
		Unit hero = this.heroes.Find((Unit match) => match.GUID == order.HeroGUID);
		if (hero != null)
		{
			hero.SetPropertyBaseValue(SimulationProperties.CurrentInjuredValue, 0f);
			hero.SetPropertyBaseValue(SimulationProperties.Health, hero.GetPropertyValue(SimulationProperties.MaximumHealth));
			hero.Refresh(false);
			this.Notify(new EventHeroRecovered(base.Empire, hero));
		}
		yield break;
	}

	/// <summary>
	/// A hero of the empire, not captive yet, and another empire to hold it.
	/// </summary>
	private bool CaptureHeroPreprocessor(OrderCaptureHero order)
	{
		Unit hero = this.heroes.Find((Unit match) => match.GUID == order.UnitGuid);
		global::Empire jailer = DepartmentOfEducation.GetEmpire(order.JailerEmpireIndex);
		if (hero == null || DepartmentOfEducation.IsCaptured(hero) || jailer == null || jailer == base.Empire || jailer.GetAgency<DepartmentOfEducation>() == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the hero is not one of the empire's free ones or the empire {0} may not hold it.", order.JailerEmpireIndex);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The jailer holds the hero (out of its garrison, healing); both empires are told.
	/// </summary>
	private IEnumerator CaptureHeroProcessor(OrderCaptureHero order)
	{
		Unit hero = this.heroes.Find((Unit match) => match.GUID == order.UnitGuid);
		global::Empire jailer = DepartmentOfEducation.GetEmpire(order.JailerEmpireIndex);
		if (hero == null || jailer == null)
		{
			yield break;
		}
		jailer.GetAgency<DepartmentOfEducation>().CaptureHero(hero, base.Empire.Index);
		this.Notify(new EventHeroCaptured(base.Empire, hero.GUID, order.JailerEmpireIndex));
		this.Notify(new EventPrisonerCaptured(jailer, hero, order.JailerEmpireIndex));
	}

	/// <summary>
	/// A prisoner the empire holds.
	/// </summary>
	private bool ReleasePrisonerPreprocessor(OrderReleasePrisoner order)
	{
		if (!this.prisoners.Exists((Prisoner match) => match.UnitGuid == order.UnitGuid))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire holds no prisoner {0}.", order.UnitGuid);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The prisoner goes back to its own empire, which is told.
	/// </summary>
	private IEnumerator ReleasePrisonerProcessor(OrderReleasePrisoner order)
	{
		Prisoner prisoner = this.prisoners.Find((Prisoner match) => match.UnitGuid == order.UnitGuid);
		if (prisoner == null)
		{
			yield break;
		}
		global::Empire owner = DepartmentOfEducation.GetEmpire(prisoner.OwnerEmpireIndex);
		if (DepartmentOfEducation.ReleaseCapturedHero(prisoner.UnitGuid, base.Empire as global::Empire, owner, true) && owner != null)
		{
			this.Notify(new EventPrisonerReleased(owner, DepartmentOfEducation.FindHero(prisoner.UnitGuid), base.Empire.Index));
		}
	}

	private static global::Empire GetEmpire(int empireIndex)
	{
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? gameService.Game as global::Game : null;
		return (game != null && game.Empires != null && empireIndex >= 0 && empireIndex < game.Empires.Length) ? game.Empires[empireIndex] : null;
	}

	private void Notify(Event gameEvent)
	{
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(gameEvent);
		}
	}
}
