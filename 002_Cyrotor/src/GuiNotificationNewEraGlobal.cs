/*
 * Reports that some empire entered a new era and lists what that era opens for the player:
 * in-progress global medal quests and a wonder quest of that era, both won by the first to finish.
 * LoadEvent fills Unlocks from the player's quest journal, and a load that finds none is rejected
 * so no empty panel appears. FormatDescription swaps the $Empire token for a label telling whether
 * the player's own empire or another reached the era.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationNewEraGlobal : GuiNotification
{
	/// <summary>
	/// One entry for the panel: a category tag (Medal or WonderMedal), the quest definition name
	/// and the quest itself.
	/// </summary>
	public class Unlock
	{
		public string Category { get; private set; }

		public string Definition { get; private set; }

		public Quest Quest { get; private set; }

		public Unlock(string category, string definition, Quest quest)
		{
			Category = category;
			Definition = definition;
			Quest = quest;
		}
	}

	public Cyrotor.Unity.Game.Empire NewEraEmpire { get; private set; }

	public int NewEraNumber { get; private set; }

	public TechnologyEraDefinition TechnologyEraDefinition { get; private set; }

	public List<Unlock> Unlocks { get; private set; }

	public GuiNotificationNewEraGlobal()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationNewEraGlobal;
		base.GuiNotificationPanelType = typeof(NotificationPanelNewEraGlobal);
		base.Priority = GuiNotificationPriority.Low;
		Unlocks = new List<Unlock>();
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(base.RaisedEvent.EventName, out var element))
		{
			string description = AgeLocalizer.Instance.LocalizeString(element.Description);
			if (NewEraEmpire != null)
			{
				// Empires are compared by Index, so the player's own empire gets the %YourEmpire
				// label.
				StaticString empireLabel = (StaticString)AgeLocalizer.Instance.LocalizeString((NewEraEmpire.Index != base.PlayerEmpire.Index) ? "%AnotherEmpire" : "%YourEmpire");
				description = description.Replace("$Empire", empireLabel);
			}
			return description;
		}
		return base.FormatDescription(baseFormat, guiService);
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
	{
		// Cleared first so that a reused notification never keeps unlocks from an earlier event,
		// even when this load fails.
		Unlocks.Clear();
		if (raisedEvent is EventNewEraGlobal && base.LoadEvent(raisedEvent))
		{
			EventNewEraGlobal eventNewEraGlobal = raisedEvent as EventNewEraGlobal;
			TechnologyEraDefinition = eventNewEraGlobal.TechnologyEraDefinition;
			NewEraNumber = eventNewEraGlobal.NewEraNumber;
			NewEraEmpire = eventNewEraGlobal.NewEraEmpire;
			// Without a player empire no unlocks are gathered, and the load still succeeds.
			if (base.PlayerEmpire != null)
			{
				// Quests are matched against this name by sub-category; NewEraNumber 3 gives Era3.
				StaticString eraName = (StaticString)("Era" + NewEraNumber);
				DepartmentOfInternalAffairs departmentOfInternalAffairs = base.PlayerEmpire.GetAgency<DepartmentOfInternalAffairs>();
				if (departmentOfInternalAffairs != null && departmentOfInternalAffairs.QuestJournal != null)
				{
					List<Quest> inProgressQuests = new List<Quest>(departmentOfInternalAffairs.QuestJournal.Read(QuestState.InProgress));
					// Medals are listed in descending quest name order; of the wonder quests, only
					// the first match is added.
					List<Quest> eraMedalQuests = (from quest in inProgressQuests
						where quest.QuestDefinition != null && quest.QuestDefinition.IsGlobal && quest.QuestDefinition.GlobalWinner == GlobalQuestWinner.First && quest.QuestDefinition.Category == QuestDefinition.CategoryMedal && quest.QuestDefinition.SubCategory == eraName
						orderby quest.Name descending
						select quest).ToList();
					foreach (Quest medalQuest in eraMedalQuests)
					{
						Unlocks.Add(new Unlock("Medal", medalQuest.QuestDefinition.Name, medalQuest));
					}
					Quest wonderQuest = inProgressQuests.FirstOrDefault((Quest quest) => quest.QuestDefinition != null && quest.QuestDefinition.IsGlobal && quest.QuestDefinition.GlobalWinner == GlobalQuestWinner.First && quest.QuestDefinition.Category == QuestDefinition.CategoryWonder && quest.QuestDefinition.SubCategory == eraName);
					if (wonderQuest != null)
					{
						Unlocks.Add(new Unlock("WonderMedal", wonderQuest.QuestDefinition.Name, wonderQuest));
					}
				}
				if (Unlocks.Count == 0)
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}
}
