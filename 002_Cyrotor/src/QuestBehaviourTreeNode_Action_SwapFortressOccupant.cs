/*
 * Posts an order that swaps a fortress occupant for the empire that initiated the quest.
 * Initialize checks that the game and its entity repository service are available. When no target
 * GUID was set, it resolves one from a quest variable. Execute then builds the order from the
 * initiator's index and that GUID and posts it through the active player controller. The resolved
 * GUID is stored back in TargetEntityGUID, so a later Initialize skips the variable lookup.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class QuestBehaviourTreeNode_Action_SwapFortressOccupant : QuestBehaviourTreeNode_Action
{
    [XmlElement]
    public ulong TargetEntityGUID { get; set; }

    [XmlAttribute]
    public string TargetEntityVarName { get; set; }

    /// <summary>
    /// Exécute l'action associé au nœud.
    /// </summary>
    /// <param name="questBehaviour">Le quest behaviour s'exécutant</param>
    /// <param name="parameters">Le jeu de paramètres optionels</param>
    /// <returns>L'état du nœud</returns>
    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null && gameService.Game != null && gameService.Game.Services != null);

        // The initiator's empire index fills both the first and the third constructor arguments.
        OrderSwapFortressOccupant orderSwapFortressOccupant = new OrderSwapFortressOccupant(questBehaviour.Initiator.Index, this.TargetEntityGUID, questBehaviour.Initiator.Index);
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Success is returned as soon as the order is posted, whatever its later outcome.
        playerControllerRepositoryService.ActivePlayerController.PostOrder(orderSwapFortressOccupant);
        Diagnostics.Log("Posting order: {0}.", new object[] { orderSwapFortressOccupant.ToString() });

        return State.Success;
    }

    /// <summary>
    /// Initialise le nœud d'action.
    /// </summary>
    /// <param name="questBehaviour">Le quest behaviour propriétaire de cette action</param>
    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // retrieve game service
        IGameService gameService = Services.GetService<IGameService>();
        // The game must be the concrete Game type as well as non-null; any other implementation
        // fails initialization.
        if (gameService == null || gameService.Game == null || !(gameService.Game is Game))
        {
            Diagnostics.LogError("Unable to retrieve the game service.");
            return false;
        }

        // retrieve game entity repository service
        IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError("Unable to retrieve the game entity repository service.");
            return false;
        }

        // Zero means the data gave no GUID, so the target must come from the named quest variable.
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
                IGameEntity entity = null;

                // A list of any reference type, such as a List of entities, matches
                // IEnumerable<object> through covariance. Only its first element is used.
                IEnumerable<object> list = questVariableByName.Object as IEnumerable<object>;
                if (list != null)
                {
                    // An empty list makes ElementAt(0) throw, and the catch below turns that into
                    // the "not a game entity" error and a false result.
                    entity = list.ElementAt(0) as IGameEntity;
                }
                else
                {
                    // A value that is not a list must itself be a game entity; anything else
                    // leaves entity null.
                    entity = questVariableByName.Object as IGameEntity;
                }

                if (entity == null)
                {
                    Diagnostics.LogError("Quest variable object is not a game entity (varname: '{0}')", TargetEntityVarName);
                    return false;
                }

                this.TargetEntityGUID = entity.GUID;
            }
            catch
            {
                Diagnostics.LogError("Quest variable object is not a game entity (varname: '{0}')", TargetEntityVarName);
                return false;
            }
        }

        return base.Initialize(questBehaviour);
    }
}
