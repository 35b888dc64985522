using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// The game's status, opened from the empire screen: one row for each victory condition of the
/// game, with the progress of every major empire still in the game toward it (best first).
/// </summary>
public class GameStatusScreen : GuiPlayerControllerScreen
{
	public AgeTransform VictoryConditionsTable;

	public Transform VictoryStatusItemPrefab;

	private readonly List<VictoryCondition> victoryConditions = new List<VictoryCondition>();

	private readonly List<MajorEmpire> majorEmpires = new List<MajorEmpire>();

	/// <summary>
	/// The victory conditions shown (as last refreshed).
	/// </summary>
	public IList<VictoryCondition> VictoryConditions
	{
		get
		{
			return this.victoryConditions.AsReadOnly();
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.victoryConditions.Clear();
		this.majorEmpires.Clear();
		Game game = base.Game as Game;
		if (game == null || base.PlayerController == null)
		{
			return;
		}
		IVictoryManagementService victoryManagementService = game.Services.GetService<IVictoryManagementService>();
		if (victoryManagementService != null && victoryManagementService.VictoryConditionsEnabledThisGame != null)
		{
			this.victoryConditions.AddRange(victoryManagementService.VictoryConditionsEnabledThisGame);
		}
		if (game.Empires != null)
		{
			this.majorEmpires.AddRange(game.Empires.OfType<MajorEmpire>().Where((MajorEmpire empire) => !empire.IsEliminated));
		}
		if (this.VictoryConditionsTable != null && this.VictoryStatusItemPrefab != null)
		{
			this.VictoryConditionsTable.ReserveChildren(this.victoryConditions.Count, this.VictoryStatusItemPrefab, "Item");
			this.VictoryConditionsTable.RefreshChildrenIList<VictoryCondition>(this.victoryConditions, new AgeTransform.RefreshTableItem<VictoryCondition>(this.RefreshVictoryStatusItem), true, false);
			this.VictoryConditionsTable.ArrangeChildren();
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
	}

	private void RefreshVictoryStatusItem(AgeTransform tableItem, VictoryCondition victoryCondition, int index)
	{
		VictoryStatusItem victoryStatusItem = tableItem.GetComponent<VictoryStatusItem>();
		if (victoryStatusItem == null)
		{
			return;
		}
		victoryStatusItem.SetContent(victoryCondition, base.GuiService.GuiPanelHelper, base.PlayerController, index);
		victoryStatusItem.UpdateVictoryStatus(this.majorEmpires);
	}

	/// <summary>
	/// Back to the empire screen the status screen was opened from.
	/// </summary>
	private void OnEmpireScreenCB(GameObject obj)
	{
		this.Hide(true);
		base.GuiService.GetGuiPanel<GameEmpireScreen>().Show();
	}
}
