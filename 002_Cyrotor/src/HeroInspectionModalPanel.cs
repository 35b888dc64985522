/*
 * Drives a modal panel for inspecting a hero, with two tabs: equipment editing (inherited from the
 * unit inspection panel) and a skill tree. Skill level-ups are previewed on the inherited
 * temporary unit and queued in a pending list. Apply turns that list into one unlock order per
 * entry, plus a design order when the equipment tab is active. Reset, cancel and hide each undo or
 * discard the queue. Sub-panels are created in OnLoad and must exist before Show, refresh or
 * toggle callbacks run; OnUnload destroys them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

public class HeroInspectionModalPanel : UnitInspectionModalPanel
{
	public Transform HeroInfoPanelPrefab;

	public Transform SkillTreePanelPrefab;

	public Transform HeroEquipmentCostPanelPrefab;

	public AgeControlToggle EquipmentToggle;

	public AgeControlToggle SkillTreeToggle;

	protected HeroInfoPanel heroInfoPanel;

	protected SkillTreePanel skillTreePanel;

	protected HeroEquipmentCostPanel heroEquipmentCostPanel;

	/// <summary>
	/// Pending skill unlocks as (skill, target level) pairs, in the order they were made. It is
	/// null before OnLoad and after OnUnload, so RefreshButtons returns early then. The same skill
	/// can appear more than once, with rising levels.
	/// </summary>
	private List<KeyValuePair<StaticString, int>> skillLevelUps;

	public Unit Hero { get; private set; }
	
	/// <summary>
	/// Cancels drags and hides the drag image first. If the design or skills changed, a Yes/No
	/// warning is shown and true is returned, leaving the close to OnConfirmCancelRequest.
	/// Otherwise the base handler decides.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		this.forgePanel.CancelDrag();
		this.unitEquipmentPanel.CancelDrag();
		base.GuiService.GetGuiPanel<ImageDragPanel>().Hide(true);
		if (base.DesignAltered || (this.skillLevelUps != null && this.skillLevelUps.Count > 0))
		{
			MessagePanel.Instance.Show("%UnitInspectionCancelConfirmDescription", "%UnitInspectionCancelConfirmTitle", MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.OnConfirmCancelRequest), MessagePanelType.WARNING, new MessagePanelButton[0]);
			return true;
		}
		return base.HandleCancelRequest();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.skillTreePanel.IsVisible)
		{
			this.skillTreePanel.RefreshContent();
		}
		this.heroEquipmentCostPanel.RefreshContent();
		this.RefreshButtons();
	}
	
	/// <summary>
	/// The target level is read from the preview unit, so repeated calls stack. For example, a
	/// skill at level 1 records (skill, 2), then (skill, 3). The preview unit and garrison change
	/// at once; the real hero changes only through OnApplyCB.
	/// </summary>
	public void LevelUpSkill(StaticString skillName)
	{
		int skillLevel = this.temporaryUnit.GetSkillLevel(skillName) + 1;
		this.skillLevelUps.Add(new KeyValuePair<StaticString, int>(skillName, skillLevel));
		this.temporaryUnit.UnlockSkill(skillName, skillLevel);
		if (this.temporaryGarrison != null)
		{
			this.temporaryGarrison.Refresh(true);
		}
		this.RefreshContent();
	}

	/// <summary>
	/// In the skill tab, Apply and Reset depend only on pending skills. In the equipment tab, Apply
	/// stays disabled unless every retrofit check passes. The first failing check picks the tooltip
	/// and stops.
	/// </summary>
	protected override void RefreshButtons()
	{
		if (this.Empire == null || this.skillLevelUps == null)
		{
			return;
		}
		if (this.skillTreePanel.IsVisible)
		{
			bool enable = this.skillLevelUps.Count > 0;
			this.ResetButton.Enable = enable;
			this.ApplyButton.Enable = (enable && this.interactionsAllowed);
			if (enable)
			{
				this.ApplyButton.AgeTooltip.Content = "%HeroInspectionApplyDescription";
			}
			else
			{
				this.ApplyButton.AgeTooltip.Content = "%HeroInspectionApplyNothingChangedDescription";
			}
			return;
		}
		// Pending skills also count as changes here, so Reset is enabled even if only skills were
		// touched.
		bool hasChanges = base.DesignAltered || this.skillLevelUps.Count > 0;
		this.ResetButton.Enable = hasChanges;
		this.ApplyButton.Enable = false;
		if (!hasChanges)
		{
			this.ApplyButton.AgeTooltip.Content = "%HeroInspectionApplyNothingChangedDescription";
			return;
		}
		DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
		Diagnostics.Assert(departmentOfDefense != null);
		ConstructionCost[] retrofitCosts = departmentOfDefense.GetRetrofitCosts(this.Hero, this.EditableUnitDesign);
		// An empty cost list is replaced by a zero money cost, so the prerequisite and
		// affordability checks still get a cost.
		if (retrofitCosts.Length == 0)
		{
			retrofitCosts = new ConstructionCost[]
			{
				new ConstructionCost("EmpireMoney", 0f, true, false)
			};
		}
		DepartmentOfDefense.CheckRetrofitPrerequisitesResult checkRetrofitPrerequisitesResult = departmentOfDefense.CheckRetrofitPrerequisites(this.Hero, retrofitCosts);
		if (checkRetrofitPrerequisitesResult == DepartmentOfDefense.CheckRetrofitPrerequisitesResult.GarrisonArmyIsInEncounter)
		{
			this.ApplyButton.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%ArmyLockedInBattleDescription");
			return;
		}
		if (checkRetrofitPrerequisitesResult == DepartmentOfDefense.CheckRetrofitPrerequisitesResult.GarrisonCityIsUnderSiege)
		{
			this.ApplyButton.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroInspectionApplyGarrisonCityUnderSiegeDescription");
			return;
		}
		if (checkRetrofitPrerequisitesResult == DepartmentOfDefense.CheckRetrofitPrerequisitesResult.RegionDoesntBelongToUs || checkRetrofitPrerequisitesResult == DepartmentOfDefense.CheckRetrofitPrerequisitesResult.WorldPositionIsNotValid)
		{
			this.ApplyButton.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroInspectionApplyNotInOwnRegionDescription");
			return;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		Diagnostics.Assert(departmentOfTheTreasury != null);
		if (!departmentOfTheTreasury.CanAfford(retrofitCosts))
		{
			this.ApplyButton.AgeTooltip.Content = "%HeroInspectionApplyCannotAffordDescription";
			return;
		}
		this.ApplyButton.AgeTooltip.Content = "%HeroInspectionApplyDescription";
		// Even with every check passed, Apply stays off while interactions are disallowed.
		this.ApplyButton.Enable = this.interactionsAllowed;
	}

	protected override void BeforeItemChanged(ItemDefinition newItem, int itemSlot)
	{
		base.BeforeItemChanged(newItem, itemSlot);
	}

	/// <summary>
	/// Pending skills and Hero are dropped on hide, so a later Show starts clean.
	/// </summary>
	protected override IEnumerator OnHide(bool instant = false)
	{
		this.heroInfoPanel.Hide(false);
		this.skillTreePanel.Hide(false);
		this.heroEquipmentCostPanel.Hide(false);
		if (this.skillLevelUps != null)
		{
			this.skillLevelUps.Clear();
		}
		this.Hero = null;
		yield return base.OnHide(instant);
		yield break;
	}

	/// <summary>
	/// Creates the three sub-panels on the inherited docking panel. It also hides the equipment
	/// title and the stats cost display, since costs are shown by the equipment cost panel instead.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.skillLevelUps = new List<KeyValuePair<StaticString, int>>();
		this.heroInfoPanel = GuiPanel.Instanciate<HeroInfoPanel>(base.DockingPanel, this.HeroInfoPanelPrefab, "2HeroInfoPanel");
		this.skillTreePanel = GuiPanel.Instanciate<SkillTreePanel>(base.DockingPanel, this.SkillTreePanelPrefab, "6SkillTreePanel");
		this.heroEquipmentCostPanel = GuiPanel.Instanciate<HeroEquipmentCostPanel>(base.DockingPanel, this.HeroEquipmentCostPanelPrefab, "HeroEquipmentCostPanel");
		this.heroInfoPanel.Load();
		this.skillTreePanel.Load();
		this.heroEquipmentCostPanel.Load();
		this.unitEquipmentPanel.TitleGroup.Visible = false;
		this.unitStatsPanel.DisplayCost = false;
		yield break;
	}

	/// <summary>
	/// The first parameter must be a Unit; anything else hides the panel at once. Any second
	/// parameter, whatever its value, opens the skill tree tab instead of the equipment tab.
	/// </summary>
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		Diagnostics.Assert(parameters.Length >= 1, "Invalid number of parameters when calling HeroInspectionModalPanel.Show()");
		this.Hero = (parameters[0] as Unit);
		if (this.Hero == null)
		{
			base.Hide(true);
		}
		else
		{
			this.skillLevelUps.Clear();
			this.ApplyButton.Visible = true;
			base.DesignAltered = false;
			this.heroInfoPanel.Show(new object[]
				{
					this.Hero
				});
			this.heroEquipmentCostPanel.Show(new object[]
				{
					this.Hero,
					this.EditableUnitDesign,
					this.Empire
				});
			// Content is refreshed before the tab is chosen; each toggle then refreshes the
			// buttons for its own tab.
			this.RefreshContent();
			if (parameters.Length > 1)
			{
				this.OnToggleSkillTreeCB(this.SkillTreeToggle.gameObject);
			}
			else
			{
				this.OnToggleEquipmentCB(this.EquipmentToggle.gameObject);
			}
		}
		yield break;
	}

    /// <summary>
    /// Reset acts only on the active tab. Skill changes are reverted in the skill tab; otherwise
    /// the base resets the design, and the cost panel is given the hero and the reset design.
    /// </summary>
    protected override void OnResetCB(GameObject obj)
	{
		if (this.skillTreePanel.IsVisible)
		{
			this.ResetSkillChanges();
			this.RefreshContent();
			return;
		}
		base.OnResetCB(obj);
		this.heroEquipmentCostPanel.Hero = this.Hero;
		this.heroEquipmentCostPanel.NewDesign = this.EditableUnitDesign;
		this.heroEquipmentCostPanel.RefreshContent();
	}
	
    /// <summary>
    /// Each sub-panel is unloaded before its component is destroyed.
    /// </summary>
    protected override void OnUnload()
	{
		this.heroEquipmentCostPanel.Unload();
		this.skillTreePanel.Unload();
		this.heroInfoPanel.Unload();
		UnityEngine.Object.Destroy(this.heroEquipmentCostPanel);
		UnityEngine.Object.Destroy(this.skillTreePanel);
		UnityEngine.Object.Destroy(this.heroInfoPanel);
		this.skillLevelUps = null;
		base.OnUnload();
	}

	/// <summary>
	/// Posts one unlock order per pending entry, in recorded order, so lower levels of a skill go
	/// before higher ones. The design order is posted only when the equipment tab is active. Apply
	/// is disabled right away to block double posting; any order response hides the panel.
	/// </summary>
	private void OnApplyCB(GameObject obj)
	{
		if (this.skillLevelUps != null && this.skillLevelUps.Count > 0)
		{
			for (int i = 0; i < this.skillLevelUps.Count; i++)
			{
				StaticString skillName = this.skillLevelUps[i].Key;
				int skillLevel = this.skillLevelUps[i].Value;
				OrderUnlockUnitSkillLevel unlockSkillOrder = new OrderUnlockUnitSkillLevel(base.PlayerController.Empire.Index, this.Hero.GUID, skillName, skillLevel);
				Ticket ticket;
				base.PlayerController.PostOrder(unlockSkillOrder, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnApplyOrderResponse));
			}
		}
		if (this.EquipmentToggle.State)
		{
			OrderEditHeroUnitDesign editDesignOrder = new OrderEditHeroUnitDesign(base.PlayerController.Empire.Index, this.EditableUnitDesign);
			Ticket ticket;
			base.PlayerController.PostOrder(editDesignOrder, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnApplyOrderResponse));
		}
		this.ApplyButton.Enable = false;
	}

	/// <summary>
	/// The two toggles are kept mutually exclusive. The forge is re-enabled only when the panel is
	/// not read-only.
	/// </summary>
	private void OnToggleEquipmentCB(GameObject obj)
	{
		this.EquipmentToggle.State = true;
		this.SkillTreeToggle.State = false;
		if (!this.unitEquipmentPanel.IsVisible)
		{
			this.unitEquipmentPanel.Show(new object[]
				{
					this.readOnly ? "readonly" : string.Empty
				});
		}
		if (this.skillTreePanel.IsVisible)
		{
			this.skillTreePanel.Hide(false);
		}
		if (!this.readOnly)
		{
			this.forgePanel.Enable();
			this.forgePanel.Foreground.Visible = false;
		}
		this.RefreshButtons();
	}
	
	/// <summary>
	/// The skill tree receives the preview unit, the hero and this panel. It is made
	/// non-interactive in read-only mode. The forge is disabled and covered by its foreground while
	/// this tab is open.
	/// </summary>
	private void OnToggleSkillTreeCB(GameObject obj)
	{
		this.EquipmentToggle.State = false;
		this.SkillTreeToggle.State = true;
		if (this.unitEquipmentPanel.IsVisible)
		{
			this.unitEquipmentPanel.Hide(false);
		}
		if (!this.skillTreePanel.IsVisible)
		{
			this.skillTreePanel.Show(new object[]
				{
					this.temporaryUnit,
					this.Hero,
					this
				});
			this.skillTreePanel.AgeTransform.Enable = !this.readOnly;
		}
		this.forgePanel.Disable();
		this.forgePanel.Foreground.Visible = true;
		this.RefreshButtons();
	}

	private void OnApplyOrderResponse(object sender, TicketRaisedEventArgs args)
	{
		this.Hide(false);
	}

	/// <summary>
	/// Walks the list backwards so the highest level of a skill is undone first. Each step reverts
	/// to the level below its entry. For example, entries (s, 2) and (s, 3) revert s to 2 and then
	/// to 1.
	/// </summary>
	private void ResetSkillChanges()
	{
		for (int index = this.skillLevelUps.Count - 1; index >= 0; index--)
		{
			this.temporaryUnit.RevertSkillAtLevel(this.skillLevelUps[index].Key, this.skillLevelUps[index].Value - 1);
			this.skillLevelUps.RemoveAt(index);
		}
		if (this.temporaryGarrison != null)
		{
			this.temporaryGarrison.Refresh(true);
		}
	}
}
