/*
 * Lists the facility types a raised event revealed and the places where they lie. RefreshContent
 * builds two lists from the notification: the distinct improvement definitions, and the points of
 * interest whose positions the active empire has explored. It then fills one table for each
 * through row delegates. Those delegates are created in OnLoadGame and cleared in OnUnloadGame,
 * and OnShow refreshes the content after the base show. Clicking a location row centres the view
 * on it and closes the notification.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelFacilityRevealed : NotificationPanelBase
{
    public AgePrimitiveLabel            Description;

    public AgeControlScrollView         FacilityTypesScrollView;
    public AgeTransform                 FacilityTypesTable;

    public AgeControlScrollView         FacilityLocationsScrollView;
    public AgeTransform                 FacilityLocationsTable;

    public Transform                    FacilityRevealedPrefab;
    public Transform                    FacilityLocationPrefab;

    /// <summary>
    /// Row callbacks handed to the two tables; null outside a loaded game.
    /// </summary>
    private AgeTransform.RefreshTableItem<PointOfInterestImprovementDefinition> updateFacilityRevealedDelegate;
    private AgeTransform.RefreshTableItem<PointOfInterest> updateFacilityLocationDelegate;

    #region NotificationPanelBase overrides

    public override void RefreshContent()
    {
        base.RefreshContent();

        // Nothing is refreshed until both the notification and its list item are set.
        if (this.guiNotification != null && this.notificationItem != null)
        {
            this.SetHeader();

            GuiNotificationFacilityRevealed notification = this.guiNotification as GuiNotificationFacilityRevealed;

            GuiElement element;
            if (base.GuiService.GuiPanelHelper.TryGetGuiElement(notification.RaisedEvent.EventName, out element))
            {
                // The lore key is built from the element name; e.g. an element named "X" gives
                // "%NotificationXLore". If no element matches the event name, the description
                // keeps its previous text.
                this.Description.Text = "%Notification" + (string)element.Name + "Lore";
            }

            List<PointOfInterestImprovementDefinition> revealedFacilityTypes = new List<PointOfInterestImprovementDefinition>();

            List<PointOfInterest> revealedFacilityLocations = new List<PointOfInterest>();
            IPlayerControllerRepositoryService playerControllerRepositoryService = base.GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            Diagnostics.Assert(playerControllerRepositoryService != null);
            IVisibilityService visibilityService = base.GameService.Game.Services.GetService<IVisibilityService>();

            Empire currentEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;

            if (notification != null && notification.RevealedFacilities != null)
            {
                for (int i = 0; i < notification.RevealedFacilities.Count; i++)
                {
                    PointOfInterestImprovementDefinition pointOfInterestImprovementDefinition = notification.RevealedFacilities[i].PointOfInterestImprovement as PointOfInterestImprovementDefinition;

                    // Several revealed points can share one improvement definition. Contains keeps
                    // each type once, in order of first appearance.
                    if (!revealedFacilityTypes.Contains(pointOfInterestImprovementDefinition))
                    {
                        revealedFacilityTypes.Add(pointOfInterestImprovementDefinition);
                    }

                    // Every revealed type is listed, but a location only when the active empire
                    // has explored its world position.
                    bool locationIsExplored = visibilityService.IsWorldPositionExploredFor(notification.RevealedFacilities[i].WorldPosition, currentEmpire);

                    if (locationIsExplored)
                    {
                        revealedFacilityLocations.Add(notification.RevealedFacilities[i]);
                    }
                }

                //Update facility type List
                this.FacilityTypesTable.ReserveChildren(revealedFacilityTypes.Count, this.FacilityRevealedPrefab, "Item");
                // ReserveChildren sizes the table to the list before RefreshChildrenIList calls
                // the row delegate for each item; the same pair of steps fills the location table
                // below.
                this.FacilityTypesTable.RefreshChildrenIList<PointOfInterestImprovementDefinition>(revealedFacilityTypes, this.updateFacilityRevealedDelegate, true, false);

                //Update facility location List
                this.FacilityLocationsTable.ReserveChildren(revealedFacilityLocations.Count, this.FacilityLocationPrefab, "Item");
                this.FacilityLocationsTable.RefreshChildrenIList<PointOfInterest>(revealedFacilityLocations, this.updateFacilityLocationDelegate, true, false);
            }

        }
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.updateFacilityRevealedDelegate = new AgeTransform.RefreshTableItem<PointOfInterestImprovementDefinition>(this.UpdateFacilityRevealedDelegate);
        this.updateFacilityLocationDelegate = new AgeTransform.RefreshTableItem<PointOfInterest>(this.UpdateFacilityLocationDelegate);
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.updateFacilityRevealedDelegate = null;
        this.updateFacilityLocationDelegate = null;
        base.OnUnloadGame(game);
    }

    protected override void DefineAutoPopupStatus()
    {
        base.DefineAutoPopupStatus();
        // The toggle mirrors the stored setting for this notification kind.
        autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationFacilityRevealed;
    }

    protected override void OnSwitchAutoPopupCB(GameObject obj)
    {
        // The new toggle state is written to the setting before the base status update runs.
        guiNotificationSettingsService.AutoPopupNotificationFacilityRevealed = autoPopupToggle.State;
        base.DefineAutoPopupStatus();
    }
    #endregion

    #region GuiBehaviour overrides

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.RefreshContent();
    }

    #endregion

    #region Private method

    private void UpdateFacilityLocationDelegate(AgeTransform tableItem, PointOfInterest facilityLocation, int index)
    {
        // Each location row prefab is expected to carry a FacilityLocationLine, which receives the
        // point and this panel's game object.
        FacilityLocationLine locationLine = tableItem.GetComponent<FacilityLocationLine>();
        locationLine.RefreshContent(facilityLocation, this.gameObject);
    }

    private void UpdateFacilityRevealedDelegate(AgeTransform tableItem, PointOfInterestImprovementDefinition revealedFacility, int index)
    {
        FacilityRevealedLine revealedLine = tableItem.GetComponent<FacilityRevealedLine>();
        revealedLine.RefreshContent(revealedFacility, this.gameObject);
    }

    private void OnFacilityLocationClickCB(GameObject obj)
    {
        AgeControlButton button = obj.GetComponent<AgeControlButton>();

        // The clicked button's OnActivateDataObject is read as the point of interest to centre on.
        PointOfInterest facilityLocation = button.OnActivateDataObject as PointOfInterest;

        IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
        if (viewService != null)
        {
            viewService.SelectAndCenter(facilityLocation, true);
        }

        // The notification is closed through its Open flag, after the view has been centred.
        if (this.guiNotification != null)
        {
            this.guiNotification.Open = false;
        }
    }

    #endregion
}
