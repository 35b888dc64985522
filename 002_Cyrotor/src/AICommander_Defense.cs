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

	/// <summary>
	/// Setting a null target leaves the RegionIndex passed to the base untouched.
	/// </summary>
	public AICommander_Defense(ulong globalObjectiveID, int regionIndex) : base(AICommanderMissionDefinition.AICommanderCategory.Defense, globalObjectiveID, regionIndex)
	{
		this.RegionTarget = null;
	}

	public AICommander_Defense() : base(AICommanderMissionDefinition.AICommanderCategory.Defense, 0UL, 0)
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		// -1 is what WriteXml stores when there is no target.
		int attribute = reader.GetAttribute<int>("RegionTargetIndex");
		this.RegionTarget = null;
		if (attribute != -1)
		{
			IGameService service = Services.GetService<IGameService>();
			Diagnostics.Assert(service != null);
			Game game = service.Game as Game;
			World world = game.World;
			this.RegionTarget = world.Regions[attribute];
			Diagnostics.Assert(this.RegionTarget != null);
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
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
			// Null clears the target but keeps the last RegionIndex.
			this.region = value;
			if (value != null)
			{
				base.RegionIndex = this.region.Index;
			}
		}
	}

	public bool CommanderIsValid()
	{
		// The commander stays valid only while its empire owns the target region's city.
		if (this.region == null || this.region.City == null || this.region.City.Empire != base.Empire)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Adds the city's units and any assigned army's units, plus the same for the camp when one
	/// exists. Needs Initialize to have set the repository.
	/// </summary>
	public int ComputeCurrentUnitInDefense()
	{
		int num = 0;
		for (int i = 0; i < base.Missions.Count; i++)
		{
			if (base.Missions[i] is AICommanderMission_Garrison)
			{
				AICommanderMission_Garrison aicommanderMission_Garrison = base.Missions[i] as AICommanderMission_Garrison;
				num += aicommanderMission_Garrison.City.StandardUnits.Count;
				GameEntityGUID aidataArmyGUID = aicommanderMission_Garrison.AIDataArmyGUID;
				AIData_Army aidata_Army;
				if (aidataArmyGUID.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(aicommanderMission_Garrison.AIDataArmyGUID, out aidata_Army))
				{
					num += aidata_Army.Army.StandardUnits.Count;
				}
			}
			else if (base.Missions[i] is AICommanderMission_GarrisonCamp)
			{
				AICommanderMission_GarrisonCamp aicommanderMission_GarrisonCamp = base.Missions[i] as AICommanderMission_GarrisonCamp;
				if (aicommanderMission_GarrisonCamp.Camp != null)
				{
					num += aicommanderMission_GarrisonCamp.Camp.StandardUnits.Count;
					AIData_Army aidata_Army2;
					if (aicommanderMission_GarrisonCamp.AIDataArmyGUID.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(aicommanderMission_GarrisonCamp.AIDataArmyGUID, out aidata_Army2))
					{
						num += aidata_Army2.Army.StandardUnits.Count;
					}
				}
			}
		}
		return num;
	}

	public override float GetPriority(AICommanderMission mission)
	{
		// Garrison missions get GlobalPriority times LocalPriority; for example 2 and 3 give 6. A
		// null mission or definition also returns this product, so the null checks in the
		// BreakSiege test are never reached.
		float num = (float)base.GlobalPriority * (float)base.LocalPriority;
		if (mission == null || mission.MissionDefinition == null || mission.MissionDefinition.Category.Contains("Garrison"))
		{
			return num;
		}
		if (mission == null || mission.MissionDefinition == null || mission.MissionDefinition.Category.Contains("BreakSiege"))
		{
			// BreakSiege missions always get a fixed priority of 1, whatever the commander's
			// priorities.
			return 1f;
		}
		return AILayer.Boost(num, 0.05f);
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
		if (!this.CommanderIsValid())
		{
			return;
		}
		Tags tags = new Tags();
		tags.AddTag(this.Category.ToString());
		tags.AddTag("Garrison");
		base.PopulationFirstMissionFromCategory(tags, new object[]
		{
			this.RegionTarget
		});
	}

	public override void RefreshMission()
	{
		base.RefreshMission();
		if (!this.CommanderIsValid())
		{
			return;
		}
		AICommanderMission_Garrison aicommanderMission_Garrison = null;
		for (int i = 0; i < base.Missions.Count; i++)
		{
			// This keeps the first match only if it is an AICommanderMission_Garrison. Otherwise
			// the cast gives null and a garrison mission is populated.
			if (base.Missions[i].MissionDefinition.Category.Contains("Garrison"))
			{
				aicommanderMission_Garrison = (base.Missions[i] as AICommanderMission_Garrison);
				break;
			}
		}
		if (aicommanderMission_Garrison == null)
		{
			this.PopulateMission();
		}
		AICommanderMission aicommanderMission = null;
		for (int j = 0; j < base.Missions.Count; j++)
		{
			if (!base.Missions[j].MissionDefinition.Category.Contains("Garrison") && !base.Missions[j].MissionDefinition.Category.Contains("BreakSiege"))
			{
				// Only the first mission that is neither garrison nor break-siege is looked at. It
				// is cancelled only if it is an AICommanderMission_DefenseDefault, so at most one
				// mission is dropped per refresh.
				aicommanderMission = (base.Missions[j] as AICommanderMission_DefenseDefault);
				break;
			}
		}
		if (aicommanderMission != null)
		{
			this.CancelMission(aicommanderMission);
		}
		AICommanderMission aicommanderMission2 = null;
		for (int k = 0; k < base.Missions.Count; k++)
		{
			if (base.Missions[k].MissionDefinition.Category.Contains("BreakSiege"))
			{
				aicommanderMission2 = (base.Missions[k] as AICommanderMission_GarrisonBreakSiege);
				break;
			}
		}
		// CommanderIsValid passed above, so the region and its city are not null here.
		if (this.RegionTarget.City.BesiegingEmpire != null)
		{
			if (aicommanderMission2 == null)
			{
				Tags tags = new Tags();
				tags.AddTag(this.Category.ToString());
				tags.AddTag("BreakSiege");
				base.PopulationFirstMissionFromCategory(tags, new object[]
				{
					this.RegionTarget,
					this.RegionIndex,
					0.1f
				});
			}
		}
		else if (aicommanderMission2 != null)
		{
			this.CancelMission(aicommanderMission2);
		}
		AICommanderMission aicommanderMission3 = null;
		for (int l = 0; l < base.Missions.Count; l++)
		{
			if (base.Missions[l].MissionDefinition.Category.Contains("GarrisonCamp"))
			{
				aicommanderMission3 = (base.Missions[l] as AICommanderMission_GarrisonCamp);
				break;
			}
		}
		if (this.RegionTarget.City != null && this.RegionTarget.City.Camp != null)
		{
			if (aicommanderMission3 == null)
			{
				Tags tags2 = new Tags();
				tags2.AddTag(this.Category.ToString());
				tags2.AddTag("GarrisonCamp");
				base.PopulationFirstMissionFromCategory(tags2, new object[]
				{
					this.RegionTarget,
					this.RegionIndex,
					0.1f
				});
			}
		}
		else if (aicommanderMission3 != null)
		{
			this.CancelMission(aicommanderMission3);
		}
		// Evaluation and promotion run after the garrison, break-siege and camp missions have been
		// added or cancelled.
		this.EvaluateMission();
		this.PromoteMission();
	}

	public override void Release()
	{
		// This clears the target before base release, while RegionIndex keeps its last value.
		this.RegionTarget = null;
		base.Release();
		this.worldPositionningService = null;
		this.intelligenceAiHelper = null;
		this.aiDataRepository = null;
	}
}
