/*
 * Displays one quest step in the GUI: its description text, a reward table, a status icon and a
 * button that cycles the view through the quest's map markers. Bind stores the quest, step, index,
 * empire and an optional client object, and must run before RefreshContent, which reads that
 * state. Show does both and makes the item visible, while Hide hides it and clears the state
 * through Unbind. Step and summary text pass through ComputeLocalizedQuestText, which localizes,
 * rewrites $(Name) placeholders to $Name and substitutes the quest's variables in a highlight
 * color. Rewards fill reserved rows of RewardTable, which is centered when it is shorter than the
 * scroll view.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Network;
using Cyrotor.Unity.Session;
using Cyrotor.Xml.Linq;
using UnityEngine;
using Cyrotor.Unity.View;

#endregion

public class QuestStepItem : MonoBehaviour
{
	#region Fields

	/// <summary>
	/// Highlight color used by ReplaceQuestVariables, turned into a color-key prefix for each
	/// substituted value and closed by "#REVERT#".
	/// </summary>
	public static Color QuestVariableColor = (Color)new Color32(80, 140, 0, 1);

	/// <summary>
	/// Layout entry found by the quest definition's name; null when none is registered, in which
	/// case step text and tooltip come from the step name.
	/// </summary>
	private QuestGuiElement questGuiElement;

	/// <summary>
	/// Markers of the bound quest that the empire can see; null rather than empty when there are
	/// none, which Bind uses to hide ShowLocationButton.
	/// </summary>
	private List<QuestMarker> questMarkers;

	private IGuiPanelHelper guiPanelHelper;

	public Transform RewardLinePrefab;

	private GameObject client;

	public AgeTransform AgeTransform;

	public AgePrimitiveImage StatusIcon;

	public AgePrimitiveLabel DescriptionLabel;

	public AgeControlButton ShowLocationButton;

	public AgeTransform RewardTable;

	public AgeControlScrollView RewardScrollView;

	/// <summary>
	/// Index of the next marker OnShowLocationCB centers on; Bind and Unbind leave it as is, so it
	/// is wrapped to 0 whenever it is past the current marker list.
	/// </summary>
	private int locatorIndex;

	#endregion

	#region Properties

	public int StepIndex { get; private set; }

	//
	// Summary:
	//     Gets the quest step.
	//
	// Value:
	//     The quest step.
	public QuestStep QuestStep { get; private set; }

	private Empire Empire { get; set; }

	private Quest Quest { get; set; }

	/// <summary>
	/// Falls back to Unstarted when no quest is bound or StepIndex is beyond StepStates, so the
	/// status icon and location button treat both cases as not started.
	/// </summary>
	private QuestState QuestState
	{
		get
		{
			if (this.Quest == null)
			{
				return QuestState.Unstarted;
			}
			if (StepIndex >= this.Quest.StepStates.Length)
			{
				return QuestState.Unstarted;
			}
			return this.Quest.StepStates[StepIndex];
		}
	}

	public static char[] QuestSeparators = new char[] { ';', ',', '/', '\\', ' ', '\t', '.', '\n', '"', '\'' };

	#endregion

	#region Methods

	/// <summary>
	/// Localizes the text, then rewrites $(Name) to $Name before substitution, so a variable
	/// written as $(City) is matched by a dictionary key "$City".
	/// </summary>
	public static string ComputeLocalizedQuestText(string text, Dictionary<string, string> localizationVariables)
	{
		//
		// Replace variables
		//

		string localizedScenarioText = AgeLocalizer.Instance.LocalizeString(text);
		string cleanedText = CleanQuestVariables(localizedScenarioText);
		return ReplaceQuestVariables(cleanedText, localizationVariables);
	}

	/// <summary>
	/// Requires the GUI service, and the quest must be non-null because its definition name is read
	/// at once. The location button is shown only for an in-progress step with at least one marker
	/// visible to the empire.
	/// </summary>
	public void Bind(Quest quest, QuestStep step, int index, Empire empire, GameObject client)
	{
		guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		this.Empire = empire;
		this.Quest = quest;
		this.QuestStep = step;
		this.StepIndex = index;
		this.client = client;
		GuiElement guiElement = null;
		if (guiPanelHelper.TryGetGuiElement(this.Quest.QuestDefinition.Name, out guiElement))
		{
			this.questGuiElement = guiElement as QuestGuiElement;
		}
		if (this.ShowLocationButton != null)
		{
			if (this.QuestState == QuestState.InProgress)
			{
				this.ParseQuestLocations();
				this.ShowLocationButton.AgeTransform.Visible = (this.questMarkers != null);
			}
			else
			{
				this.ShowLocationButton.AgeTransform.Visible = false;
			}
		}
	}

	/// <summary>
	/// Drops the bound references; client and locatorIndex are not reset.
	/// </summary>
	public void Unbind()
	{
		this.questMarkers = null;
		this.questGuiElement = null;
		this.StepIndex = -1;
		this.QuestStep = null;
		this.Quest = null;
		this.Empire = null;
		this.guiPanelHelper = null;
	}

	/// <summary>
	/// Passes no client, so showing locations from an item opened this way sends no OnShowLocation
	/// message.
	/// </summary>
	public void Show(Quest quest, QuestStep step, int index, Empire empire)
	{
		this.Bind(quest, step, index, empire, null);
		this.RefreshContent();
		this.AgeTransform.Visible = true;
	}

	public void Hide()
	{
		this.AgeTransform.Visible = false;
		this.Unbind();
	}

	/// <summary>
	/// The description label is always refreshed; rewards and status are skipped when their table
	/// or icon is not assigned.
	/// </summary>
	public void RefreshContent()
	{
		this.RefreshStepDescription();
		if (this.RewardTable != null)
		{
			this.ComputeLocalizedReward();
		}
		if (this.StatusIcon != null)
		{
			this.RefreshStatusIcon();
		}
	}

	/// <summary>
	/// Shows a single "?" row without tooltip, hides every other reserved row and centers the table
	/// vertically through PercentTop 50 and an offset of minus half its height.
	/// </summary>
	public void SetUnknownReward()
	{
		if (this.RewardTable == null)
		{
			return;
		}
		this.RewardTable.ReserveChildren(1, this.RewardLinePrefab, "Reward");
		var firstReward = RewardTable.GetChildren()[0];
		firstReward.Visible = true;
		firstReward.GetComponent<AgePrimitiveLabel>().Text = "?";
		firstReward.AgeTooltip.Content = string.Empty;
		for (int i = 1; i < this.RewardTable.GetChildren().Count; i++)
		{
			firstReward = this.RewardTable.GetChildren()[i];
			firstReward.Visible = false;
		}
		this.RewardTable.ArrangeChildren();
		RewardTable.Height = firstReward.Height;
		RewardTable.PercentTop = 50f;
		RewardTable.PixelOffsetTop = -0.5f * this.RewardTable.Height;
		RewardScrollView.OnPositionRecomputed();
	}

	//
	// Summary:
	//     Determine the number of rewards to show: Picked elements of rewards, or the total count of droppables of
	//     undeterminated rewards
	//
	// Parameters:
	//   questRewards:
	//     Collection of quest rewards
	protected static int ComputeDroppableToShowCount(Quest quest, IEnumerable<QuestReward> questRewards)
	{
		int rowCount = 0;
		// Gives an upper bound on the rows ComputeLocalizedReward fills: one per reward that has a
		// LocalizationKey or is hidden on an uncompleted step, otherwise one per droppable,
		// counting null and invisible ones that later get no row. E.g. a keyed reward plus one
		// with three droppables gives 4.
		foreach (QuestReward questReward in questRewards)
		{
			if (!string.IsNullOrEmpty(questReward.LocalizationKey) || (questReward.Hidden && quest.StepStates[questReward.StepNumber] != QuestState.Completed))
			{
				rowCount++;
			}
			else if (questReward.Droppables != null)
			{
				rowCount += questReward.Droppables.Length;
			}
		}
		return rowCount;
	}

	/// <summary>
	/// Rewrites every $(Name) to $Name and drops empty $(); anything after an unmatched "$(" is
	/// kept verbatim. E.g. "a$(X)b$()c" becomes "a$Xbc".
	/// </summary>
	protected static string CleanQuestVariables(string localizedText)
	{
		string text = string.Empty;
		int position = 0;
		// Scans from position for each "$(" with a closing ")". If either is missing, the rest is
		// appended unchanged.
		while (position < localizedText.Length - 1)
		{
			int openIndex = localizedText.IndexOf("$(", position);
			if (openIndex == -1)
			{
				break;
			}
			int closeIndex = localizedText.IndexOf(")", openIndex + 2);
			if (closeIndex == -1)
			{
				break;
			}
			// This takes the text between the previous match and this one.
			text += localizedText.Substring(position, openIndex - position);
			string variableName = localizedText.Substring(openIndex + 2, closeIndex - openIndex - 2);
			if (!string.IsNullOrEmpty(variableName))
			{
				text = text + "$" + variableName;
			}
			// Resumes after the ')' so the next search starts past this variable; a "$(" inside a
			// name is copied as part of that name.
			position = closeIndex + 1;
		}
		text += localizedText.Substring(position);
		return text;
	}

	/// <summary>
	/// Walks the dictionary in its enumeration order and replaces every occurrence of each key
	/// found. A value that names a GUI element is replaced by that element's localized title, and a
	/// value not already containing "#REVERT#" is wrapped in the variable color.
	/// </summary>
	protected static string ReplaceQuestVariables(string text, Dictionary<string, string> variableNamesAndValues)
	{
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		foreach (var variable in variableNamesAndValues)
		{
			string key = variable.Key;
			if (text.Contains(key))
			{
				string replacement = variable.Value;
				GuiElement guiElement;
				if (guiPanelHelper.TryGetGuiElement(replacement, out guiElement))
				{
					replacement = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
				}
				if (!replacement.Contains("#REVERT#"))
				{
					string colorKey;
					AgeUtils.ColorToHexaKey(QuestStepItem.QuestVariableColor, out colorKey);
					replacement = colorKey + replacement + "#REVERT#";
				}
				text = text.Replace(key, replacement);
			}
		}
		return text;
	}

	private void RefreshStepDescription()
	{
		if (this.QuestStep != null)
		{
			string localizedScenarioText = string.Empty;

			// Without a layout entry for this index, the text and tooltip come from the %-prefixed
			// step name and the quest's own step tooltip.
			if (this.questGuiElement == null || this.questGuiElement.Steps == null || StepIndex >= this.questGuiElement.Steps.Length)
			{
				localizedScenarioText = AgeLocalizer.Instance.LocalizeString("%" + this.QuestStep.Name);
				this.DescriptionLabel.AgeTransform.AgeTooltip.Content = this.Quest.GetStepTooltipText(QuestStep);
			}
			else
			{
				localizedScenarioText = AgeLocalizer.Instance.LocalizeString(questGuiElement.Steps[StepIndex]);
				// An entry that localizes to an empty string also falls back to the step name.
				if (string.IsNullOrEmpty(localizedScenarioText))
				{
					localizedScenarioText = AgeLocalizer.Instance.LocalizeString("%" + this.QuestStep.Name);
				}
				if (questGuiElement.Steps[StepIndex] != null)
				{
					DescriptionLabel.AgeTransform.AgeTooltip.Content = questGuiElement.Steps[StepIndex].Tooltip;
					if (string.IsNullOrEmpty(DescriptionLabel.AgeTransform.AgeTooltip.Content))
						DescriptionLabel.AgeTransform.AgeTooltip.Content = "%" + this.QuestStep.Name + "Tooltip";
				}
			}
			string text = string.Empty;
			int stepProgressionValueByName = this.Quest.GetStepProgressionValueByName(this.QuestStep.Name);
			QuestStepProgressionRange stepProgressionRangeByName = this.Quest.GetStepProgressionRangeByName(this.QuestStep.Name);
			// E.g. value 3 with EndValue 5 gives "(3/5)"; a value of -1 or a missing range leaves
			// it empty, which erases "$Progression".
			if (stepProgressionValueByName != -1 && stepProgressionRangeByName != null)
			{
				text = string.Concat(new object[]
				{
						"(",
						stepProgressionValueByName,
						"/",
						stepProgressionRangeByName.EndValue,
						")"
				});
			}
			// Only the literal $Progression and $EndValue forms are handled here, before
			// ComputeLocalizedQuestText turns $(...) into $...; a $(Progression) in the text is
			// left to the quest variables. Without a range, "$EndValue" stays in the text.
			localizedScenarioText = localizedScenarioText.Replace("$Progression", text);
			if (stepProgressionRangeByName != null)
			{
				localizedScenarioText = localizedScenarioText.Replace("$EndValue", stepProgressionRangeByName.EndValue.ToString());
			}
			DescriptionLabel.Text = ComputeLocalizedQuestText(localizedScenarioText, this.Quest.LocalizationVariables);
		}
		else
		{
			DescriptionLabel.Text = "Invalid Quest Step";
		}
	}

	private void ComputeLocalizedReward()
	{
		if (this.RewardTable == null)
		{
			return;
		}
		// Lazy query, enumerated once for the row count and again for filling rows.
		IEnumerable<QuestReward> stepRewards = from match in this.Quest.QuestRewards
											  where match.StepNumber == StepIndex
											  select match;
		this.RewardTable.Height = 0;
		// Reserves the upper bound from ComputeDroppableToShowCount; rows left unfilled are hidden
		// after the loop.
		this.RewardTable.ReserveChildren(ComputeDroppableToShowCount(this.Quest, stepRewards), RewardLinePrefab, "Reward");
		int rowIndex = 0;
		foreach (QuestReward questReward in stepRewards)
		{
			string text = string.Empty;
			if (questReward != null)
			{
				// Ranked rewards stay out of the table until their step is completed.
				if (questReward.MinimumRank > 0 && this.Quest.StepStates[questReward.StepNumber] != QuestState.Completed)
				{
					continue;
				}
				// A hidden reward of an uncompleted step takes one row with the generic hidden
				// text, and the break ends the loop, so no later reward of this step is listed.
				if (questReward.Hidden && this.Quest.StepStates[questReward.StepNumber] != QuestState.Completed)
				{
					string hiddenTitle = string.Empty;
					hiddenTitle = AgeLocalizer.Instance.LocalizeString(QuestReward.HiddenRewardsLocalizationKey + "Title");
					var reward = RewardTable.GetChildren()[rowIndex];
					reward.Visible = true;
					string truncatedTitle;
					AgeUtils.TruncateString(hiddenTitle, reward.GetComponent<AgePrimitiveLabel>(), out truncatedTitle);
					reward.GetComponent<AgePrimitiveLabel>().Text = truncatedTitle;
					reward.AgeTooltip.Class = string.Empty;
					reward.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString(QuestReward.HiddenRewardsLocalizationKey + "Description");
					reward.AgeTooltip.ClientData = null;
					rowIndex++;
					break;
				}

				// A reward with a LocalizationKey becomes one line from ToGuiString with quest
				// variables replaced, and its key plus "Description" as tooltip.
				if (!string.IsNullOrEmpty(questReward.LocalizationKey))
				{
					text = questReward.ToGuiString("\n");
					string rewardText = string.Empty;
					Cyrotor.String.Replace(text, this.Quest.LocalizationVariables, ref rewardText);
					var reward = RewardTable.GetChildren()[rowIndex];
					reward.Visible = true;
					string truncatedText;
					AgeUtils.TruncateString(rewardText, reward.GetComponent<AgePrimitiveLabel>(), out truncatedText);
					reward.GetComponent<AgePrimitiveLabel>().Text = truncatedText;

					reward.AgeTooltip.Class = string.Empty;
					string tooltipText = string.Empty;
					Cyrotor.String.Replace(AgeLocalizer.Instance.LocalizeString(questReward.LocalizationKey + "Description"), this.Quest.LocalizationVariables, ref tooltipText);
					reward.AgeTooltip.Content = tooltipText;
					reward.AgeTooltip.ClientData = null;
					rowIndex++;
				}
				else if (questReward.Droppables != null)
				{
					for (int i = 0; i < questReward.Droppables.Length; i++)
					{
						IDroppable droppable = questReward.Droppables[i];
						if (droppable != null)
						{
							// Technologies flagged InvisibleReward get no row.
							DroppableReferenceTechnology droppableReferenceTechnology = droppable as DroppableReferenceTechnology;
							if (droppableReferenceTechnology != null)
							{
								TechnologyDefinition technologyDefinition = droppableReferenceTechnology.ConstructibleElement as TechnologyDefinition;
								if (technologyDefinition != null && technologyDefinition.InvisibleReward)
								{
									continue;
								}
							}
							text = questReward.Droppables[i].ToGuiString();
							string droppableText = string.Empty;
							Cyrotor.String.Replace(text, this.Quest.LocalizationVariables, ref droppableText);
							var reward = RewardTable.GetChildren()[rowIndex];
							reward.Visible = true;
							string truncatedText;
							AgeUtils.TruncateString(droppableText, reward.GetComponent<AgePrimitiveLabel>(), out truncatedText);
							reward.GetComponent<AgePrimitiveLabel>().Text = truncatedText;
							reward.Width = RewardTable.Width;

							// The droppable fills the tooltip itself, given the bound empire.
							droppable.ComputeDroppableTooltipContent(reward.AgeTooltip, this.Empire);
							rowIndex++;
						}
					}
				}
			}
		}
		// Hides reserved rows that received no reward.
		for (int j = rowIndex; j < RewardTable.GetChildren().Count; j++)
		{
			RewardTable.GetChildren()[j].Visible = false;
		}
		if (rowIndex > 1)
		{
			// Gives every filled row the width of the first row.
			for (int i = 1; i < rowIndex; i++)
			{
				RewardTable.GetChildren()[i].Width = RewardTable.GetChildren()[0].Width;
			}
		}
		RewardTable.ArrangeChildren();
		{
			// Height is the child count times the first child's height; e.g. 3 rows of 20 give 60.
			var rewards = RewardTable.GetChildren<AgeTransform>(true);
			if (rewards.Count > 0)
			{
				RewardTable.Height = rewards.Count * rewards[0].Height;
			}
			// A table shorter than the scroll view is centered the same way as in
			// SetUnknownReward; otherwise AttachTop is cleared.
			if (RewardTable.Height < RewardScrollView.AgeTransform.Height)
			{
				RewardTable.AttachTop = true;
				RewardTable.PercentTop = 50f;
				RewardTable.PixelOffsetTop = -0.5f * RewardTable.Height;
			}
			else
			{
				RewardTable.AttachTop = false;
			}
			RewardScrollView.OnPositionRecomputed();
		}
	}

	private void ParseQuestLocations()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		IQuestManagementService questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
		Diagnostics.Assert(questManagementService != null);
		// Takes the markers of this quest from the current game's quest management service.
		this.questMarkers = (from match in questManagementService.GetMarkersByQuestGUID(this.Quest.GUID)
							 select match).ToList<QuestMarker>();
		// Markers the empire cannot see are dropped, and an empty result is stored as null.
		this.questMarkers.RemoveAll((QuestMarker match) => !match.IsVisibleFor(this.Empire));
		if (this.questMarkers.Count == 0)
		{
			this.questMarkers = null;
		}
	}

	/// <summary>
	/// Unstarted finds no element, so the icon and tint keep what they showed before; the tint is
	/// set only for ExtendedGuiElement entries.
	/// </summary>
	private void RefreshStatusIcon()
	{
		GuiElement guiElement = null;
		switch (this.QuestState)
		{
			case QuestState.InProgress:
				this.guiPanelHelper.TryGetGuiElement("QuestStatusCurrent", out guiElement);
				break;
			case QuestState.Completed:
				this.guiPanelHelper.TryGetGuiElement("QuestStatusComplete", out guiElement);
				break;
			case QuestState.Failed:
				this.guiPanelHelper.TryGetGuiElement("QuestStatusFailed", out guiElement);
				break;
		}
		var exGuiElement = guiElement as ExtendedGuiElement;
		Texture2D image;
		if (guiElement != null && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
		{
			StatusIcon.Image = image;
		}
		if (exGuiElement != null)
			StatusIcon.TintColor = exGuiElement.Color;
	}

	/// <summary>
	/// Each call centers the view on the next visible marker, wrapping around; with two markers,
	/// calls select 0, 1, 0 and so on. The client set in Bind, if any, is notified through
	/// SendMessage.
	/// </summary>
	private void OnShowLocationCB(GameObject obj)
	{
		if (this.questMarkers != null)
		{
			IViewService viewService = Services.GetService<IViewService>();
			Diagnostics.Assert(viewService != null);
			if (this.locatorIndex >= this.questMarkers.Count)
			{
				this.locatorIndex = 0;
			}
			viewService.SelectAndCenter(this.questMarkers[this.locatorIndex].WorldPosition);
			this.locatorIndex++;
			if (this.client != null)
			{
				this.client.SendMessage("OnShowLocation");
			}
		}
	}

	/// <summary>
	/// Same predicate as the where clause in ComputeLocalizedReward.
	/// </summary>
	private bool IsRewardOfCurrentStep(QuestReward match)
	{
		return match.StepNumber == StepIndex;
	}

	#endregion
}
