/*
 * Waits for village-destroyed events and succeeds when the target villages meet the Any or All
 * condition, writing a destroyed village's position to the output quest variable. RetrieveVillages
 * resolves targets from serialized GUIDs or, when none are set, from an enumerable quest variable,
 * and it caches the result in the villages field. Initialize clears and refills that cache and
 * publishes the first target's position. Execute resolves again if the cache is still null, and
 * with nothing resolved it accepts any destroyed village.
 */
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The state machine listens a <see cref="EventVillageDestroyed"/>.
/// </summary>
public class QuestBehaviourTreeNode_Decorator_VillagesDestroyed : QuestBehaviourTreeNode_Decorator<EventVillageDestroyed>
{
    /// <summary>
    /// Resolved Village objects, excluded from XML. Null means no GUID source was found, while a
    /// non-null list holds whatever GUIDs resolved.
    /// </summary>
    [XmlIgnore]
    protected List<Village> villages;

    public QuestBehaviourTreeNode_Decorator_VillagesDestroyed()
    {
        // Without serialized GUIDs, RetrieveVillages falls back to the quest variable named by
        // VillagesVarName.
        this.VillagesGUIDs = null;
    }

    [XmlAttribute("VillagesVarName")]
    public string VillagesVarName { get; set; }

    [XmlAttribute("TargetOption")]
    public VillagesDestroyedTargetOption TargetOption { get; set; }

    // Stores the destroyed village's location
    [XmlAttribute]
    public string Output_TargetPositionVarName { get; set; }

    [XmlElement]
    public UInt64[] VillagesGUIDs { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventVillageDestroyed e, params object[] parameters)
    {
        // Returns at once when the cache is set, so it only does work when Initialize left
        // villages null.
        this.RetrieveVillages(questBehaviour);
        if (this.villages == null)
        {
            // By default this node accepts any destroyed village.
            UpdateQuestVariable(questBehaviour, this.Output_TargetPositionVarName, new WorldPosition[] { e.Village.WorldPosition });
            return State.Success;
        }

        // if a targeted village has been destroyed
        if (this.villages.Contains(e.Village) == true)
        {
            // if any or all villages have been destroyed
            if (((this.TargetOption == VillagesDestroyedTargetOption.All && this.HaveAllVillagesBeenDestroyed())
                || (this.TargetOption == VillagesDestroyedTargetOption.Any && this.HasOneVillageBeenDestroyed())))
            {
                /// store the destroyed village's location
                UpdateQuestVariable(questBehaviour, this.Output_TargetPositionVarName, new WorldPosition[] { e.Village.WorldPosition });
                // Success needs both that the event's village is a target and that the option's
                // test passes. For example, with All and targets A, B and C, the events for A and
                // B keep running, and the event for C succeeds once every council reports all
                // three destroyed.
                return State.Success;
            }
        }

        return State.Running;
    }

    /// <summary>
    /// A village whose minor empire has no BarbarianCouncil agency never makes this return false.
    /// An empty list returns true.
    /// </summary>
    protected bool HaveAllVillagesBeenDestroyed()
    {
        foreach (Village village in this.villages)
        {
            BarbarianCouncil barbarianCouncil = village.MinorEmpire.GetAgency<BarbarianCouncil>();
            if (barbarianCouncil != null && barbarianCouncil.IsVillageDestroyed(village) == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Villages without a BarbarianCouncil agency are skipped, and an empty list returns false.
    /// </summary>
    protected bool HasOneVillageBeenDestroyed()
    {
        foreach (Village village in this.villages)
        {
            BarbarianCouncil barbarianCouncil = village.MinorEmpire.GetAgency<BarbarianCouncil>();
            if (barbarianCouncil != null && barbarianCouncil.IsVillageDestroyed(village) == true)
            {
                return true;
            }
        }

        return false;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // Clearing the cache makes each Initialize resolve villages again rather than reuse
        // entities from an earlier run.
        this.villages = null;
        this.RetrieveVillages(questBehaviour);
        // The position is published only when at least one target resolved. The first resolved
        // village is used.
        if (this.villages != null && this.villages.Count > 0)
        {
            /// store the first targeted village's location
            UpdateQuestVariable(questBehaviour, this.Output_TargetPositionVarName, new WorldPosition[] { this.villages[0].WorldPosition });
        }

        return base.Initialize(questBehaviour);
    }

    protected void RetrieveVillages(QuestBehaviour questBehaviour)
    {
        // A cached list, even an empty one, stops any further lookup.
        if (this.villages != null)
        {
            return;
        }

        IGameService gameService = Services.GetService<IGameService>();
        if (gameService == null)
        {
            Diagnostics.LogError("Failed to retrieve the game service.");
        }

        IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError("Failed to retrieve the game entity repository service.");
        }

        // The quest variable is read only when no GUIDs were serialized. Its GUIDs are copied into
        // VillagesGUIDs, so later calls resolve from the stored array. The enumerable is walked
        // twice, once to size the array and once to fill it.
        if (this.VillagesGUIDs == null && questBehaviour.TryGetQuestVariableValueByName(this.VillagesVarName, out IEnumerable<Village> villages))
        {
            int villagesCount = villages.Count();
            this.VillagesGUIDs = new UInt64[villagesCount];

            int villageGuidIndex = 0;
            foreach (Village village in villages)
            {
                this.VillagesGUIDs[villageGuidIndex] = (UInt64)village.GUID;
                villageGuidIndex++;
            }
        }

        if (this.VillagesGUIDs != null)
        {
            this.villages = new List<Village>();
            for (int i = 0; i < this.VillagesGUIDs.Length; i++)
            {
                // GUIDs missing from the repository, or belonging to a non-village entity, are
                // skipped. The list can therefore be shorter than VillagesGUIDs.
                if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)this.VillagesGUIDs[i], out IGameEntity gameEntity))
                {
                    Village village = (gameEntity as Village);
                    if (village != null)
                    {
                        this.villages.Add(village);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Any is 0, so a node without a TargetOption attribute uses Any; Execute compares the value
    /// with equality only.
    /// </summary>
    [Flags]
    public enum VillagesDestroyedTargetOption
    {
        Any = 0,
        All = 1,
    }
}
