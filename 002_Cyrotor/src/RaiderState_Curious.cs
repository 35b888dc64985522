/*
 * Curious raider state, which waits until a naval empire's contender joins an encounter inside its
 * water region and then moves the raiders to Hostile or Afraid. Initialize subscribes to the
 * encounter repository's contender-change event. The handler sets a saved flag and unsubscribes
 * itself, and Release removes the subscription only if it is still held.
 * NeedToChangeTheCurrentState reads that flag and the pirate council's fortresses to pick the next
 * state.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;


public class RaiderState_Curious : RaiderState
{
    #region Constructors
    public RaiderState_Curious(RaidersRegionData regionData)
        : base(regionData)
    { }

    public static StaticString ReadonlyName = "RaiderState_Curious";

    #endregion

    #region fields

    private IEncounterRepositoryService encounterRepositoryService;
    private IWorldPositionningService worldPositionningSerivce;
    /// <summary>
    /// Once set to true it stays true, and it is saved and loaded through the
    /// MyRegionHaveBeenAttacked attribute.
    /// </summary>
    private bool myRegionHaveBeenAttacked;
    #endregion

    #region Properties

    public override StaticString Name
    {
        get
        {
            return ReadonlyName;
        }
    }

    #endregion

    #region Methods

    public override void Initialize()
    {
        base.Initialize();
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        this.encounterRepositoryService = gameService.Game.Services.GetService<IEncounterRepositoryService>();
        this.worldPositionningSerivce = gameService.Game.Services.GetService<IWorldPositionningService>();
        // Without an encounter repository no attack can be seen, so the flag is set at once and
        // the state leaves Curious on its next check.
        if (this.encounterRepositoryService == null)
        {
            this.myRegionHaveBeenAttacked = true;
        }
        else
        {
            this.encounterRepositoryService.OneEncounterContenderCollectionChange += new EventHandler<ContenderCollectionChangeEventArgs>(this.EncounterRepositoryService_OneEncounterContenderCollectionChange);
        }
    }

    public override void Begin()
    {
        base.Begin();
    }
    public override void End()
    {
        base.End();
    }
    public override void Release()
    {
        base.Release();
        // The handler clears this reference after it unsubscribes, so this only runs while the
        // subscription is still in place. A new delegate over the same method and target compares
        // equal, which is what lets -= remove it.
        if (this.encounterRepositoryService != null)
        {
            this.encounterRepositoryService.OneEncounterContenderCollectionChange -= new EventHandler<ContenderCollectionChangeEventArgs>(this.EncounterRepositoryService_OneEncounterContenderCollectionChange);
            this.encounterRepositoryService = null;
        }
    }

    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        if (base.NeedToChangeTheCurrentState(out nextStateName))
        {
            return true;
        }
        if (myRegionHaveBeenAttacked)
        {
            nextStateName = RaiderState_Hostile.ReadonlyName;
            PirateCouncil pirateCouncil = RegionData.WaterRegion.NavalEmpire.GetAgency<PirateCouncil>();
            // Without a pirate council the method reports no change, even though nextStateName
            // already holds Hostile.
            if (pirateCouncil == null)
            {
                return false;
            }
            int fortressCount = 0;
            // Counts fortresses up to the first occupied one, which sends the raiders to Afraid. A
            // region whose single fortress is free also goes Afraid. For example, one free
            // fortress gives a count of 1 and Afraid, two free ones give 2 and Hostile, and no
            // fortresses gives 0 and Hostile.
            foreach (Fortress fortress in pirateCouncil.GetRegionFortresses(RegionData.WaterRegionIndex))
            {
                if (fortress.IsOccupied)
                {
                    nextStateName = RaiderState_Afraid.ReadonlyName;
                    break;
                }
                fortressCount++;
            }
            if (fortressCount == 1)
            {
                nextStateName = RaiderState_Afraid.ReadonlyName;
            }
            return true;
        }

        return false;
    }

    public override void ReadXml(XmlReader reader)
    {
        // The attribute is read before base.ReadXml runs, matching WriteXml, which writes it ahead
        // of the base content.
        this.myRegionHaveBeenAttacked = reader.GetAttribute<bool>("MyRegionHaveBeenAttacked");
        base.ReadXml(reader);
    }
    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<bool>("MyRegionHaveBeenAttacked", this.myRegionHaveBeenAttacked);
        base.WriteXml(writer);
    }
    #endregion

    #region Events

    private void EncounterRepositoryService_OneEncounterContenderCollectionChange(object sender, ContenderCollectionChangeEventArgs e)
    {
        // Only added contenders matter, and only those that belong to a naval empire.
        if (e.Action != ContenderCollectionChangeAction.Add)
        {
            return;
        }
        if (!(e.Contender.Empire is NavalEmpire))
        {
            return;
        }

        // be sure it concern our region
        int regionIndex = worldPositionningSerivce.GetRegionIndex(e.Contender.WorldPosition);
        if (this.RegionData.WaterRegionIndex != regionIndex)
        {
            return;
        }
        // The first matching attack ends the listening: the handler detaches itself and drops the
        // repository, so later encounters and Release do nothing.
        this.myRegionHaveBeenAttacked = true;
        this.encounterRepositoryService.OneEncounterContenderCollectionChange -= new EventHandler<ContenderCollectionChangeEventArgs>(this.EncounterRepositoryService_OneEncounterContenderCollectionChange);
        this.encounterRepositoryService = null;
    }

    #endregion
}
