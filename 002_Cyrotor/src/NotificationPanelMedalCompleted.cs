/*
 * Medal-completed notification. LoadQuest checks the notification type, the event type and the
 * quest in turn; any failure logs an error and hides the panel, and on success it passes control
 * to the base to resolve the empire. LoadStep shows the quest's last step and LoadSummary shows
 * its outcome text.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Diagnostics = Cyrotor.Diagnostics;

public class NotificationPanelMedalCompleted : NotificationPanelMedal
{
    #region private members
    private GuiNotificationMedalCompleted guiNotificationMedalCompleted;
    #endregion


    protected override void DefineAutoPopupStatus()
    {
        base.DefineAutoPopupStatus();
        autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationMedalCompleted;
    }

    /// <summary>
    /// The quest must be set here, before base.LoadQuest and before OnShow calls LoadMedalImage.
    /// </summary>
    protected override void LoadQuest()
    {
        this.guiNotificationMedalCompleted = (this.guiNotification as GuiNotificationMedalCompleted);
        if (this.guiNotificationMedalCompleted == null)
        {
            Diagnostics.LogError("Missing GuiNotificationMedalCompleted", new object[0]);
            this.Hide(true);
            return;
        }
        EventMedalCompleted eventMedalCompleted = this.guiNotificationMedalCompleted.RaisedEvent as EventMedalCompleted;
        if (eventMedalCompleted == null)
        {
            Diagnostics.LogError("Improper event EventMedalCompleted", new object[0]);
            this.Hide(true);
            return;
        }
        this.MedalQuest = eventMedalCompleted.Quest;
        if (this.MedalQuest == null)
        {
            Diagnostics.LogError("Missing Quest", new object[0]);
            this.Hide(true);
            return;
        }
        base.LoadQuest();
    }

    protected override void LoadStep()
    {
        // Shows the final step: a quest with 3 steps gives index 2.
        int lastStepIndex = this.MedalQuest.QuestDefinition.Steps.Length - 1;
        QuestStep stepDefinition = this.MedalQuest.QuestDefinition.Steps[lastStepIndex];
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Empire playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        this.MedalStepItem.Show(this.MedalQuest, stepDefinition, lastStepIndex, playerEmpire);
    }

    protected override void LoadSummary()
    {
        // questGuiElement was set by LoadMedalImage, which OnShow calls before LoadSummary.
        this.MedalDescription.Show(this.MedalQuest, "%QuestOutcomeTitle", this.questGuiElement.Outcome);
    }

    /// <summary>
    /// Stores the toggle's new state in the settings service.
    /// </summary>
    protected override void OnSwitchAutoPopupCB(UnityEngine.GameObject obj)
    {
        this.guiNotificationSettingsService.AutoPopupNotificationMedalCompleted = this.autoPopupToggle.State;
        base.DefineAutoPopupStatus();
    }
}
