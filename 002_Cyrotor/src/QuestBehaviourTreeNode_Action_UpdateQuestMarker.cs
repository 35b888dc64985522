/*
 * Resolves a target entity GUID from quest data. When run, it only logs a warning that names the
 * quest and the target variable, then returns Success. Initialize fills TargetEntityGUID from a
 * quest variable when the data gave none, and fails the node if that value cannot be resolved to
 * an entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class QuestBehaviourTreeNode_Action_UpdateQuestMarker : QuestBehaviourTreeNode_Action
{
    [XmlIgnore]
    public Tags Tags { get; set; }

    [XmlElement]
    public ulong TargetEntityGUID { get; set; }

    [XmlAttribute]
    public string TargetEntityVarName { get; set; }

    [XmlAttribute("Tags")]
    public string XmlSerializableTags
    {
        get
        {
            // Serialization writes the tag set back out as the string that the setter parses.
            return this.Tags.ToString();
        }
        set
        {
            // A new Tags object receives the parsed value in place of the one already held.
            this.Tags = new Tags();
            this.Tags.ParseTags(value);
        }
    }

    [XmlAttribute]
    public bool RevealUnexploredLand { get; set; }

    [XmlAttribute]
    public bool MarkerVisibleInFogOfWar { get; set; }

    public QuestBehaviourTreeNode_Action_UpdateQuestMarker()
    {
        this.Tags = new Tags();
        this.RevealUnexploredLand = false;
        this.MarkerVisibleInFogOfWar = false;
    }

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        // The warning points data authors to the add and remove marker actions. The node still
        // succeeds, so the tree carries on.
        Diagnostics.LogWarning("Action_UpdateQuestMarker is deprecated, please use Action_AddQuestMarker and Action_RemoveQuestMarker (warning reported by '{0}' for target '{1}')", questBehaviour.Quest.QuestDefinition.XmlSerializableName, TargetEntityVarName);

        return State.Success;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // Zero means the data gave no GUID. Once a GUID is resolved it is kept, and later calls
        // skip this lookup.
        if (this.TargetEntityGUID == 0UL)
        {
            QuestVariable questVariableByName = questBehaviour.GetQuestVariableByName(TargetEntityVarName);
            if (questVariableByName == null)
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", TargetEntityVarName);
                return false;
            }

            if (questVariableByName.Object == null)
            {
                Diagnostics.LogError("Quest variable object is null (varname: '{0}')", TargetEntityVarName);
                return false;
            }

            try
            {
                // Here the variable must hold a list. A single object makes this cast yield null,
                // and ElementAt then throws.
                IEnumerable<object> list = (questVariableByName.Object as IEnumerable<object>);
                IGameEntity entity = list.ElementAt(0) as IGameEntity;
                if (entity == null)
                {
                    Diagnostics.LogError("Quest variable object is not a game entity (varname: '{0}')", TargetEntityVarName);
                    return false;
                }

                this.TargetEntityGUID = entity.GUID;
            }
            catch
            {
                // Both that case and an empty list end here, returning false without logging any
                // error.
                return false;
            }
        }

        return base.Initialize(questBehaviour);
    }
}
