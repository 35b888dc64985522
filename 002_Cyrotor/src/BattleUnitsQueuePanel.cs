/*
 * Lists an encounter's battle units in round order and highlights the acting unit and its target.
 * Bind stores the encounter and the parent MetaPanelBattle; the WorldEncounter setter subscribes
 * to ranking refreshes, unit spawns and the battle director's activation start and end.
 * RefreshContent gathers units from every contender, drops those off the battlefield or dead,
 * sorts them by UnitRoundRank and rebinds one BattleUnitItem per unit through RefreshBattleUnit.
 * Two fields hold the player's own selection and the targeted unit, and RefreshSelections pushes
 * them onto the item toggles after each rebuild or toggle call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Gui;

public class BattleUnitsQueuePanel : GuiPanel
{
	public WorldEncounter WorldEncounter
	{
		get
		{
			return this.worldEncounter;
		}
		// Moves all four subscriptions from the old encounter to the new one; null only
		// unsubscribes. Only Bind and Unbind assign it.
		private set
		{
			if (this.worldEncounter != null)
			{
				this.worldEncounter.UnitsRoundRankingRefreshed -= this.WorldEncounter_UnitsRoundRankingRefreshed;
				this.worldEncounter.WorldBattleDirector.UnitActivationStart -= this.WorldBattleDirector_UnitActivationStart;
				this.worldEncounter.WorldBattleDirector.UnitActivationEnd -= this.WorldBattleDirector_UnitActivationEnd;
				this.WorldEncounter.Encounter.EncounterUnitSpawn -= this.Encounter_EncounterUnitSpawn;
			}
			this.worldEncounter = value;
			if (this.worldEncounter != null)
			{
				this.worldEncounter.UnitsRoundRankingRefreshed += this.WorldEncounter_UnitsRoundRankingRefreshed;
				this.worldEncounter.WorldBattleDirector.UnitActivationStart += this.WorldBattleDirector_UnitActivationStart;
				this.worldEncounter.WorldBattleDirector.UnitActivationEnd += this.WorldBattleDirector_UnitActivationEnd;
				this.WorldEncounter.Encounter.EncounterUnitSpawn += this.Encounter_EncounterUnitSpawn;
			}
		}
	}

	/// <summary>
	/// parent must be set before a refresh, because RefreshBattleUnit passes parent's GameObject to
	/// every item and the activation handlers select units through it.
	/// </summary>
	public void Bind(WorldEncounter worldEncounter, MetaPanelBattle parent)
	{
		Diagnostics.Assert(worldEncounter != null);
		this.WorldEncounter = worldEncounter;
		this.parent = parent;
	}

	public void Unbind()
	{
		this.UnbindBattleUnits();
		this.WorldEncounter = null;
	}

	public override void RefreshContent()
	{
		if (!base.IsVisible)
		{
			return;
		}
		// Returns early while hidden or when there is no encounter or contender list.
		if (this.WorldEncounter == null || this.WorldEncounter.WorldContenders == null)
		{
			return;
		}
		base.RefreshContent();
		// The list is rebuilt from scratch on each refresh. Example: contenders with 3 and 2
		// units, one of them off the battlefield and another at 0 health, leave 3 queue items.
		this.battleUnits.Clear();
		for (int i = 0; i < this.WorldEncounter.WorldContenders.Count; i++)
		{
			this.battleUnits.AddRange(this.WorldEncounter.WorldContenders[i].WorldBattleUnits);
		}
		this.battleUnits.RemoveAll((WorldBattleUnit battleUnit) => !battleUnit.EncounterUnit.IsOnBattlefield);
		this.battleUnits.RemoveAll((WorldBattleUnit battleUnit) => battleUnit.HealthCurrent <= 0f);
		// Ascending UnitRoundRank, so the lowest rank is listed first.
		this.battleUnits.Sort((WorldBattleUnit left, WorldBattleUnit right) => left.UnitRoundRank.CompareTo(right.UnitRoundRank));
		// Existing items are unbound before the table is resized. RefreshBattleUnit then rebinds
		// one item per remaining unit, and the table orders them with the comparer set in OnLoad.
		this.UnbindBattleUnits();
		this.BattleUnitQueueItemsTable.ReserveChildren(this.battleUnits.Count, this.BattleUnitItemPrefab, "BattleUnit");
		this.BattleUnitQueueItemsTable.RefreshChildrenIList<WorldBattleUnit>(this.battleUnits, this.refreshBattleUnitDelegate, true, false);
		this.BattleUnitQueueItemsTable.ArrangeChildren();
		this.BattleUnitQueueItemsTable.ApplyDirtyStructure();
		// Items were just rebound, so the stored selections are reapplied.
		this.RefreshSelections();
	}

	public void SetReadOnly(bool readOnly)
	{
		// Disabling the root transform makes the whole queue read-only.
		base.AgeTransform.Enable = !readOnly;
	}

	/// <summary>
	/// Selecting replaces the previous own selection. Deselecting clears it only when it is the
	/// same unit, so untoggling some other unit leaves the current selection intact.
	/// ToggleTheirBattleUnit follows the same rule for the targeted unit.
	/// </summary>
	public void ToggleMyBattleUnit(WorldBattleUnit worldBattleUnit, bool toggleState)
	{
		if (toggleState)
		{
			this.mySelectedBattleUnit = worldBattleUnit;
		}
		else if (this.mySelectedBattleUnit == worldBattleUnit)
		{
			this.mySelectedBattleUnit = null;
		}
		this.RefreshSelections();
	}

	public void ToggleTheirBattleUnit(WorldBattleUnit worldBattleUnit, bool toggleState)
	{
		if (toggleState)
		{
			this.theirSelectedBattleUnit = worldBattleUnit;
		}
		else if (this.theirSelectedBattleUnit == worldBattleUnit)
		{
			this.theirSelectedBattleUnit = null;
		}
		this.RefreshSelections();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.NeedRefresh = true;
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Clearing the list and unbinding also drops the encounter subscriptions.
		this.NeedRefresh = false;
		this.UnbindBattleUnits();
		this.battleUnits.Clear();
		this.Unbind();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
		// The unit list, the refresh delegate and the item comparer are created once per load and
		// released in OnUnload.
		this.battleUnits = new List<WorldBattleUnit>();
		this.refreshBattleUnitDelegate = new AgeTransform.RefreshTableItem<WorldBattleUnit>(this.RefreshBattleUnit);
		this.BattleUnitQueueItemsTable.ChildrenComparer = new BattleUnitsQueuePanel.BattleUnitItemComparer();
		yield break;
	}

	protected override void OnUnload()
	{
		this.BattleUnitQueueItemsTable.ChildrenComparer = null;
		this.refreshBattleUnitDelegate = null;
		this.battleUnits.Clear();
		this.battleUnits = null;
		base.OnUnload();
	}

	private void WorldEncounter_UnitsRoundRankingRefreshed(object sender, EventArgs e)
	{
		this.NeedRefresh = true;
	}

	/// <summary>
	/// Acts only for a unit that has initiative. The unit becomes the own selection, its
	/// theoretical target becomes the targeted one if the unit may show it, and TargetChanged is
	/// followed until the matching activation end.
	/// </summary>
	private void WorldBattleDirector_UnitActivationStart(object sender, WorldBattleDirectorUnitTurnEventArgs e)
	{
		if (base.IsVisible && this.parent != null && e != null)
		{
			WorldBattleUnit battleUnit = e.BattleUnit;
			if (battleUnit != null && e.HasInititative)
			{
				this.parent.SelectBattleUnit(battleUnit, true);
				if (battleUnit.TargetTheorical != null && battleUnit.CanShowItsTarget)
				{
					this.parent.SelectBattleUnit(battleUnit.TargetTheorical, false);
				}
				battleUnit.TargetChanged += this.WorldBattleUnit_TargetChanged;
			}
		}
	}

	/// <summary>
	/// Reverses the activation start. The unit and its target are unselected and only their two
	/// items are refreshed, with no full rebuild. The target is unselected whether or not it was
	/// shown.
	/// </summary>
	private void WorldBattleDirector_UnitActivationEnd(object sender, WorldBattleDirectorUnitTurnEventArgs e)
	{
		if (base.IsVisible && this.parent != null && e != null)
		{
			WorldBattleUnit battleUnit = e.BattleUnit;
			if (battleUnit != null && e.HasInititative)
			{
				this.parent.UnselectBattleUnit(battleUnit, true);
				this.RefreshBattleUnitItem(battleUnit);
				if (battleUnit.TargetTheorical != null)
				{
					this.parent.UnselectBattleUnit(battleUnit.TargetTheorical, false);
					this.RefreshBattleUnitItem(battleUnit.TargetTheorical);
				}
				battleUnit.TargetChanged -= this.WorldBattleUnit_TargetChanged;
			}
		}
	}

	private void WorldBattleUnit_TargetChanged(object sender, WorldBattleUnitTargetChangedEventArgs e)
	{
		if (base.IsVisible && this.parent != null && e != null)
		{
			// When a new target is present, it is selected if the unit may show its target. The
			// old-target branch runs only when no new target is present.
			if (e.NewTarget)
			{
				if (e.BattleUnit.CanShowItsTarget)
				{
					this.parent.SelectBattleUnit(e.NewTarget, false);
				}
			}
			else if (e.OldTarget)
			{
				this.parent.UnselectBattleUnit(e.OldTarget, false);
			}
		}
	}

	private void Encounter_EncounterUnitSpawn(object sender, EncounterUnitSpawnEventArgs e)
	{
		this.NeedRefresh = true;
	}

	private void RefreshBattleUnitItem(WorldBattleUnit worldBattleUnit)
	{
		// Looks the unit's item up among the table's children; does nothing if the unit has no
		// item.
		BattleUnitItem battleUnitItem = this.BattleUnitQueueItemsTable.GetChildren<BattleUnitItem>(true).Find((BattleUnitItem item) => item.WorldBattleUnit == worldBattleUnit);
		if (battleUnitItem != null)
		{
			battleUnitItem.RefreshContent();
		}
	}

	private void RefreshBattleUnit(AgeTransform tableitem, WorldBattleUnit battleUnit, int index)
	{
		BattleUnitItem battleUnitItem = tableitem.GetComponent<BattleUnitItem>();
		// A table item without a BattleUnitItem component is logged and skipped.
		if (battleUnitItem == null)
		{
			Diagnostics.LogError("In the BattleUnitsQueuePanel, trying to refresh a table item that is not a BattleUnitItem");
			return;
		}
		battleUnitItem.Bind(battleUnit, this.parent.gameObject);
		battleUnitItem.RefreshContent();
	}

	private void RefreshSelections()
	{
		List<BattleUnitItem> children = this.BattleUnitQueueItemsTable.GetChildren<BattleUnitItem>(true);
		for (int i = 0; i < children.Count; i++)
		{
			// The own selection is checked first, so a unit that is both own and targeted is shown
			// selected but not targeted.
			if (children[i].WorldBattleUnit == this.mySelectedBattleUnit)
			{
				children[i].SetTargeted(false);
				children[i].SelectionToggle.State = true;
			}
			else if (children[i].WorldBattleUnit == this.theirSelectedBattleUnit)
			{
				children[i].SetTargeted(true);
				children[i].SelectionToggle.State = true;
			}
			else
			{
				children[i].SetTargeted(false);
				children[i].SelectionToggle.State = false;
			}
		}
	}

	private void UnbindBattleUnits()
	{
		for (int i = 0; i < this.BattleUnitQueueItemsTable.GetChildren().Count; i++)
		{
			this.BattleUnitQueueItemsTable.GetChildren()[i].GetComponent<BattleUnitItem>().Unbind();
		}
	}

	[SerializeField]
	public Transform BattleUnitItemPrefab;

	[SerializeField]
	public AgeTransform BattleUnitQueueItemsTable;

	private List<WorldBattleUnit> battleUnits;

	private WorldBattleUnit mySelectedBattleUnit;

	private WorldBattleUnit theirSelectedBattleUnit;

	private MetaPanelBattle parent;

	private WorldEncounter worldEncounter;

	private AgeTransform.RefreshTableItem<WorldBattleUnit> refreshBattleUnitDelegate;

	/// <summary>
	/// Orders table items by delegating to BattleUnitItem.CompareTo.
	/// </summary>
	private class BattleUnitItemComparer : IComparer<AgeTransform>
	{
		public int Compare(AgeTransform left, AgeTransform right)
		{
			BattleUnitItem leftItem = left.GetComponent<BattleUnitItem>();
			BattleUnitItem rightItem = right.GetComponent<BattleUnitItem>();
			return leftItem.CompareTo(rightItem);
		}
	}
}
