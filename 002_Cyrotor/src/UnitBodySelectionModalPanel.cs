/*
 * Shows the unit bodies available to the active player's empire, skipping any tagged "Hidden", and
 * lets the player pick one through radio-style toggles. Showing binds the active empire, clears
 * the previous pick and refreshes. On confirmation the panel hides and sends
 * "ValidateUnitBodyChoice" with the chosen body to the GameObject passed as the first show
 * parameter. A second show parameter preselects a body. The row delegate is created on game load
 * and cleared, along with the rows, on game unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class UnitBodySelectionModalPanel : GuiModalPanel
{
    //This component display descriptions, titles and pictures of unit bodies.

    public Empire Empire { get; private set; }
    /// <summary>
    /// Set only by OnUnitBodyToggle; reset to null on each show.
    /// </summary>
    public UnitBodyDefinition CurrentUnitBody { get; private set; }

    public AgeTransform UnitBodiesTable;
    public AgeTransform SelectButton;
    public AgeTransform CancelButton;
    public Transform UnitBodyItemPrefab;

    /// <summary>
    /// GameObject given as the first OnShow parameter; it receives the confirmation message in
    /// OnSelectCB.
    /// </summary>
    private GameObject selectionValidatedClient;
    private DepartmentOfDefense departmentOfDefense;

    private AgeTransform.RefreshTableItem<UnitBodyDefinition> unitBodyItemRefreshDelegate;

    /// <summary>
    /// Unbind runs first so that a previous empire and its department are released before the new
    /// ones are stored.
    /// </summary>
    public void Bind(Empire empire)
    {
        this.Unbind();
        this.Empire = empire;
        this.departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        // The department is read through IUnitDesignDatabase; bodies carrying the "Hidden" tag are
        // filtered out before rows are reserved.
        var units = ((IUnitDesignDatabase)departmentOfDefense).AvailableUnitBodyDefinitions;
        List<UnitBodyDefinition> displayedUnits = new List<UnitBodyDefinition>();

        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].Tags.Contains("Hidden"))
                displayedUnits.Add(units[i]);
        }

        this.UnitBodiesTable.ReserveChildren(displayedUnits.Count, this.UnitBodyItemPrefab, "Item");
        this.UnitBodiesTable.RefreshChildrenIList(displayedUnits, this.unitBodyItemRefreshDelegate, true, false);
    }

    public void Unbind()
    {
        if (this.Empire != null)
        {
            this.departmentOfDefense = null;
            this.Empire = null;
        }
    }

    #region Game overrides
    protected override IEnumerator OnHide(bool instant)
    {
        this.Unbind();
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        // The delegate is created on game load, so RefreshContent must not run before OnLoadGame
        // has completed.
        this.unitBodyItemRefreshDelegate = new AgeTransform.RefreshTableItem<UnitBodyDefinition>(this.UnitBodyItemRefresh);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // Parameters(optional) : GameObject that send the message when unitBody is validated, UnitBodyDefinition to preselect. 
        // Show component.

        yield return base.OnShow(parameters);

        // Without a first parameter the previous client is kept, because the field is only
        // assigned here.
        if (parameters.Length > 0)
        {
            this.selectionValidatedClient = parameters[0] as GameObject;
        }

        IPlayerControllerRepositoryService playerControllerRepository = this.Game.Services.GetService<IPlayerControllerRepositoryService>();

        // Select stays disabled until a toggle is switched on, which keeps a null CurrentUnitBody
        // from being confirmed.
        this.CurrentUnitBody = null;
        this.SelectButton.Enable = false;
        this.Bind(playerControllerRepository.ActivePlayerController.Empire as Empire);
        this.RefreshContent();

        // Preselect an unit body.
        if (parameters.Length > 1)
        {
            UnitBodyDefinition unitBodyToPreSelect = parameters[1] as UnitBodyDefinition;
            if (unitBodyToPreSelect != null)
                this.SelectUnitBody(unitBodyToPreSelect);
        }
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.unitBodyItemRefreshDelegate = null;
        // Rows are destroyed along with the delegate, so the next game builds its items afresh.
        this.UnitBodiesTable.DestroyAllChildren();

        base.OnUnloadGame(game);
    }
    #endregion

    #region Callbacks

    private void OnDoubleClickCB(GameObject obj)
    {
        //Handles double click UI events.

        this.OnSelectCB(obj);
    }

    private void OnSelectCB(GameObject obj)
    {
        //Handles select unit body - UI event.

        this.Hide(true);
        // The panel hides before the message is sent, and the client receives CurrentUnitBody as
        // the message argument.
        this.selectionValidatedClient.SendMessage("ValidateUnitBodyChoice", this.CurrentUnitBody);
    }

    /// <summary>
    /// Matches rows by comparing the AgeControlToggle on obj with each row's UnitToggle: the
    /// matching row is switched on and becomes CurrentUnitBody, and every other row is switched
    /// off.
    /// </summary>
    private void OnUnitBodyToggle(GameObject obj)
    {
        //Handles an unit body selection - UI event.

        this.SelectButton.Enable = true;
        List<UnitGuiItem> unitGuiItems = this.UnitBodiesTable.GetChildren<UnitGuiItem>(true);

        for (int i = 0; i < unitGuiItems.Count; i++)
        {
            if (unitGuiItems[i].UnitToggle == obj.GetComponent<AgeControlToggle>())
            {
                unitGuiItems[i].UnitToggle.State = true;
                this.CurrentUnitBody = unitGuiItems[i].UnitBody;
            }
            else
                unitGuiItems[i].UnitToggle.State = false;
        }
    }

    private void OnCancelCB(GameObject obj)
    {
        //Handles cancel action - UI event.

        this.Hide(false);
    }
    #endregion

    /// <summary>
    /// Reuses the toggle handler, so a preselected body also enables the Select button and clears
    /// the other toggles.
    /// </summary>
    private void SelectUnitBody(UnitBodyDefinition unitBody)
    {
        //Preselect an unit body.

        List<UnitGuiItem> unitGuiItems = this.UnitBodiesTable.GetChildren<UnitGuiItem>(true);

        for (int i = 0; i < unitGuiItems.Count; i++)
        {
            if (unitGuiItems[i].UnitBody == unitBody)
                this.OnUnitBodyToggle(unitGuiItems[i].UnitToggle.gameObject);
        }
    }

    private void UnitBodyItemRefresh(AgeTransform tableitem, UnitBodyDefinition design, int index)
    {
        UnitGuiItem unitGuiItem = tableitem.GetComponent<UnitGuiItem>();
        // Passes this panel's GameObject to each item, presumably so that its UI callbacks such as
        // OnUnitBodyToggle reach this panel.
        unitGuiItem.RefreshContent(this.Empire, design, base.gameObject);
    }
}
