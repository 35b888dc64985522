/*
 * Tracks the empire's seafaring armies on the naval AI side. It keeps one region record and one
 * commander for each ocean region, and one wrapper per qualifying army. Initialize builds the
 * regions, then the commanders, then the armies, and registers four passes on the AI entity. Those
 * passes rebuild neighbour links, regenerate tasks and refresh armies each round, while a defense
 * event adds or drops army wrappers between passes. Subclasses supply the concrete region, army
 * and commander objects, plus the region updates and army-based tasks. Region records and
 * army-to-commander links are saved and restored through XML.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Empire;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Xml;

public abstract class AILayer_BaseNavy : AILayer
{
    protected IWorldPositionningService worldPositionningService;
    protected IAIDataRepositoryAIHelper aiDataRepositoryHelper;
    protected IVisibilityService visibilityService;
    /// <summary>
    /// Set in Initialize from the game service; the subclasses read it.
    /// </summary>
    protected Game game;
    /// <summary>
    /// Supplies the army list and the collection-change event; it is null after Release.
    /// </summary>
    private DepartmentOfDefense departmentOfDefense;
    /// <summary>
    /// Prefix for the pass names registered in Initialize, so each layer's passes get their own
    /// names.
    /// </summary>
    private string layerName;

    /// <summary>
    /// Holds at most one commander per water region index, because CreateNeededCommanders skips any
    /// region that already has one.
    /// </summary>
    private List<BaseNavyCommander> navyCommanders = new List<BaseNavyCommander>();

    /// <summary>
    /// Holds one wrapper per army GUID; entries are added by CreateNeededArmies and the defense
    /// event, and removed when the army no longer exists.
    /// </summary>
    private List<BaseNavyArmy> armies = new List<BaseNavyArmy>();

    /// <summary>
    /// Holds one record per ocean region, keyed by WaterRegionIndex.
    /// </summary>
    private List<BaseNavyRegionData> navyRegions = new List<BaseNavyRegionData>();


    public AILayer_BaseNavy(string layerName)
    {
        this.layerName = layerName;
    }

    /// <summary>
    /// Loading creates no regions or armies. Each saved entry is matched by region index or
    /// garrison GUID against objects already in the lists, and entries with no match are skipped
    /// whole.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        if (reader.IsStartElement("RegionData"))
        {
            int regionCount = reader.GetAttribute<int>("RegionCount");
            reader.ReadStartElement("RegionData");
            for (int i = 0; i < regionCount; i++)
            {
                // The key attribute must be read while the reader still sits on the Region start
                // tag, before the element is consumed.
                int regionIndex = reader.GetAttribute<int>("RegionIndex");
                BaseNavyRegionData regionData = this.NavyRegions.Find((BaseNavyRegionData match) => match.WaterRegionIndex == regionIndex);
                if (regionData == null)
                {
                    reader.Skip("Region");
                }
                else
                {
                    reader.ReadElementSerializable<BaseNavyRegionData>("Region", ref regionData);
                }
            }
            reader.ReadEndElement("RegionData");
        }
        if (reader.IsStartElement("NavyArmies"))
        {
            int armyCount = reader.GetAttribute<int>("ArmyCount");
            reader.ReadStartElement("NavyArmies");
            for (int i = 0; i < armyCount; i++)
            {
                GameEntityGUID armyGuid = (GameEntityGUID)reader.GetAttribute<ulong>("GarrisonGuid");
                BaseNavyArmy armyGarrison = this.armies.Find((BaseNavyArmy match) => match.Garrison.GUID == armyGuid);
                if (armyGarrison == null)
                {
                    reader.Skip("Army");
                }
                else
                {
                    // The commander is found by the saved region index and attached before the
                    // army's own serialized content is read; if no commander matches, the army
                    // keeps whatever commander it had.
                    int regionIndex = reader.GetAttribute<int>("CommanderRegionIndex");
                    BaseNavyCommander commander = this.NavyCommanders.Find((BaseNavyCommander match) => match.RegionData.WaterRegionIndex == regionIndex);

                    if (commander != null)
                    {
                        armyGarrison.AssignCommander(commander);
                    }
                    reader.ReadElementSerializable<BaseNavyArmy>("Army", ref armyGarrison);
                }
            }
            reader.ReadEndElement("NavyArmies");
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        if (this.NavyRegions != null)
        {
            writer.WriteStartElement("RegionData");
            // The count written here drives the read loop, so it must equal the number of Region
            // elements that follow.
            writer.WriteAttributeString<int>("RegionCount", this.NavyRegions.Count);
            for (int i = 0; i < this.NavyRegions.Count; i++)
            {
                BaseNavyRegionData regionData = this.NavyRegions[i];
                writer.WriteElementSerializable<BaseNavyRegionData>("Region", ref regionData);
            }
            writer.WriteEndElement();
        }

        if (this.armies != null)
        {
            writer.WriteStartElement("NavyArmies");
            writer.WriteAttributeString<int>("ArmyCount", this.armies.Count);
            for (int i = 0; i < this.armies.Count; i++)
            {
                BaseNavyArmy navyArmy = this.armies[i];
                writer.WriteElementSerializable<BaseNavyArmy>("Army", ref navyArmy);
            }
            writer.WriteEndElement();
        }
    }

    public List<BaseNavyRegionData> NavyRegions
    {
        get
        {
            return this.navyRegions;
        }
    }

    public List<BaseNavyCommander> NavyCommanders
    {
        get
        {
            return this.navyCommanders;
        }
    }


    public List<BaseNavyArmy> Armies
    {
        get
        {
            return this.armies;
        }
    }

    /// <summary>
    /// The result is copied onto every army wrapper's IsActive flag, at creation and whenever the
    /// AI player state changes.
    /// </summary>
    public override bool IsActive()
    {
        return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
    }


    /// <summary>
    /// Returns null when the army has no wrapper in this layer.
    /// </summary>
    public BaseNavyArmy GetNavyArmy(Army army)
    {
        return armies.Find(match => (match.Garrison != null && match.Garrison.GUID == army.GUID));
    }

    /// <summary>
    /// Order matters here. Commanders are built from navyRegions and linked to them, so region data
    /// must exist first. Armies come last, so that later refreshes can find commanders for them.
    /// </summary>
    public override System.Collections.IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);

        this.AIEntity.AIPlayer.AIPlayerStateChange += this.AIPlayer_AIPlayerStateChange;

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        this.game = gameService.Game as global::Game;
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        this.visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
        this.aiDataRepositoryHelper = global::AIScheduler.Services.GetService<global::IAIDataRepositoryAIHelper>();

        // get armies
        this.departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
        this.departmentOfDefense.ArmiesCollectionChange += this.Defense_ArmiesCollectionChange;

        #region register passes
        // Each pass is named after the layer, so two layers on the same entity do not clash.
        this.AIEntity.RegisterPass(global::AIEntity.Passes.RefreshObjectives.ToString(), this.layerName + "_RefreshObjectives", new global::AIEntity.AIAction(this.RefreshObjectives), this);
        this.AIEntity.RegisterPass(global::AIEntity.Passes.CheckCommanders.ToString(), this.layerName + "_CheckCommanders", new global::AIEntity.AIAction(this.CheckCommanders), this);
        this.AIEntity.RegisterPass(global::AIEntity.Passes.RefreshCommanders.ToString(), this.layerName + "_RefreshCommanders", new global::AIEntity.AIAction(this.RefreshCommanders), this);
        this.AIEntity.RegisterPass(global::AIEntity.Passes.CreateLocalNeeds.ToString(), this.layerName + "_CreateLocalNeedsPass", new global::AIEntity.AIAction(this.CreateLocalNeeds), this);
        #endregion

        this.CreateNeededRegionData();
        this.CreateNeededCommanders();
        this.CreateNeededArmies();
    }

    /// <summary>
    /// Both event handlers are unhooked first, so neither can add a wrapper or touch one while the
    /// lists are being released and cleared.
    /// </summary>
    public override void Release()
    {
        this.AIEntity.AIPlayer.AIPlayerStateChange -= this.AIPlayer_AIPlayerStateChange;

        if (this.departmentOfDefense != null)
        {
            this.departmentOfDefense.ArmiesCollectionChange -= this.Defense_ArmiesCollectionChange;
            this.departmentOfDefense = null;
        }

        base.Release();

        for (int index = 0; index < this.armies.Count; index++)
        {
            this.armies[index].Release();
        }

        this.armies.Clear();

        for (int index = 0; index < this.navyCommanders.Count; index++)
        {
            this.navyCommanders[index].Release();
        }

        this.navyCommanders.Clear();

        this.navyRegions.Clear();

        this.worldPositionningService = null;
        this.visibilityService = null;
        this.aiDataRepositoryHelper = null;
    }

    /// <summary>
    /// Refreshes subclass region data, then removes wrappers whose garrison is null or no longer
    /// known to the department of defense. It then adds wrappers for new qualifying armies and
    /// refreshes every army.
    /// </summary>
    protected override void RefreshObjectives(StaticString context, StaticString pass)
    {
        base.RefreshObjectives(context, pass);
        this.UpdateRegionData();
        // Walking backwards lets RemoveAt run without skipping the element that shifts into the
        // freed slot.
        for (int index = this.armies.Count - 1; index >= 0; index--)
        {
            if ((this.armies[index].Garrison == null) || (this.departmentOfDefense.ExistsArmy(this.armies[index].Garrison.GUID) == false))
            {
                this.armies[index].Release();
                this.armies.RemoveAt(index);
            }
        }

        this.CreateNeededArmies();

        for (int index = this.armies.Count - 1; index >= 0; index--)
        {
            this.RefreshArmy(this.armies[index]);
        }
    }

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {   
        base.CreateLocalNeeds(context, pass);
    }
    protected virtual void CheckCommanders(StaticString context, StaticString pass)
    {   
    }

    /// <summary>
    /// The steps run in order. Missing commanders are created, and each commander's neighbour list
    /// is rebuilt before it generates tasks. Armies are refreshed so they have a commander and role
    /// before army-based tasks are made. Each army then validates its main task.
    /// </summary>
    protected virtual void RefreshCommanders(StaticString context, StaticString pass)
    {
        this.CreateNeededCommanders();

        for (int i = 0; i < this.navyCommanders.Count; i++)
        {
            this.UpdateNeighbouringCommanders(this.navyCommanders[i]);
            this.navyCommanders[i].GenerateNavyTasks();
        }

        for (int index = this.armies.Count - 1; index >= 0; index--)
        {
            this.RefreshArmy(this.armies[index]);
        }

        this.GenerateArmyBasedTasks();

        for (int index = this.armies.Count - 1; index >= 0; index--)
        {
            this.armies[index].ValidateMainTask();
        }
    }

    /// <summary>
    /// Adds a record for each ocean region that lacks one and sorts its bordering regions into
    /// water and land lists. It then attaches the pirate fortresses that stand in tracked ocean
    /// regions.
    /// </summary>
    protected virtual void CreateNeededRegionData()
    {

        for (int index = 0; index < this.worldPositionningService.World.Regions.Length; index++)
        {
            Region region = this.worldPositionningService.World.Regions[index];
            if (!(this.worldPositionningService.World.Regions[index].IsOcean))
            {
                continue;
            }

            // The loop index is the region's position in World.Regions, and it serves as the
            // WaterRegionIndex key.
            BaseNavyRegionData regionData = this.NavyRegions.Find((BaseNavyRegionData match) => match.WaterRegionIndex == index);
            if (regionData == null)
            {
                regionData = this.InstanciateRegionData(region);

                for (int indexBorders = 0; indexBorders < region.Borders.Length; indexBorders++)
                {
                    // For example, a border with NeighbourRegionIndex 7 looks up Regions[7]; if
                    // that region is ocean it goes into the water list, otherwise into the land
                    // list.
                    Region neighbourRegion = this.worldPositionningService.World.Regions[region.Borders[indexBorders].NeighbourRegionIndex];
                    if (neighbourRegion.IsOcean)
                    {
                        regionData.NeighbouringWaterRegions.Add(neighbourRegion);
                    }
                    else
                    {
                        regionData.NeighbouringLandRegions.Add(neighbourRegion);
                    }
                }

                this.NavyRegions.Add(regionData);
            }
        }

        PirateCouncil pirateCouncil = null;

        // ok I need to find a naval player
        
        for (int i = 0; i < game.Empires.Length; i++)
        {
            global::NavalEmpire navalEmpire = game.Empires[i] as global::NavalEmpire;
            if (navalEmpire != null)
            {
                // I have found it!
                pirateCouncil = navalEmpire.GetAgency<PirateCouncil>();
                break;
            }
        }

        if (pirateCouncil != null)
        {
            
            for (int index = 0; index < pirateCouncil.Fortresses.Count; index++)
            {
                // A fortress whose region has no record in NavyRegions is skipped.
                BaseNavyRegionData regionData = this.NavyRegions.Find((BaseNavyRegionData match) => pirateCouncil.Fortresses[index].Region.Index == match.WaterRegionIndex);
                if (regionData == null)
                {
                    continue;
                }

                // Fortresses are appended with no duplicate check.
                regionData.RegionFortress.Add(pirateCouncil.Fortresses[index]);
            }
        }
    }

    /// <summary>
    /// An army without a commander gets the one FindArmyCommander returns, which can be null. The
    /// army's behaviour is then marked to run again before its state and role are updated.
    /// </summary>
    protected virtual void RefreshArmy(BaseNavyArmy army)
    {
        if (army.Commander == null)
        {
            army.AssignCommander(this.FindArmyCommander(army));

        }

        army.BehaviorState = ArmyWithTask.ArmyBehaviorState.NeedRun;
        army.UpdateState();
        army.UpdateRole();
    }

    /// <summary>
    /// Prefers the commander of the region the army stands in. Otherwise it picks the commander
    /// whose region barycenter is nearest. For example, with commanders at distances 5 and 8 it
    /// returns the one at 5; on a tie the first in the list is kept. It returns null when there are
    /// no commanders.
    /// </summary>
    protected virtual BaseNavyCommander FindArmyCommander(BaseNavyArmy army)
    {
        int regionIndex = this.worldPositionningService.GetRegionIndex(army.Garrison.WorldPosition);
        BaseNavyCommander baseNavyCommander = this.navyCommanders.Find((BaseNavyCommander match) => match.RegionData.WaterRegionIndex == regionIndex);
        if (baseNavyCommander != null)
        {
            return baseNavyCommander;
        }

        int minDistance = int.MaxValue;
        for (int i = 0; i < this.NavyCommanders.Count; i++)
        {
            int distance = this.worldPositionningService.GetDistance(army.Garrison.WorldPosition, this.navyCommanders[i].RegionData.WaterRegion.Barycenter);
            if (distance < minDistance)
            {
                minDistance = distance;
                baseNavyCommander = this.NavyCommanders[i];
            }
        }

        return baseNavyCommander;
    }

    protected virtual void AIPlayer_AIPlayerStateChange(object sender, System.EventArgs e)
    {
        for (int index = 0; index < this.Armies.Count; index++)
        {
            this.armies[index].IsActive = this.IsActive();
        }
    }

    /// <summary>
    /// Wraps every defense army that has seafaring units and at least one standard unit, is not a
    /// catspaw, and is not already tracked by GUID.
    /// </summary>
    private void CreateNeededArmies()
    {
        for (int index = 0; index < this.departmentOfDefense.Armies.Count; index++)
        {
            if (!(this.departmentOfDefense.Armies[index].HasSeafaringUnits() &&
                this.departmentOfDefense.Armies[index].StandardUnits.Count > 0))
            {
                continue;
            }
            if ((this.departmentOfDefense.Armies[index].HasCatspaw))
            {
                continue;
            }

            if (!this.armies.Exists(match => (match.Garrison != null && match.Garrison.GUID == this.departmentOfDefense.Armies[index].GUID)))
            {
                // Garrison and IsActive are set before Initialize so the wrapper can use them
                // during setup.
                BaseNavyArmy army = this.InstanciateNavyArmy(this.departmentOfDefense.Armies[index]);
                army.Garrison = this.departmentOfDefense.Armies[index];
                army.IsActive = this.IsActive();

                army.Initialize();

                this.armies.Add(army);
            }
        }
    }

    /// <summary>
    /// Creates a commander for each region record that has none. Its RegionData and Owner are set
    /// before Initialize, and the region is then linked back to its commander.
    /// </summary>
    private void CreateNeededCommanders()
    {
        for (int index = 0; index < this.navyRegions.Count; index++)
        {
            if (this.navyCommanders.Exists(match => match.RegionData.WaterRegionIndex == this.navyRegions[index].WaterRegionIndex))
            {
                continue;
            }

            BaseNavyCommander commander = this.InstanciateNavyCommander(this.navyRegions[index]);
            commander.RegionData = this.navyRegions[index];
            commander.Owner = this.AIEntity.Empire;
            commander.Initialize();

            this.navyRegions[index].RegionCommander = commander;
            
            this.navyCommanders.Add(commander);
        }
    }

    /// <summary>
    /// On add, a non-catspaw army with seafaring units is wrapped and refreshed at once, so it has
    /// a commander and role before the next pass. On remove, the matching wrapper is released and
    /// dropped.
    /// </summary>
    private void Defense_ArmiesCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action == CollectionChangeAction.Add)
        {
            Army army = e.Element as Army;
            if (army == null)
            {
                return;

            }
            if ((army.HasCatspaw))
            {
                return;
            }

            if (!(army.HasSeafaringUnits()))
            {
                return;
            }

            BaseNavyArmy armyAI = InstanciateNavyArmy(army);
            armyAI.Garrison = army;
            armyAI.IsActive = IsActive();

            armyAI.Initialize();

            this.armies.Add(armyAI);

            this.RefreshArmy(armyAI);
        }
        else if (e.Action == CollectionChangeAction.Remove)
        {
            Army removedArmy = e.Element as Army;
            if (removedArmy == null)
            {
                return;
            }

            BaseNavyArmy army = this.armies.Find(match => match.Garrison.GUID == removedArmy.GUID);
            if (army != null)
            {
                army.Release();
                this.armies.Remove(army);
            }
        }
    }

    /// <summary>
    /// This update the list of the neighbouring commanders of a commander
    /// </summary>
    /// <param name="commander"></param>
    private void UpdateNeighbouringCommanders(BaseNavyCommander commander)
    {

        // The list is rebuilt from scratch so commanders no longer adjacent do not linger; a
        // neighbouring water region with no commander is skipped.
        commander.NeighbouringCommanders.Clear();
        for (int i = 0; i < commander.RegionData.NeighbouringWaterRegions.Count; i++)
        {
            BaseNavyCommander neighbouringCommander = this.navyCommanders.Find(match => match.RegionData.WaterRegionIndex == commander.RegionData.NeighbouringWaterRegions[i].Index);
            if (neighbouringCommander == null)
            {
                continue;
            }

            commander.NeighbouringCommanders.Add(neighbouringCommander);
        }
    }

    /// <summary>
    /// Called from RefreshCommanders after every army has been refreshed and before main tasks are
    /// validated.
    /// </summary>
    protected abstract void GenerateArmyBasedTasks();

    /// <summary>
    /// Called once for each ocean region lacking a record; the caller then fills the neighbour
    /// lists of the returned object.
    /// </summary>
    protected abstract BaseNavyRegionData InstanciateRegionData(Region waterRegion);

    /// <summary>
    /// The caller sets Garrison and IsActive on the result and then calls Initialize.
    /// </summary>
    protected abstract BaseNavyArmy InstanciateNavyArmy(Army army);

    /// <summary>
    /// The caller sets RegionData and Owner on the result, then calls Initialize.
    /// </summary>
    protected abstract BaseNavyCommander InstanciateNavyCommander(BaseNavyRegionData regionData);

    /// <summary>
    /// Runs at the start of every RefreshObjectives pass, before dead armies are pruned.
    /// </summary>
    protected abstract void UpdateRegionData();
}
