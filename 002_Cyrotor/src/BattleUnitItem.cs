/*
 * Represents one battle unit as a selectable queue item that shows its portrait, faction, health
 * or armor, and readiness. Bind attaches a unit: the property setters subscribe to the unit's
 * property-change and death events and to its cursor target's highlight event, unsubscribing from
 * any previous ones. Bind also builds a GuiUnit or GuiHero wrapper for display. Property changes
 * refresh the item and play a health-change animation for health, and a death is forwarded to the
 * selection client. Unbind clears the wrapper and removes the event handlers through the same
 * setters, and items sort by descending round rank.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;
using System;

public class BattleUnitItem : MonoBehaviour, IComparable, IComparable<BattleUnitItem>
{
    public AgeControlToggle SelectionToggle;
    public AgeModifierColorSwitch SelectionHighlightModifier;
    public AgeModifierColorSwitch SelectionColoredFrameModifier;
    public AgeModifierColorSwitch SelectionGrayFrameModifier;
    public AgePrimitiveImage FactionImage;
    public AgePrimitiveImage UnitImage;
    public AgePrimitiveImage HealthArmorIcon;
    public AgePrimitiveLabel HealthArmorLabel;
    public AgePrimitiveImage ForegroundImage;

    public HealthChangeAnimation HealthChangeAnimation;

    public Color FullLifeColor;
    public Color HalfLifeColor;
    public Color CricitalLifeColor;

    private WorldBattleUnit worldBattleUnit;
    private WorldBattleUnitCursorTarget worldBattleUnitCursorTarget;
    private bool targeted;

    private GameObject selectionClient;

    private IGuiPanelHelper guiPanelHelper;

    /// <summary>
    /// Looks the component up on each access; when it is missing, only the assertion trips and null
    /// is returned.
    /// </summary>
    public AgeTransform AgeTransform
    {
        get
        {
            AgeTransform result = this.GetComponent<AgeTransform>();

            if (result == null)
            {
                Diagnostics.Assert(result != null, "The BattleUnitsQueueItem does not contain a AgeTransform component");
            }

            return result;
        }
    }

    public WorldBattleUnit WorldBattleUnit
    {
        get
        {
            return this.worldBattleUnit;
        }

        // Swapping the unit moves the handlers: the old unit loses them before the new one gains
        // them. Assigning null in Unbind therefore leaves no subscription behind, and assigning
        // the same unit twice does not double them.
        private set
        {
            if (this.worldBattleUnit != null)
            {
                this.worldBattleUnit.EncounterUnit.SimulationPropertyChanged -= this.EncounterUnit_SimulationPropertyChanged;
                this.worldBattleUnit.UnitDie -= this.WorldBattleUnit_UnitDie;
            }

            this.worldBattleUnit = value;

            if (this.worldBattleUnit != null)
            {
                this.worldBattleUnit.EncounterUnit.SimulationPropertyChanged += this.EncounterUnit_SimulationPropertyChanged;
                this.worldBattleUnit.UnitDie += this.WorldBattleUnit_UnitDie;
            }
        }
    }

    public WorldBattleUnitCursorTarget WorldBattleUnitCursorTarget
    {
        get
        {
            return this.worldBattleUnitCursorTarget;
        }

        private set
        {
            if (this.worldBattleUnitCursorTarget != null)
            {
                this.worldBattleUnitCursorTarget.HighlightChanged -= this.WorldBattleUnitCursorTarget_HighlightChanged;
            }

            this.worldBattleUnitCursorTarget = value;

            if (this.worldBattleUnitCursorTarget != null)
            {
                this.worldBattleUnitCursorTarget.HighlightChanged += this.WorldBattleUnitCursorTarget_HighlightChanged;
            }
        }
    }

    /// <summary>
    /// Display wrapper built in Bind; every refresh reads it, so each one needs Bind to have run.
    /// </summary>
    private GuiUnit GuiUnit { get; set; }

    public void Bind(WorldBattleUnit worldBattleUnit, GameObject selectionClient)
    {
        this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");

        Diagnostics.Assert(worldBattleUnit != null);
        Diagnostics.Assert(worldBattleUnit.Unit != null);
        Diagnostics.Assert(worldBattleUnit.Unit.Garrison != null);
        Diagnostics.Assert(worldBattleUnit.Unit.Garrison.Empire != null);

        // The unit is set before the wrapper and the refreshes below, because they read its Unit,
        // EncounterUnit and health.
        this.WorldBattleUnit = worldBattleUnit;
        this.WorldBattleUnitCursorTarget = this.WorldBattleUnit.CursorTarget;

        this.selectionClient = selectionClient;

        // Units whose design is a UnitProfile get the hero wrapper; both wrappers use the
        // encounter's duplicated simulation object.
        if (this.WorldBattleUnit.Unit.UnitDesign is UnitProfile)
        {
            this.GuiUnit = new GuiHero(this.WorldBattleUnit.Unit, this.WorldBattleUnit.EncounterUnit.UnitDuplicatedSimulationObject);
        }
        else
        {
            this.GuiUnit = new GuiUnit(this.WorldBattleUnit.Unit, this.WorldBattleUnit.EncounterUnit.UnitDuplicatedSimulationObject);
        }

        this.RefreshUnitImage();
        this.RefreshUnitFaction();
        this.SelectionToggle.State = false;
        this.HealthChangeAnimation.Load();
        this.HealthChangeAnimation.Hide();
    }

    /// <summary>
    /// Clears the wrapper first, then detaches the cursor-target and unit handlers through the
    /// property setters.
    /// </summary>
    public void Unbind()
    {
        this.GuiUnit = null;
        this.WorldBattleUnitCursorTarget = null;
        this.WorldBattleUnit = null;
        this.guiPanelHelper = null;
        this.HealthChangeAnimation.Hide();
        this.HealthChangeAnimation.Unload();
    }

    public void RefreshContent()
    {
        StaticString icon;

        // Armor takes priority: with any armor the label shows the armor value alone, otherwise
        // current and maximum health such as 40/60, and the icon follows whichever property is
        // shown.
        if (this.GuiUnit.Armor > 0)
        {
            icon = SimulationProperties.Armor;
            this.HealthArmorLabel.Text = GuiFormater.FormatGui(this.GuiUnit.Armor, false, true, false, 1);
        }
        else
        {
            icon = SimulationProperties.Health;
            this.HealthArmorLabel.Text = GuiFormater.FormatGui(this.GuiUnit.Health, false, true, false, 1) + "/" + GuiFormater.FormatGui(this.GuiUnit.MaximumHealth, false, true, false, 1);
        }

        GuiElement guiElement;
        Texture2D thumbnailTexture;
        if (this.guiPanelHelper.TryGetGuiElement(icon, out guiElement) && this.guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out thumbnailTexture))
        {
            this.HealthArmorIcon.Image = thumbnailTexture;
        }

        // The foreground overlay is hidden for a unit ready to play and fully shown otherwise.
        if (this.WorldBattleUnit.IsReadyToPlay)
        {
            this.ForegroundImage.AgeTransform.Alpha = 0;
        }
        else
        {
            this.ForegroundImage.AgeTransform.Alpha = 1;
        }
    }

    public int CompareTo(BattleUnitItem other)
    {
        // Negated so that a higher UnitRoundRank sorts first: ranks 5 and 2 put 5 before 2.
        return -this.WorldBattleUnit.UnitRoundRank.CompareTo(other.WorldBattleUnit.UnitRoundRank);
    }

    public int CompareTo(object obj)
    {
        // Because of the cast, an object of any other type throws InvalidCastException.
        return this.CompareTo((BattleUnitItem)obj);
    }

    public void SetTargeted(bool targeted)
    {
        this.targeted = targeted;
        if (this.targeted)
        {
            // A targeted item dims its gray frame to 70% grey, and an untargeted one restores
            // white.
            this.SelectionGrayFrameModifier.OverrideRGB(new Color(0.7f, 0.7f, 0.7f));
        }
        else
        {
            this.SelectionGrayFrameModifier.OverrideRGB(Color.white);
        }
    }

    private void OnToggleUnitItemCB(GameObject obj)
    {
        // Clicking a targeted item that was toggled off turns it on instead, and targeting is
        // cleared on every click.
        if (this.SelectionToggle.State == false && this.targeted == true)
        {
            this.SelectionToggle.State = true;
        }

        this.SetTargeted(false);

        // The cursor-target service is asked to act only when the selection differs from the
        // toggle: on selects this unit's target, and off clears the selection.
        if (this.selectionClient != null)
        {
            if (this.SelectionToggle.State)
            {
                if (this.WorldBattleUnitCursorTarget.Selected == false)
                {
                    ICursorTargetService cursorTargetService = Services.GetService<ICursorTargetService>();
                    cursorTargetService.Select(this.WorldBattleUnitCursorTarget);
                }
            }
            else
            {
                if (this.WorldBattleUnitCursorTarget.Selected)
                {
                    ICursorTargetService cursorTargetService = Services.GetService<ICursorTargetService>();
                    cursorTargetService.Select(null);
                }
            }
        }
    }

    private void RefreshUnitImage()
    {
        // The small portrait is the default. It is replaced by the unit design's ShiftedLarge icon
        // when the content named by DownloadableContent13.ReadOnlyName is shared, the unit is
        // shifted and the icon is found.
        this.UnitImage.Image = this.GuiUnit.GetPortraitTexture(GuiPanel.IconSize.Small);

        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
        IDownloadableContentService contentService = Services.GetService<IDownloadableContentService>();
        if (contentService != null && contentService.IsShared(DownloadableContent13.ReadOnlyName) && this.GuiUnit.IsShifted)
        {
            GuiElement guiElement;
            Texture2D thumbnailTexture;
            if (guiPanelHelper.TryGetGuiElement(this.GuiUnit.UnitDesign.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.ShiftedLarge, out thumbnailTexture))
            {
                this.UnitImage.Image = thumbnailTexture;
            }
        }

        // A unit with no health left is tinted grey.
        if (this.WorldBattleUnit.HealthCurrent > 0)
        {
            this.UnitImage.TintColor = Color.white;
        }
        else
        {
            this.UnitImage.TintColor = Color.grey;
        }
    }

    private void RefreshUnitFaction()
    {
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Icon and color are resolved relative to the active player's empire, and the color is
        // also applied to the selection modifiers and to the health or armor label and icon.
        global::Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        this.FactionImage.Image = this.GuiUnit.GetFactionIcon(GuiPanel.IconSize.LogoSmall, empire);
        Color empireColor = this.GuiUnit.GetEmpireColor(empire);
        this.FactionImage.TintColor = empireColor;
        this.SelectionHighlightModifier.OverrideRGB(empireColor);
        this.SelectionColoredFrameModifier.OverrideRGB(empireColor);

        this.HealthArmorLabel.TintColor = empireColor;
        this.HealthArmorIcon.TintColor = empireColor;
    }

    private void EncounterUnit_SimulationPropertyChanged(object sender, EncounterUnitPropertyChangedEventArgs e)
    {
        // Only health changes play the animation, using the new value and the difference from the
        // event; every property change refreshes the content.
        if (e.PropertyName == SimulationProperties.Health)
        {
            this.HealthChangeAnimation.Show(e.NewValue, e.DiffValue, this.GuiUnit.AttackingHitInfo, GuiPanel.IconSize.Small);
        }

        this.RefreshContent();
    }

    private void WorldBattleUnit_UnitDie(object sender, WorldBattleUnitDieEventArgs e)
    {
        // Sends the OnDyingWorldBattleUnit message with this unit to the selection client.
        this.selectionClient.SendMessage("OnDyingWorldBattleUnit", this.WorldBattleUnit);
    }

    private void WorldBattleUnitCursorTarget_HighlightChanged(object sender, CursorTargetEventArgs e)
    {
    }
}
