/*
 * Fills the failed-medal notification panel from an EventMedalFailed. LoadQuest takes the quest
 * out of the notification's event. LoadStep shows the step that was in progress when the quest
 * failed. LoadSummary builds the outcome text, which names the quest and, for first-winner global
 * quests, the winning empire. LoadStep and LoadSummary read guiNotificationMedalFailed and
 * MedalQuest, and only LoadQuest assigns them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class NotificationPanelMedalFailed : NotificationPanelMedal
{
	private GuiNotificationMedalFailed guiNotificationMedalFailed;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationMedalFailed;
	}

	/// <summary>
	/// A wrong notification type, a wrong event type or a null quest each logs an error and hides
	/// the panel instantly. base.LoadQuest runs only once MedalQuest is set.
	/// </summary>
	protected override void LoadQuest()
	{
		guiNotificationMedalFailed = guiNotification as GuiNotificationMedalFailed;
		if (guiNotificationMedalFailed == null)
		{
			Diagnostics.LogError("Missing GuiNotificationMedalFailed");
			Hide(true);
			return;
		}
		EventMedalFailed eventMedalFailed = guiNotificationMedalFailed.RaisedEvent as EventMedalFailed;
		if (eventMedalFailed == null)
		{
			Diagnostics.LogError("Improper event EventMedalFailed");
			Hide(true);
			return;
		}
		MedalQuest = eventMedalFailed.Quest;
		if (MedalQuest == null)
		{
			Diagnostics.LogError("Missing Quest");
			Hide(true);
		}
		else
		{
			base.LoadQuest();
		}
	}

	protected override void LoadStep()
	{
		int failedStepRank = (guiNotificationMedalFailed.RaisedEvent as EventMedalFailed).FailedStepRank;
		QuestStep questStep = null;
		// A rank outside the step array leaves questStep null: with three steps, a rank of 3 or -1
		// gives null. MedalStepItem still receives the raw rank.
		if (failedStepRank >= 0 && failedStepRank < MedalQuest.QuestDefinition.Steps.Length)
		{
			questStep = MedalQuest.QuestDefinition.Steps[failedStepRank];
		}
		else
		{
			questStep = null;
		}
		Diagnostics.Assert(failedStepRank != -1, "There wasn't any step in progress when the quest failed");
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		MedalStepItem.Show(MedalQuest, questStep, failedStepRank, empire);
	}

	protected override void LoadSummary()
	{
		string winnerName = string.Empty;
		string questName = (string)MedalQuest.QuestDefinition.Name;
		if (questGuiElement != null)
		{
			questName = AgeLocalizer.Instance.LocalizeString(questGuiElement.Title);
		}
		// A winner is named only for a failed global quest that the first finisher wins and that
		// holds a non-null winner variable. Otherwise winnerName stays empty in the formatted
		// text.
		if (MedalQuest.QuestDefinition.IsGlobal && MedalQuest.QuestDefinition.GlobalWinner == GlobalQuestWinner.First && MedalQuest.QuestState == QuestState.Failed && MedalQuest.QuestVariables.TryGetValue(QuestDefinition.WinnerVariableName, out QuestRegisterVariable winnerVariable) && winnerVariable != null)
		{
			if (game == null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Diagnostics.Assert(gameService != null && gameService.Game != null && gameService.Game is Game);
				game = (gameService.Game as Game);
			}
			// The winner variable holds an index into game.Empires. An empire whose diplomatic
			// relation with this player is in the Unknown state is shown as an unknown empire
			// instead of by name.
			int winnerIndex = winnerVariable.Value;
			if (departmentOfForeignAffairs.GetDiplomaticRelation(game.Empires[winnerIndex]).State.Name == DiplomaticRelationState.Names.Unknown)
			{
				winnerName = AgeLocalizer.Instance.LocalizeString("%UnknownEmpire");
			}
			else
			{
				GuiEmpire guiEmpire = new GuiEmpire(game.Empires[winnerIndex]);
				winnerName = guiEmpire.GetColorizedLocalizedNameAndFaction(empire, false);
			}
		}
		MedalDescription.Show(MedalQuest, "%QuestOutcomeTitle", string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationMedalFailedDescription"), questName, winnerName));
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationMedalFailed = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}
}
