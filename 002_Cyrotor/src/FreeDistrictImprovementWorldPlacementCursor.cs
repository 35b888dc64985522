/*
 * A district improvement placement cursor for free placements. A left click on a highlighted
 * target posts a construction order for the city's constructible element at that tile and plays a
 * sound. The cursor then goes back when the city's queued free borough stock is 1 or when the
 * element is unique, and stays open for another placement otherwise. A left click with nothing
 * highlighted simply goes back.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

    public class FreeDistrictImprovementWorldPlacementCursor : DistrictImprovementWorldPlacementCursor, IWorldPlacementCursorWithCaption
    {
        protected UnityEngine.GameObject freeDistrictCursor;
        string IWorldPlacementCursorWithCaption.CaptionText
        {
            get
            {
                return "%FreeDistrictImprovementWorldPlacementCursorCaption";
            }
        }
        public FreeDistrictImprovementWorldPlacementCursor() : base()
        {
            // Left-click going back is switched off so that OnCursorClick alone decides when to
            // leave, based on the remaining free boroughs.
            IsAbleToBackOnLeftClick = false;
            freeDistrictCursor = null;
        }
        protected override void OnCursorClick(MouseButton mouseButton, params Cyrotor.Unity.View.CursorTarget[] cursorTargets)
        {
            // The shared placement click handling runs first for every button; only Left gets the
            // extra handling below.
            WorldPlacementCursorOnCursorClick(mouseButton, cursorTargets);
            switch (mouseButton)
            {
                case MouseButton.Left:
                    if (HighlightedCursorTarget != null)
                    {

                        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();

                        Diagnostics.Assert(gameService != null);
                        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        if (playerControllerRepositoryService != null)
                        {
                            // The highlighted target's transform position is turned into the
                            // WorldPosition that the order builds on.
                            WorldPosition worldPosition = GlobalPositionningService.GetWorldPosition(HighlightedCursorTarget.transform.position);
                            OrderQueueConstruction order = new OrderQueueConstruction(this.City.Empire.Index, this.City.GUID, this.ConstructibleElement, worldPosition, StaticString.Empty);
                            playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                            IAudioEventService audioEventService = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
                            Diagnostics.Assert(audioEventService != null);
                            audioEventService.Play2DEvent("Gui/Interface/InGame/DistrictImprovementConstruction");
                        }
                        DepartmentOfTheTreasury departmentOfTheTreasury = this.City.Empire.GetAgency<DepartmentOfTheTreasury>();
                        float queuedFreeBoroughCount;
                        // The third argument is the city's QueuedFreeBorough stock. With a value
                        // of 2 and a non-unique element the cursor stays for another placement;
                        // with exactly 1, or with a unique element, it goes back. If the stock
                        // cannot be read, it stays.
                        if (departmentOfTheTreasury != null && this.ConstructibleElement != null && departmentOfTheTreasury.TryGetResourceStockValue(this.City, DepartmentOfTheTreasury.Resources.QueuedFreeBorough, out queuedFreeBoroughCount, false))
                        {
                            DepartmentOfIndustry.ConstructibleElement constructibleElement = this.ConstructibleElement;
                            if (queuedFreeBoroughCount == 1f || (constructibleElement != null && constructibleElement.IsUnique))
                            {
                                this.Back();
                            }
                        }
                    }
                    else
                    {
                        this.Back();
                    }
                    break;
            }
        }
    }
