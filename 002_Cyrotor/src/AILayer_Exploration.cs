/*
 * Exploration and healing AI logic for an empire. An exploration commander holds a target region
 * and creates one mission for it, passing the region as the mission's parameter. The mission asks
 * for any army of power at least 1 and sends it on an "ExploreAt" army mission using the region
 * index. It succeeds and frees the army once AILayer_Exploration no longer accepts the region for
 * exploration. The heal layer runs in two AI passes: it first posts or refreshes blackboard
 * messages for hurt units that can heal instantly, then posts heal orders for messages that were
 * validated, and settles them when each order's ticket comes back.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Sandbox;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Both XML methods store the target region as its world index, using -1 for no target.
/// </summary>
public class AICommanderMission_ExplorationDefault : AICommanderMissionWithRequestArmy, Cyrotor.Xml.Serialization.IXmlSerializable
{
	public AICommanderMission_ExplorationDefault()
	{
		this.RegionTarget = null;
		this.SeasonToSwitchTo = Season.ReadOnlyWinter;
	}

	public override void ReadXml(XmlReader reader)
	{
		// Only the index is read, so the game world must already be loaded when this runs. With
		// the > -1 test, any negative index leaves the target null.
		int attribute = reader.GetAttribute<int>("RegionTargetIndex");
		this.RegionTarget = null;
		if (attribute > -1)
		{
			IGameService service = Services.GetService<IGameService>();
			Diagnostics.Assert(service != null);
			Game game = service.Game as Game;
			World world = game.World;
			this.RegionTarget = world.Regions[attribute];
			Diagnostics.Assert(this.RegionTarget != null);
		}
		// The region attribute is read before base.ReadXml, in the same order WriteXml writes it.
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget != null) ? this.RegionTarget.Index : -1);
		base.WriteXml(writer);
	}

	public float DEBUG_RatioOfExploration
	{
		get
		{
			Diagnostics.Assert(AIScheduler.Services != null);
			IWorldAtlasAIHelper service = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
			Diagnostics.Assert(service != null);
			// Returns 0 when there is no commander or no target region yet.
			if (this.Commander != null && this.RegionTarget != null)
			{
				return service.GetRegionExplorationRatio(this.Commander.Empire, this.RegionTarget);
			}
			return 0f;
		}
	}

	public Region RegionTarget { get; set; }

	/// <summary>
	/// Aims the army at the region's barycenter, or at WorldPosition.Invalid when there is no
	/// target.
	/// </summary>
	public override WorldPosition GetTargetPositionForTheArmy()
	{
		if (this.RegionTarget != null)
		{
			return this.RegionTarget.Barycenter;
		}
		return WorldPosition.Invalid;
	}

	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
	}

	/// <summary>
	/// Does not call base.Promote. It registers the mission with the tickable repository, then
	/// marks it active and NeedTick so the scheduler ticks it.
	/// </summary>
	public override void Promote()
	{
		ITickableRepositoryAIHelper service = AIScheduler.Services.GetService<ITickableRepositoryAIHelper>();
		service.Register(this);
		this.IsActive = true;
		this.State = TickableState.NeedTick;
	}

	public override void Release()
	{
		base.Release();
		this.RegionTarget = null;
	}

	/// <summary>
	/// parameters[0] should be a Region. The 'as' cast turns any other value into null, and
	/// TryComputeArmyMissionParameter then fails the mission. An empty array throws.
	/// </summary>
	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.RegionTarget = (parameters[0] as Region);
	}

	/// <summary>
	/// A minimum power of 1 with no max-power and no per-unit test means almost any army meets the
	/// request.
	/// </summary>
	protected override void GetNeededArmyPower(out float minMilitaryPower, out bool isMaxPower, out bool perUnitTest)
	{
		isMaxPower = false;
		perUnitTest = false;
		minMilitaryPower = 1f;
	}

	protected override int GetNeededAvailabilityTime()
	{
		return 5;
	}

	protected override bool IsMissionCompleted()
	{
		// The mission is complete once the target region is no longer valid for exploration by the
		// commander's empire.
		return !AILayer_Exploration.IsRegionValidForExploration(this.Commander.Empire, this.RegionTarget);
	}

	protected override void Running()
	{
		// The region is checked on every run, before base.Running, so a region that has stopped
		// being valid ends the mission as Success without moving the army again.
		if (this.IsMissionCompleted())
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
		}
		else
		{
			base.Running();
		}
	}

	protected override void Success()
	{
		base.Success();
		// On success the army is released so other commanders can use it.
		base.SetArmyFree();
	}

	protected override bool TryComputeArmyMissionParameter()
	{
		// A missing target fails the mission outright. The early returns further down give false
		// but leave Completion unchanged.
		if (this.RegionTarget == null)
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		// Old parameters are cleared first so a retry does not stack them. The region index
		// becomes the only parameter of "ExploreAt".
		base.ArmyMissionParameters.Clear();
		if (this.AIDataArmyGUID == GameEntityGUID.Zero)
		{
			return false;
		}
		AIData_Army aidata = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata == null)
		{
			return false;
		}
		Diagnostics.Assert(aidata != null);
		Diagnostics.Assert(aidata.Army != null);
		List<object> list = new List<object>();
		list.Add(this.RegionTarget.Index);
		return base.TryCreateArmyMission("ExploreAt", list);
	}
}

public class AICommander_Exploration : AICommanderWithObjective, Cyrotor.Xml.Serialization.IXmlSerializable
{
	/// <summary>
	/// Creates a commander in the Exploration category that is tied to a global objective and a
	/// region index.
	/// </summary>
	public AICommander_Exploration(ulong globalObjectiveID, int regionIndex) : base(AICommanderMissionDefinition.AICommanderCategory.Exploration, globalObjectiveID, regionIndex)
	{
	}

	/// <summary>
	/// The parameterless form uses objective ID 0 and region index 0. ReadXml can set the real
	/// target afterwards.
	/// </summary>
	public AICommander_Exploration() : base(AICommanderMissionDefinition.AICommanderCategory.Exploration, 0UL, 0)
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		int attribute = reader.GetAttribute<int>("RegionTargetIndex");
		this.RegionTarget = null;
		// Unlike the mission's > -1 test, this checks only for -1, so any other negative value is
		// used to index Regions.
		if (attribute != -1)
		{
			IGameService service = Services.GetService<IGameService>();
			Diagnostics.Assert(service != null);
			Game game = service.Game as Game;
			World world = game.World;
			Diagnostics.Assert(world != null);
			this.RegionTarget = world.Regions[attribute];
			Diagnostics.Assert(this.RegionTarget != null);
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		// Version 4 is written, but this ReadXml does not read it back.
		writer.WriteVersionAttribute(4);
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget != null) ? this.RegionTarget.Index : -1);
		base.WriteXml(writer);
	}

	public Region RegionTarget
	{
		get
		{
			return this.region;
		}
		// base.RegionIndex is kept in step only for non-null regions, so setting null, as Release
		// does, leaves the previous index in place.
		set
		{
			this.region = value;
			if (value != null)
			{
				base.RegionIndex = value.Index;
			}
		}
	}

	public override void PopulateMission()
	{
		// The commander keeps at most one mission. Later calls do nothing while one exists.
		if (this.Missions.Count > 0)
		{
			return;
		}
		// The category name selects the mission definition, and the target region is its only
		// parameter.
		base.PopulationFirstMissionFromCategory(this.Category.ToString(), new object[]
		{
			this.RegionTarget
		});
	}

	public override void Release()
	{
		base.Release();
		this.RegionTarget = null;
	}

	private Region region;
}
/// <summary>
/// Reads its tuning values from the personality registry under RegistryPath. The field values below
/// are used as defaults when the registry has none.
/// </summary>
[Diagnostics.TagAttribute("AI")]
public class AILayer_HealUnits : AILayer
{
	public AILayer_HealUnits()
	{
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		Diagnostics.Assert(AIScheduler.Services != null);
		this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
		this.departmentOfTreasuary = this.AIEntity.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.personalityHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();
		// Registers CreateLocalNeeds and ExecuteNeeds as two AI passes, so messages are created in
		// one pass and acted on in a later one.
		this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "LayerHealUnit_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), this, new StaticString[0]);
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "LayerHealUnit_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
		// Each key is joined to RegistryPath with "/". The current field value is passed as the
		// fallback.
		this.unassignedHeroesLocalPriority = this.personalityHelper.GetRegistryValue<float>(this.AIEntity.Empire, string.Format("{0}/{1}", AILayer_HealUnits.RegistryPath, "UnassignedHeroesLocalPriority"), this.unassignedHeroesLocalPriority);
		this.citiesUnitsLocalPriority = this.personalityHelper.GetRegistryValue<float>(this.AIEntity.Empire, string.Format("{0}/{1}", AILayer_HealUnits.RegistryPath, "CitiesUnitsLocalPriority"), this.citiesUnitsLocalPriority);
		this.convertedVillageUnitsLocalPriority = this.personalityHelper.GetRegistryValue<float>(this.AIEntity.Empire, string.Format("{0}/{1}", AILayer_HealUnits.RegistryPath, "ConvertedVillageUnitsLocalPriority"), this.convertedVillageUnitsLocalPriority);
		this.healUnitsGlobalPriority = this.personalityHelper.GetRegistryValue<float>(this.AIEntity.Empire, string.Format("{0}/{1}", AILayer_HealUnits.RegistryPath, "HealUnitsGlobalPriority"), this.healUnitsGlobalPriority);
		this.minimalHealthRatio = this.personalityHelper.GetRegistryValue<float>(this.AIEntity.Empire, string.Format("{0}/{1}", AILayer_HealUnits.RegistryPath, "MinimalHealthRatio"), this.minimalHealthRatio);
		this.healthRatioBoost = this.personalityHelper.GetRegistryValue<float>(this.AIEntity.Empire, string.Format("{0}/{1}", AILayer_HealUnits.RegistryPath, "HealthRatioBoost"), this.healthRatioBoost);
		yield break;
	}

	public override bool IsActive()
	{
		// The layer works only while the AI controls the empire.
		return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void Release()
	{
		this.aiDataRepository = null;
		this.departmentOfTreasuary = null;
		this.personalityHelper = null;
		base.Release();
	}

	/// <summary>
	/// Collects candidate units from four places: heroes with no garrison, city garrisons, armies
	/// and converted villages. Heroes in a garrison are reached through that garrison's Hero.
	/// </summary>
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		DepartmentOfEducation departmentOfEducation = this.AIEntity.Empire.GetAgency<DepartmentOfEducation>();
		if (departmentOfEducation != null)
		{
			for (int i = 0; i < departmentOfEducation.Heroes.Count; i++)
			{
				float localPriority = this.unassignedHeroesLocalPriority;
				if (departmentOfEducation.Heroes[i].Garrison == null)
				{
					this.GenerateEvaluableMessage(departmentOfEducation.Heroes[i], localPriority);
				}
			}
		}
		DepartmentOfTheInterior departmentOfTheInterior = this.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			for (int j = 0; j < departmentOfTheInterior.Cities.Count; j++)
			{
				float localPriority = this.citiesUnitsLocalPriority;
				AIData_City aidata;
				if (this.aiDataRepository.TryGetAIData<AIData_City>(departmentOfTheInterior.Cities[j].GUID, out aidata) && aidata.CommanderMission != null && aidata.CommanderMission.Commander != null)
				{
					// A city whose data has a mission with a commander uses that commander's
					// priority for the mission. Otherwise the cities default applies.
					localPriority = aidata.CommanderMission.Commander.GetPriority(aidata.CommanderMission);
				}
				this.GenerateEvaluableMessage(departmentOfTheInterior.Cities[j], localPriority);
			}
		}
		DepartmentOfDefense departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			for (int k = 0; k < departmentOfDefense.Armies.Count; k++)
			{
				// Armies without a commander mission get local priority 0, so only the health
				// boost raises them.
				float localPriority = 0f;
				AIData_Army aidata;
				if (this.aiDataRepository.TryGetAIData<AIData_Army>(departmentOfDefense.Armies[k].GUID, out aidata) && aidata.CommanderMission != null && aidata.CommanderMission.Commander != null)
				{
					localPriority = aidata.CommanderMission.Commander.GetPriority(aidata.CommanderMission);
				}
				this.GenerateEvaluableMessage(departmentOfDefense.Armies[k], localPriority);
			}
		}
		MajorEmpire majorEmpire = this.AIEntity.Empire as MajorEmpire;
		if (majorEmpire != null)
		{
			for (int l = 0; l < majorEmpire.ConvertedVillages.Count; l++)
			{
				float localPriority = this.convertedVillageUnitsLocalPriority;
				this.GenerateEvaluableMessage(majorEmpire.ConvertedVillages[l], localPriority);
			}
		}
	}

	/// <summary>
	/// Acts only on messages the blackboard has moved to Validate. Each one becomes a heal order
	/// for a single unit, and the result arrives later in OrderHealUnits_TicketRaised.
	/// </summary>
	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		Blackboard blackboard = this.AIEntity.AIPlayer.Blackboard;
		IEnumerable<EvaluableMessage_HealUnit> messages = blackboard.GetMessages<EvaluableMessage_HealUnit>(BlackboardLayerID.Empire, (EvaluableMessage_HealUnit match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Validate);
		if (messages.Any<EvaluableMessage_HealUnit>())
		{
			List<Unit> list = new List<Unit>();
			foreach (EvaluableMessage_HealUnit evaluableMessage_HealUnit in messages)
			{
				list.Clear();
				AIData_Unit aidata_Unit;
				if (this.aiDataRepository.TryGetAIData<AIData_Unit>(evaluableMessage_HealUnit.ElementGuid, out aidata_Unit))
				{
					list.Add(aidata_Unit.Unit);
					OrderHealUnits order = new OrderHealUnits(this.AIEntity.Empire.Index, list);
					Ticket ticket;
					this.AIEntity.Empire.PlayerControllers.AI.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OrderHealUnits_TicketRaised));
					continue;
				}
				// If the message's unit has no AI data, the message is marked failed and no order
				// is posted.
				evaluableMessage_HealUnit.SetFailedToObtain();
			}
		}
	}

	/// <summary>
	/// Checks the garrison's hero first, then every standard unit, all with the same local
	/// priority.
	/// </summary>
	private void GenerateEvaluableMessage(IGarrison garrison, float localPriority)
	{
		if (garrison.Hero != null)
		{
			this.GenerateEvaluableMessage(garrison.Hero, localPriority);
		}
		for (int i = 0; i < garrison.StandardUnits.Count; i++)
		{
			this.GenerateEvaluableMessage(garrison.StandardUnits[i], localPriority);
		}
	}

	private void GenerateEvaluableMessage(Unit unitToHeal, float localPriority)
	{
		// Only units that have the instant-heal ability are considered.
		if (!unitToHeal.CheckUnitAbility(UnitAbility.UnitAbilityInstantHeal, -1))
		{
			return;
		}
		float health = unitToHeal.GetPropertyValue(SimulationProperties.Health);
		float maximumHealth = unitToHeal.GetPropertyValue(SimulationProperties.MaximumHealth);
		// For example, health 30 of 100 gives ratio 0.3, which is below the 0.66 default. With the
		// default boost of 0.2, the local priority is boosted by (1 - 0.3) * 0.2 = 0.14. Units at
		// or above the minimal ratio get no message.
		float healthRatio = health / maximumHealth;
		if (healthRatio < this.minimalHealthRatio)
		{
			float globalPriority = this.healUnitsGlobalPriority;
			localPriority = AILayer.Boost(localPriority, (1f - healthRatio) * this.healthRatioBoost);
			ConstructionCost unitHealCost = this.departmentOfTreasuary.GetUnitHealCost(unitToHeal);
			// A Pending message for the same unit is refreshed with the new priorities and cost,
			// so repeated passes do not stack duplicate messages.
			IEnumerable<EvaluableMessage_HealUnit> messages = this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_HealUnit>(BlackboardLayerID.Empire, (EvaluableMessage_HealUnit match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending && match.ElementGuid == unitToHeal.GUID);
			if (messages.Any<EvaluableMessage_HealUnit>())
			{
				messages.First<EvaluableMessage_HealUnit>().Refresh(globalPriority, localPriority, unitHealCost.Value);
			}
			else
			{
				// The heal cost is charged to the military account.
				EvaluableMessage_HealUnit message = new EvaluableMessage_HealUnit(globalPriority, localPriority, unitToHeal.GUID, unitHealCost.Value, AILayer_AccountManager.MilitaryAccountName);
				this.AIEntity.AIPlayer.Blackboard.AddMessage(message);
			}
		}
	}

	private void OrderHealUnits_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		OrderHealUnits orderHealUnits = e.Order as OrderHealUnits;
		// Orders from ExecuteNeeds hold exactly one unit, so the first GUID identifies the
		// message.
		GameEntityGUID unitGUID = orderHealUnits.UnitGUIDs.First<GameEntityGUID>();
		IEnumerable<EvaluableMessage_HealUnit> messages = this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_HealUnit>(BlackboardLayerID.Empire, (EvaluableMessage_HealUnit match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Validate && match.ElementGuid == unitGUID);
		if (messages.Any<EvaluableMessage_HealUnit>())
		{
			foreach (EvaluableMessage_HealUnit evaluableMessage_HealUnit in messages)
			{
				// Matching Validate messages become obtained only when the order was Processed.
				// Any other result marks them failed.
				if (e.Result != PostOrderResponse.Processed)
				{
					evaluableMessage_HealUnit.SetFailedToObtain();
				}
				else
				{
					evaluableMessage_HealUnit.SetObtained();
				}
			}
		}
	}

	private IAIDataRepositoryAIHelper aiDataRepository;

	private DepartmentOfTheTreasury departmentOfTreasuary;

	private IPersonalityAIHelper personalityHelper;

	private float citiesUnitsLocalPriority = 0.2f;

	private float convertedVillageUnitsLocalPriority = 0.2f;

	/// <summary>
	/// Registry prefix for all of this layer's tuning keys.
	/// </summary>
	public static string RegistryPath = "AI/MajorEmpire/AIEntity_Empire/AILayer_HealUnit";

	private float healthRatioBoost = 0.2f;

	private float healUnitsGlobalPriority = 1f;

	/// <summary>
	/// Units at or above this health fraction are not healed.
	/// </summary>
	private float minimalHealthRatio = 0.66f;

	private float unassignedHeroesLocalPriority = 0.2f;
}
/// <summary>
/// A datatable entry that names a hero skill scheme and holds its parameter modifiers.
/// </summary>
public class AIHeroSkillSchemeDefinition : IDatatableElement
{
	public AIHeroSkillSchemeDefinition()
	{
	}

	[XmlIgnore]
	public StaticString Name { get; private set; }

	/// <summary>
	/// The ParameterModifiers array can mix AIModifier and UnitSkills elements. The element name
	/// picks the type created for each item.
	/// </summary>
	[XmlArrayItem(Type = typeof(AIParameter.AIModifier), ElementName = "AIModifier")]
	[XmlArray("ParameterModifiers")]
	[XmlArrayItem(Type = typeof(ParameterModifierGroupDefinition), ElementName = "UnitSkills")]
	public object[] ParameterModifierList { get; set; }

	/// <summary>
	/// Name is serialized through this string attribute, which relies on the conversion between
	/// StaticString and string.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}
}
