/*
 * Shows a quest panel whose title is set verbatim when its label exists and whose content goes
 * through QuestStepItem.ComputeLocalizedQuestText.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.Localization;

#endregion

public class QuestSummary : MonoBehaviour
{
	#region Fields

	public AgeTransform AgeTransform;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel ContentLabel;

	#endregion

	#region Methods
	
	public void Show(Quest quest, string title, string content)
	{
		this.AgeTransform.Visible = true;
		if (TitleLabel != null)
		{
			this.TitleLabel.Text = title;
		}
		// ContentLabel is required; the quest supplies the substituted variables.
		this.ContentLabel.Text = QuestStepItem.ComputeLocalizedQuestText(content, quest.LocalizationVariables);
	}

	public void Hide()
	{
		this.AgeTransform.Visible = false;
	}

	#endregion
}
