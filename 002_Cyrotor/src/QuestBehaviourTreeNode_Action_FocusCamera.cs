/*
 * Moves the human player's world camera onto a quest location and can delay the notification list.
 * Initialize runs first and, when the XML gave no positions, fills WorldPositions from the quest
 * variable named by TargetWorldPositionVarName. Execute then focuses the camera on the first of
 * those positions. For AI-controlled initiators the whole effect is skipped and the node succeeds.
 */
#region Namespaces

using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Gui;

#endregion

public class QuestBehaviourTreeNode_Action_FocusCamera : QuestBehaviourTreeNode_Action
{
    #region Constructors

    public QuestBehaviourTreeNode_Action_FocusCamera()
    {
        TargetWorldPositionVarName = string.Empty;
        // Null tells Initialize to read the positions from the quest variables; positions given in
        // the XML stop that lookup.
        WorldPositions = null;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Zero or less leaves the notification panel's delay untouched.
    /// </summary>
    [XmlAttribute]
    public float NotificationDelay { get; set; }

    [XmlAttribute]
    public string TargetWorldPositionVarName { get; set; }

    [XmlElement]
    public WorldPosition[] WorldPositions { get; set; }

    #endregion

    #region Methods

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        // AI initiators get Success without any camera or GUI change, so quests run the same for
        // them.
        if (questBehaviour.Initiator.IsControlledByAI)
        {
            return State.Success;
        }
        // Reached when the XML gave an empty array or the quest variable held no positions. Only
        // element 0 is used and any further positions are ignored.
        if (this.WorldPositions == null || this.WorldPositions.Length == 0)
        {
            Diagnostics.LogError("World position is invalid");
            return State.Failure;
        }
        var viewService = Services.GetService<IViewService>();
        Diagnostics.Assert(viewService != null);
        var worldViewCameraController = viewService.CurrentView.CameraController as IWorldViewCameraController;
        Diagnostics.Assert(worldViewCameraController != null);
        worldViewCameraController.FocusCameraAt(this.WorldPositions[0], true, true);

        // Show the notification panel after a delay
        if (this.NotificationDelay > 0f)
        {
            var guiService = Services.GetService<IGuiService>();
            Diagnostics.Assert(guiService != null);
            // A missing NotificationListPanel is skipped silently; the focus has already happened
            // and the node still succeeds.
            var notificationPanel = guiService.GetGuiPanel<NotificationListPanel>();
            if (notificationPanel != null)
                notificationPanel.SetShowDelay(this.NotificationDelay);
        }

            return State.Success;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        if (this.WorldPositions == null)
        {
            IEnumerable<WorldPosition> worldPositions;
            // The variable must give an enumerable of WorldPosition. It is copied into an array
            // once, so later Execute calls reuse the same positions.
            if (questBehaviour.TryGetQuestVariableValueByName(this.TargetWorldPositionVarName, out worldPositions))
            {
                this.WorldPositions = worldPositions.ToArray();
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", this.TargetWorldPositionVarName);
                return false;
            }
        }
        return base.Initialize(questBehaviour);
    }

    #endregion
}
