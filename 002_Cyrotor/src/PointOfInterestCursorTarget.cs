/*
 * Handles mouse-cursor feedback for a point of interest on the world map. Some point-of-interest
 * types can be highlighted without visibility. Highlighting adds keys from the point's type, its
 * simulation tags, past interaction, an active quest marker, village conversion, fortress
 * occupancy and any district beneath it. Selection tries three cursors in priority order: a
 * fortress cursor, then a village cursor, then a district cursor for the player's own district.
 * The first that applies wins. The tooltip class is fixed to "PointOfInterest" in Awake.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PointOfInterestCursorTarget : EntityWorldCursorTarget<WorldPointOfInterest>
{
    /// <summary>
    /// Shared by all instances and built lazily on first use. It maps a type name to a code, and
    /// code 0 means no visibility is needed.
    /// </summary>
    private static Dictionary<string, int> typesNotRequiringVisibility;

    public PointOfInterestCursorTarget() { }

    /// <summary>
    /// Added when the active empire's bits overlap the point's interaction bits.
    /// </summary>
    private static readonly StaticString Interacted = "Interacted";

    /// <summary>
    /// Added once when a quest marker on this point belongs to a quest whose empire bits equal the
    /// active empire's.
    /// </summary>
    private static readonly StaticString QuestMarker = "QuestMarker";

    /// <summary>
    /// Added when the active empire converted the village or occupies the fortress here.
    /// </summary>
    private static readonly StaticString PlayerConverted = "PlayerConverted";

    /// <summary>
    /// Added when another empire converted the village or occupies the fortress here.
    /// </summary>
    private static readonly StaticString OtherPlayerConverted = "OtherPlayerConverted";

    /// <summary>
    /// Added when the converting or occupying empire also owns the city of the region the point is
    /// in.
    /// </summary>
    private static readonly StaticString InHisEmpireLandMouseCursorKey = "InHisEmpireLand";

    /// <summary>
    /// The point's type is turned into a string and looked up in the table. Example: a "Village"
    /// point maps to 0, so it returns false and can be highlighted unseen. Types absent from the
    /// table, or with no world entity bound, use the base rule.
    /// </summary>
    public override bool HighlightRequiresVisibility
    {
        get
        {
            if (this.WorldPointOfInterest != null)
            {
                var key = this.WorldPointOfInterest.PointOfInterest.Type.ToString();
                if (key != null)
                {
                    // The table is filled once on first read and reused by every instance
                    // afterwards.
                    if (typesNotRequiringVisibility == null)
                    {
                        Dictionary<string, int> dictionary = new Dictionary<string, int>(6);
                        dictionary.Add("QuestLocation", 0);
                        dictionary.Add("NavalQuestLocation", 0);
                        dictionary.Add("ResourceDeposit", 0);
                        dictionary.Add("Citadel", 0);
                        dictionary.Add("Facility", 0);
                        dictionary.Add("Village", 0);
                        typesNotRequiringVisibility = dictionary;
                    }

                    if (typesNotRequiringVisibility.TryGetValue(key, out var visibilityCode))
                    {
                        switch (visibilityCode)
                        {
                            case 0:
                                return false;
                        }
                    }
                }
            }

            return base.HighlightRequiresVisibility;
        }
    }

    /// <summary>
    /// Typed view of the inherited WorldEntity. It stays null until Start finds the sibling
    /// component.
    /// </summary>
    public WorldPointOfInterest WorldPointOfInterest
    {
        get
        {
            return this.WorldEntity;
        }
    }

    /// <summary>
    /// Keys build up in a fixed order, and each source can add any number of them. Losing the
    /// highlight removes all of the added keys at once.
    /// </summary>
    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        if (highlighted)
        {
            // The type value is added as a key first, ahead of the tags and the state-based keys.
            this.AddMouseKey(this.WorldPointOfInterest.PointOfInterest.Type);
            if (this.WorldPointOfInterest.PointOfInterest != null)
            {
                if (this.WorldPointOfInterest.PointOfInterest.SimulationObject != null && this.WorldPointOfInterest.PointOfInterest.SimulationObject.Tags != null)
                {
                    Tags tags = this.WorldPointOfInterest.PointOfInterest.SimulationObject.Tags;
                    int i;
                    // Every tag of the simulation object becomes its own key.
                    for (i = 0; i < tags.Length; i++)
                    {
                        this.AddMouseKey(tags[i]);
                    }
                }
                Cyrotor.Unity.Game.Empire empire = this.WorldPointOfInterest.PlayerControllerRepositoryService.ActivePlayerController.Empire;
                int bits = empire.Bits;
                int sharedBits;
                if (this.WorldPointOfInterest.PointOfInterest != null)
                {
                    // Any shared bit counts as interaction. Example: empire bits 0100 and
                    // interaction bits 0110 give 0100, which is nonzero, so Interacted is added.
                    sharedBits = (this.WorldPointOfInterest.PointOfInterest.Interaction.Bits & bits);
                    if (sharedBits != 0)
                    {
                        this.AddMouseKey(PointOfInterestCursorTarget.Interacted);
                    }
                }
                IGameService gameService = Services.GetService<IGameService>();
                IQuestManagementService questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
                Diagnostics.Assert(questManagementService != null);
                IQuestRepositoryService questRepositoryService = gameService.Game.Services.GetService<IQuestRepositoryService>();
                Diagnostics.Assert(questManagementService != null);
                // Stops at the first marker bound to this point whose quest matches. The match
                // needs exact equality of the bits, not overlap. Example: quest bits 0110 against
                // empire bits 0100 do not match.
                foreach (QuestMarker questMarker in questManagementService.GetMarkersByBoundTargetGUID(this.WorldPointOfInterest.PointOfInterest.GUID))
                {
                    if (questRepositoryService.TryGetValue(questMarker.QuestGUID, out Quest quest) && quest.EmpireBits == bits)
                    {
                        this.AddMouseKey(PointOfInterestCursorTarget.QuestMarker);
                        break;
                    }
                }
                // The village checks run only when the point's region has a minor empire. They use
                // that empire's BarbarianCouncil to find a village at this position.
                if (this.WorldPointOfInterest.PointOfInterest != null && this.WorldPointOfInterest.PointOfInterest.Region.MinorEmpire != null)
                {
                    BarbarianCouncil barbarianCouncil = this.WorldPointOfInterest.PointOfInterest.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
                    WorldPosition worldPosition = this.WorldPointOfInterest.PointOfInterest.WorldPosition;
                    Village villageAt = barbarianCouncil.GetVillageAt(worldPosition);
                    if (villageAt != null && villageAt.HasBeenConvertedBy != null)
                    {
                        // The converter is compared with the active empire by Index. A foreign
                        // converter also brings the diplomatic state name and possibly
                        // InHisEmpireLand.
                        if (villageAt.HasBeenConvertedBy.Index == empire.Index)
                        {
                            this.AddMouseKey(PointOfInterestCursorTarget.PlayerConverted);
                        }
                        else
                        {
                            this.AddMouseKey(PointOfInterestCursorTarget.OtherPlayerConverted);
                            DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
                            if (departmentOfForeignAffairs != null)
                            {
                                DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(villageAt.HasBeenConvertedBy);
                                if (diplomaticRelation != null)
                                {
                                    this.AddMouseKey(diplomaticRelation.State.Name);
                                }
                            }
                            Game game = gameService.Game as Game;
                            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
                            int regionIndex = worldPositionningService.GetRegionIndex(worldPosition);
                            // A negative index means no region, so the land check is skipped.
                            if (regionIndex >= 0)
                            {
                                Region region = game.World.Regions[regionIndex];
                                if (region.City != null && region.City.Empire != null && region.City.Empire.Index == villageAt.HasBeenConvertedBy.Index)
                                {
                                    this.AddMouseKey(PointOfInterestCursorTarget.InHisEmpireLandMouseCursorKey);
                                }
                            }
                        }
                    }
                }
                IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
                // The fortress checks run only when the content named by DownloadableContent16 is
                // shared and the region has a naval empire. The keys mirror the village case, with
                // the occupant in the converter's role.
                if (downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName) && this.WorldPointOfInterest.PointOfInterest != null && this.WorldPointOfInterest.PointOfInterest.Region.NavalEmpire != null)
                {
                    PirateCouncil pirateCouncil = this.WorldPointOfInterest.PointOfInterest.Region.NavalEmpire.GetAgency<PirateCouncil>();
                    WorldPosition worldPosition = this.WorldPointOfInterest.PointOfInterest.WorldPosition;
                    Fortress fortressAt = pirateCouncil.GetFortressAt(worldPosition);
                    if (fortressAt != null && fortressAt.Occupant != null)
                    {
                        if (fortressAt.Occupant.Index == empire.Index)
                        {
                            this.AddMouseKey(PointOfInterestCursorTarget.PlayerConverted);
                        }
                        else
                        {
                            this.AddMouseKey(PointOfInterestCursorTarget.OtherPlayerConverted);
                            DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
                            if (departmentOfForeignAffairs != null)
                            {
                                DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(fortressAt.Occupant);
                                if (diplomaticRelation != null)
                                {
                                    this.AddMouseKey(diplomaticRelation.State.Name);
                                }
                            }
                            Game game = gameService.Game as Game;
                            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
                            int regionIndex = worldPositionningService.GetRegionIndex(worldPosition);
                            if (regionIndex >= 0)
                            {
                                Region region = game.World.Regions[regionIndex];
                                if (region.City != null && region.City.Empire != null && region.City.Empire.Index == fortressAt.Occupant.Index)
                                {
                                    this.AddMouseKey(PointOfInterestCursorTarget.InHisEmpireLandMouseCursorKey);
                                }
                            }
                        }
                    }
                }
                // District keys for the tile under the point are added last, through the district
                // target's helper. Nothing is added if no district is there.
                DistrictWorldCursorTarget.AddMouseCursorKeyForDistrictHighlightIFN(this, this.WorldPosition);
            }
        }
        else
        {
            this.RemoveMouseKeyAdded();
        }
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
    }

    /// <summary>
    /// Tries the fortress, village and district cursors in that order and stops at the first
    /// switch. If none applies, the cursor stays as it is. The base handler runs after this choice.
    /// </summary>
    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        if (selected)
        {
            // Fetched at most once, by whichever branch needs it first, and then reused by the
            // later branches.
            IPlayerControllerRepositoryService playerControllerRepositoryService = null;
            // The loop body runs at most once, because the update step nulls gameService. It acts
            // as a block that a break can leave once a cursor has been set. It is skipped entirely
            // when the game is missing.
            for (IGameService gameService = Services.GetService<IGameService>(); gameService != null && gameService.Game != null; gameService = null)
            {
                IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
                if (downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName) && this.WorldPointOfInterest.PointOfInterest != null && this.WorldPointOfInterest.PointOfInterest.Region.NavalEmpire != null)
                {
                    PirateCouncil pirateCouncil = this.WorldPointOfInterest.PointOfInterest.Region.NavalEmpire.GetAgency<PirateCouncil>();
                    Fortress fortressAt = pirateCouncil.GetFortressAt(this.WorldPointOfInterest.PointOfInterest.WorldPosition);
                    if (fortressAt != null)
                    {
                        if (playerControllerRepositoryService == null)
                        {
                            playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        }
                        if (playerControllerRepositoryService != null)
                        {
                            Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController != null);
                            Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
                            // The fortress cursor is used only if this check allows the active
                            // empire to select the occupied fortress. Otherwise control falls
                            // through to the village branch.
                            if (FortressWorldCursor.CheckWhetherCanSelectOccupiedFortress((Empire)playerControllerRepositoryService.ActivePlayerController.Empire, fortressAt))
                            {
                                ICursorService cursorService = Services.GetService<ICursorService>();
                                if (cursorService != null)
                                {
                                    cursorService.ChangeCursor(typeof(FortressWorldCursor), new object[]
                                    {
                                        this,
                                        this.WorldPointOfInterest,
                                        fortressAt
                                    });
                                    // A fortress cursor is in place, so the village and district
                                    // attempts are skipped.
                                    break;
                                }
                            }
                        }
                    }
                }
                // Both the village and the district attempts sit inside this branch, so they run
                // only when the point's region has a minor empire.
                if (this.WorldPointOfInterest.PointOfInterest != null && this.WorldPointOfInterest.PointOfInterest.Region.MinorEmpire != null)
                {
                    BarbarianCouncil barbarianCouncil = this.WorldPointOfInterest.PointOfInterest.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
                    Village villageAt = barbarianCouncil.GetVillageAt(this.WorldPointOfInterest.PointOfInterest.WorldPosition);
                    if (villageAt != null)
                    {
                        if (playerControllerRepositoryService == null)
                        {
                            playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        }
                        if (playerControllerRepositoryService != null)
                        {
                            Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController != null);
                            Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
                            // The village cursor needs this check to pass for the active empire.
                            // Otherwise control goes on to the district lookup.
                            if (VillageWorldCursor.CheckWhetherCanSelectVillage((Empire)playerControllerRepositoryService.ActivePlayerController.Empire, villageAt))
                            {
                                ICursorService cursorService = Services.GetService<ICursorService>();
                                if (cursorService != null)
                                {
                                    cursorService.ChangeCursor(typeof(VillageWorldCursor), new object[]
                                    {
                                        this,
                                        this.WorldPointOfInterest,
                                        villageAt
                                    });
                                    break;
                                }
                            }
                        }
                    }
                    // A district under the point gets a district cursor only when the active
                    // empire owns it. The cursor receives the district and its city.
                    IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
                    if (worldPositionningService != null)
                    {
                        District district = worldPositionningService.GetDistrict(this.WorldPosition);
                        if (district != null)
                        {
                            if (playerControllerRepositoryService == null)
                            {
                                playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                            }
                            if (playerControllerRepositoryService != null)
                            {
                                Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController != null);
                                Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
                                if (playerControllerRepositoryService.ActivePlayerController.Empire.Index == district.Empire.Index)
                                {
                                    ICursorService cursorService = Services.GetService<ICursorService>();
                                    if (cursorService != null)
                                    {
                                        cursorService.ChangeCursor(typeof(DistrictWorldCursor), new object[]
                                        {
                                            this,
                                            district,
                                            district.City
                                        });
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Ends the single pass when no cursor was chosen.
                break;
            }
        }
        base.OnSelectionChanged(previouslySelected, selected);
    }

    /// <summary>
    /// The tooltip class is set once, after base initialisation, and the same value applies to
    /// every point-of-interest type.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.EditableTooltipClass = "PointOfInterest";
    }
}
