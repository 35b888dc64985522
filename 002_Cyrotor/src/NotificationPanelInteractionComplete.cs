/*
 * Shows the notification for a completed interaction. The description comes from the GuiElement
 * named after the raised event. A failed interaction hides the reward group and lets the
 * description take its space. A succeeded interaction or a successful diplomacy claim lists the
 * droppable rewards. Any other event type leaves the reward group as it was.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelInteractionComplete : NotificationPanelBase
{
	#region Editor properties
    public AgeTransform DescriptionGroup;
    public AgeControlScrollView DescriptionSW;
    public AgePrimitiveLabel Description;
	public AgeTransform RewardGroup;
	public AgePrimitiveLabel RewardText;
    #endregion


	public NotificationPanelInteractionComplete()
	{
	}

	/// <summary>
	/// Sets the auto-popup toggle from the stored setting for this notification type.
	/// </summary>
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
        autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationInteractionComplete;
	}

	/// <summary>
	/// Stores the toggle's new state in the settings service.
	/// </summary>
	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
        this.guiNotificationSettingsService.AutoPopupNotificationInteractionComplete = autoPopupToggle.State;
	    base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
        yield return base.OnShow(parameters);

        if (this.guiNotification == null || this.notificationItem == null)
        {
            yield break;
        }
        this.SetHeader();

        GuiNotificationInteractionComplete guiNotificationInteractionComplete = this.guiNotification as GuiNotificationInteractionComplete;
        if (guiNotificationInteractionComplete == null)
        {
            yield break;
        }

        GuiElement eventElement;
        if (this.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationInteractionComplete.RaisedEvent.EventName, out eventElement))
        {
            this.Description.Text = eventElement.Description;
            // Makes the label at least the viewport's height, or taller to fit all its text lines.
            this.Description.AgeTransform.Height = Mathf.Max(this.DescriptionSW.Viewport.Height, this.Description.Font.LineHeight * this.Description.TextLines.Count);
        }

        if (guiNotificationInteractionComplete.RaisedEvent is EventInteractionFailed)
        {
            this.RewardGroup.Visible = false;
            // With no rewards, the description's bottom margin drops to zero so it fills the
            // space.
            this.DescriptionGroup.PixelMarginBottom = 0f;
        }
        else if (guiNotificationInteractionComplete.RaisedEvent is EventInteractionSucceeded || guiNotificationInteractionComplete.RaisedEvent is EventDiplomacyClaimSucceeded)
        {
            this.RewardGroup.Visible = true;
            // Reserves the reward group's height plus 2 px, scaled in high definition. For a 40 px
            // group this is 42, or 44 with a factor of 2.
            this.DescriptionGroup.PixelMarginBottom = this.RewardGroup.Height + 2f * (!AgeUtils.HighDefinition ? 1f : AgeUtils.HighDefinitionFactor);
            // Wraps the droppables in a QuestReward to reuse its text formatting, one reward per
            // line.
            QuestReward reward = new QuestReward { Droppables = guiNotificationInteractionComplete.Droppables };
            this.RewardText.Text = reward.ToGuiString("\n");

            // Tooltip for droppable
            if (reward.Droppables.Length > 0)
            {
                IGameService gameService = Services.GetService<IGameService>();
                IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                Empire playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
                reward.Droppables[0].ComputeDroppableTooltipContent(this.RewardText.AgeTransform.AgeTooltip, playerEmpire);
            }
        }
	}
}
