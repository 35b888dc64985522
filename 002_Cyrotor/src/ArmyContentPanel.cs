/*
 * Shows the units of one army with its stat labels (name, health, vision, siege power, movement)
 * and tooltips that change with the army's state and the content on hand. Binding sets the Army
 * property, which moves the Refreshed, WorldPositionChange and move-stop subscriptions from the
 * previous army to the new one. Each of those events, and showing the panel, only raises
 * NeedRefresh; the base refresh loop turned on in OnLoad then leads to RefreshContent rebuilding
 * the text. Game services are fetched in OnLoadGame and cleared in OnUnloadGame, so refreshing and
 * the frozen-tile check need a loaded game. The transfer callback hands the army and its selected
 * units to a placement cursor.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui.Tooltip;
using System;
using UnityEngine;

public class ArmyContentPanel : UnitListPanel
{
    public AgeTransform TransferButton;
    public AgePrimitiveLabel ArmyName;
    public AgePrimitiveLabel ArmyHealth;
    public AgePrimitiveLabel ArmyMove;
    public AgePrimitiveLabel ArmyVision;
    public AgePrimitiveLabel ArmyDamage;

    public Army Army
    {
        get
        {
            return this.army;
        }
        // Handlers are removed from the old army before the swap so it can no longer mark this
        // panel dirty; assigning null, as Unbind does, only detaches.
        private set
        {
            if (this.army != null)
            {
                this.army.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Army_Refreshed);
                this.army.WorldPositionChange -= new EventHandler<ArmyWorldPositionChangeEventArgs>(this.Army_WorldPositionChange);
                this.army.Army_OnMoveStop -= new EventHandler(this.Army_OnMoveStop);
            }
            this.army = value;
            if (this.army != null)
            {
                this.army.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Army_Refreshed);
                this.army.WorldPositionChange += new EventHandler<ArmyWorldPositionChangeEventArgs>(this.Army_WorldPositionChange);
                this.army.Army_OnMoveStop += new EventHandler(this.Army_OnMoveStop);
            }
        }
    }

    /// <summary>
    /// The transfer button is hidden on every bind; its enabled state is set separately in
    /// RefreshButtons. The pathfinding context reads movement ratio, maximum movement and land and
    /// water limits from the army, so it must be built after Army is set.
    /// </summary>
    public void Bind(Army army)
    {
        base.Bind(army, null, null);
        this.Army = army;
        this.TransferButton.Visible = false;
        this.pathfindingContext = new PathfindingContext(this.Army.GUID, this.Army.Empire, this.selectedUnits);
        this.pathfindingContext.RefreshProperties(this.Army.GetPropertyValue(SimulationProperties.MovementRatio), this.Army.GetPropertyValue(SimulationProperties.MaximumMovement), false, this.Army.IsCamouflaged, this.Army.GetPropertyValue(SimulationProperties.MaximumMovementOnLand), this.Army.GetPropertyValue(SimulationProperties.MaximumMovementOnWater));
    }

    /// <summary>
    /// Clearing Army after the base unbind also detaches the three event handlers.
    /// </summary>
    public override void Unbind()
    {
        base.Unbind();
        this.pathfindingContext = null;
        this.Army = null;
    }

    /// <summary>
    /// Nothing is updated unless a garrison is bound and the army GUID is valid.
    /// </summary>
    public override void RefreshContent()
    {
        if (this.Garrison != null)
        {
            if (this.Army.GUID.IsValid)
            {
                base.RefreshContent();
                // Own armies outside an encounter get every unit selected on each refresh.
                if (!this.IsOtherEmpire && !this.Army.IsInEncounter)
                {
                    this.SelectAll();
                }
                int currentUnitSlot = this.Army.CurrentUnitSlot;
                int maximumUnitSlot = this.Army.MaximumUnitSlot;
                // Armies of other empires show only the current unit count, not the capacity.
                if (this.IsOtherEmpire)
                {
                    this.Title.Text = string.Format(AgeLocalizer.Instance.LocalizeStringPluralizable("%ArmyUnitsWithoutMaxFormat", currentUnitSlot), currentUnitSlot);
                }
                else
                {
                    this.Title.Text = string.Format(AgeLocalizer.Instance.LocalizeStringPluralizable("%ArmyUnitsFormat", currentUnitSlot), currentUnitSlot, maximumUnitSlot);
                    AgeTooltip ageTooltip = this.Title.AgeTransform.AgeTooltip;
                    if (ageTooltip != null)
                    {
                        // With 7 units and a maximum of 6 the title turns red and gets the
                        // capacity-exceeded tooltip; at 6 of 6 it stays white with an empty
                        // tooltip.
                        if (currentUnitSlot > maximumUnitSlot)
                        {
                            ageTooltip.Content = "%ArmyCapacityExceededDescription";
                            this.Title.TintColor = Color.red;
                        }
                        else
                        {
                            ageTooltip.Content = string.Empty;
                            this.Title.TintColor = Color.white;
                        }
                    }
                }
                IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
                this.ArmyName.Text = this.Army.GetLocalizedName(playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
                this.ArmyHealth.Text = GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.Health), false, true, false, 1);
                // This service comes from the global Services and may be null, which is handled
                // the same as the content not being shared.
                IDownloadableContentService service2 = Services.GetService<IDownloadableContentService>();
                AgeTransform parent = this.ArmyVision.AgeTransform.GetParent();
                string content = string.Empty;
                this.ArmyVision.Text = GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.VisionRange), false, false, false, 1);
                // When shared, the vision tooltip also carries the detection range in
                // $DetectionRangeValue. The result is then passed through LocalizeString again
                // before $VisionRangeValue is replaced with the label text.
                if (service2 != null && service2.IsShared(DownloadableContent11.ReadOnlyName))
                {
                    content = AgeLocalizer.Instance.LocalizeString("%ArmyVisionAndDetectionStatDescription").Replace("$DetectionRangeValue", GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.DetectionRange), false, false, false, 1));
                }
                else
                {
                    content = "%ArmyVisionStatDescription";
                }
                content = AgeLocalizer.Instance.LocalizeString(content).Replace("$VisionRangeValue", this.ArmyVision.Text);
                if (parent != null && parent.AgeTooltip != null)
                {
                    parent.AgeTooltip.Content = content;
                }
                parent = this.ArmyDamage.AgeTransform.GetParent();
                // During the tutorial the whole siege stat block is hidden.
                if (!TutorialManager.IsActivated)
                {
                    parent.Visible = true;
                    this.ArmyDamage.Text = GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.CityDefensePointLossPerTurn), false, false, false, 1);
                    // The tooltip key is assembled from parts: with both contents shared it is
                    // "%ArmySiegeAndPillageAndCoastalBombardmentPowerStatDescription", with
                    // neither "%ArmySiegePowerStatDescription".
                    content = "%ArmySiege";
                    if (service2 != null && service2.IsShared(DownloadableContent11.ReadOnlyName))
                    {
                        content += "AndPillage";
                    }
                    if (service2 != null && service2.IsShared(DownloadableContent16.ReadOnlyName))
                    {
                        content += "AndCoastalBombardment";
                    }
                    content += "PowerStatDescription";
                    if (parent != null && parent.AgeTooltip != null)
                    {
                        parent.AgeTooltip.Content = content;
                    }
                }
                else
                {
                    parent.Visible = false;
                }
                string movementText = GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.Movement), false, false, false, 1);
                string maximumMovementText = GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.MaximumMovement), false, false, false, 1);
                // For a naval or partly naval army on frozen water, the current movement text is
                // replaced by a fixed string while the maximum stays numeric; otherwise movement 3
                // of 4 reads "3/4".
                if (this.IsOnFrozenWaterTile(this.Army) && this.Army.IsNavalOrPartiallySo)
                {
                    movementText = "\\7902\\";
                }
                this.ArmyMove.Text = movementText + "/" + maximumMovementText;
                parent = this.ArmyMove.AgeTransform.GetParent();
                if (this.Army.IsNaval)
                {
                    content = "%FleetMoveStatDescription";
                }
                else
                {
                    content = "%ArmyMoveStatDescription";
                }
                // The frozen-water check runs after the fleet/army choice, so its tooltip wins
                // when both apply.
                if (this.IsOnFrozenWaterTile(this.Army) && this.Army.IsNavalOrPartiallySo)
                {
                    content = "%FleetMoveStatSeafaringUnitOnFrozenWaterTileDescription";
                }
                if (parent != null && parent.AgeTooltip != null)
                {
                    parent.AgeTooltip.Content = content;
                }
            }
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Showing the panel forces a rebuild; hiding it drops any pending one.
        base.NeedRefresh = true;
        yield break;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
        base.NeedRefresh = false;
        yield break;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        // The transfer button starts hidden for each loaded game.
        this.TransferButton.Visible = false;
        Diagnostics.Assert(base.Game != null);
        this.pathfindingService = base.Game.Services.GetService<IPathfindingService>();
        Diagnostics.Assert(this.pathfindingService != null);
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(this.worldPositionningService != null);
        this.gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
        Diagnostics.Assert(this.gameEntityRepositoryService != null);
        this.cursorService = Services.GetService<Cyrotor.Unity.View.ICursorService>();
        Diagnostics.Assert(this.cursorService != null);
        yield break;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        this.gameEntityRepositoryService = null;
        this.cursorService = null;
        this.pathfindingService = null;
        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // The event handlers only raise NeedRefresh, so the base refresh loop has to be on for any
        // update to happen.
        base.UseRefreshLoop = true;
        yield break;
    }

    protected override void RefreshButtons()
    {
        base.RefreshButtons();
        if (this.TransferButton != null)
        {
            // CanTransferUnitsAndExplain decides the enabled state; a missing button is skipped.
            this.TransferButton.Enable = this.CanTransferUnitsAndExplain();
        }
    }

    /// <summary>
    /// All three army handlers just raise the flag, so several events in a row lead to a single
    /// refresh.
    /// </summary>
    private void Army_Refreshed(object sender)
    {
        base.NeedRefresh = true;
    }

    private void Army_WorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
    {
        base.NeedRefresh = true;
    }

    private void Army_OnMoveStop(object sender, EventArgs e)
    {
        base.NeedRefresh = true;
    }

    /// <summary>
    /// Depends on worldPositionningService, which is only set after OnLoadGame.
    /// </summary>
    private bool IsOnFrozenWaterTile(Army army)
    {
        return this.worldPositionningService.IsFrozenWaterTile(army.WorldPosition);
    }

    private void OnTransferCB(GameObject obj)
    {
        // The current cursor is backed up before the switch so it can be restored afterwards. The
        // transfer cursor receives the army, a null second argument and an array of the units
        // selected at the time of the click.
        this.cursorService.Backup();
        this.cursorService.ChangeCursor(typeof(TransferUnitWorldPlacementCursor), new object[]
        {
            this.Army,
            null,
            this.selectedUnits.ToArray()
        });
    }

    private IWorldPositionningService worldPositionningService;

    private IGameEntityRepositoryService gameEntityRepositoryService;

    private IPathfindingService pathfindingService;

    private Cyrotor.Unity.View.ICursorService cursorService;

    private Army army;

    private PathfindingContext pathfindingContext;
}
