using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cursor target for points of interest: villages, fortresses, quest locations and districts built
/// on them. Hovering adds keys for type, tags, interaction, quests, conversion and territory.
/// </summary>
public class PointOfInterestCursorTarget : EntityWorldCursorTarget<WorldPointOfInterest>
{
    /// <summary>
    /// Filled lazily once and shared by all instances. Every listed type maps to 0, meaning it
    /// stays highlightable without visibility.
    /// </summary>
    private static Dictionary<string, int> typesNotRequiringVisibility;

    public PointOfInterestCursorTarget() { }

    private static readonly StaticString Interacted = "Interacted";

    private static readonly StaticString QuestMarker = "QuestMarker";

    private static readonly StaticString PlayerConverted = "PlayerConverted";

    private static readonly StaticString OtherPlayerConverted = "OtherPlayerConverted";

    private static readonly StaticString InHisEmpireLandMouseCursorKey = "InHisEmpireLand";

    public override bool HighlightRequiresVisibility
    {
        get
        {
            if (this.WorldPointOfInterest != null)
            {
                // Keyed on the type's string form, so a new type needs its exact name here.
                var key = this.WorldPointOfInterest.PointOfInterest.Type.ToString();
                if (key != null)
                {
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

                    // A type not in the table falls back to the base visibility rule.
                    if (typesNotRequiringVisibility.TryGetValue(key, out var num))
                    {
                        switch (num)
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

    public WorldPointOfInterest WorldPointOfInterest
    {
        get
        {
            return this.WorldEntity;
        }
    }

    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        if (highlighted)
        {
            // The type key is added before the tags, interaction, quest and conversion keys.
            this.AddMouseKey(this.WorldPointOfInterest.PointOfInterest.Type);
            if (this.WorldPointOfInterest.PointOfInterest != null)
            {
                if (this.WorldPointOfInterest.PointOfInterest.SimulationObject != null && this.WorldPointOfInterest.PointOfInterest.SimulationObject.Tags != null)
                {
                    Tags tags = this.WorldPointOfInterest.PointOfInterest.SimulationObject.Tags;
                    int i;
                    for (i = 0; i < tags.Length; i++)
                    {
                        this.AddMouseKey(tags[i]);
                    }
                }
                Cyrotor.Unity.Game.Empire empire = this.WorldPointOfInterest.PlayerControllerRepositoryService.ActivePlayerController.Empire;
                int bits = empire.Bits;
                int num;
                if (this.WorldPointOfInterest.PointOfInterest != null)
                {
                    // Empire.Bits is masked against the interaction bits, so any shared bit marks
                    // the point as interacted by the active empire. For example, 0b0100 & 0b0110
                    // gives nonzero.
                    num = (this.WorldPointOfInterest.PointOfInterest.Interaction.Bits & bits);
                    if (num != 0)
                    {
                        this.AddMouseKey(PointOfInterestCursorTarget.Interacted);
                    }
                }
                IGameService service = Services.GetService<IGameService>();
                IQuestManagementService service2 = service.Game.Services.GetService<IQuestManagementService>();
                Diagnostics.Assert(service2 != null);
                IQuestRepositoryService service3 = service.Game.Services.GetService<IQuestRepositoryService>();
                Diagnostics.Assert(service2 != null);
                // Only one quest marker key is added, even when several of the active empire's
                // quests point here.
                foreach (QuestMarker current in service2.GetMarkersByBoundTargetGUID(this.WorldPointOfInterest.PointOfInterest.GUID))
                {
                    // The match needs EmpireBits to be exactly the active empire's bits, not just
                    // to overlap them.
                    if (service3.TryGetValue(current.QuestGUID, out Quest quest) && quest.EmpireBits == bits)
                    {
                        this.AddMouseKey(PointOfInterestCursorTarget.QuestMarker);
                        break;
                    }
                }
                // A minor empire in the region means a possible village. Conversion keys mirror
                // the army rules: own conversion, or else other-player, diplomacy and a territory
                // key when the region's city belongs to the converter.
                if (this.WorldPointOfInterest.PointOfInterest != null && this.WorldPointOfInterest.PointOfInterest.Region.MinorEmpire != null)
                {
                    BarbarianCouncil agency = this.WorldPointOfInterest.PointOfInterest.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
                    WorldPosition worldPosition = this.WorldPointOfInterest.PointOfInterest.WorldPosition;
                    Village villageAt = agency.GetVillageAt(worldPosition);
                    if (villageAt != null && villageAt.HasBeenConvertedBy != null)
                    {
                        if (villageAt.HasBeenConvertedBy.Index == empire.Index)
                        {
                            this.AddMouseKey(PointOfInterestCursorTarget.PlayerConverted);
                        }
                        else
                        {
                            this.AddMouseKey(PointOfInterestCursorTarget.OtherPlayerConverted);
                            DepartmentOfForeignAffairs agency2 = empire.GetAgency<DepartmentOfForeignAffairs>();
                            if (agency2 != null)
                            {
                                DiplomaticRelation diplomaticRelation = agency2.GetDiplomaticRelation((Empire)villageAt.HasBeenConvertedBy);
                                if (diplomaticRelation != null)
                                {
                                    this.AddMouseKey(diplomaticRelation.State.Name);
                                }
                            }
                            Game game = service.Game as Game;
                            IWorldPositionningService service4 = service.Game.Services.GetService<IWorldPositionningService>();
                            int regionIndex = service4.GetRegionIndex(worldPosition);
                            if (regionIndex >= 0)
                            {
                                Region region = game.World.Regions[regionIndex];
                                // The territory key here refers to the converting empire's land,
                                // not the viewer's.
                                if (region.City != null && region.City.Empire != null && region.City.Empire.Index == villageAt.HasBeenConvertedBy.Index)
                                {
                                    this.AddMouseKey(PointOfInterestCursorTarget.InHisEmpireLandMouseCursorKey);
                                }
                            }
                        }
                    }
                }
                // Fortress keys are checked only when the named downloadable content is shared,
                // and they reuse the conversion keys for the occupant.
                IDownloadableContentService service5 = Services.GetService<IDownloadableContentService>();
                if (service5.IsShared(DownloadableContent16.ReadOnlyName) && this.WorldPointOfInterest.PointOfInterest != null && this.WorldPointOfInterest.PointOfInterest.Region.NavalEmpire != null)
                {
                    PirateCouncil agency3 = this.WorldPointOfInterest.PointOfInterest.Region.NavalEmpire.GetAgency<PirateCouncil>();
                    WorldPosition worldPosition2 = this.WorldPointOfInterest.PointOfInterest.WorldPosition;
                    Fortress fortressAt = agency3.GetFortressAt(worldPosition2);
                    if (fortressAt != null && fortressAt.Occupant != null)
                    {
                        if (fortressAt.Occupant.Index == empire.Index)
                        {
                            this.AddMouseKey(PointOfInterestCursorTarget.PlayerConverted);
                        }
                        else
                        {
                            this.AddMouseKey(PointOfInterestCursorTarget.OtherPlayerConverted);
                            DepartmentOfForeignAffairs agency4 = empire.GetAgency<DepartmentOfForeignAffairs>();
                            if (agency4 != null)
                            {
                                DiplomaticRelation diplomaticRelation2 = agency4.GetDiplomaticRelation((Empire)fortressAt.Occupant);
                                if (diplomaticRelation2 != null)
                                {
                                    this.AddMouseKey(diplomaticRelation2.State.Name);
                                }
                            }
                            Game game2 = service.Game as Game;
                            IWorldPositionningService service6 = service.Game.Services.GetService<IWorldPositionningService>();
                            int regionIndex2 = service6.GetRegionIndex(worldPosition2);
                            if (regionIndex2 >= 0)
                            {
                                Region region2 = game2.World.Regions[regionIndex2];
                                if (region2.City != null && region2.City.Empire != null && region2.City.Empire.Index == fortressAt.Occupant.Index)
                                {
                                    this.AddMouseKey(PointOfInterestCursorTarget.InHisEmpireLandMouseCursorKey);
                                }
                            }
                        }
                    }
                }
                // A point of interest can lie on a district, so district keys are added on top.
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
    /// The for loop runs at most once and works as a breakable block. The first successful cursor
    /// change ends it, in priority order: fortress, then village, then an owned district. If none
    /// applies, the cursor is left unchanged.
    /// </summary>
    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        if (selected)
        {
            // The player controller service is fetched lazily and shared between the three checks.
            IPlayerControllerRepositoryService service = null;
            for (IGameService service2 = Services.GetService<IGameService>(); service2 != null && service2.Game != null; service2 = null)
            {
                IDownloadableContentService service3 = Services.GetService<IDownloadableContentService>();
                if (service3.IsShared(DownloadableContent16.ReadOnlyName) && this.WorldPointOfInterest.PointOfInterest != null && this.WorldPointOfInterest.PointOfInterest.Region.NavalEmpire != null)
                {
                    PirateCouncil agency = this.WorldPointOfInterest.PointOfInterest.Region.NavalEmpire.GetAgency<PirateCouncil>();
                    Fortress fortressAt = agency.GetFortressAt(this.WorldPointOfInterest.PointOfInterest.WorldPosition);
                    if (fortressAt != null)
                    {
                        if (service == null)
                        {
                            service = service2.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        }
                        if (service != null)
                        {
                            Diagnostics.Assert(service.ActivePlayerController != null);
                            Diagnostics.Assert(service.ActivePlayerController.Empire != null);
                            if (FortressWorldCursor.CheckWhetherCanSelectOccupiedFortress((Empire)service.ActivePlayerController.Empire, fortressAt))
                            {
                                ICursorService service4 = Services.GetService<ICursorService>();
                                if (service4 != null)
                                {
                                    service4.ChangeCursor(typeof(FortressWorldCursor), new object[]
                                    {
                                        this,
                                        this.WorldPointOfInterest,
                                        fortressAt
                                    });
                                    break;
                                }
                            }
                        }
                    }
                }
                if (this.WorldPointOfInterest.PointOfInterest != null && this.WorldPointOfInterest.PointOfInterest.Region.MinorEmpire != null)
                {
                    BarbarianCouncil agency2 = this.WorldPointOfInterest.PointOfInterest.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
                    Village villageAt = agency2.GetVillageAt(this.WorldPointOfInterest.PointOfInterest.WorldPosition);
                    if (villageAt != null)
                    {
                        if (service == null)
                        {
                            service = service2.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        }
                        if (service != null)
                        {
                            Diagnostics.Assert(service.ActivePlayerController != null);
                            Diagnostics.Assert(service.ActivePlayerController.Empire != null);
                            if (VillageWorldCursor.CheckWhetherCanSelectVillage((Empire)service.ActivePlayerController.Empire, villageAt))
                            {
                                ICursorService service5 = Services.GetService<ICursorService>();
                                if (service5 != null)
                                {
                                    service5.ChangeCursor(typeof(VillageWorldCursor), new object[]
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
                    // District selection is only tried when the region has a minor empire.
                    IWorldPositionningService service6 = service2.Game.Services.GetService<IWorldPositionningService>();
                    if (service6 != null)
                    {
                        District district = service6.GetDistrict(this.WorldPosition);
                        if (district != null)
                        {
                            if (service == null)
                            {
                                service = service2.Game.Services.GetService<IPlayerControllerRepositoryService>();
                            }
                            if (service != null)
                            {
                                Diagnostics.Assert(service.ActivePlayerController != null);
                                Diagnostics.Assert(service.ActivePlayerController.Empire != null);
                                // Only districts owned by the active empire open the district
                                // cursor from here.
                                if (service.ActivePlayerController.Empire.Index == district.Empire.Index)
                                {
                                    ICursorService service7 = Services.GetService<ICursorService>();
                                    if (service7 != null)
                                    {
                                        service7.ChangeCursor(typeof(DistrictWorldCursor), new object[]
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
                break;
            }
        }
        // The base is called last, after any cursor change.
        base.OnSelectionChanged(previouslySelected, selected);
    }

    protected override void Awake()
    {
        base.Awake();
        // Sets the tooltip class once on wake, before any hover.
        this.EditableTooltipClass = "PointOfInterest";
    }
}
