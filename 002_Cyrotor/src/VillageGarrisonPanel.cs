/*
 * Lists a village's garrison units and lets the village's converting empire move selected units
 * out into a new army. Bind treats the panel as another empire's view when the active player is
 * not the converter, and it hides the create button in that case. For the converter,
 * RefreshContent selects every unit while the garrison is not in an encounter, and it writes the
 * slot count into the title. RefreshButtons enables the create button through CanCreateAndExplain,
 * which also sets the tooltip reason. Clicking it posts a transfer order and disables the panel.
 * OnCreateResponse re-enables the panel and, on success, selects and centres the new army one
 * frame later.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VillageGarrisonPanel : UnitListPanel
{
    public AgeTransform CreateButton;

    /// <summary>
    /// Fetched in OnLoadGame and cleared in OnUnloadGame. OnCreateCB posts its order through this
    /// field.
    /// </summary>
    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    public Village Village
    {
        get;
        private set;
    }

    public void Bind(Village village)
    {
        base.Bind(village, null, null);
        this.Village = village;
        IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Ownership is checked against the village's Converter. Any mismatch with the active
        // empire makes the panel read-only and hides the create button.
        this.IsOtherEmpire = (playerControllerRepositoryService.ActivePlayerController.Empire != this.Village.Converter);
        this.CreateButton.Visible = !this.IsOtherEmpire;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        // Runs on each refresh, so for the converter outside an encounter the selection is reset
        // to all units every time.
        if (!this.IsOtherEmpire && !this.Garrison.IsInEncounter)
        {
            SelectAll();
        }
        int currentUnitSlot = this.Village.CurrentUnitSlot;
        int maximumUnitSlot = this.Village.MaximumUnitSlot;
        // The plural format is used from 2 units up, and 0 or 1 use the single format. Example: 3
        // of 4 slots replaces $Number with 3 and $Max with 4.
        if (currentUnitSlot > 1)
        {
            string title = AgeLocalizer.Instance.LocalizeString("%GarrisonUnitsFormatPlural");
            title = title.Replace("$Number", currentUnitSlot.ToString());
            this.Title.Text = title.Replace("$Max", maximumUnitSlot.ToString());
        }
        else
        {
            string title = AgeLocalizer.Instance.LocalizeString("%GarrisonUnitsFormatSingle");
            title = title.Replace("$Number", currentUnitSlot.ToString());
            this.Title.Text = title.Replace("$Max", maximumUnitSlot.ToString());
        }
    }

    public override void Unbind()
    {
        base.Unbind();
        if (this.Village != null)
        {
            this.Village = null;
        }
    }

    /// <summary>
    /// Any non-null unit passes this check in a village garrison.
    /// </summary>
    protected override bool CheckLeaderAbility(Unit unit)
    {
        return unit != null;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        Diagnostics.Assert(this.Game != null);
        this.playerControllerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Diagnostics.Assert(this.playerControllerRepositoryService != null);
        yield break;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }

    protected override void RefreshButtons()
    {
        base.RefreshButtons();
        if (this.CreateButton != null)
        {
            // CanCreateAndExplain also writes the tooltip, so the tooltip reason always matches
            // the enabled state.
            this.CreateButton.Enable = this.CanCreateAndExplain();
        }
    }

    protected void OnCreateResponse(object sender, TicketRaisedEventArgs args)
    {
        // Re-enables the panel that OnCreateCB disabled when posting, whatever the order's result.
        base.AgeTransform.Enable = true;
        this.OnOrderResponse(sender, args);
        if (args.Result == PostOrderResponse.Processed)
        {
            OrderTransferGarrisonToNewArmy orderTransferGarrisonToNewArmy = args.Order as OrderTransferGarrisonToNewArmy;
            if (orderTransferGarrisonToNewArmy != null && orderTransferGarrisonToNewArmy.ArmyGuid.IsValid)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = this.Game.Services.GetService<IGameEntityRepositoryService>();
                IGameEntity gameEntity;
                if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(orderTransferGarrisonToNewArmy.ArmyGuid, out gameEntity))
                {
                    Army army = gameEntity as Army;
                    if (army != null)
                    {
                        // Started by name. The coroutine waits one frame before selecting the
                        // army.
                        base.StartCoroutine("DeferredCreateArmy", army);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks run in order and the first failure sets the tooltip. Example: an empty selection
    /// while the garrison is in an encounter shows the battle-lock message, not the empty-selection
    /// one.
    /// </summary>
    private bool CanCreateAndExplain()
    {
        if (this.IsOtherEmpire)
        {
            this.CreateButton.AgeTooltip.Content = "%CreateTabEnemyUnitsDescription";
            return false;
        }
        if (this.Garrison.IsInEncounter)
        {
            this.CreateButton.AgeTooltip.Content = "%CityLockedInBattleDescription";
            return false;
        }
        if (this.selectedUnits.Count == 0)
        {
            this.CreateButton.AgeTooltip.Content = "%ArmyEmptySelectionDescription";
            return false;
        }
        for (int i = 0; i < this.selectedUnits.Count; i++)
        {
            // A single selected unit with zero or negative movement blocks creation for the whole
            // selection.
            if (this.selectedUnits[i].GetPropertyValue(SimulationProperties.Movement) <= 0f)
            {
                this.CreateButton.AgeTooltip.Content = "%ArmyActionNotEnoughMovementToTransferDescription";
                return false;
            }
        }
        // Only checks that some position exists. Whether each unit can afford the move there is
        // checked in OnCreateCB.
        if (DepartmentOfDefense.GetAvailablePositionsForArmyCreation(this.Village).Count == 0)
        {
            this.CreateButton.AgeTooltip.Content = "%NoPositionAvailableToCreateNewArmy";
            return false;
        }
        this.CreateButton.AgeTooltip.Content = "%CreateTabOKDescription";
        return true;
    }

    private void OnCreateCB(GameObject obj)
    {
        // Positions are tried in list order, and the first one every selected unit can pay for is
        // used. Example: a unit with movement 2 facing a cost of 3 at the first position moves the
        // search to the next. If none fits, no order is posted and the panel stays enabled.
        List<WorldPosition> availablePositionsForArmyCreation = DepartmentOfDefense.GetAvailablePositionsForArmyCreation(this.Village);
        if (base.Game != null)
        {
            IPathfindingService pathfindingService = base.Game.Services.GetService<IPathfindingService>();
            if (pathfindingService != null)
            {
                for (int i = 0; i < availablePositionsForArmyCreation.Count; i++)
                {
                    WorldPosition worldPosition = availablePositionsForArmyCreation[i];
                    bool allUnitsCanReach = true;
                    for (int j = 0; j < this.selectedUnits.Count; j++)
                    {
                        Unit unit = this.selectedUnits[j];
                        float transitionCost = pathfindingService.GetTransitionCost(this.Village.WorldPosition, worldPosition, unit, PathfindingFlags.IgnoreFogOfWar, null);
                        float movement = unit.GetPropertyValue(SimulationProperties.Movement);
                        if (movement < transitionCost)
                        {
                            allUnitsCanReach = false;
                            break;
                        }
                    }
                    if (allUnitsCanReach)
                    {
                        base.AgeTransform.Enable = false;
                        // The order is sent under the converter's empire index, with the selected
                        // units' GUIDs in selection order.
                        OrderTransferGarrisonToNewArmy order = new OrderTransferGarrisonToNewArmy(this.Village.Converter.Index, this.Village.GUID, this.selectedUnits.ConvertAll<GameEntityGUID>((Unit unit) => unit.GUID).ToArray(), worldPosition, StaticString.Empty, false);
                        Ticket ticket = null;
                        this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnCreateResponse));
                        // The selection is cleared right after posting, before the response
                        // arrives.
                        this.UnselectAll();
                        break;
                    }
                }
            }
        }
    }

    private IEnumerator DeferredCreateArmy(Army army)
    {
        // Yields one frame so the army is selected after OnCreateResponse has returned.
        yield return null;
        if (army != null)
        {
            IViewService viewService = Services.GetService<IViewService>();
            if (viewService != null)
            {
                viewService.SelectAndCenter(army, true);
            }
        }
        yield break;
    }
}
