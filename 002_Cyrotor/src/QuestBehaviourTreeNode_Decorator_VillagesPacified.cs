/*
 * Waits for village-pacified events and succeeds when the target villages meet the Any or All
 * condition; a converted village counts the same as a pacified one. RetrieveVillages resolves
 * targets from serialized GUIDs or an enumerable quest variable and caches them in the villages
 * field. An empty VillagesVarName makes Execute succeed on any event and makes Initialize skip
 * resolving. The constructor sets TargetOption to All.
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
/// The state machine listens a <see cref="EventVillagePacified"/>.
/// </summary>
public class QuestBehaviourTreeNode_Decorator_VillagesPacified : QuestBehaviourTreeNode_Decorator<EventVillagePacified>
{
    /// <summary>
    /// Cached target villages, excluded from XML. It stays null until RetrieveVillages finds a GUID
    /// source.
    /// </summary>
    [XmlIgnore]
    protected List<Village> villages = null;

    public QuestBehaviourTreeNode_Decorator_VillagesPacified()
    {
        this.VillagesGUIDs = null;
        this.TargetOption = VillagesPacifiedTargetOption.All;
    }

    [XmlAttribute("VillagesVarName")]
    public string VillagesVarName { get; set; }

    [XmlAttribute("TargetOption")]
    public VillagesPacifiedTargetOption TargetOption { get; set; }

    [XmlElement]
    public UInt64[] VillagesGUIDs { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventVillagePacified e, params object[] parameters)
    {
        // Only the variable name is tested, so serialized VillagesGUIDs are ignored when
        // VillagesVarName is empty.
        if (string.IsNullOrEmpty(this.VillagesVarName))
        {
            //We have no villages anymore: we can validate the quest objective as we're neutral.
            return State.Success;
        }

        // Resolves lazily if Initialize left the cache null. If resolution still yields null, the
        // node keeps running.
        this.RetrieveVillages(questBehaviour);
        // if the specifed village has been pacified
        if (this.villages != null && this.villages.Contains(e.Village) == true)
        {
            // if any or all villages have been neutralized
            if (((this.TargetOption == VillagesPacifiedTargetOption.All && this.HaveAllVillagesBeenPacified())
                || (this.TargetOption == VillagesPacifiedTargetOption.Any && this.HasOneVillageBeenPacified())))
            {
                // For example, with Any and targets A and B, the event for A succeeds once A is
                // pacified or converted. An event for a non-target village returns Running even if
                // a target was pacified earlier.
                return State.Success;
            }
        }

        return State.Running;
    }

    /// <summary>
    /// A village fails the test only if it is neither pacified nor converted. An empty list returns
    /// true.
    /// </summary>
    protected bool HaveAllVillagesBeenPacified()
    {
        foreach (Village village in this.villages)
        {
            if (village.HasBeenPacified == false && village.HasBeenConverted == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The first village that is pacified or converted returns true; an empty list returns false.
    /// </summary>
    protected bool HasOneVillageBeenPacified()
    {
        foreach (Village village in this.villages)
        {
            if (village.HasBeenPacified == true || village.HasBeenConverted == true)
            {
                return true;
            }
        }

        return false;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // Clearing the cache forces a fresh resolution on every Initialize. With no variable name
        // the cache stays null, which Execute never reaches because of its early success.
        this.villages = null;
        if (!string.IsNullOrEmpty(this.VillagesVarName))
        {
            this.RetrieveVillages(questBehaviour);
        }
        return base.Initialize(questBehaviour);
    }

    protected void RetrieveVillages(QuestBehaviour questBehaviour)
    {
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
        // VillagesGUIDs, so later resolutions reuse that array.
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
                // Unknown GUIDs and entities that are not villages are skipped without logging, so
                // the resolved list may hold fewer entries than VillagesGUIDs.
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
    /// Any is 0 and All is 1. Execute tests each value with equality, and the constructor overrides
    /// the zero default to All.
    /// </summary>
    [Flags]
    public enum VillagesPacifiedTargetOption
    {
        Any = 0,
        All = 1,
    }
}
