/*
 * Presents the empire's cities, and sometimes its occupied fortresses, as one scrolling list so
 * the player can pick a single destination, then sends that pick back to the object that opened
 * the panel. OnShow reads the caller's GameObject and a purpose string, and the purpose decides
 * which cities are greyed out before both lists are refreshed and stacked. The current pick lives
 * in the static CityLine.CurrentCity and FortressLine.CurrentFortress, and EnforceRadios keeps at
 * most one of them set through CurrentDestination. RefreshTableVisibility reads
 * DepartmentOfScience, which only Bind sets, so Bind must run before the panel is shown. The
 * end-turn service is attached on game load and detached on game unload.
 */
namespace Cyrotor.Unity.Gui
{
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Session;
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Collections.ObjectModel;
    using Cyrotor;
    using Cyrotor.Unity.Game;
    using Cyrotor.Unity.Localization;
    using Cyrotor.Unity;
    using Cyrotor.Unity.Gui;
 
    public class DestinationSelectionModalPanel : GuiPlayerControllerModalPanel
    {
        /// <summary>
        /// Receives the ValidateDestinationChoice message when the pick is confirmed; it is set
        /// from the first show parameter and is not cleared on hide.
        /// </summary>
        private UnityEngine.GameObject selectionValidatedClient;
        private DepartmentOfTheInterior departmentOfTheInterior;
        private DepartmentOfScience departmentOfScience;
        private IEndTurnService endTurnService;
        /// <summary>
        /// Whether the player controller could send orders at the last check; it gates both the
        /// city list and the select button.
        /// </summary>
        private bool interactionsAllowed = true;

        public AgeTransform DockingPanel;
        public AgeControlScrollView ListScrollView;
        public CityListPanel CityListPanel;
        public FortressListPanel FortressListPanel;
        public AgeTransform SelectButton;
        public AgeTransform CancelButton;

        /// <summary>
        /// The setter moves the cities-changed subscription from the old department to the new one,
        /// so assigning null in Unbind detaches the handler.
        /// </summary>
        private DepartmentOfTheInterior DepartmentOfTheInterior
        {
            get
            {
                return this.departmentOfTheInterior;
            }
            set
            {
                if (this.departmentOfTheInterior != null)
                {
                    this.departmentOfTheInterior.CitiesCollectionChanged -= new CollectionChangeEventHandler(this.CitySelectionModalPanel_CitiesCollectionChanged);
                }
                this.departmentOfTheInterior = value;
                if (this.departmentOfTheInterior != null)
                {
                    this.departmentOfTheInterior.CitiesCollectionChanged += new CollectionChangeEventHandler(this.CitySelectionModalPanel_CitiesCollectionChanged);
                }
            }
        }

        private DepartmentOfScience DepartmentOfScience
        {
            get
            {
                return this.departmentOfScience;
            }
            set
            {
                this.departmentOfScience = value;
            }
        }

        /// <summary>
        /// Uses the same detach-then-attach pattern for game client state changes; OnLoadGame sets
        /// it and OnUnloadGame clears it.
        /// </summary>
        private IEndTurnService EndTurnService
        {
            get
            {
                return this.endTurnService;
            }
            set
            {
                if (this.endTurnService != null)
                {
                    this.endTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
                }
                this.endTurnService = value;
                if (this.endTurnService != null)
                {
                    this.endTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
                }
            }
        }

        /// <summary>
        /// The garrison last picked in either list; EnforceRadios reads it to decide which of the
        /// two static selections survives.
        /// </summary>
        private Garrison CurrentDestination
        {
            get;
            set;
        }

        public override void Bind(global::Empire empire)
        {
            base.Bind(empire);

            // Departments are fetched before the list panels are bound, and both list panels
            // receive this panel's GameObject.
            this.DepartmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
            this.DepartmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();

            this.CityListPanel.Bind(this.Empire, this.gameObject);
            this.FortressListPanel.Bind(this.Empire, this.gameObject);
        }

        public override bool HandleDownRequest()
        {
            // Up/down navigation is passed only to the city list, so fortress rows are not
            // reachable through these requests.
            return this.CityListPanel.HandleDownRequest();
        }

        public override bool HandleUpRequest()
        {
            return this.CityListPanel.HandleUpRequest();
        }

        public override void Unbind()
        {
            if (this.Empire != null)
            {
                this.CityListPanel.Unbind();
                this.DepartmentOfTheInterior = null;
                this.DepartmentOfScience = null;
            }
            base.Unbind();
        }

        protected override IEnumerator OnHide(bool instant)
        {
            this.CityListPanel.Hide(false);
            this.FortressListPanel.Hide(false);
            // Resetting the slot filter matters because OnShow only sets it when a purpose is
            // passed; without the reset, a show with no purpose would keep the previous filter.
            this.CityListPanel.DisableCitiesWithoutSlotLeft = false;
            yield return base.OnHide(instant);
        }

        protected override IEnumerator OnLoad()
        {
            yield return base.OnLoad();

            this.CityListPanel.ReadOnly = true;
        }

        protected override IEnumerator OnLoadGame()
        {
            yield return base.OnLoadGame();

            this.EndTurnService = Services.GetService<IEndTurnService>();
        }

        protected override IEnumerator OnShow(params object[] parameters)
        {
            yield return base.OnShow(parameters);

            // Order permission is read once per show; later changes arrive through
            // EndTurnService_GameClientStateChange.
            this.interactionsAllowed = this.PlayerController.CanSendOrders();
            this.CityListPanel.AgeTransform.Enable = this.interactionsAllowed;
            if (parameters.Length > 0)
            {
                this.selectionValidatedClient = (parameters[0] as UnityEngine.GameObject);
            }
            // This is cleared on every show because only the seafaring check below ever sets it.
            this.CityListPanel.DisableCitiesWithNoSeafaringArmySpawnLocation = false;

            if (parameters.Length > 1)
            {
                // With "UnitTransfer", cities with no free slot and cities in an encounter are
                // disabled; with "HeroArmyCreation", encounter cities and cities with no army
                // spawn location are disabled; any other string leaves all three filters false.
                string purpose = parameters[1] as string;

                // purpose of the destination selection
                this.CityListPanel.DisableCitiesWithoutSlotLeft = (purpose == "UnitTransfer");
                this.CityListPanel.DisableCitiesInEncounter = (purpose == "UnitTransfer" || purpose == "HeroArmyCreation");
                this.CityListPanel.DisableCitiesWithNoArmySpawnLocation = (purpose == "HeroArmyCreation");
                if (purpose == "UnitTransfer" && parameters.Length > 2)
                {
                    // The transferred unit's design is found by its barcode; if the service is
                    // missing, the parameter is not a TradableUnit, or the lookup fails, the spawn
                    // filter stays as set above.
                    TradableUnit tradableUnit = parameters[2] as TradableUnit;
                    ITradeManagementService tradeManagementService = base.Game.Services.GetService<ITradeManagementService>();
                    UnitDesign unitDesign;
                    if (tradeManagementService != null && tradableUnit != null && tradeManagementService.TryRetrieveUnitDesign(tradableUnit.Barcode, out unitDesign))
                    {
                        // For a transfer, a design tagged colossus or solitary also needs an army
                        // spawn location; `|=` keeps the filter true if either tag matches.
                        this.CityListPanel.DisableCitiesWithNoArmySpawnLocation |= unitDesign.Tags.Contains(DownloadableContent9.TagColossus);
                        this.CityListPanel.DisableCitiesWithNoArmySpawnLocation |= unitDesign.Tags.Contains(DownloadableContent9.TagSolitary);
                    }
                }

                if (purpose == "UnitTransfer" && parameters.Length > 2)
                {
                    TradableUnit tradableUnit = parameters[2] as TradableUnit;
                    ITradeManagementService tradeManagementService = base.Game.Services.GetService<ITradeManagementService>();
                    UnitDesign unitDesign;
                    if (tradeManagementService != null && tradableUnit != null && tradeManagementService.TryRetrieveUnitDesign(tradableUnit.Barcode, out unitDesign))
                    {
                        // Disable cities that doesn't have a valid spawn location if the unit is seafaring.
                        if (unitDesign.UnitBodyDefinition.Tags.Contains(DownloadableContent16.TagSeafaring))
                        {
                            this.CityListPanel.DisableCitiesWithNoSeafaringArmySpawnLocation = true;
                        }
                    }
                }
            }

            // Visibility runs first so FortressListPanel.IsVisible is current, content is
            // refreshed before layout because layout reads table heights, and the scroll view
            // recomputes its position last.
            this.RefreshTableVisibility();
            this.CityListPanel.RefreshContent();
            if (this.FortressListPanel.IsVisible)
            {
                this.FortressListPanel.RefreshContent();
            }
            this.RefreshTableLayout();
            this.ListScrollView.OnPositionRecomputed();

            // No destination is chosen yet, so the select button stays off until OnSelectCity or
            // OnSelectFortress runs.
            this.SelectButton.Enable = false;
        }

        protected override void OnUnload()
        {
            // This destroys the CityListPanel component, not its GameObject.
            UnityEngine.Object.Destroy(this.CityListPanel);
            base.OnUnload();
        }

        protected override void OnUnloadGame(IGame game)
        {
            // The panel is hidden instantly and the end-turn subscription is dropped before the
            // base unload runs.
            this.Hide(true);
            this.EndTurnService = null;
            base.OnUnloadGame(game);
        }

        /// <summary>
        /// The fortress list is shown only when the content named by
        /// DownloadableContent16.ReadOnlyName is shared, the empire occupies at least one fortress
        /// and ship technology is researched; otherwise it is hidden. Show and Hide are only called
        /// when the visibility actually changes.
        /// </summary>
        private void RefreshTableVisibility()
        {
            this.CityListPanel.Show(new object[] { null, this.gameObject });

            IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
            if (downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName))
            {
                // Occupied fortresses are read through the empire cast to MajorEmpire.
                ReadOnlyCollection<Fortress> occupiedFortresses = ((this.Empire as MajorEmpire).GetAgency<DepartmentOfTheInterior>()).OccupiedFortresses;
                if (occupiedFortresses.Count > 0 && this.DepartmentOfScience.HaveResearchedShipTechnology())
                {
                    if (!this.FortressListPanel.IsVisible)
                    {
                        this.FortressListPanel.Show(new object[] { null, this.gameObject });
                    }
                }
                else if (this.FortressListPanel.IsVisible)
                {
                    this.FortressListPanel.Hide(true);
                }
            }
            else if (this.FortressListPanel.IsVisible)
            {
                this.FortressListPanel.Hide(true);
            }
        }

        /// <summary>
        /// Stacks the fortress list under the city list. For example, with a table Y of 40, table
        /// height 300 and bottom margin 10, the city panel is 350 high; with an 8 pixel panel
        /// margin the fortress list starts at 358, and a hidden fortress list has height 0, so the
        /// virtual area is 358.
        /// </summary>
        private void RefreshTableLayout()
        {
            this.CityListPanel.AgeTransform.Height = this.CityListPanel.CitiesTable.Y + this.CityListPanel.CitiesTable.Height + this.CityListPanel.CitiesTable.PixelMarginBottom;
            this.FortressListPanel.AgeTransform.Y = this.CityListPanel.AgeTransform.Height + this.CityListPanel.AgeTransform.PixelMarginBottom;
            if (this.FortressListPanel.IsVisible)
            {
                this.FortressListPanel.AgeTransform.Height = this.FortressListPanel.FortressesTable.Y + this.FortressListPanel.FortressesTable.Height + this.FortressListPanel.FortressesTable.PixelMarginBottom;
            }
            else
            {
                this.FortressListPanel.AgeTransform.Height = 0f;
            }
            this.ListScrollView.VirtualArea.Height = this.FortressListPanel.AgeTransform.Y + this.FortressListPanel.AgeTransform.Height;
        }

        /// <summary>
        /// Both statics are cleared and then only the one matching CurrentDestination is restored,
        /// so picking a fortress deselects any city and the reverse; each list then redraws its
        /// radio buttons.
        /// </summary>
        private void EnforceRadios()
        {
            CityLine.CurrentCity = null;
            FortressLine.CurrentFortress = null;
            if (this.CurrentDestination is City)
            {
                CityLine.CurrentCity = this.CurrentDestination as City;
            }
            else if (this.CurrentDestination is Fortress)
            {
                FortressLine.CurrentFortress = this.CurrentDestination as Fortress;
            }

            this.CityListPanel.EnforceRadio();
            this.FortressListPanel.EnforceRadio();
        }

        private void CitySelectionModalPanel_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            // A change in the city set may remove the current pick, so confirming is disabled
            // until a new selection; CurrentDestination itself is not cleared.
            this.SelectButton.Enable = false;
        }

        private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
        {
            // Reacts only while the panel is visible and only when the permission actually flips;
            // losing it also closes any open MessagePanel.
            if (this.IsVisible && this.PlayerController != null)
            {
                bool canSendOrders = this.PlayerController.CanSendOrders();
                if (this.interactionsAllowed != canSendOrders)
                {
                    this.interactionsAllowed = canSendOrders;

                    this.CityListPanel.AgeTransform.Enable = this.interactionsAllowed;
                    this.SelectButton.Enable = this.interactionsAllowed;
                    if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
                    {
                        MessagePanel.Instance.Hide(false);
                    }
                }
            }
        }

        private void OnDoubleClickCityLine()
        {
            // A double-click confirms just as the select button does.
            this.OnSelectCB(null);
        }

        private void OnSelectCB(UnityEngine.GameObject obj)
        {
            // The city wins if both statics are set, though EnforceRadios keeps at most one set;
            // the panel hides whether or not a message was sent.
            if (CityLine.CurrentCity != null)
            {
                this.selectionValidatedClient.SendMessage("ValidateDestinationChoice", CityLine.CurrentCity);
            }
            else if (FortressLine.CurrentFortress != null)
            {
                this.selectionValidatedClient.SendMessage("ValidateDestinationChoice", FortressLine.CurrentFortress);
            }
            this.Hide(false);
        }

        private void OnSelectCity()
        {
            this.CurrentDestination = CityLine.CurrentCity;
            // The select button follows interactionsAllowed, so a pick made while orders are
            // blocked cannot be confirmed until permission returns.
            this.SelectButton.Enable = interactionsAllowed;
            this.EnforceRadios();
        }

        private void OnSelectFortress()
        {
            this.CurrentDestination = FortressLine.CurrentFortress;
            this.SelectButton.Enable = interactionsAllowed;
            this.EnforceRadios();
        }

        private void OnCancelCB(UnityEngine.GameObject obj)
        {
            this.HandleCancelRequest();
        }

        private void OnConstructionShortcut()
        {
            // The shortcut handlers only reassert the radio state across both lists.
            this.EnforceRadios();
        }

        private void OnCitiesCollectionChanged()
        {
        }

        private void OnGarrisonShortcut()
        {
            this.EnforceRadios();
        }

        private void OnPopulationShortcut()
        {
            this.EnforceRadios();
        }
    }
}
