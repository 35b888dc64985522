/*
 * Marks the quest's initiating empire as eliminated in three steps. It tags the empire's
 * simulation object, flags the empire in the session lobby data when hosting, and posts an
 * elimination order through the server player controller. It always returns Success. Missing
 * services are checked only by asserts.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_Elimination : QuestBehaviourTreeNode_Action
{
	#region Constructors
	public QuestBehaviourTreeNode_Action_Elimination()
	{
	}
	#endregion


	#region QuestBehaviourNode_Action

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        Diagnostics.Assert(gameService.Game != null);


        Empire empire = questBehaviour.Initiator;
        Diagnostics.Assert(empire.SimulationObject != null);
        // This step is skipped when the tag is already present, so running the node again does not
        // add the descriptor a second time.
        if (!empire.SimulationObject.Tags.Contains(Empire.TagEmpireEliminated))
        {
            SimulationDescriptor descriptor = null;
            var simulationdescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            if (simulationdescriptorDatabase != null)
            {
                simulationdescriptorDatabase.TryGetValue("EmpireEliminated", out descriptor);
            }

            // If the descriptor database or its entry is missing, only the tag is added, which
            // still satisfies the check above on a later run.
            if (descriptor != null)
            {
                empire.AddDescriptor(descriptor, false);
                empire.Refresh(true);
            }
            else
            {
                empire.SimulationObject.Tags.AddTag(Empire.TagEmpireEliminated);
            }
        }

        ISessionService sessionService = Services.GetService<ISessionService>();
        Diagnostics.Assert(sessionService != null && sessionService.Session != null);
        if (sessionService.Session.IsHosting)
        {
            // Only the host writes lobby data. The key embeds the empire index, so index 3 gives
            // "Empire3Eliminated", and the value is set to true.
            sessionService.Session.SetLobbyData(string.Format("Empire{0}Eliminated", empire.Index), true, true);
        }

        IPlayerControllerRepositoryService playerControllersRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // The "server" controller is looked up only when the repository exposes the control
        // interface; otherwise no order is posted.
        if (playerControllersRepositoryService is IPlayerControllerRepositoryControl)
        {
            PlayerController playerController = (playerControllersRepositoryService as IPlayerControllerRepositoryControl).GetPlayerControllerById("server");
            if (playerController != null)
            {
                OrderEliminateEmpire order = new OrderEliminateEmpire(questBehaviour.Initiator.Index);
                playerController.PostOrder(order);
            }
        }

        return State.Success;
    }

	#endregion
}
