/*
 * Keeps the city in one region defended for the commander's empire by creating and cancelling
 * missions as conditions change. RefreshMission adds a garrison mission if none is found. It
 * cancels a mission that is neither garrison nor break-siege, adds or cancels a break-siege
 * mission depending on whether the city is besieged, and does the same for a camp garrison
 * depending on whether the city has a camp. The target region is saved as its index, with -1
 * meaning none. Initialize must run before ComputeCurrentUnitInDefense, which relies on the AI
 * data repository it resolves.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_Defense : AICommanderWithObjective, IXmlSerializable
{
	private IAIDataRepositoryAIHelper aiDataRepository;

	private IIntelligenceAIHelper intelligenceAiHelper;

	private Region region;

	private IWorldPositionningService worldPositionningService;

	public AICommander_Defense(ulong globalObjectiveID, int regionIndex) : base(AICommanderMissionDefinition.AICommanderCategory.Defense, globalObjectiveID, regionIndex)
	{
		// Assigning null here leaves the RegionIndex passed to the base constructor untouched,
		// because the setter only copies the index for a non-null region.
		this.RegionTarget = null;
	}

	public AICommander_Defense() : base(AICommanderMissionDefinition.AICommanderCategory.Defense, 0UL, 0)
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		// -1 is the value WriteXml stores when there is no target, so the target stays null.
		int regionTargetIndex = reader.GetAttribute<int>("RegionTargetIndex");
		this.RegionTarget = null;
		if (regionTargetIndex != -1)
		{
			IGameService service = Services.GetService<IGameService>();
			Diagnostics.Assert(service != null);
			Game game = service.Game as Game;
			World world = game.World;
			// The setter also copies the region's index into base.RegionIndex; base.ReadXml runs
			// afterwards and reads the remaining state.
			this.RegionTarget = world.Regions[regionTargetIndex];
			Diagnostics.Assert(this.RegionTarget != null);
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		// The target is saved by index so that ReadXml can look it up again in the world's region
		// list.
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget != null) ? this.RegionTarget.Index : -1);
		base.WriteXml(writer);
	}

	public Region RegionTarget
	{
		get
		{
			return this.region;
		}
		set
		{
			this.region = value;
			// Clearing the target keeps the last RegionIndex rather than resetting it.
			if (value != null)
			{
				base.RegionIndex = this.region.Index;
			}
		}
	}

	public bool CommanderIsValid()
	{
		// The commander only acts when its region has a city that still belongs to its own empire.
		if (this.region == null || this.region.City == null || this.region.City.Empire != base.Empire)
		{
			return false;
		}
		return true;
	}

	public int ComputeCurrentUnitInDefense()
	{
		// Sums the units of each garrisoned city and garrisoned camp, plus their assigned army
		// when one is found, so a city with 3 units and an army of 4 gives 7.
		int unitCount = 0;
		for (int i = 0; i < base.Missions.Count; i++)
		{
			if (base.Missions[i] is AICommanderMission_Garrison)
			{
				AICommanderMission_Garrison garrisonMission = base.Missions[i] as AICommanderMission_Garrison;
				unitCount += garrisonMission.City.StandardUnits.Count;
				GameEntityGUID garrisonArmyGUID = garrisonMission.AIDataArmyGUID;
				AIData_Army garrisonArmyData;
				if (garrisonArmyGUID.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(garrisonMission.AIDataArmyGUID, out garrisonArmyData))
				{
					unitCount += garrisonArmyData.Army.StandardUnits.Count;
				}
			}
			else if (base.Missions[i] is AICommanderMission_GarrisonCamp)
			{
				AICommanderMission_GarrisonCamp garrisonCampMission = base.Missions[i] as AICommanderMission_GarrisonCamp;
				if (garrisonCampMission.Camp != null)
				{
					unitCount += garrisonCampMission.Camp.StandardUnits.Count;
					AIData_Army campArmyData;
					if (garrisonCampMission.AIDataArmyGUID.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(garrisonCampMission.AIDataArmyGUID, out campArmyData))
					{
						unitCount += campArmyData.Army.StandardUnits.Count;
					}
				}
			}
		}
		return unitCount;
	}

	public override float GetPriority(AICommanderMission mission)
	{
		// For example, a global priority of 2 and a local priority of 3 give 6.
		float priority = (float)base.GlobalPriority * (float)base.LocalPriority;
		// Categories containing "Garrison", including "GarrisonCamp", get the plain product, as
		// does a null mission or definition.
		if (mission == null || mission.MissionDefinition == null || mission.MissionDefinition.Category.Contains("Garrison"))
		{
			return priority;
		}
		if (mission == null || mission.MissionDefinition == null || mission.MissionDefinition.Category.Contains("BreakSiege"))
		{
			// A break-siege mission gets a flat priority of 1, whatever the commander priorities
			// are.
			return 1f;
		}
		return AILayer.Boost(priority, 0.05f);
	}

	public override void Initialize()
	{
		base.Initialize();
		Diagnostics.Assert(AIScheduler.Services != null);
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		this.worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.worldPositionningService != null);
		this.intelligenceAiHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
		Diagnostics.Assert(this.intelligenceAiHelper != null);
		this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
		Diagnostics.Assert(this.aiDataRepository != null);
	}

	public override void Load()
	{
		base.Load();
	}

	public override void PopulateMission()
	{
		// No mission is created for an invalid commander.
		if (!this.CommanderIsValid())
		{
			return;
		}
		Tags tags = new Tags();
		tags.AddTag(this.Category.ToString());
		tags.AddTag("Garrison");
		// The target region is passed as the only parameter of the new garrison mission.
		base.PopulationFirstMissionFromCategory(tags, new object[]
		{
			this.RegionTarget
		});
	}

	public override void RefreshMission()
	{
		// The base refresh runs first, then nothing more happens if the city is gone or has
		// changed owner.
		base.RefreshMission();
		if (!this.CommanderIsValid())
		{
			return;
		}
		AICommanderMission_Garrison garrisonMission = null;
		for (int i = 0; i < base.Missions.Count; i++)
		{
			if (base.Missions[i].MissionDefinition.Category.Contains("Garrison"))
			{
				garrisonMission = (base.Missions[i] as AICommanderMission_Garrison);
				break;
			}
		}
		if (garrisonMission == null)
		{
			this.PopulateMission();
		}
		AICommanderMission defaultMission = null;
		for (int j = 0; j < base.Missions.Count; j++)
		{
			if (!base.Missions[j].MissionDefinition.Category.Contains("Garrison") && !base.Missions[j].MissionDefinition.Category.Contains("BreakSiege"))
			{
				defaultMission = (base.Missions[j] as AICommanderMission_DefenseDefault);
				break;
			}
		}
		if (defaultMission != null)
		{
			this.CancelMission(defaultMission);
		}
		AICommanderMission breakSiegeMission = null;
		for (int k = 0; k < base.Missions.Count; k++)
		{
			if (base.Missions[k].MissionDefinition.Category.Contains("BreakSiege"))
			{
				breakSiegeMission = (base.Missions[k] as AICommanderMission_GarrisonBreakSiege);
				break;
			}
		}
		// City is known to be non-null here because CommanderIsValid has passed.
		if (this.RegionTarget.City.BesiegingEmpire != null)
		{
			if (breakSiegeMission == null)
			{
				Tags tags = new Tags();
				tags.AddTag(this.Category.ToString());
				tags.AddTag("BreakSiege");
				// The break-siege mission receives the region, its index and 0.1.
				base.PopulationFirstMissionFromCategory(tags, new object[]
				{
					this.RegionTarget,
					this.RegionIndex,
					0.1f
				});
			}
		}
		else if (breakSiegeMission != null)
		{
			this.CancelMission(breakSiegeMission);
		}
		AICommanderMission garrisonCampMission = null;
		for (int l = 0; l < base.Missions.Count; l++)
		{
			if (base.Missions[l].MissionDefinition.Category.Contains("GarrisonCamp"))
			{
				garrisonCampMission = (base.Missions[l] as AICommanderMission_GarrisonCamp);
				break;
			}
		}
		// A camp garrison is kept only while the city has a camp, and is cancelled once the camp
		// is gone.
		if (this.RegionTarget.City != null && this.RegionTarget.City.Camp != null)
		{
			if (garrisonCampMission == null)
			{
				Tags garrisonCampTags = new Tags();
				garrisonCampTags.AddTag(this.Category.ToString());
				garrisonCampTags.AddTag("GarrisonCamp");
				base.PopulationFirstMissionFromCategory(garrisonCampTags, new object[]
				{
					this.RegionTarget,
					this.RegionIndex,
					0.1f
				});
			}
		}
		else if (garrisonCampMission != null)
		{
			this.CancelMission(garrisonCampMission);
		}
		// Evaluation and promotion run after the mission set has been adjusted.
		this.EvaluateMission();
		this.PromoteMission();
	}

	public override void Release()
	{
		// The base is released before the service references are cleared, and RegionIndex keeps
		// its last value.
		this.RegionTarget = null;
		base.Release();
		this.worldPositionningService = null;
		this.intelligenceAiHelper = null;
		this.aiDataRepository = null;
	}
}
