/*
 * Lays out a hero's available skills on a fan of three sectors and draws lines from each skill to
 * its prerequisites. OnShow takes the hero clone, the hero and the parent modal, then computes the
 * polar layout constants before the first RefreshContent. RefreshContent rebuilds the filtered
 * skill list and the remaining points, and the container places and binds one item per skill
 * through RefreshSkill. Prerequisite lines are drawn after the items have positions, and only
 * while dependenciesDirty is set, so they are drawn once per showing. OnHide unbinds and destroys
 * every item and line and drops the references.
 */
#define TRACE
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class SkillTreePanel : GuiPlayerControllerPanel
{
    /// <summary>
    /// Taken from OnShow parameter 0; the skill list and the remaining skill points are read from
    /// it, while each item is bound to both it and hero.
    /// </summary>
    public Unit HeroClone { get; private set; }
    /// <summary>
    /// Looks the component up on every access and only asserts when it is missing, so callers still
    /// receive null.
    /// </summary>
    public AgeTransform AgeTransform { get { AgeTransform ageTransform = base.GetComponent<AgeTransform>(); Diagnostics.Assert(ageTransform != null, "The SkillTreePanel does not contain a AgeTransform component"); return ageTransform; } }
    public const string SkillTreeBackgroundImage = "Gui/DynamicBitmaps/Notifications/NotificationBackground";
    public AgeTransform SkillsContainer;
    public AgeTransform PrerequisitesContainer;
    public Transform UnitSkillPrefab;
    public Transform UnitSkillPrerequisitePrefab;
    public AgePrimitiveLabel SkillPointLeftLabel;
    public AgePrimitiveSector BackgroundSector;
    public AgePrimitiveLineRadial LeftMostLine;
    public AgePrimitiveLineRadial RightMostLine;
    private HeroInspectionModalPanel parent;
    private Unit hero;
    private List<UnitSkill> skills;
    private float skillPointsLeft;
    /// <summary>
    /// Set by OnShow and cleared by DrawDependencies, so lines are added once per showing rather
    /// than on every refresh.
    /// </summary>
    private bool dependenciesDirty;
    private IGuiPanelHelper guiPanelHelper;
    /// <summary>
    /// Angular span of the fan in radians, between LeftMostLine and RightMostLine; split into three
    /// equal sectors.
    /// </summary>
    private float hemicycleAngle;
    /// <summary>
    /// Half the container height; the radii from gui elements are multiples of it.
    /// </summary>
    private float unitRadius;
    /// <summary>
    /// Keyed by sector number 0, 1 or 2 (as float), each holding the X and Y of that sector's polar
    /// centre; a sector outside these keys has no entry.
    /// </summary>
    private Dictionary<float, float[]> polarOrigins;
    private AgeTransform.RefreshTableItem<UnitSkill> refreshSkillDelegate;
    public override void Bind(Empire empire)
    {
        base.Bind(empire);
    }
    public override void Unbind()
    {
        base.Unbind();
    }
    public override void RefreshContent()
    {
        base.RefreshContent();
        // Existing items are unbound before RefreshChildrenIList binds them again to the new skill
        // list.
        for (int i = 0; i < this.SkillsContainer.GetChildren().Count; i++)
        {
            this.SkillsContainer.GetChildren()[i].GetComponent<UnitSkillItem>().Unbind();
        }
        this.skills = new List<UnitSkill>(DepartmentOfEducation.GetAvailableUnitSkills(this.HeroClone));
        // Skills without a gui element are dropped, since PlaceSkillItem reads the sector, angle
        // and radius from that element.
        this.skills.RemoveAll((UnitSkill skill) =>
        {
            GuiElement guiElement;
            return !this.guiPanelHelper.TryGetGuiElement(skill.Name, out guiElement);
        });
        // For example, maximum 5 and spent 3 leave 2 points, which shows as the label value and
        // lets items offer level-ups.
        this.skillPointsLeft = this.HeroClone.GetPropertyValue(SimulationProperties.MaximumSkillPoints) - this.HeroClone.GetPropertyValue(SimulationProperties.SkillPointsSpent);
        this.SkillPointLeftLabel.Text = AgeLocalizer.Instance.LocalizeString("%HeroSkillPointsLeftTitle") + " " + GuiFormater.FormatGui(this.skillPointsLeft, false);
        this.SkillsContainer.ReserveChildren(this.skills.Count, this.UnitSkillPrefab, "Item");
        // Places and binds each item through RefreshSkill; this must happen before
        // DrawDependencies, which reads the items' final X and Y.
        this.SkillsContainer.RefreshChildrenIList<UnitSkill>(this.skills, this.refreshSkillDelegate, true, false);
        if (this.dependenciesDirty)
        {
            this.DrawDependencies();
        }
    }
    public void LevelUpSkill(UnitSkillItem skillItem)
    {
        // Forwards only the skill name; parent is null once the panel has been hidden.
        this.parent.LevelUpSkill(skillItem.Skill.Name);
    }
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
        yield break;
    }
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        if (this.BackgroundSector != null)
        {
            this.BackgroundSector.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Notifications/NotificationBackground", false);
        }
        // Cached once so RefreshContent passes the same delegate on every refresh; released in
        // OnUnloadGame.
        this.refreshSkillDelegate = new AgeTransform.RefreshTableItem<UnitSkill>(this.RefreshSkill);
        yield break;
    }
    protected override IEnumerator OnHide(bool instant)
    {
        // Items are unbound before DestroyAllChildren so none stays bound to the skills or heroes
        // cleared below.
        for (int i = 0; i < this.SkillsContainer.GetChildren().Count; i++)
        {
            this.SkillsContainer.GetChildren()[i].GetComponent<UnitSkillItem>().Unbind();
        }
        this.SkillsContainer.DestroyAllChildren();
        this.PrerequisitesContainer.DestroyAllChildren();
        if (this.skills != null)
        {
            this.skills.Clear();
            this.skills = null;
        }
        if (this.HeroClone != null)
        {
            this.HeroClone = null;
        }
        this.hero = null;
        this.parent = null;
        yield return base.OnHide(instant);
        yield break;
    }
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Expected order: 0 the hero clone, 1 the hero, 2 the parent modal panel.
        Diagnostics.Assert(parameters.Length == 3, "Invalid parameters in SkillTreePanel.OnShow");
        this.parent = (parameters[2] as HeroInspectionModalPanel);
        this.hero = (parameters[1] as Unit);
        this.HeroClone = (parameters[0] as Unit);
        // Without a clone there is nothing to lay out, so the panel closes itself.
        if (this.HeroClone == null)
        {
            this.Hide(false);
            yield break;
        }
        this.skills = new List<UnitSkill>();
        this.dependenciesDirty = true;
        // Must run before RefreshContent, because placing items reads polarOrigins, hemicycleAngle
        // and unitRadius.
        this.InitializePolarConstants();
        this.RefreshContent();
        yield break;
    }
    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        AgeManager.Instance.ReleaseDynamicTexture("Gui/DynamicBitmaps/Notifications/NotificationBackground");
        this.refreshSkillDelegate = null;
        base.OnUnloadGame(game);
    }
    /// <summary>
    /// Each prerequisite list entry is an array of skill names; a line is drawn to every name in
    /// every entry that matches a displayed item, and names with no displayed item are skipped.
    /// </summary>
    private void DrawDependencies()
    {
        if (!this.dependenciesDirty)
        {
            return;
        }
        List<UnitSkillItem> children = this.SkillsContainer.GetChildren<UnitSkillItem>(true);
        int i = 0;
        while (i < children.Count)
        {
            UnitSkillItem dependentSkillItem = children[i];
            List<StaticString[]> unitSkillPrerequisites = children[i].Skill.UnitSkillPrerequisites;
            int prerequisiteAndIndex = 0;
            while (prerequisiteAndIndex < unitSkillPrerequisites.Count)
            {
                int prerequisiteOrIndex = 0;
                while (prerequisiteOrIndex < unitSkillPrerequisites[prerequisiteAndIndex].Length)
                {
                    UnitSkillItem unitSkillItem = children.Find((UnitSkillItem item) => item.Skill.Name == unitSkillPrerequisites[prerequisiteAndIndex][prerequisiteOrIndex]);
                    if (unitSkillItem != null)
                    {
                        this.DrawDependency(unitSkillItem, dependentSkillItem);
                    }
                    prerequisiteOrIndex++;
                }
                prerequisiteAndIndex++;
            }
            i++;
        }
        this.dependenciesDirty = false;
    }
    /// <summary>
    /// Spans a prerequisite line from the centre of the prerequisite item to the centre of the
    /// dependent item.
    /// </summary>
    private void DrawDependency(UnitSkillItem prerequisiteSkillItem, UnitSkillItem dependentSkillItem)
    {
        AgeTransform prerequisiteTransform = prerequisiteSkillItem.GetComponent<AgeTransform>();
        AgeTransform dependentTransform = dependentSkillItem.GetComponent<AgeTransform>();
        float startX = prerequisiteTransform.X + prerequisiteTransform.Width / 2f;
        float startY = prerequisiteTransform.Y + prerequisiteTransform.Height / 2f;
        float deltaX = dependentTransform.X + dependentTransform.Width / 2f - startX;
        float deltaY = dependentTransform.Y + dependentTransform.Height / 2f - startY;
        AgeTransform ageTransform = this.PrerequisitesContainer.InstanciateChild(this.UnitSkillPrerequisitePrefab, "PrerequisiteLine");
        ageTransform.X = startX;
        ageTransform.Y = startY;
        // Width and height hold signed offsets, so they are negative when the dependent lies left
        // of or above the prerequisite.
        ageTransform.Width = deltaX;
        ageTransform.Height = deltaY;
    }
    private void PlaceSkillItem(AgeTransform skillItem, UnitSkill skill)
    {
        GuiElement guiElement;
        this.guiPanelHelper.TryGetGuiElement(skill.Name, out guiElement);
        UnitSkillGuiElement unitSkillGuiElement = guiElement as UnitSkillGuiElement;
        // Sector selects one third of the fan and Angle the fraction within it; with a 180-degree
        // fan, Sector 1 and Angle 0.25 give 1.25 × 60 − 90 = −15 degrees.
        float angle = (unitSkillGuiElement.Sector + unitSkillGuiElement.Angle) * (this.hemicycleAngle / 3f) - this.hemicycleAngle / 2f;
        float radius = unitSkillGuiElement.Radius * this.unitRadius;
        // The point lies Radius unit radii from the sector's own polar origin, not from the
        // container centre; Sector must be a key in polarOrigins.
        skillItem.X = Mathf.Sin(angle) * radius + this.polarOrigins[unitSkillGuiElement.Sector][0];
        skillItem.Y = -Mathf.Cos(angle) * radius + this.polarOrigins[unitSkillGuiElement.Sector][1];
        // Moves the item back by half its size so that its centre, not its corner, sits on the
        // computed point.
        skillItem.X -= skillItem.Width / 2f;
        skillItem.Y -= skillItem.Height / 2f;
    }
    private void InitializePolarConstants()
    {
        this.hemicycleAngle = (this.RightMostLine.Angle - this.LeftMostLine.Angle) * Mathf.Deg2Rad;
        this.unitRadius = this.SkillsContainer.Height / 2f;
        this.polarOrigins = new Dictionary<float, float[]>();
        float centerX = this.SkillsContainer.Width * 0.5f;
        float centerY = this.SkillsContainer.Height * 0.5f;
        // With a 180-degree fan, the sector centre angles are −60, 0 and 60 degrees.
        for (int i = 0; i <= 2; i++)
        {
            float sectorAngle = (i + 0.5f) * (this.hemicycleAngle / 3f) - this.hemicycleAngle / 2f;
            // Each origin lies 1.5 unit radii from the container centre; at angle 0 it is centerX,
            // centerY − 1.5 × unitRadius.
            float originRadius = 1.5f * this.unitRadius;
            this.polarOrigins[i] = new float[2];
            this.polarOrigins[i][0] = Mathf.Sin(sectorAngle) * originRadius + centerX;
            this.polarOrigins[i][1] = -Mathf.Cos(sectorAngle) * originRadius + centerY;
        }
    }
    private void RefreshSkill(AgeTransform skillItem, UnitSkill skill, int index)
    {
        this.PlaceSkillItem(skillItem, skill);
        skillItem.GetComponent<UnitSkillItem>().Bind(skill, this.HeroClone, this.hero, this);
        // Items are told only whether any point is left, not the count.
        skillItem.GetComponent<UnitSkillItem>().RefreshContent(this.skillPointsLeft > 0f);
    }
}
