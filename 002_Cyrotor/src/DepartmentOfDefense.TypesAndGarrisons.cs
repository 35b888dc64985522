/*
 * Keeps per-army event subscriptions in step with the army collection and looks up this empire's
 * garrisons and units. Each add or remove first goes to the collection-change listeners. It then
 * attaches or detaches handlers on the army, depending on the detection setting, a unit ability on
 * solitary armies, and which downloadable content is shared. Once the agency has loaded, the first
 * single-unit colossus army closes the first-colossus notice for every empire. Garrisons are
 * enumerated lazily from the armies and the other agencies, and a GUID lookup scans them before
 * falling back to the education department's heroes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Cyrotor;

public partial class DepartmentOfDefense : Agency, IXmlSerializable, IUnitDesignDatabase
{
	public delegate void AvailableUnitBodyChangeEventHandler(object sender, ConstructibleElementEventArgs e);

	public delegate void AvailableUnitDesignChangeEventHandler(object sender, ConstructibleElementEventArgs e);

	[Flags]
	public enum CheckRetrofitPrerequisitesResult
	{
		Ok,
		GarrisonArmyIsLocked,
		GarrisonArmyIsInEncounter,
		GarrisonCityIsUnderSiege,
		RegionDoesntBelongToUs,
		WorldPositionIsNotValid
	}

	internal enum UnitDesignState
	{
		Available,
		Outdated,
		Hidden
	}

	/// <summary>
	/// Each branch below undoes on Remove exactly what it did on Add. A handler is only detached if
	/// its condition still holds when the army is removed.
	/// </summary>
	private void OnArmiesCollectionChange(CollectionChangeAction action, Army element)
	{
		if (this.armiesCollectionChange != null)
		{
			this.armiesCollectionChange(this, new CollectionChangeEventArgs(action, element));
		}
		if (this.EnableDetection)
		{
			switch (action)
			{
				case CollectionChangeAction.Add:
				{
					element.WorldPositionChange += this.UpdateDetection_OnWorldPositionChange;
					element.Refreshed += this.UpdateDetection_OnRefreshed;
					break;
				}
				case CollectionChangeAction.Remove:
				{
					element.Refreshed -= this.UpdateDetection_OnRefreshed;
					element.WorldPositionChange -= this.UpdateDetection_OnWorldPositionChange;
					break;
				}
			}
		}
		// Only a solitary army whose first unit has the harbinger ability gets the position
		// handler. The event-service subscription goes to the army's own handler, not to this
		// agency.
		if (element.IsSolitary && element.Units.ElementAt(0).CheckUnitAbility(UnitAbility.ReadonlyHarbinger, -1))
		{
			switch (action)
			{
				case CollectionChangeAction.Add:
				{
					element.WorldPositionChange += this.UpdateAspirate_OnWorldPositionChange;
					this.EventService.EventRaise += element.UpdateAspirateDescriptors_OnColonizationEventRaise;
					break;
				}
				case CollectionChangeAction.Remove:
				{
					element.WorldPositionChange -= this.UpdateAspirate_OnWorldPositionChange;
					this.EventService.EventRaise -= element.UpdateAspirateDescriptors_OnColonizationEventRaise;
					break;
				}
			}
		}
		// One service lookup serves both content checks. Content 19 attaches two position handlers
		// to the same event.
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		if (downloadableContentService.IsShared(DownloadableContent13.ReadOnlyName))
		{
			switch (action)
			{
				case CollectionChangeAction.Add:
				{
					element.WorldPositionChange += this.CollectOrbs_OnWorldPositionChange;
					break;
				}
				case CollectionChangeAction.Remove:
				{
					element.WorldPositionChange -= this.CollectOrbs_OnWorldPositionChange;
					break;
				}
			}
		}
		if (downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName))
		{
			switch (action)
			{
				case CollectionChangeAction.Add:
				{
					element.WorldPositionChange += this.CheckDismantlingDevice_OnWorldPositionChange;
					element.WorldPositionChange += this.CheckArmyOnMapBoost;
					break;
				}
				case CollectionChangeAction.Remove:
				{
					element.WorldPositionChange -= this.CheckDismantlingDevice_OnWorldPositionChange;
					element.WorldPositionChange -= this.CheckArmyOnMapBoost;
					break;
				}
			}
		}
		// All the subscriptions above run whether or not the agency has loaded. Only the colossus
		// notice below waits until base.HasBeenLoaded is true.
		if (!base.HasBeenLoaded)
		{
			return;
		}
		if (action == CollectionChangeAction.Add)
		{
			DepartmentOfIndustry departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
			// All of these must hold: this empire's industry department still has the notify flag
			// set, and the army has exactly one standard unit, whose design carries the colossus
			// tag.
			if (departmentOfIndustry != null && departmentOfIndustry.NotifyFirstColossus && element.StandardUnits.Count == 1 && element.StandardUnits[0].UnitDesign.Tags.Contains(DownloadableContent9.TagColossus))
			{
				IGameService gameService = Services.GetService<IGameService>();
				if (gameService != null && gameService.Game != null)
				{
					// The flag is cleared in every empire's industry department, so no later
					// colossus in any empire passes the check above. Only major empires get the
					// technology unlock and an event naming the design. With three major empires,
					// three events are raised through this agency's event service.
					using (IEnumerator<Empire> empireEnumerator = ((gameService.Game as Game).Empires as IEnumerable<Empire>).GetEnumerator())
					{
						while (empireEnumerator.MoveNext())
						{
							Empire empire = empireEnumerator.Current;
							DepartmentOfIndustry empireDepartmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
							if (empireDepartmentOfIndustry != null)
							{
								empireDepartmentOfIndustry.NotifyFirstColossus = false;
							}
							if (empire is MajorEmpire)
							{
								DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
								if (departmentOfScience != null)
								{
									departmentOfScience.UnlockTechnology("TechnologyDefinitionGuardianKillerPrerequisite", true);
								}
								this.EventService.Notify(new EventFirstColossusCreated(empire, element.StandardUnits[0].UnitDesign.Name));
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Lazy: nothing runs until the result is enumerated. The order is
	/// armies, then cities, then spied garrisons for a major empire, or villages for a minor one.
	/// </summary>
	public IEnumerable<IGarrison> GetGarrisons()
	{
		// One counter is reused by each loop and reset to zero by each for statement. It survives
		// between yields because the iterator keeps its state.
		int index;
		for (index = 0; index < this.Armies.Count; index++)
		{
			yield return this.Armies[index];
		}
		Empire v = base.Empire as Empire;
		if (v is MajorEmpire)
		{
			// Agencies that are absent are skipped, so a major empire without them yields only its
			// armies.
			DepartmentOfTheInterior interior = base.Empire.GetAgency<DepartmentOfTheInterior>();
			if (interior != null)
			{
				for (index = 0; index < interior.Cities.Count; index++)
				{
					yield return interior.Cities[index];
				}
			}
			DepartmentOfIntelligence intelligenceDepartment = base.Empire.GetAgency<DepartmentOfIntelligence>();
			if (intelligenceDepartment != null)
			{
				for (index = 0; index < intelligenceDepartment.SpiedGarrisons.Count; index++)
				{
					yield return intelligenceDepartment.SpiedGarrisons[index];
				}
			}
		}
		else if (v is MinorEmpire)
		{
			BarbarianCouncil barbarianCouncil = base.Empire.GetAgency<BarbarianCouncil>();
			for (index = 0; index < barbarianCouncil.Villages.Count; index++)
			{
				yield return barbarianCouncil.Villages[index];
			}
		}
	}

	public Unit GetUnitByGUID(GameEntityGUID guid)
	{
		// Materialising the list runs the full enumeration, even when a match comes early.
		IGarrison[] garrisons = this.GetGarrisons().ToArray<IGarrison>();
		for (int index = 0; index < garrisons.Length; index++)
		{
			// Garrisons are checked in the order GetGarrisons yields them, hero before standard
			// units, and the first match wins. Empty garrisons are skipped entirely.
			if (!garrisons[index].IsEmpty)
			{
				if (garrisons[index].Hero != null && garrisons[index].Hero.GUID == guid)
				{
					return garrisons[index].Hero;
				}
				ReadOnlyCollection<Unit> standardUnits = garrisons[index].StandardUnits;
				for (int unitIndex = 0; unitIndex < standardUnits.Count; unitIndex++)
				{
					if (standardUnits[unitIndex].GUID == guid)
					{
						return standardUnits[unitIndex];
					}
				}
			}
		}
		// If no garrison holds the GUID, the education department's hero list is searched. The
		// method returns null when that department or its list is missing, or when nothing
		// matches.
		DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
		if (departmentOfEducation == null || departmentOfEducation.Heroes == null)
		{
			return null;
		}
		for (int index = 0; index < departmentOfEducation.Heroes.Count; index++)
		{
			if (departmentOfEducation.Heroes[index].GUID == guid)
			{
				return departmentOfEducation.Heroes[index];
			}
		}
		return null;
	}

	public struct UnitDescriptor
	{
		public GameEntityGUID GameEntityGUID
		{
			get;
			set;
		}

		public uint UnitDesignModel
		{
			get;
			set;
		}

		public StaticString UnitDesignName
		{
			get;
			set;
		}
	}
}
