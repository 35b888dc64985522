/*
 * Drives the unit production of a minor empire's AI across two registered turn passes. The
 * CreateLocalNeeds pass counts down a shared army cooldown and per-village garrison cooldowns,
 * recording how many roaming armies to spawn and which villages get a garrison unit. The
 * ExecuteNeeds pass then picks the spawning villages and registers synchronous jobs that post the
 * actual spawn orders and empty the work lists. A village dissent event bypasses this cycle and
 * spawns one army at once. Initialize must run first, since it resolves the agencies and services
 * and seeds the garrison table the passes read, and the cooldowns are saved and restored through
 * XML.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using IServiceProvider = Cyrotor.Unity.Framework.IServiceProvider;

[PersonalityRegistryPath(RegistryPath)]
public class AILayer_UnitProduction : AILayer, IXmlSerializable
{
	private const string RegistryPath = "AI/MinorEmpire/";

	/// <summary>
	/// Turns left before the next army count is planned; it counts down in CreateLocalNeeds and is
	/// reset from ArmyProductionCooldown when it reaches zero.
	/// </summary>
	public int TurnUntilNextArmy;

	private IPersonalityAIHelper personalityAIHelper;

	private AIEntity_MinorEmpire aiEntityMinorEmpire;

	private BarbarianCouncil barbarianCouncil;

	private DepartmentOfDefense departmentOfDefense;

	private IWorldPositionningService positioningService;

	/// <summary>
	/// Armies still owed; it carries over between turns because the spawn job subtracts only the
	/// armies that found a valid position.
	/// </summary>
	private int numberArmiesToCreateThisTurn;

	/// <summary>
	/// Villages chosen to spawn a roaming army, filled by ExecuteNeeds and emptied by the spawn
	/// job.
	/// </summary>
	private List<Village> armyCreatingVillages = new List<Village>();

	/// <summary>
	/// Villages due a garrison unit, filled by CreateLocalNeeds and emptied by the garrison job.
	/// </summary>
	private List<Village> garrisonCreatingVillages = new List<Village>();

	/// <summary>
	/// Upper bound applied to numberArmiesToCreateThisTurn each time a new army count is planned.
	/// </summary>
	[InfluencedByPersonality]
	private int maxArmySpawnedPerTurn = 1;

	public MinorEmpire MinorEmpire
	{
		get
		{
			return base.AIEntity.Empire as MinorEmpire;
		}
	}

	/// <summary>
	/// Per-village turns until the next garrison unit; built in Initialize, restored by ReadXml and
	/// read for each village by CreateLocalNeeds.
	/// </summary>
	public Dictionary<Village, int> TurnUntilNextUnitInGarrison { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		IGameService gameService = Services.GetService<IGameService>();
        IServiceProvider services = gameService.Game.Services;
        IGameEntityRepositoryService gameEntityRepositoryService = services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError("Failed to retrieve the game entity repository service.");
        }

        // Reads in the same order WriteXml writes: the TurnUntilNextArmy attribute, then the base
        // content, then the Garrisons element.
        TurnUntilNextArmy = reader.GetAttribute<int>("TurnUntilNextArmy");
		base.ReadXml(reader);
		int garrisonCount = reader.GetAttribute<int>("Count");
		// Without the repository no GUID can be resolved, so the whole Garrisons element is
		// skipped, as it is when Count is zero.
		if (gameEntityRepositoryService != null && garrisonCount > 0)
		{
			reader.ReadStartElement("Garrisons");
			for (int i = 0; i < garrisonCount; i++)
			{
				GameEntityGUID villageGUID = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
				int cooldown = reader.GetAttribute<int>("Cooldown");
				IGameEntity gameEntity;
				// An entry whose GUID no longer resolves to a Village is dropped, but its element
				// is still skipped so the reader stays aligned for the next one.
				if (gameEntityRepositoryService.TryGetValue(villageGUID, out gameEntity) && gameEntity is Village)
				{
					this.TurnUntilNextUnitInGarrison[gameEntity as Village] = cooldown;
				}
				reader.Skip("Village");
			}
			reader.ReadEndElement("Garrisons");
		}
		else
		{
			reader.Skip();
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("TurnUntilNextArmy", this.TurnUntilNextArmy);
		base.WriteXml(writer);

		writer.WriteStartElement("Garrisons");
		writer.WriteAttributeString<int>("Count", barbarianCouncil.Villages.Count);

        // One Village element per cooldown entry, keyed by the village GUID that ReadXml resolves
        // back through the entity repository.
        using (var cooldownEnumerator = TurnUntilNextUnitInGarrison.GetEnumerator())
        {
            while (cooldownEnumerator.MoveNext())
            {
                var villageCooldown = cooldownEnumerator.Current;
                writer.WriteStartElement("Village");
                writer.WriteAttributeString("GUID", villageCooldown.Key.GUID.ToString());
                writer.WriteAttributeString<int>("Cooldown", villageCooldown.Value);
                writer.WriteEndElement();
            }
        }

		writer.WriteEndElement();
	}

	public override System.Collections.IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		// Starting at 1 means the first CreateLocalNeeds pass that gets past its checks decrements
		// it to 0 and plans armies right away.
		this.TurnUntilNextArmy = 1;
		this.aiEntityMinorEmpire = (aiEntity as AIEntity_MinorEmpire);
		this.barbarianCouncil = this.AIEntity.Empire.GetAgency<BarbarianCouncil>();
		this.departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
        // ExecuteNeeds acts on the counts and lists that CreateLocalNeeds records, so both passes
        // are hooked here.
        this.AIEntity.RegisterPass(global::AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayerUnitProduction_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), this, new StaticString[0]);
        this.AIEntity.RegisterPass(global::AIEntity.Passes.ExecuteNeeds.ToString(), "AILayerUnitProduction_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
        this.personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();
		Diagnostics.Assert(this.personalityAIHelper != null);
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		this.positioningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.positioningService != null);
		this.TurnUntilNextUnitInGarrison = new Dictionary<Village, int>();
		// Every village starts with the full garrison cooldown of the current threat level, which
		// the personality value under this key may override.
		AIMinorEmpireDefConDefinition threatLevel = this.aiEntityMinorEmpire.GetThreatLevel();
		for (int i = 0; i < this.barbarianCouncil.Villages.Count; i++)
		{
			Village key = this.barbarianCouncil.Villages[i];
			this.TurnUntilNextUnitInGarrison[key] = this.personalityAIHelper.GetValue<int>(this.MinorEmpire, "AIMinorEmpireDefConDefinition/GarrisonGrowthCooldown", threatLevel.GarrisonGrowthCooldown);
		}
		// Release removes this handler again.
		this.barbarianCouncil.OnVillageDissent += this.BarbarianCouncil_OnVillageDissent;
		yield break;
	}

	public override bool IsActive()
	{
		// The layer only runs while the AI, not a human, controls the empire.
		return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void Release()
	{
		base.Release();
		// The null check lets Release run even when Initialize never set the council.
		if (this.barbarianCouncil != null)
		{
			this.barbarianCouncil.OnVillageDissent -= this.BarbarianCouncil_OnVillageDissent;
			this.barbarianCouncil = null;
		}
		this.departmentOfDefense = null;
		this.aiEntityMinorEmpire = null;
		this.armyCreatingVillages.Clear();
		this.garrisonCreatingVillages.Clear();
		this.TurnUntilNextUnitInGarrison.Clear();
	}

	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		// Without any unit design no spawn order could be built, so nothing is planned.
		if (this.departmentOfDefense.UnitDesignDatabase.UserDefinedUnitDesigns.Count == 0)
		{
			AILayer.LogWarning("[AI][Minor Empire] " + this.MinorEmpire.Name + " : Not unit design available");
			return;
		}
		if (!this.barbarianCouncil.IsAnyVillageActive)
		{
			return;
		}
		AIMinorEmpireDefConDefinition threatLevel = this.aiEntityMinorEmpire.GetThreatLevel();
		AIMinorEmpireDeploymentStep deploymentStep = this.aiEntityMinorEmpire.GetDeploymentStep();
		bool armySpawnAllowed = this.personalityAIHelper.GetValue<bool>(this.MinorEmpire, "DeploymentStepDefinition/ArmySpawnAllowed", deploymentStep.ArmySpawnAllowed);
		// Gravity 0 or a deployment step that forbids armies stops both army and garrison
		// planning, and the army cooldown does not advance on such turns.
		if (threatLevel.Gravity == 0 || !armySpawnAllowed)
		{
			return;
		}
		this.TurnUntilNextArmy--;
		if (this.TurnUntilNextArmy == 0)
		{
			// Example: 5 villages, 1 destroyed, MaxArmyPerVillage 0.5, 1 existing army gives maxArmyCount =
			// 2 and missingArmyCount = 1, so one more army is planned, still capped by maxArmySpawnedPerTurn.
			int count = this.barbarianCouncil.Villages.Count - this.barbarianCouncil.NumberOfDestroyedVillages();
			int maxArmyCount = (int)(count * deploymentStep.MaxArmyPerVillage);
			int armyCount = this.departmentOfDefense.Armies.Count;
			int missingArmyCount = maxArmyCount - armyCount;
			// missingArmyCount goes negative when armies already exceed the cap; it is floored at zero so the
			// planned count never drops below zero.
			this.numberArmiesToCreateThisTurn += Math.Min(count, Math.Max(0, missingArmyCount));
			// Armies owed from earlier turns and the new ones are capped together; for example 1
			// owed plus 2 new with a cap of 1 gives 1.
			this.numberArmiesToCreateThisTurn = Math.Min(this.numberArmiesToCreateThisTurn, this.maxArmySpawnedPerTurn);
			this.TurnUntilNextArmy = this.personalityAIHelper.GetValue<int>(this.MinorEmpire, "AIMinorEmpireDefConDefinition/ArmyProductionCooldown", threatLevel.ArmyProductionCooldown);
		}
		// Read once per pass so a change of threat level applies to all villages this turn.
		int garrisonGrowthCooldown = this.personalityAIHelper.GetValue<int>(this.MinorEmpire, "AIMinorEmpireDefConDefinition/GarrisonGrowthCooldown", threatLevel.GarrisonGrowthCooldown);
		foreach (Village village in this.barbarianCouncil.Villages)
		{
			// Pacified villages keep their stored cooldown untouched.
			if (!village.HasBeenPacified)
			{
				if (this.TurnUntilNextUnitInGarrison[village] <= 0)
				{
					// A full garrison leaves the cooldown at or below zero, so the village is
					// checked again next turn and gets a unit as soon as a slot frees.
					if (village.StandardUnits.Count < village.MaximumNumberOfUnitsInGarrison)
					{
						this.garrisonCreatingVillages.Add(village);
						this.TurnUntilNextUnitInGarrison[village] = garrisonGrowthCooldown;
					}
				}
				else
				{
					// A cooldown longer than the current value is clamped before counting down;
					// for example 5 stored from an earlier threat level with a current value of 3
					// becomes 3, then 2.
					if (this.TurnUntilNextUnitInGarrison[village] > garrisonGrowthCooldown)
					{
						this.TurnUntilNextUnitInGarrison[village] = garrisonGrowthCooldown;
					}
                    this.TurnUntilNextUnitInGarrison[village]--;
				}
			}
		}
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		ISynchronousJobRepositoryAIHelper synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
		if (!this.barbarianCouncil.IsAnyVillageActive)
		{
			return;
		}
		if (this.numberArmiesToCreateThisTurn > 0)
		{
			Diagnostics.Assert(this.armyCreatingVillages != null);
			// Candidates are rebuilt each turn from villages that are neither converted nor
			// pacified.
			this.armyCreatingVillages.Clear();
			for (int i = 0; i < this.barbarianCouncil.Villages.Count; i++)
			{
				Village village = this.barbarianCouncil.Villages[i];
				if (village.HasBeenConverted || village.HasBeenPacified)
				{
					continue;
				}
				this.armyCreatingVillages.Add(village);
			}
			IRandomNumberGeneratorAIHelper randomNumberGenerator = AIScheduler.Services.GetService<IRandomNumberGeneratorAIHelper>();
			Diagnostics.Assert(randomNumberGenerator != null);
			// Random removals trim the candidates to the number owed; with fewer candidates than
			// owed, all of them are kept.
			while (this.armyCreatingVillages.Count > this.numberArmiesToCreateThisTurn)
			{
				this.armyCreatingVillages.RemoveAt(randomNumberGenerator.Range(0, this.armyCreatingVillages.Count));
			}
			// Spawning is deferred to a synchronous job, which reads the list built here.
			synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_CreateRoamingArmies));
		}
		if (this.garrisonCreatingVillages.Count > 0)
		{
			// Garrison units are queued through their own job, using the villages recorded in
			// CreateLocalNeeds.
			synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_QueueElementToGarrison));
		}
	}

	private SynchronousJobState SynchronousJob_CreateRoamingArmies()
	{
		Diagnostics.Assert(this.armyCreatingVillages.Count == this.numberArmiesToCreateThisTurn);
		if (this.numberArmiesToCreateThisTurn <= 0)
		{
			AILayer.LogWarning("We should not call this synchronous job if there is no need to create roaming armies.");
			return SynchronousJobState.Success;
		}
		if (this.departmentOfDefense.UnitDesignDatabase.UserDefinedUnitDesigns.Count == 0)
		{
			AILayer.LogError("No design.");
			return SynchronousJobState.Failure;
		}
		// Army size is the smaller of the threat level's size and the deployment step's maximum;
		// for example 4 and 3 give 3 units, all of the current design.
		int armySize = Math.Min(this.aiEntityMinorEmpire.GetThreatLevel().RoamingArmySize, this.aiEntityMinorEmpire.GetDeploymentStep().MaxRoamingArmySize);
		StaticString designName = this.barbarianCouncil.GetUpToDateDesignName();
		StaticString[] unitDesignNames = new StaticString[armySize];
		for (int i = 0; i < armySize; i++)
		{
			unitDesignNames[i] = designName;
		}
		int currentUnitLevel = this.barbarianCouncil.GetCurrentUnitLevel();
		for (int j = 0; j < this.armyCreatingVillages.Count; j++)
		{
			WorldPosition randomValidArmyPosition = this.barbarianCouncil.GetRandomValidArmyPosition(this.armyCreatingVillages[j]);
			// A village with no valid position spawns nothing, and its army stays counted in
			// numberArmiesToCreateThisTurn for a later turn.
			if (randomValidArmyPosition.IsValid)
			{
				OrderSpawnArmy order = new OrderSpawnArmy(this.MinorEmpire.Index, randomValidArmyPosition, currentUnitLevel, false, true, true, false, unitDesignNames);
				this.MinorEmpire.PlayerControllers.AI.PostOrder(order);
				this.numberArmiesToCreateThisTurn--;
			}
		}
		this.armyCreatingVillages.Clear();
		return SynchronousJobState.Success;
	}

	private SynchronousJobState SynchronousJob_QueueElementToGarrison()
	{
		if (this.departmentOfDefense.UnitDesignDatabase.UserDefinedUnitDesigns.Count == 0)
		{
			AILayer.LogError("No design.");
			return SynchronousJobState.Failure;
		}
		StaticString designName = this.barbarianCouncil.GetUpToDateDesignName();
		int currentUnitLevel = this.barbarianCouncil.GetCurrentUnitLevel();
		// One unit per queued village, each order carrying that village's GUID.
		foreach (Village garrison in this.garrisonCreatingVillages)
		{
			Cyrotor.Unity.Game.Orders.Order order = new OrderSpawnUnit(this.MinorEmpire.Index, currentUnitLevel, false, designName, garrison.GUID, false);
			this.AIEntity.Empire.PlayerControllers.AI.PostOrder(order);
		}
		this.garrisonCreatingVillages.Clear();
		return SynchronousJobState.Success;
	}

	/// <summary>
	/// Spawns one roaming army at a dissenting village of this empire at once, outside the
	/// cooldowns and the per-turn cap.
	/// </summary>
	private void BarbarianCouncil_OnVillageDissent(object sender, VillageDissentEventArgs villageDissentEventArgs)
	{
		// Only a village owned by this minor empire triggers a spawn.
		if (villageDissentEventArgs.Village == null || villageDissentEventArgs.Village.MinorEmpire != this.MinorEmpire)
		{
			return;
		}
		int armySize = Math.Min(this.aiEntityMinorEmpire.GetThreatLevel().RoamingArmySize, this.aiEntityMinorEmpire.GetDeploymentStep().MaxRoamingArmySize);
		StaticString upToDateDesignName = this.barbarianCouncil.GetUpToDateDesignName();
		// With no design name there is nothing to spawn, so the event is dropped.
		if (StaticString.IsNullOrEmpty(upToDateDesignName))
		{
			return;
		}
		StaticString[] unitDesignNames = new StaticString[armySize];
		for (int i = 0; i < armySize; i++)
		{
			unitDesignNames[i] = upToDateDesignName;
		}
		int currentUnitLevel = this.barbarianCouncil.GetCurrentUnitLevel();
		WorldPosition randomValidArmyPosition = this.barbarianCouncil.GetRandomValidArmyPosition(villageDissentEventArgs.Village);
		// If no valid position is found the army is not spawned, and nothing is kept owed for
		// later.
		if (!randomValidArmyPosition.IsValid)
		{
			return;
		}
		OrderSpawnArmy order = new OrderSpawnArmy(this.MinorEmpire.Index, randomValidArmyPosition, currentUnitLevel, false, true, true, false, unitDesignNames);
		this.MinorEmpire.PlayerControllers.AI.PostOrder(order);
	}
}
