/*
 * Displays one skill of a hero's skill tree: its icon and tint from the skill's GUI element, a
 * level-up button, and an arc of rank segments around the icon. Bind must run before
 * RefreshContent; it stores the skill, the hero, a hero clone and the owning panel. RefreshContent
 * reads levels and unlock state from the clone and compares them with the hero to highlight any
 * difference. Unbind, which also runs on destroy, drops those references. The level-up button
 * hands the item back to the panel.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Graphics.Profiler;
using Cyrotor.Unity.Behaviours;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Advanced;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Native.Input;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Profiling;
using UnityEngine;

public class UnitSkillItem : MonoBehaviour
{

	/// <summary>
	/// Degrees each rank segment spans. The whole arc is centred on zero, so four levels cover -90
	/// to 90.
	/// </summary>
	public const float RankSpread = 45f;

	/// <summary>
	/// Degrees trimmed from each end of a segment to leave gaps between ranks.
	/// </summary>
	public const float RankJitter = 4f;

	public AgePrimitiveImage SkillImage;

	public AgePrimitiveImage SelectedCircularFrame;

	public AgeTransform SkillRankContainer;

	public Transform SkillRankPrefab;

	public AgePrimitiveLabel SkillLevelLabel;

	public AgeTransform SkillLevelUpButton;

	public AgeTransform ButtonCircularFrame;

	public Color UnlockedRankColor;

	public Color LockedRankColor;

	private Unit heroClone;

	private Unit hero;

	private SkillTreePanel parent;

	/// <summary>
	/// Static, so every item reuses the same list, which is cleared before each fill.
	/// </summary>
	private static List<bool> visibilityFlags = new List<bool>();

	/// <summary>
	/// Running angle that RefreshRank advances for each segment; UpdateUnlockedState resets it at
	/// the start of every pass.
	/// </summary>
	private float startAngle;

	public UnitSkill Skill
	{
		get;
		private set;
	}

	public void Bind(UnitSkill skill, Unit heroClone, Unit hero, SkillTreePanel parent)
    {
        this.parent = parent;
		this.hero = hero;
        this.heroClone = heroClone;
        this.Skill = skill;
        AgeTooltip tooltip = base.GetComponent<AgeTransform>().AgeTooltip;
        if (tooltip != null)
        {
            tooltip.Content = (string)this.Skill.Name;
            tooltip.ClientData = new UnitSkillTooltipData(this.Skill, this.hero);
        }
    }

    public void RefreshContent(bool heroHasPointsLeft)
    {
		IGuiService service = Services.GetService<IGuiService>();
		Diagnostics.Assert(service != null);
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null);
		GuiElement guiElement;
		// If no GUI element exists for the skill name, the icon and tint from earlier are left in
		// place.
		if (Services.GetService<IGuiService>().GuiPanelHelper.TryGetGuiElement(this.Skill.Name, out guiElement))
		{
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.SkillImage.Image = image;
			}
			UnitSkillGuiElement unitSkillGuiElement = guiElement as UnitSkillGuiElement;
			if (unitSkillGuiElement != null)
			{
				this.SkillImage.TintColor = (Color)unitSkillGuiElement.Color;
			}
		}
        bool isUnlockable = DepartmentOfEducation.IsUnitSkillUnlockable(this.heroClone, this.Skill.Name);
        // The clickable state runs first and sets the alpha. UpdateUnlockedState then sets the
        // frame's RGB while keeping that alpha, so this order matters.
        UpdateClickableState(heroHasPointsLeft, isUnlockable);
        UpdateUnlockedState();
    }

    public void Unbind()
    {
        this.Skill = null;
        this.heroClone = null;
        this.hero = null;
        this.parent = null;
        AgeTooltip tooltip = base.GetComponent<AgeTransform>().AgeTooltip;
        if (tooltip != null)
        {
            tooltip.ClientData = null;
        }
    }

    private void OnDestroy()
    {
        this.Unbind();
    }

    private void OnSkillLevelUpButton(GameObject control)
    {
        this.parent.LevelUpSkill(this);
    }

    /// <summary>
    /// Alpha encodes the state: 0.25 when the skill cannot be unlocked, 1 when the button is
    /// offered, and 0.75 otherwise. Only the alpha channel changes, so the tint from RefreshContent
    /// is kept.
    /// </summary>
    private void UpdateClickableState(bool heroHasPointsLeft, bool isUnlockable)
    {
        if (!isUnlockable)
        {
            this.SkillLevelUpButton.Enable = false;
            this.ButtonCircularFrame.Enable = false;
            Color tintColor = this.SkillImage.TintColor;
            this.SkillImage.TintColor = new Color(tintColor.r, tintColor.g, tintColor.b, 0.25f);
        }
        else if (heroHasPointsLeft && this.heroClone.GetSkillLevel(this.Skill.Name) < this.Skill.UnitSkillLevels.Length - 1)
        {
            this.SkillLevelUpButton.Enable = true;
            this.ButtonCircularFrame.Enable = true;
            Color tintColor = this.SkillImage.TintColor;
            this.SkillImage.TintColor = new Color(tintColor.r, tintColor.g, tintColor.b, 1f);
            tintColor = this.SelectedCircularFrame.TintColor;
            this.SelectedCircularFrame.TintColor = new Color(tintColor.r, tintColor.g, tintColor.b, 1f);
        }
        else
        {
            this.SkillLevelUpButton.Enable = false;
            this.ButtonCircularFrame.Enable = false;
            Color tintColor = this.SkillImage.TintColor;
            this.SkillImage.TintColor = new Color(tintColor.r, tintColor.g, tintColor.b, 0.75f);
            tintColor = this.SelectedCircularFrame.TintColor;
            this.SelectedCircularFrame.TintColor = new Color(tintColor.r, tintColor.g, tintColor.b, 0.75f);
        }
    }

    private void UpdateUnlockedState()
    {
        if (!this.heroClone.IsSkillUnlocked(this.Skill.Name))
        {
            this.SkillRankContainer.Visible = false;
            this.SelectedCircularFrame.AgeTransform.Visible = false;
        }
        else
        {
            this.startAngle = -(float)this.Skill.UnitSkillLevels.Length * UnitSkillItem.RankSpread * 0.5f;
            this.SkillRankContainer.ReserveChildren(this.Skill.UnitSkillLevels.Length, this.SkillRankPrefab, "Item");
            UnitSkillItem.visibilityFlags.Clear();
            for (int i = 0; i < this.Skill.UnitSkillLevels.Length; i++)
            {
                // A rank counts as unlocked up to and including the current level index, so level
                // 1 of 3 marks ranks 0 and 1.
                UnitSkillItem.visibilityFlags.Add(i <= this.heroClone.GetSkillLevel(this.Skill.Name));
            }
            this.SkillRankContainer.RefreshChildrenIList<bool>(UnitSkillItem.visibilityFlags, new AgeTransform.RefreshTableItem<bool>(RefreshRank), true, false);
            // The label shows the one-based level over the level count, for example 2/3 for level
            // index 1.
            this.SkillLevelLabel.Text = string.Concat(this.heroClone.GetSkillLevel(this.Skill.Name) + 1, "/", this.Skill.UnitSkillLevels.Length);
            this.SkillRankContainer.Visible = true;
            this.SelectedCircularFrame.AgeTransform.Visible = true;
            // A clone level that differs from the hero's gives the frame a warm tint, and a match
            // tints it white; both keep the alpha set earlier.
            if (this.heroClone.GetSkillLevel(this.Skill.Name) != this.hero.GetSkillLevel(this.Skill.Name))
            {
                this.SelectedCircularFrame.TintColor = new Color(0.83f, 0.58f, 0.25f, this.SelectedCircularFrame.TintColor.a);
            }
            else
            {
                this.SelectedCircularFrame.TintColor = new Color(1f, 1f, 1f, this.SelectedCircularFrame.TintColor.a);
            }
        }
    }

    /// <summary>
    /// Uses the running startAngle rather than the index, so segments are laid out in call order.
    /// With RankSpread 45 and RankJitter 4, a segment starting at -90 spans -86 to -49.
    /// </summary>
    private void RefreshRank(AgeTransform tableitem, bool unlocked, int index)
    {
        AgePrimitiveArc arc = tableitem.GetComponent<AgePrimitiveArc>();
        arc.MinAngle = this.startAngle + UnitSkillItem.RankJitter;
        arc.MaxAngle = this.startAngle + UnitSkillItem.RankSpread - UnitSkillItem.RankJitter;
        if (unlocked)
        {
            tableitem.AgePrimitive.TintColor = this.UnlockedRankColor;
        }
        else
        {
            tableitem.AgePrimitive.TintColor = this.LockedRankColor;
        }
        this.startAngle += UnitSkillItem.RankSpread;
    }
}
