/*
 * Shows a modal that embeds a read-only city list, lets the player pick one city, and sends that
 * choice back to the GameObject that opened the modal. OnLoad creates the embedded list. Bind ties
 * the list to the empire and listens for changes to its city collection, and OnLoadGame listens
 * for end-turn client state changes. OnShow reads its parameters in order: the client that
 * receives the result, a selection-mode string that sets which cities the list disables, and an
 * optional payload that depends on the mode. Selecting a line enables the select button.
 * Confirming sends ValidateCityChoice with CityLine.CurrentCity to the client and hides the panel.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Unity.Game;
using System.ComponentModel;

public class CitySelectionModalPanel : GuiPlayerControllerModalPanel
{
    public Transform CityListPanelPrefab;
    public AgeTransform DockingPanel;
    public AgeTransform CityListFrame;
    public AgeTransform SelectButton;
    public AgeTransform CancelButton;
    /// <summary>
    /// Set from the first OnShow parameter. OnSelectCB sends ValidateCityChoice to it, so it must
    /// be set before a choice is confirmed.
    /// </summary>
    private GameObject selectionValidatedClient;
    private CityListPanel cityListPanel;
    /// <summary>
    /// Cached result of PlayerController.CanSendOrders. It is refreshed on show and on client state
    /// changes, and it gates the list and the select button.
    /// </summary>
    private bool interactionsAllowed = true;

    /// <summary>
    /// Set only when the third show parameter is a Unit, and cleared in OnHide.
    /// </summary>
    public Unit HeroToAssign
    {
        get;
        private set;
    }

    private DepartmentOfTheInterior departmentOfTheInterior;

    /// <summary>
    /// The setter removes the handler from the old department before it subscribes to the new one,
    /// so rebinding or setting null leaves no stale subscription.
    /// </summary>
    private DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get { return this.departmentOfTheInterior; }
        set
        {
            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.CitiesCollectionChanged -= this.CitySelectionModalPanel_CitiesCollectionChanged;
            }
            this.departmentOfTheInterior = value;
            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.CitiesCollectionChanged += this.CitySelectionModalPanel_CitiesCollectionChanged;
            }
        }
    }

    /// <summary>
    /// Any change to the empire's cities disables the select button, so the player must select a
    /// line again before confirming.
    /// </summary>
    private void CitySelectionModalPanel_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.SelectButton.Enable = false;
    }

    private IEndTurnService endTurnService;

    /// <summary>
    /// Uses the same unsubscribe-then-subscribe swap as DepartmentOfTheInterior. It is set in
    /// OnLoadGame and cleared in OnUnloadGame.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get { return this.endTurnService; }
        set
        {
            if(this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }
            this.endTurnService = value;
            if(this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    public override void Bind(Empire empire)
    {
        // base.Bind runs first because the next lines read this.Empire. cityListPanel must already
        // exist from OnLoad.
        base.Bind(empire);
        this.DepartmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
        this.cityListPanel.Bind(this.Empire, this.gameObject);
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Acts only while visible. The list and button are toggled only when the cached value
        // flips. When orders become disallowed, any open MessagePanel is also hidden.
        if (this.IsVisible && this.PlayerController != null)
        {
            bool canSendOrders = this.PlayerController.CanSendOrders();
            if (this.interactionsAllowed != canSendOrders)
            {
                this.interactionsAllowed = canSendOrders;
                this.cityListPanel.AgeTransform.Enable = this.interactionsAllowed;
                this.SelectButton.Enable = this.interactionsAllowed;
                if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
                {
                    MessagePanel.Instance.Hide(false);
                }
            }
        }
    }

    public override bool HandleDownRequest()
    {
        return this.cityListPanel.HandleDownRequest();
    }

    public override bool HandleUpRequest()
    {
        return this.cityListPanel.HandleUpRequest();
    }

    public override void Unbind()
    {
        // The guard means the list and department are released only when an empire was bound.
        if (this.Empire != null)
        {
            this.cityListPanel.Unbind();
            this.DepartmentOfTheInterior = null;
        }
        base.Unbind();
    }

    private void OnDoubleClickCityLine()
    {
        // A double-click confirms just as the select button does, passing null for the sender.
        this.OnSelectCB(null);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Clears the hero and two of the list filters. The other filters are rewritten on every
        // OnShow that passes a mode.
        this.HeroToAssign = null;
        this.cityListPanel.Hide(false);
        this.cityListPanel.DisableCitiesWithoutSlotLeft = false;
        this.cityListPanel.DisableCitiesWithHeroAssignmentImpossible = false;
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // The list is created inside CityListFrame with its title and background hidden and set to
        // ReadOnly, so it acts only as a picker inside this modal.
        this.cityListPanel = GuiPanel.Instanciate<CityListPanel>(this.CityListFrame, this.CityListPanelPrefab, "3CityListPanel");
        this.cityListPanel.TitleGroup.Visible = false;
        this.cityListPanel.Background.Visible = false;
        this.cityListPanel.ReadOnly = true;
        yield break;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        // The service lookup happens at game load rather than panel load. Assigning the property
        // subscribes to GameClientStateChange.
        this.EndTurnService = Services.GetService<IEndTurnService>();
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // Reads the order state at show time, because the state-change handler only reacts while
        // the panel is visible.
        interactionsAllowed = PlayerController.CanSendOrders();
        this.cityListPanel.AgeTransform.Enable = this.interactionsAllowed;

        if (parameters.Length > 0)
        {
            this.selectionValidatedClient = (parameters[0] as GameObject);
        }

        // Only some modes set these two, so they are reset on every show.
        this.cityListPanel.DisableCitiesWithNoSeafaringArmySpawnLocation = false;
        this.cityListPanel.FilteredCities = null;
        if (parameters.Length > 1)
        {
            string selectionMode = parameters[1] as string;
            this.cityListPanel.DisableCitiesWithoutSlotLeft = (selectionMode == "UnitTransfer");
            this.cityListPanel.DisableCitiesWithHeroAssignmentImpossible = (selectionMode == "HeroAssignement");
            this.cityListPanel.DisableCitiesInEncounter = (selectionMode == "UnitTransfer" || selectionMode == "HeroAssignement" || selectionMode == "HeroArmyCreation");
            this.cityListPanel.DisableCitiesWithNoArmySpawnLocation = (selectionMode == "HeroArmyCreation");
            if (selectionMode == "BoosterTarget" && parameters.Length > 2)
            {
                this.cityListPanel.FilteredCities = (parameters[2] as ReadOnlyCollection<City>);
            }
            if (selectionMode == "UnitTransfer" && parameters.Length > 2)
            {
                TradableUnit tradableUnit = parameters[2] as TradableUnit;
                ITradeManagementService tradeManagementService = this.Game.Services.GetService<ITradeManagementService>();
                UnitDesign unitDesign;
                if (tradeManagementService != null && tradableUnit != null && tradeManagementService.TryRetrieveUnitDesign(tradableUnit.Barcode, out unitDesign))
                {
                    // In UnitTransfer mode the flag was just set false, so after these two ORs it
                    // is true exactly when the traded unit's design has the Colossus or Solitary
                    // tag.
                    this.cityListPanel.DisableCitiesWithNoArmySpawnLocation |= unitDesign.Tags.Contains(DownloadableContent9.TagColossus);
                    this.cityListPanel.DisableCitiesWithNoArmySpawnLocation |= unitDesign.Tags.Contains(DownloadableContent9.TagSolitary);
                }
            }
            if (selectionMode == "UnitTransfer" && parameters.Length > 2)
            {
                TradableUnit tradableUnit = parameters[2] as TradableUnit;
                ITradeManagementService tradeManagementService = this.Game.Services.GetService<ITradeManagementService>();
                UnitDesign unitDesign;
                if (tradeManagementService != null && tradableUnit != null && tradeManagementService.TryRetrieveUnitDesign(tradableUnit.Barcode, out unitDesign))
                {
                    // This tag is read from the unit body definition, not from the design's own
                    // tags.
                    if (unitDesign.UnitBodyDefinition.Tags.Contains(DownloadableContent16.TagSeafaring))
                    {
                        this.cityListPanel.DisableCitiesWithNoSeafaringArmySpawnLocation = true;
                    }
                }
            }
        }
        // Any Unit passed third becomes the hero to assign, whatever the mode.
        if (parameters.Length > 2 && parameters[2] is Unit)
        {
            this.HeroToAssign = parameters[2] as Unit;
        }
        // The list is shown with null and this panel's GameObject, then refreshed. The select
        // button stays off until OnSelectCity runs.
        this.cityListPanel.Show(new object[]
        {
            null,
            base.gameObject
        });
        this.cityListPanel.RefreshContent();
        this.SelectButton.Enable = false;
        yield break;
    }

    protected override void OnUnload()
    {
		GameObject.Destroy(this.cityListPanel);
        base.OnUnload();
    }

    protected override void OnUnloadGame(IGame game)
    {
        // Hides instantly before the end-turn subscription is dropped.
        this.Hide(true);
        this.EndTurnService = null;
        base.OnUnloadGame(game);
    }

    private void OnSelectCB(GameObject obj)
    {
        this.selectionValidatedClient.SendMessage("ValidateCityChoice", CityLine.CurrentCity);
        this.Hide(false);
    }

    private void OnSelectCity()
    {
        // Selecting a line enables the button only while orders can be sent.
        this.SelectButton.Enable = this.interactionsAllowed;
        this.cityListPanel.EnforceRadio();
    }

    private void OnCancelCB(GameObject obj)
    {
        this.HandleCancelRequest();
    }

    /// <summary>
    /// This shortcut, like the garrison and population shortcuts below, only calls EnforceRadio on
    /// the list.
    /// </summary>
    private void OnConstructionShortcut()
    {
        this.cityListPanel.EnforceRadio();
    }

    private void OnCitiesCollectionChanged()
    {
    }

    private void OnGarrisonShortcut()
    {
        this.cityListPanel.EnforceRadio();
    }

    private void OnPopulationShortcut()
    {
        this.cityListPanel.EnforceRadio();
    }
}
