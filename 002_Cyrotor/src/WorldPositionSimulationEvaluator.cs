/*
 * Estimates, for the active empire, the per-resource yield each world position would give, and
 * keeps change counters that callers can use to tell when earlier estimates are stale.
 * EvaluateWorldPositions walks a batch of positions region by region. It picks a real district, a
 * fortress or facility, or a reusable proxy simulation object fed with the tile's descriptors, and
 * reads one property per resource name into a flat output array. Event handlers on the active
 * empire, its cities, their heroes and its departments bump the per-region, empire and overall
 * counters. BindServices must run before OnWorldLoaded, which must run before any evaluation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;

public class WorldPositionSimulationEvaluator : GameAncillary, IWorldPositionSimulationEvaluatorService
	{
		/// <summary>
		/// Bumped alongside every region or empire counter, so one comparison against it tells
		/// whether anything at all has changed.
		/// </summary>
		private EvaluationTime overallLastTimeUpdate;

		/// <summary>
		/// Bumped on empire-wide changes: descriptors, boosters, empire plans, technologies, and
		/// switching the active empire.
		/// </summary>
		private EvaluationTime empireLastTimeUpdate;

		/// <summary>
		/// One counter per region, indexed by region index; allocated in OnWorldLoaded with the
		/// length of world.Regions.
		/// </summary>
		private EvaluationTime[] regionLastTimeUpdate;

		/// <summary>
		/// The order here is the column order of each position's row in the output of
		/// EvaluateWorldPositions.
		/// </summary>
		private StaticString[] resourceNames;

		/// <summary>
		/// Grid of region indexes per cell, read from the world atlas in OnWorldLoaded.
		/// </summary>
		private GridMap<short> regionIndexMap;

		private World world;

		private SimulationObject cityProxy;

		/// <summary>
		/// Reusable district whose descriptors are rebuilt for each tile that has no real district
		/// to read.
		/// </summary>
		private SimulationObject districtProxy;

		private IPlayerControllerRepositoryService playerControllerRepositoryService;

		private Cyrotor.Unity.Game.Empire currentActiveEmpire;

		private DepartmentOfTheInterior interior;

		private DepartmentOfPlanificationAndDevelopment planification;

		private DepartmentOfScience science;

		private IWorldPositionningService worldPositionningService;

		/// <summary>
		/// These four trait flags are cached in OnActiveEmpireChange and read when
		/// EvaluateWorldPositions decides whether a zero yield gets the 0.1 bump.
		/// </summary>
		private bool factionTraitBrokenLords2;

		private bool factionTraitReplicants1;

		private bool factionTraitFlames3;

		private bool factionTraitToxicLands;

		/// <summary>
		/// Stays null unless the content check in LoadGame passes and a naval empire exists; while
		/// null, ocean positions evaluate to all zeros.
		/// </summary>
		private PirateCouncil pirateCouncil;

		private SimulationObject fortressProxy;

		/// <summary>
		/// Receives copied descriptors of a fortress or facility the active empire does not occupy,
		/// so it is evaluated under the active empire's modifiers.
		/// </summary>
		private SimulationObject facilityProxy;

		private StaticString terrainTagVolcanic = "TerrainTagVolcanic";

		public WorldPositionSimulationEvaluator()
		{
		}

		/// <summary>
		/// Sets up resource names and the proxy objects, binds the two services, registers itself
		/// as the evaluator service and hooks active player changes.
		/// </summary>
		public override IEnumerator BindServices(IServiceContainer serviceContainer)
		{
			overallLastTimeUpdate = default(EvaluationTime);
			empireLastTimeUpdate = default(EvaluationTime);
			
			// Five properties by default; with the approval preference on, CityApproval is added
			// as a sixth, last column, so each output row is six wide.
			resourceNames = (!GameManager.Preferences.DisplayApprovalWithFids ? new StaticString[] { SimulationProperties.DistrictFood, SimulationProperties.DistrictIndustry, SimulationProperties.DistrictDust, SimulationProperties.DistrictScience, SimulationProperties.DistrictCityPoint } : new StaticString[] { SimulationProperties.DistrictFood, SimulationProperties.DistrictIndustry, SimulationProperties.DistrictDust, SimulationProperties.DistrictScience, SimulationProperties.DistrictCityPoint, SimulationProperties.CityApproval });
			IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
			SimulationDescriptor classCityDescriptor = simulationDescriptorDatabase.GetValue("ClassCity");
			cityProxy = new SimulationObject("WorldPositionSimulationEvaluator.CityProxy")
			{
				ModifierForward = ModifierForwardType.ChildrenOnly
			};
			cityProxy.AddDescriptor(classCityDescriptor);
			districtProxy = new SimulationObject("WorldPositionSimulationEvaluator.DistrictProxy")
			{
				ModifierForward = ModifierForwardType.ChildrenOnly
			};
			// The active empire can only be hooked after both services are bound and the fortress
			// proxy is built, because OnActiveEmpireChange needs cityProxy and fortressProxy.
			yield return base.BindService<IPlayerControllerRepositoryService>(serviceContainer, (IPlayerControllerRepositoryService service) => this.playerControllerRepositoryService = service);
			yield return base.BindService<IWorldPositionningService>(serviceContainer, (IWorldPositionningService service) => this.worldPositionningService = service);
			serviceContainer.AddService<IWorldPositionSimulationEvaluatorService>(this);
			this.playerControllerRepositoryService.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepositoryService_ActivePlayerControllerChange);
			fortressProxy = new SimulationObject("WorldPositionSimulationEvaluator.FortressProxy")
			{ ModifierForward = ModifierForwardType.ChildrenOnly };
			SimulationDescriptor classFortressDescriptor = simulationDescriptorDatabase.GetValue("ClassFortress");
			fortressProxy.AddDescriptor(classFortressDescriptor);

			facilityProxy = new SimulationObject("WorldPositionSimulationEvaluator.FortressProxy")
			{ ModifierForward = ModifierForwardType.ChildrenOnly };
			// Attaching facilityProxy here places it under the empire once fortressProxy is
			// attached in OnActiveEmpireChange.
			fortressProxy.AddChild(facilityProxy);
			// Handles a player controller that was already active before the change event was
			// hooked.
			if (this.playerControllerRepositoryService.ActivePlayerController != null)
			{
				this.OnActiveEmpireChange(this.playerControllerRepositoryService.ActivePlayerController.Empire);
			}
			yield break;
		}

		/// <summary>
		/// Fetches the pirate council only when that content is shared and an empire in the game is
		/// a NavalEmpire; Array.Find returns the first match or null.
		/// </summary>
		public override IEnumerator LoadGame(Game game)
		{
			yield return base.LoadGame(game);

			var downloadableContentService = Services.GetService<IDownloadableContentService>();
			if (downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName))
			{
				NavalEmpire navalEmpire = Array.Find(this.Game.Empires, (Empire match) => match is NavalEmpire) as NavalEmpire;
				if (navalEmpire != null)
				{
					this.pirateCouncil = navalEmpire.GetAgency<PirateCouncil>();
				}
			}
		}

		/// <summary>
		/// Fills resourceValues with resourceNames.Length values per position for
		/// worldPositionCountAsked positions read from worldPositions, beginning at start. The
		/// output always begins at index 0, whatever start is. A position that yields no simulation
		/// object gets a row of zeros. districtProxy is reparented while this runs and is detached
		/// at the end, so calls must not overlap. A proxy district needs currentActiveEmpire to be
		/// set.
		/// </summary>
		public void EvaluateWorldPositions(WorldPosition[] worldPositions, int worldPositionCountAsked, float[] resourceValues, int start = 0)
		{
			Diagnostics.Assert(worldPositions != null);
			Diagnostics.Assert(worldPositions.Length > 0);
			Diagnostics.Assert(start >= 0 && start < worldPositions.Length);
			Diagnostics.Assert(worldPositions.Length >= start + worldPositionCountAsked);
			Diagnostics.Assert(resourceValues != null);
			Diagnostics.Assert(resourceValues.Length >= worldPositionCountAsked * this.resourceNames.Length);
			// Region data is recomputed only when the region index differs from the previous
			// position's, so passing positions grouped by region saves work.
			short lastRegionIndex = -1;
			short regionIndex = -1;
			bool isOwnCity = false;
			bool isLandRegion = true;
			bool isPirateOcean = false;
			Region region = null;
			SimulationObject simulationObject = null;
			// The active empire's bits are passed to IsExploitable; they stay 0 without an active
			// empire.
			int empireBits = 0;
			if (this.currentActiveEmpire != null)
			{
				empireBits = this.currentActiveEmpire.Bits;
			}
			for (int i = 0; i < worldPositionCountAsked; i++)
			{
				// positionIndex reads the input; i alone picks the output row.
				int positionIndex = i + start;
				simulationObject = null;
				regionIndex = this.regionIndexMap.GetValue(worldPositions[positionIndex]);
				bool regionChanged = regionIndex != lastRegionIndex;
				// Ownership, ocean and wasteland flags and the proxy's parent are set once per run
				// of same-region positions and reused for the others.
				if (regionChanged)
				{
					lastRegionIndex = regionIndex;
					region = this.world.Regions[regionIndex];
					isOwnCity = (region != null && region.City != null && region.City.Empire == this.currentActiveEmpire);
					isPirateOcean = (region.IsOcean && this.pirateCouncil != null);
					isLandRegion = (!region.IsOcean && !region.IsWasteland);
					if (isOwnCity)
					{
						// Inside the active empire's own city, the proxy hangs under the real city
						// so it sees that city's modifiers; the city is refreshed only when the
						// parent actually changes.
						bool proxyNotUnderCity = this.districtProxy.Parent != region.City.SimulationObject;
						if (proxyNotUnderCity)
						{
							region.City.SimulationObject.AddChild_ModifierForwardType_ChildrenOnly(this.districtProxy);
							region.City.Refresh(true);
						}
					}
					else
					{
						bool proxyNotUnderCityProxy = this.districtProxy.Parent != this.cityProxy;
						if (proxyNotUnderCityProxy)
						{
							this.cityProxy.AddChild_ModifierForwardType_ChildrenOnly(this.districtProxy);
						}
						this.cityProxy.Refresh();
					}
				}
				// Only land that is neither ocean nor wasteland is evaluated as a district; pirate
				// ocean regions take the fortress branch, and anything else yields zeros.
				if (isLandRegion)
				{
					// A tile the empire cannot exploit keeps simulationObject null and so writes a
					// row of zeros.
					bool isExploitable = this.worldPositionningService.IsExploitable(worldPositions[positionIndex], empireBits);
					if (isExploitable)
					{
						if (isOwnCity)
						{
							// An existing district on this exact tile is read directly rather than
							// simulated; the first match wins.
							IList<District> districts = region.City.Districts;
							for (int j = 0; j < districts.Count; j++)
							{
								bool isSamePosition = districts[j].WorldPosition == worldPositions[positionIndex];
								if (isSamePosition)
								{
									simulationObject = districts[j];
									break;
								}
							}
						}
						bool noDistrictFound = simulationObject == null;
						if (noDistrictFound)
						{
							// Clears the previous tile's descriptors before applying this tile's
							// exploitation descriptors, so nothing from earlier positions leaks
							// into this one.
							this.districtProxy.RemoveAllDescriptors_ModifierForwardType_ChildrenOnly();
							DepartmentOfTheInterior activeEmpireInterior = this.currentActiveEmpire.GetAgency<DepartmentOfTheInterior>();
							DepartmentOfTheInterior.ApplyDistrictProxyDescriptors(this.currentActiveEmpire, this.districtProxy, worldPositions[positionIndex], DistrictType.Exploitation, true, activeEmpireInterior.ShowTerraformFIDSI);
							simulationObject = this.districtProxy;
						}
					}
				}
				else if (isPirateOcean)
				{
					// Only fortresses in the current region are checked; the fortress tile itself
					// maps to its point of interest, and otherwise a facility on the tile is
					// searched for.
					IList<Fortress> fortresses = this.pirateCouncil.Fortresses;
					for (int k = 0; k < fortresses.Count; k++)
					{
						Fortress fortress = fortresses[k];
						if (fortress.Region.Index != regionIndex)
						{
							continue;
						}
						if (fortress.WorldPosition == worldPositions[positionIndex])
						{
							simulationObject = fortress.PointOfInterest;
						}
						else
						{
							for (int l = 0; l < fortress.Facilities.Count; l++)
							{
								bool isFacilityPosition = fortress.Facilities[l].WorldPosition == worldPositions[positionIndex];
								if (isFacilityPosition)
								{
									simulationObject = fortress.Facilities[l];
									break;
								}
							}
						}
						if (simulationObject != null)
						{
							// When another empire occupies the fortress, its descriptors are
							// copied onto facilityProxy so the values reflect the active empire's
							// modifiers, not the occupant's; the search stops at the first
							// fortress that matches.
							if (fortress.Occupant != this.currentActiveEmpire)
							{
								CloneSimulationObject(simulationObject, facilityProxy);
								simulationObject = facilityProxy;
							}
							break;
						}
					}
				}
				bool hasSimulationObject = simulationObject != null;
				if (hasSimulationObject)
				{
					// The volcanic tag only affects the Flames3 and ToxicLands food exceptions
					// below.
					bool volcanicBonus = this.worldPositionningService.ContainsTerrainTag(worldPositions[positionIndex], terrainTagVolcanic);
					simulationObject.Refresh();
					// The row is laid out flat: with six resource names, the position at i = 2
					// fills resourceValues[12] through [17].
					int offset = i * this.resourceNames.Length;
					for (int j = 0; j < this.resourceNames.Length; j++)
					{
						SimulationProperty property = simulationObject.GetProperty(this.resourceNames[j]);
						bool missingProperty = property == null;
						if (missingProperty)
						{
							resourceValues[offset + j] = 0f;
						}
						else
						{
							resourceValues[offset + j] = property.Value;
							// A property that is zero yet has modifier providers is raised to 0.1
							// unless one of the trait exceptions below applies; a zero with no
							// providers stays 0.
							bool hasZeroModifiedValue = property.Value == 0f && property.ModifierProviders != null && property.ModifierProviders.Count != 0;
							if (hasZeroModifiedValue)
							{
								// The bump is skipped for food under BrokenLords2, science under
								// Replicants1, food under Flames3 on a non-volcanic tile, and food
								// under ToxicLands on a volcanic tile. For example, zero food with
								// Flames3 reads 0 on plain land and 0.1 on a volcanic tile.
								if (!property.Name.Equals(SimulationProperties.DistrictFood) || !this.factionTraitBrokenLords2)
								{
									if (!property.Name.Equals(SimulationProperties.DistrictScience) || !this.factionTraitReplicants1)
									{
										if (!property.Name.Equals(SimulationProperties.DistrictFood) || !this.factionTraitFlames3 || volcanicBonus)
										{
											if (!property.Name.Equals(SimulationProperties.DistrictFood) || !this.factionTraitToxicLands || !volcanicBonus)
											{
												resourceValues[offset + j] += 0.1f;
											}
										}
									}
								}
							}
						}
					}
				}
				else
				{
					// Zeros are written explicitly, because the output array may still hold values
					// from an earlier call.
					int emptyOffset = i * this.resourceNames.Length;
					for (int resourceIndex = 0; resourceIndex < this.resourceNames.Length; resourceIndex++)
					{
						resourceValues[emptyOffset + resourceIndex] = 0f;
					}
				}
			}
			bool hasParent = this.districtProxy.Parent != null;
			if (hasParent)
			{
				this.districtProxy.Parent.RemoveChild_ModifierForwardType_ChildrenOnly(this.districtProxy);
			}
		}

		public EvaluationTime GetLastEmpireUpdateTime()
		{
			return this.empireLastTimeUpdate;
		}

		public EvaluationTime GetOverallUpdateTime()
		{
			return this.overallLastTimeUpdate;
		}

		/// <summary>
		/// Copies the current counter of each requested region into lastUpdateTimes, position for
		/// position; callers keep these for GetIfSomethingChangedOnRegion.
		/// </summary>
		public void GetLastRegionUpdateTime(short[] regionIndexes, EvaluationTime[] lastUpdateTimes)
		{
			Diagnostics.Assert(regionIndexes != null);
			Diagnostics.Assert(regionIndexes.Length > 0);
			Diagnostics.Assert(lastUpdateTimes != null);
			Diagnostics.Assert(regionIndexes.Length == lastUpdateTimes.Length);
			for (int i = 0; i < regionIndexes.Length; i++)
			{
				lastUpdateTimes[i] = this.regionLastTimeUpdate[regionIndexes[i]];
			}
		}

		/// <summary>
		/// Returns true at the first region whose counter differs from the stored time, and false
		/// only if all of them match.
		/// </summary>
		public bool GetIfSomethingChangedOnRegion(short[] regionIndexes, EvaluationTime[] lastUpdateTimes)
		{
			Diagnostics.Assert(regionIndexes != null);
			Diagnostics.Assert(regionIndexes.Length > 0);
			Diagnostics.Assert(lastUpdateTimes != null);
			Diagnostics.Assert(regionIndexes.Length == lastUpdateTimes.Length);
			for (int i = 0; i < regionIndexes.Length; i++)
			{
				bool changed = !lastUpdateTimes[i].Equals(this.regionLastTimeUpdate[regionIndexes[i]]);
				if (changed)
				{
					return true;
				}
			}
			return false;
		}

		public StaticString[] GetWorldPositionResourceNames()
		{
			return this.resourceNames;
		}

		/// <summary>
		/// Starts every region counter at its default and caches the region grid; both are required
		/// before evaluation or any region bump.
		/// </summary>
		public override IEnumerator OnWorldLoaded(World world)
		{
			yield return base.OnWorldLoaded(world);
			this.world = world;
			this.regionLastTimeUpdate = new EvaluationTime[world.Regions.Length];
			for (int i = 0; i < this.regionLastTimeUpdate.Length; i++)
			{
				this.regionLastTimeUpdate[i] = default(EvaluationTime);
			}
			this.regionIndexMap = (world.Atlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>);
			Diagnostics.Assert(this.regionIndexMap != null);
			yield break;
		}

		/// <summary>
		/// Out-of-range indexes, including -1, are ignored rather than throwing; a valid one bumps
		/// both that region and the overall counter.
		/// </summary>
		public void SetSomethingChangedOnRegion(short regionIndex)
		{
			bool isValidIndex = regionIndex >= 0 && regionIndex < this.regionLastTimeUpdate.Length;
			if (isValidIndex)
			{
				this.regionLastTimeUpdate[regionIndex].Increase();
				this.overallLastTimeUpdate.Increase();
			}
		}

		/// <summary>
		/// Switching to a null empire first removes every empire, city and hero handler and
		/// detaches the proxies, and only then are the proxies disposed.
		/// </summary>
		protected override void Releasing()
		{
			base.Releasing();
			this.OnActiveEmpireChange(null);
			bool hasPlayerControllerRepositoryService = this.playerControllerRepositoryService != null;
			if (hasPlayerControllerRepositoryService)
			{
				this.playerControllerRepositoryService.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepositoryService_ActivePlayerControllerChange);
				this.playerControllerRepositoryService = null;
			}
			bool hasDistrictProxy = this.districtProxy != null;
			if (hasDistrictProxy)
			{
				this.districtProxy.Dispose();
				this.districtProxy = null;
			}
			bool hasCityProxy = this.cityProxy != null;
			if (hasCityProxy)
			{
				this.cityProxy.Dispose();
				this.cityProxy = null;
			}
			// facilityProxy, the child, is disposed before fortressProxy, its parent.
			bool hasFacilityProxy = this.facilityProxy != null;
			if (hasFacilityProxy)
			{
				this.facilityProxy.Dispose();
				this.facilityProxy = null;
			}
			bool hasFortressProxy = this.fortressProxy != null;
			if (hasFortressProxy)
			{
				this.fortressProxy.Dispose();
				this.fortressProxy = null;
			}
			this.world = null;
			this.worldPositionningService = null;
		}

		/// <summary>
		/// Moves the hero handlers from the departing hero to the arriving one, so only the current
		/// garrisoned hero's skill or descriptor changes bump the city's region.
		/// </summary>
		private void City_HeroChange(object sender, HeroChangeEventArgs e)
		{
			this.IncreaseRegion(sender as City);
			bool hadLastHero = e.LastHero != null;
			if (hadLastHero)
			{
				e.LastHero.DescriptorCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.Hero_DescriptorCollectionChanged);
				e.LastHero.UnitSkillChange -= new EventHandler<UnitSkillChangeEventArgs>(this.Hero_UnitSkillChange);
			}
			bool hasNewHero = e.NewHero != null;
			if (hasNewHero)
			{
				e.NewHero.DescriptorCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.Hero_DescriptorCollectionChanged);
				e.NewHero.UnitSkillChange += new EventHandler<UnitSkillChangeEventArgs>(this.Hero_UnitSkillChange);
			}
		}

		private void City_SomethingCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
		{
			this.IncreaseRegion(sender as City);
		}

		private void Empire_DescriptorCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
		{
			this.empireLastTimeUpdate.Increase();
			this.overallLastTimeUpdate.Increase();
		}

		/// <summary>
		/// Normalizes the position against the world parameters and returns -1 when it is still
		/// invalid, instead of reading the grid.
		/// </summary>
		private short GetRegionIndex(WorldPosition position)
		{
			position = WorldPosition.GetValidPosition(position, this.world.WorldParameters);
			bool isInvalid = !position.IsValid;
			short result;
			if (isInvalid)
			{
				result = -1;
			}
			else
			{
				result = this.regionIndexMap.GetValue(position);
			}
			return result;
		}

		private void Hero_DescriptorCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
		{
			Unit unit = sender as Unit;
			bool isUnit = unit != null;
			if (isUnit)
			{
				this.IncreaseRegion(unit.Garrison as City);
			}
		}

		private void Hero_UnitSkillChange(object sender, UnitSkillChangeEventArgs e)
		{
			Unit unit = sender as Unit;
			bool isUnit = unit != null;
			if (isUnit)
			{
				this.IncreaseRegion(unit.Garrison as City);
			}
		}

		/// <summary>
		/// A null city or one without a region is ignored; otherwise its region's counter and the
		/// overall counter are bumped.
		/// </summary>
		private void IncreaseRegion(City city)
		{
			bool isMissing = city == null || city.Region == null;
			if (!isMissing)
			{
				Diagnostics.Assert(this.regionLastTimeUpdate != null);
				this.regionLastTimeUpdate[city.Region.Index].Increase();
				this.overallLastTimeUpdate.Increase();
			}
		}

		/// <summary>
		/// Only Add and Remove change city subscriptions; other actions are ignored.
		/// </summary>
		private void Interior_CitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
		{
			bool isAdd = e.Action == System.ComponentModel.CollectionChangeAction.Add;
			if (isAdd)
			{
				this.OnCityAdded(e.Element as City);
			}
			else
			{
				bool isRemove = e.Action == System.ComponentModel.CollectionChangeAction.Remove;
				if (isRemove)
				{
					this.OnCityRemoved(e.Element as City);
				}
			}
		}

		/// <summary>
		/// Bumps the empire and overall counters first, then moves the proxies and every
		/// subscription from the old active empire to the new one. A null argument only tears down;
		/// Releasing relies on this.
		/// </summary>
		private void OnActiveEmpireChange(Cyrotor.Unity.Game.Empire newEmpire)
		{
			this.empireLastTimeUpdate.Increase();
			this.overallLastTimeUpdate.Increase();
			bool hadEmpire = this.currentActiveEmpire != null;
			if (hadEmpire)
			{
				bool cityProxyHasParent = this.cityProxy.Parent != null;
				if (cityProxyHasParent)
				{
					this.cityProxy.Parent.RemoveChild(this.cityProxy);
				}
				bool fortressProxyHasParent = this.fortressProxy.Parent != null;
				if (fortressProxyHasParent)
				{
					this.fortressProxy.Parent.RemoveChild(this.fortressProxy);
				}
				this.currentActiveEmpire.DescriptorCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.Empire_DescriptorCollectionChanged);
				this.interior.CitiesCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.Interior_CitiesCollectionChanged);
				this.interior.OccupiedFortressesCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.Interior_OccupiedFortressesCollectionChanged);
				// Unsubscribes from each city the old empire still holds, matching the
				// subscriptions made for each city when that empire became active.
				for (int i = 0; i < this.interior.Cities.Count; i++)
				{
					this.OnCityRemoved(this.interior.Cities[i]);
				}
				this.interior = null;
				this.planification.BoosterCollectionChange -= new EventHandler<BoosterCollectionChangeEventArgs>(this.Planification_BoosterCollectionChange);
				this.planification.EmpirePlanUnlocked -= new EventHandler<ConstructibleElementEventArgs>(this.Planification_EmpirePlanUnlocked);
				this.planification = null;
				this.science.TechnologyUnlocked -= new DepartmentOfScience.ConstructibleElementEventHandler(this.Science_TechnologyUnlocked);
				this.science = null;
			}
			this.currentActiveEmpire = newEmpire;
			bool hasEmpire = this.currentActiveEmpire != null;
			if (hasEmpire)
			{
				this.currentActiveEmpire.SimulationObject.AddChild(this.cityProxy);
				this.currentActiveEmpire.SimulationObject.AddChild(this.fortressProxy);
				this.currentActiveEmpire.DescriptorCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.Empire_DescriptorCollectionChanged);
				this.interior = this.currentActiveEmpire.GetAgency<DepartmentOfTheInterior>();
				this.interior.CitiesCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.Interior_CitiesCollectionChanged);
				this.interior.OccupiedFortressesCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.Interior_OccupiedFortressesCollectionChanged);
				for (int j = 0; j < this.interior.Cities.Count; j++)
				{
					this.OnCityAdded(this.interior.Cities[j]);
				}
				this.planification = this.currentActiveEmpire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
				this.planification.BoosterCollectionChange += new EventHandler<BoosterCollectionChangeEventArgs>(this.Planification_BoosterCollectionChange);
				this.planification.EmpirePlanUnlocked += new EventHandler<ConstructibleElementEventArgs>(this.Planification_EmpirePlanUnlocked);
				this.science = this.currentActiveEmpire.GetAgency<DepartmentOfScience>();
				this.science.TechnologyUnlocked += new DepartmentOfScience.ConstructibleElementEventHandler(this.Science_TechnologyUnlocked);
				// Cached here so the per-value trait checks in EvaluateWorldPositions need no tag
				// lookups.
				this.factionTraitBrokenLords2 = this.currentActiveEmpire.SimulationObject.Tags.Contains(FactionTrait.FactionTraitBrokenLords2);
				this.factionTraitReplicants1 = this.currentActiveEmpire.SimulationObject.Tags.Contains(FactionTrait.FactionTraitReplicants1);
				this.factionTraitFlames3 = this.currentActiveEmpire.SimulationObject.Tags.Contains(FactionTrait.FactionTraitFlames3);
				this.factionTraitToxicLands = this.currentActiveEmpire.SimulationObject.Tags.Contains(FactionTrait.FactionTraitToxicLands);
			}
		}

		/// <summary>
		/// Only the changed fortress's region and the overall counter are bumped; a non-fortress
		/// element is ignored.
		/// </summary>
		private void Interior_OccupiedFortressesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
		{
			Fortress fortress = e.Element as Fortress;
			if (fortress == null)
				return;

			this.regionLastTimeUpdate[fortress.Region.Index].Increase();
			this.overallLastTimeUpdate.Increase();
		}

		/// <summary>
		/// Hooks improvement, district and descriptor changes to one region bump, and also hooks
		/// the current hero if one is present.
		/// </summary>
		private void OnCityAdded(City city)
		{
			bool isNull = city == null;
			if (!isNull)
			{
				city.CityImprovementCollectionChange += new System.ComponentModel.CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
				city.CityDistrictCollectionChange += new System.ComponentModel.CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
				city.DescriptorCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
				city.HeroChange += new EventHandler<HeroChangeEventArgs>(this.City_HeroChange);
				bool hasHero = city.Hero != null;
				if (hasHero)
				{
					city.Hero.DescriptorCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.Hero_DescriptorCollectionChanged);
					city.Hero.UnitSkillChange += new EventHandler<UnitSkillChangeEventArgs>(this.Hero_UnitSkillChange);
				}
			}
		}

		/// <summary>
		/// Mirrors OnCityAdded, so each handler added there is removed here.
		/// </summary>
		private void OnCityRemoved(City city)
		{
			bool isNull = city == null;
			if (!isNull)
			{
				city.CityImprovementCollectionChange -= new System.ComponentModel.CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
				city.CityDistrictCollectionChange -= new System.ComponentModel.CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
				city.DescriptorCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
				city.HeroChange -= new EventHandler<HeroChangeEventArgs>(this.City_HeroChange);
				bool hasHero = city.Hero != null;
				if (hasHero)
				{
					city.Hero.DescriptorCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.Hero_DescriptorCollectionChanged);
					city.Hero.UnitSkillChange -= new EventHandler<UnitSkillChangeEventArgs>(this.Hero_UnitSkillChange);
				}
			}
		}

		/// <summary>
		/// Boosters, empire plans and technologies affect yields across the whole empire, so they
		/// bump the empire counter rather than a region counter.
		/// </summary>
		private void Planification_BoosterCollectionChange(object sender, BoosterCollectionChangeEventArgs e)
		{
			this.empireLastTimeUpdate.Increase();
			this.overallLastTimeUpdate.Increase();
		}

		private void Planification_EmpirePlanUnlocked(object sender, ConstructibleElementEventArgs e)
		{
			this.empireLastTimeUpdate.Increase();
			this.overallLastTimeUpdate.Increase();
		}

		/// <summary>
		/// A null controller clears the active empire; otherwise its empire becomes the active one.
		/// </summary>
		private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
		{
			bool noController = e.ActivePlayerController == null;
			if (noController)
			{
				this.OnActiveEmpireChange(null);
			}
			else
			{
				this.OnActiveEmpireChange(e.ActivePlayerController.Empire);
			}
		}

		private void Science_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
		{
			this.empireLastTimeUpdate.Increase();
			this.overallLastTimeUpdate.Increase();
		}

		/// <summary>
		/// Replaces all of the destination's descriptors with the source's; properties and children
		/// are not copied.
		/// </summary>
		private void CloneSimulationObject(SimulationObject source, SimulationObject destination)
        {
			destination.RemoveAllDescriptors_ModifierForwardType_ChildrenOnly();
			for (int i = 0; i < source.DescriptorHolders.Count; i++)
            {
				destination.AddDescriptor(source.DescriptorHolders[i].Descriptor);
            }
        }
	}
