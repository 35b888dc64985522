/*
 * Lists the bound empire's vault boosters as one stack per reward type. Bind fetches the
 * DepartmentOfEducation, whose setter subscribes to vault changes that set NeedRefresh.
 * RefreshContent groups vault items into GuiStackedBooster entries, sorts them by reward type and
 * fills one BoosterStock item per stack. The working lists and delegate exist only between
 * OnLoadGame and OnUnloadGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class BoosterEnumerator : GuiPlayerControllerPanel
{
	private DepartmentOfEducation DepartmentOfEducation
	{
		get
		{
			return this.departmentOfEducation;
		}
		// Moves the vault-change subscription from the old department to the new one; null only
		// unsubscribes.
		set
		{
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.VaultItemsCollectionChange -= this.DepartmentOfEducation_VaultItemsCollectionChange;
			}
			this.departmentOfEducation = value;
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.VaultItemsCollectionChange += this.DepartmentOfEducation_VaultItemsCollectionChange;
			}
		}
	}

	public override void Bind(Empire empire)
	{
		// base.Bind runs first, because the department is read from the Empire it sets.
		base.Bind(empire);
		this.DepartmentOfEducation = this.Empire.GetAgency<DepartmentOfEducation>();
		this.NeedRefresh = true;
	}

	/// <summary>
	/// Requires a prior Bind, since the department is used without a null check. Example: vault
	/// items of reward types A, A and B give two stacks, A holding two boosters and B holding one.
	/// </summary>
	public override void RefreshContent()
	{
		this.stackedBoosters.Clear();
		this.vaultBoosters = this.DepartmentOfEducation.GetVaultItems<BoosterDefinition>();
		for (int i = 0; i < this.vaultBoosters.Count; i++)
		{
			BoosterDefinition boosterDefinition = this.vaultBoosters[i].Constructible as BoosterDefinition;
			// Vault items whose constructible is not a BoosterDefinition are skipped.
			if (boosterDefinition != null)
			{
				// A linear search matches on reward type. The first booster of each type creates
				// the stack from its own definition, and every booster of that type is then added
				// to it.
				GuiStackedBooster guiStackedBooster = this.stackedBoosters.Find((GuiStackedBooster booster) => booster.BoosterDefinition.RewardType == boosterDefinition.RewardType);
				if (guiStackedBooster == null)
				{
					guiStackedBooster = new GuiStackedBooster(boosterDefinition);
					this.stackedBoosters.Add(guiStackedBooster);
				}
				guiStackedBooster.AddVaultBooster(this.vaultBoosters[i]);
			}
		}
		this.stackedBoosters.Sort((GuiStackedBooster left, GuiStackedBooster right) => left.BoosterDefinition.RewardType.CompareTo(right.BoosterDefinition.RewardType));
		this.BoostersTable.ReserveChildren(this.stackedBoosters.Count, this.BoosterStockPrefab, "Item");
		this.BoostersTable.RefreshChildrenIList<GuiStackedBooster>(this.stackedBoosters, this.refreshDelegate, true, false);
	}

	public override void Unbind()
	{
		this.DepartmentOfEducation = null;
		base.Unbind();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.NeedRefresh = true;
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		// NeedRefresh is cleared only after the base hide finishes.
		this.NeedRefresh = false;
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.vaultBoosters = new List<VaultItem>();
		this.stackedBoosters = new List<GuiStackedBooster>();
		this.refreshDelegate = new AgeTransform.RefreshTableItem<GuiStackedBooster>(this.RefreshBoosterStock);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.refreshDelegate = null;
		this.stackedBoosters.Clear();
		this.stackedBoosters = null;
		this.vaultBoosters.Clear();
		this.vaultBoosters = null;
		// Each stock has its content unset before all children are destroyed.
		List<BoosterStock> children = this.BoostersTable.GetChildren<BoosterStock>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].UnsetContent();
		}
		this.BoostersTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
		yield break;
	}

	private void DepartmentOfEducation_VaultItemsCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.NeedRefresh = true;
	}

	private void RefreshBoosterStock(AgeTransform tableitem, GuiStackedBooster guiStackedBooster, int index)
	{
		// Nothing is filled while no empire is bound. Otherwise each stock is bound to the empire,
		// given its stack and refreshed.
		if (this.Empire == null)
		{
			return;
		}
		BoosterStock component = tableitem.GetComponent<BoosterStock>();
		if (component != null)
		{
			component.Bind(this.Empire);
			component.SetContent(guiStackedBooster);
			component.RefreshContent();
		}
	}

	[SerializeField]
	public AgeTransform BoostersTable;

	[SerializeField]
	public Transform BoosterStockPrefab;

	private List<VaultItem> vaultBoosters;

	private List<GuiStackedBooster> stackedBoosters;

	private DepartmentOfEducation departmentOfEducation;

	private AgeTransform.RefreshTableItem<GuiStackedBooster> refreshDelegate;
}
