using System;
using Cyrotor;
using UnityEngine;

/// <summary>
/// One empire's progress toward a victory condition, a row of the condition's competitor table: the
/// empire's name (hidden for the empires the player has not met) and the progress its status
/// holds, shown with the condition's progression format ("$Var" replaced by the value of each
/// variable). The row sorts on the value of the progression's sort variable (the highest first) or,
/// with none, on the empire's name; an empire with no status for the condition is left out (its
/// row is made transparent).
/// </summary>
public class CompetitorVictoryItem : MonoBehaviour
{
	public AgePrimitiveImage EmpireImage;

	public AgePrimitiveLabel EmpireName;

	public AgePrimitiveLabel ProgressLabel;

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	public MajorEmpire Empire { get; private set; }

	public VictoryCondition VictoryCondition { get; private set; }

	public int Rank { get; private set; }

	/// <summary>
	/// What the row sorts on: the value of the sort variable (a float), or the empire's name.
	/// </summary>
	public IComparable Comparable { get; private set; }

	public string ProgressText { get; private set; }

	public void SetContent(MajorEmpire empire, VictoryCondition victoryCondition, PlayerController playerController, int rank)
	{
		this.Empire = empire;
		this.VictoryCondition = victoryCondition;
		this.Rank = rank;
		MajorEmpire.VictoryConditionStatus status = null;
		bool hasStatus = empire != null && victoryCondition != null && empire.VictoryConditionStatuses.TryGetValue(victoryCondition.Name, out status);
		global::Empire playerEmpire = (playerController != null) ? (playerController.Empire as global::Empire) : null;
		GuiEmpire guiEmpire = (empire != null) ? new GuiEmpire(empire) : null;
		string empireName = (guiEmpire != null) ? guiEmpire.GetColorizedLocalizedName(playerEmpire, true) : string.Empty;
		this.Comparable = (empire != null) ? empire.LocalizedName : string.Empty;
		this.ProgressText = string.Empty;
		if (hasStatus && victoryCondition.Progression != null && victoryCondition.Progression.Vars != null)
		{
			string text = AgeLocalizer.Instance.LocalizeString(victoryCondition.Progression.Format ?? string.Empty);
			for (int index = 0; index < victoryCondition.Progression.Vars.Length && index < status.Variables.Length; index++)
			{
				VictoryCondition.Progress.Variable variable = victoryCondition.Progression.Vars[index];
				text = text.Replace("$" + variable.Name, GuiFormater.FormatGui(status.Variables[index], false, false, false, 0));
				if (!string.IsNullOrEmpty(victoryCondition.Progression.SortVariable) && variable.Name == victoryCondition.Progression.SortVariable)
				{
					this.Comparable = status.Variables[index];
				}
			}
			this.ProgressText = text;
		}
		if (this.AgeTransform != null)
		{
			this.AgeTransform.Alpha = hasStatus ? 1f : 0f;
		}
		if (this.EmpireName != null)
		{
			this.EmpireName.Text = empireName;
		}
		if (this.ProgressLabel != null)
		{
			this.ProgressLabel.Text = this.ProgressText;
		}
		if (this.EmpireImage != null && guiEmpire != null)
		{
			this.EmpireImage.Image = guiEmpire.GetImageTexture(GuiPanel.IconSize.LogoSmall, playerEmpire);
		}
	}
}
