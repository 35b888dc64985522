/*
 * Keeps a QuestArmy wrapper for every empire army made only of seafaring units, alongside the
 * land-based AILayer_QuestManager. Wrappers are created when an army's objective changes, when the
 * CreateLocalNeeds pass finds an untracked army, or at Load from quest commanders that still hold
 * a seafaring army. They are dropped when their garrison is null or the army is removed from the
 * department of defense. Each CreateLocalNeeds pass refreshes activity, revalidates the main task
 * and marks every wrapper to run, and the list is saved as a counted QuestArmies element.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using Cyrotor;
using Cyrotor.AI.Fragments;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AILayer_NavyQuestManager : AILayer
{
    #region Fields
    private DepartmentOfDefense departmentOfDefense;
    private IGameEntityRepositoryService gameEntityRepositoryService;
    private List<QuestArmy> questArmies;
    #endregion

    #region Constructor 
    public AILayer_NavyQuestManager() : base()
    {
        this.questArmies = new List<QuestArmy>();
    }
    #endregion

    #region Accessors
    /// <summary>
    /// Exposes the live list, not a copy.
    /// </summary>
    public List<QuestArmy> QuestArmies { get { return this.questArmies; } }
    #endregion

    #region Methods

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        if (reader.IsStartElement("QuestArmies"))
        {
            // Count written by WriteXml gives how many QuestArmy elements follow.
            int questArmyCount = reader.GetAttribute<int>("Count");
            reader.ReadStartElement();
            {
                Army garrison;
                for (int index = 0; index < questArmyCount; index++)
                {
                    GameEntityGUID armyGuid = reader.GetAttribute<ulong>("ArmyGUID");
                    // An army no longer in the repository is skipped with its whole element; the
                    // repository service comes from Initialize, so Initialize must run before
                    // this.
                    if (!this.gameEntityRepositoryService.TryGetValue<Army>(armyGuid, out garrison))
                    {
                        reader.Skip();
                        continue;
                    }
                    // The wrapper is built with a null objective and then reads the rest of its
                    // state from the element.
                    QuestArmy questArmy = new QuestArmy(garrison, null);
                    reader.ReadElementSerializable<QuestArmy>("QuestArmy", ref questArmy);
                    // Loaded wrappers are marked active without checking IsActive;
                    // CreateLocalNeeds resets IsActive on its next pass.
                    questArmy.IsActive = true;
                    questArmy.Initialize();
                    questArmy.BehaviorState = ArmyWithTask.ArmyBehaviorState.NeedRun;
                    questArmy.State = TickableState.NeedTick;
                    this.questArmies.Add(questArmy);
                }
            }
            reader.ReadEndElement();
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.WriteStartElement("QuestArmies");
        writer.WriteAttributeString<int>("Count", this.questArmies.Count);

        for (int index = 0; index < this.questArmies.Count; index++)
        {
            IXmlSerializable value = this.questArmies[index];
            writer.WriteElementSerializable<IXmlSerializable>("QuestArmy", ref value);
        }
        writer.WriteEndElement();
    }

    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();

        this.departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
        Diagnostics.Assert(this.departmentOfDefense != null);
        // Objective updates and army removals feed the wrapper list, and registering
        // CreateLocalNeeds as a pass makes the list get rechecked each time that pass runs.
        this.departmentOfDefense.ObjectiveUpdateChange += new System.EventHandler<ArmyObjectiveUpdatedEventArgs>(this.OnArmyObjectiveUpdated);
        this.departmentOfDefense.ArmiesCollectionChange += new CollectionChangeEventHandler(this.DepartmentOfDefense_ArmiesCollectionChange);
        this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_NavyQuestManager_CreateLocalNeeds", CreateLocalNeeds, this);
    }

    public override bool IsActive()
    {
        // The layer works only while the AI controls the empire; this result is copied into each
        // wrapper's IsActive.
        return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
    }

    public override IEnumerator Load()
    {
        yield return base.Load();
        AILayer_QuestManager questManagerLayer = this.AIEntity.GetLayer<AILayer_QuestManager>();

        // Load all the armies seafaring ones in the AILayer_NavyQuestManager
        for (int index = questManagerLayer.AICommanders.Count - 1; index >= 0 ; index--)
        {
            AICommander_Quest questCommander = questManagerLayer.AICommanders[index] as AICommander_Quest;
            if (questCommander == null)
            {
                continue;
            }

            if (questCommander.Army == null)
            {
                continue;
            }

            if (questCommander.Army.HasOnlySeafaringUnits(false))
            {
                this.CreateQuestArmy(questCommander.Army, questCommander.Objective);
                questCommander.Army = null;
            }
        }
    }

    public override void Release()
    {
        base.Release();
        if (this.departmentOfDefense != null)
        {
            // A new delegate built from the same instance and method equals the subscribed one, so
            // this removes the handler added in Initialize.
            this.departmentOfDefense.ObjectiveUpdateChange -= new System.EventHandler<ArmyObjectiveUpdatedEventArgs>(this.OnArmyObjectiveUpdated);
            this.departmentOfDefense = null;
        }
    }

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {
        base.CreateLocalNeeds(context, pass);
        // Validity is checked first, so wrappers with no garrison are pruned and new armies are
        // wrapped before the loop updates them.
        this.CheckQuestArmyValidity();
        
        for (int index = 0; index < this.questArmies.Count; index++)
        {
            this.questArmies[index].IsActive = this.IsActive();
            this.questArmies[index].ValidateMainTask();
            this.questArmies[index].BehaviorState = ArmyWithTask.ArmyBehaviorState.NeedRun;
        }
    }

    protected void OnArmyObjectiveUpdated(object sender, ArmyObjectiveUpdatedEventArgs eventArgs)
    {
        // An army without a wrapper gets one with the new objective; a land army yields null and
        // is left to AILayer_QuestManager.
        QuestArmy questArmy = this.questArmies.Find(match => match.Garrison.GUID == eventArgs.ArmyGUID);
        if (questArmy == null)
        {
            questArmy = this.CreateQuestArmy(eventArgs.ArmyGUID, eventArgs.Objective);
            if (questArmy == null)
            {
                return;
            }
        }

        // Also applied to a wrapper just created with the same objective; ValidateMainTask then
        // acts on it.
        questArmy.Objective = eventArgs.Objective;
        questArmy.ValidateMainTask();
    }

    private void CheckQuestArmyValidity()
    {
        // Iterates backward so RemoveAt does not shift entries not yet visited.
        for (int index = this.questArmies.Count - 1; index >= 0; index--)
        {
            if (this.questArmies[index].Garrison == null)
            {
                this.questArmies[index].Release();
                this.questArmies.RemoveAt(index);
            }
        }

        for (int i = 0; i < this.departmentOfDefense.Armies.Count; i++)
        {
            bool empireArmyQuestFound = this.questArmies.Exists((QuestArmy match) => match.Garrison == this.departmentOfDefense.Armies[i]);
            if (empireArmyQuestFound)
            {
                continue;
            }
            // Created with no objective; land armies are rejected by CreateQuestArmy and so are
            // checked again on every pass.
            this.CreateQuestArmy(this.departmentOfDefense.Armies[i], null);
        }
    }

    private QuestArmy CreateQuestArmy(Army army, QuestArmyObjective objective)
    {
        // Only armies with nothing but seafaring units are wrapped; others get null.
        if (!army.HasOnlySeafaringUnits(false))
        {
            return null;
        }
        QuestArmy questArmy = new QuestArmy(army, objective);
        questArmy.IsActive = this.IsActive();
        questArmy.Initialize();
        questArmy.BehaviorState = ArmyWithTask.ArmyBehaviorState.NeedRun;
        questArmy.State = TickableState.NeedTick;
        this.questArmies.Add(questArmy);
        return questArmy;
    }

    private QuestArmy CreateQuestArmy(GameEntityGUID armyGuid, QuestArmyObjective objective)
    {
        IGameEntity garrison;
        // An unknown GUID or a non-army entity is logged and null is returned.
        if (!this.gameEntityRepositoryService.TryGetValue(armyGuid, out garrison) || !(garrison is Army))
        {
            AILayer.Log("[QuestManager] Can't find an army with the GUID {0}", armyGuid);
            return null;
        }
        Army questArmy = garrison as Army;
        return this.CreateQuestArmy(questArmy, objective);
    }

    private void DepartmentOfDefense_ArmiesCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        // Only removals matter here; added armies are picked up by CheckQuestArmyValidity on the
        // next pass.
        if (e.Action == CollectionChangeAction.Remove)
        {
            Army army = e.Element as Army;
            if (army == null)
            {
                return;
            }
            QuestArmy questArmy = this.questArmies.Find(match => match.Garrison.GUID == army.GUID);
            if (questArmy != null)
            {
                questArmy.Release();
                this.questArmies.Remove(questArmy);
            }
        }
    }

    #endregion
}
