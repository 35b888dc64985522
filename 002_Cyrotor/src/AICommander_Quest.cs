/*
 * Commander that owns one quest army and its QuestArmyObjective and keeps a single quest mission
 * for it. PopulateMission picks the first mission tagged with the quest category and the
 * objective's behaviour type and passes it [objective, army]; Load hands the same objective object
 * back to each loaded mission. The commander counts as finished once its army is null or gone from
 * the repository. Its XML stores the army by GUID and the objective as a child element, and
 * derives a land default region when none is stored.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.AI.Fragments;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;

public class AICommander_Quest : AICommander, IXmlSerializable
{
    #region Fields
    private IGameEntityRepositoryService gameEntityRepositoryService;
    #endregion

    #region Constructors
    public AICommander_Quest()
        : base(AICommanderMissionDefinition.AICommanderCategory.Quest)
    {
        Objective = null;
        Army = null;
    }
    #endregion

    public override void ReadXml(XmlReader reader)
    {
        // Order matches WriteXml: ArmyGUID attribute, then base content, then the Objective
        // element.
        GameEntityGUID armyGUID = reader.GetAttribute<ulong>("ArmyGUID");
        this.Army = null;

        if (armyGUID != GameEntityGUID.Zero)
        {
            IGameEntity element;
            // Uses the repository service cached by Initialize, which therefore must run before
            // ReadXml; an unknown GUID leaves Army null.
            this.gameEntityRepositoryService.TryGetValue(armyGUID, out element);
            this.Army = element as Army;
        }
        else
        {
            Diagnostics.LogWarning("[AICommander_Quest] The army GUID is 0");
        }

        // -1 when the attribute is absent; the region is then derived from the army's position.
        DefaultRegionIndex = reader.GetAttribute<int>("RegionIndex", -1);
        if (DefaultRegionIndex == -1 && Army != null)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);
            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
            Region region = worldPositionningService.GetRegion(Army.WorldPosition);
            DefaultRegionIndex = region.Index;
            // Example: an army at sea in region 7 whose borders list region 6 then region 9, with
            // 6 on land, gets DefaultRegionIndex 6; with no land neighbour it keeps 7.
            if (region.IsOcean || region.IsWasteland)
            {
                for (int i = 0; i < region.Borders.Length; i++)
                {
                    Region border = worldPositionningService.GetRegion(region.Borders[i].NeighbourRegionIndex);
                    if (border.IsLand)
                    {
                        DefaultRegionIndex = border.Index;
                        break;
                    }
                }
            }
        }

        base.ReadXml(reader);
        this.Objective = reader.ReadElementSerializable<QuestArmyObjective>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("ArmyGUID", (Army != null) ? Army.GUID : GameEntityGUID.Zero);
        base.WriteXml(writer);

        IXmlSerializable value = this.Objective;
        writer.WriteElementSerializable<IXmlSerializable>(ref value);
    }

    #region Accessors
    public Army Army
    {
        get;
        set;
    }

    public int DefaultRegionIndex
    {
        get;
        set;
    }

    public QuestArmyObjective Objective
    {
        get;
        set;
    }
    #endregion

    #region Methods

    public override float GetPriority(AICommanderMission mission)
    {
        // Every mission gets the same priority.
        return 1.0f;
    }

    public override void Initialize()
    {
        base.Initialize();
        
        // Services
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        Diagnostics.Assert(gameEntityRepositoryService != null);
    }

    public override bool IsMissionFinished(bool forceStep)
    {
        // Also true after AILayer_NavyQuestManager.Load takes the army and sets Army to null.
        return this.Army == null || !gameEntityRepositoryService.Contains(this.Army.GUID);
    }

    public override void Load()
    {
        base.Load();

        for (int index = 0; index < this.Missions.Count; index++)
        {
            // Each quest mission is given the commander's objective object, so mission and
            // commander share it after loading.
            AICommanderMissionQuest mission = this.Missions[index] as AICommanderMissionQuest;
            if (mission != null)
            {
                mission.SetObjective(this.Objective);
            }
        }
    }

    public override void PopulateMission()
    {
        // Only one mission at a time: nothing is added while any mission exists.
        if (this.Missions.Count > 0)
        {
            return;
        }

        Cyrotor.Tags tags = new Cyrotor.Tags();
        tags.AddTag(this.Category.ToString());
        tags.AddTag(this.Objective.BehaviourType.ToString());

        // Array order matches what AICommanderMissionQuest.SetParameters reads: objective first,
        // army second.
        this.PopulationFirstMissionFromCategory(tags, new object[] { Objective, this.Army});
    }

    public override void RefreshMission()
    {
        base.RefreshMission();
        // Population runs before evaluation and promotion, so a freshly created mission is
        // considered in the same refresh.
        this.PopulateMission();
        this.EvaluateMission();
        this.PromoteMission();
    }

    public override void Release()
    {
        base.Release();
        this.Objective = null;
        Army = null;
    }
    #endregion
}
