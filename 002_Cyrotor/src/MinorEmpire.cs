/*
 * Runs a minor faction's empire. It adds its own set of agencies, picks a unit design it may
 * build, fills its villages' garrisons with starting units, and saves the region it belongs to.
 * CreateAgencies registers the agencies first. OnInitialize then fetches the barbarian council and
 * the defense department and looks up a design. GenerateStartingUnits relies on both being in
 * place. ReadXml and WriteXml round-trip the region index and the encountered-empire count as
 * attributes ahead of the base empire data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class MinorEmpire : Empire, IXmlSerializable
{
    private BarbarianCouncil barbarianCouncil;

    private DepartmentOfDefense defense;

    /// <summary>
    /// Holds the first design that passes the minor prerequisite check. It stays null when none
    /// passes, and then GenerateUnits creates nothing.
    /// </summary>
    private UnitDesign unitDesign;

    public MinorEmpire(StaticString name, MinorFaction faction, int colorIndex)
        : base(name, faction, colorIndex)
    {
    }

    protected MinorEmpire()
    {
    }

    public override int Bits
    {
        get { return 0; }
    }

    public override string LocalizedName
    {
        get
        {
            // Faction is read through an as-cast, so a faction of some other type also ends up
            // here.
            if (this.MinorFaction == null)
            {
                throw new NullReferenceException("MinorFaction must be set before getting the minor empire's localized name.");
            }

            return this.MinorFaction.LocalizedName;
        }
    }

    public MinorFaction MinorFaction
    {
        get { return this.Faction as MinorFaction; }
    }

    public Region Region { get; set; }

    public int AlreadyEncounteredEmpires { get; set; }

    /// <summary>
    /// Needs OnInitialize to have run, since both the design lookup and the village list go through
    /// agencies fetched there.
    /// </summary>
    public void GenerateStartingUnits()
    {
        if (unitDesign == null)
        {
            FindUnitDesign();
        }

        if (unitDesign == null)
        {
            Diagnostics.LogWarning("The minor empire {0} {1} has not found a valid unit design.", this.MinorFaction.Name, base.Index);

            FindUnitDesign();
            return;
        }

        int garrisonInitialSize = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("Gameplay/MinorEmpire/GarrisonInitialSize", 2);

        for ( int i = 0; i < this.barbarianCouncil.Villages.Count; i++ )
        {
            // Each village's garrison cap is set to eight before its units are created; with a
            // size of 2, each village gets two units of the cached design.
            this.barbarianCouncil.Villages[i].MaximumNumberOfUnitsInGarrison = 8;
            GenerateUnits(garrisonInitialSize, this.barbarianCouncil.Villages[i], true);
        }
    }

    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        // These agencies are fetched only after base initialization and were added by
        // CreateAgencies. FindUnitDesign casts the defense department, so the lookup must come
        // after this assignment.
        this.barbarianCouncil = base.GetAgency<BarbarianCouncil>();
        this.defense = base.GetAgency<DepartmentOfDefense>();

        if (unitDesign == null)
        {
            FindUnitDesign();
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
    }

    protected override void OnRelease()
    {
        base.OnRelease();
        // Drops the agency references and the cached design; OnInitialize assigns all three again.
        this.barbarianCouncil = null;
        this.defense = null;
        this.unitDesign = null;
    }

    protected override void CreateAgencies()
    {
        base.CreateAgencies();

        base.AddAgency(new DepartmentOfDefense(this));
        base.AddAgency(new DepartmentOfIndustry(this));
        base.AddAgency(new DepartmentOfTheTreasury(this));
        base.AddAgency(new DepartmentOfTransportation(this));
        base.AddAgency(new BarbarianCouncil(this));
    }

    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        this.Region = null;
    }

    public override void ReadXml(XmlReader reader)
    {
        var gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Diagnostics.Assert(gameService != null);
        Diagnostics.Assert(gameService.Game != null);
        var game = gameService.Game as Game;
        Diagnostics.Assert(game != null);
        Diagnostics.Assert(game.World != null);
        Diagnostics.Assert(game.World.Regions != null);
        // The region is taken from the loaded game's world by index, and it is pointed back at
        // this empire. The asserts above require the game, world and region list to exist already.
        int regionIndex = reader.GetAttribute<int>("RegionIndex");
        this.Region = game.World.Regions[regionIndex];
        this.Region.MinorEmpire = this;

        this.AlreadyEncounteredEmpires = reader.GetAttribute<int>("AlreadyEncounteredEmpires");

        // This empire's own attributes are read before the base data, in the same order WriteXml
        // writes them.
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("RegionIndex", this.Region.Index);
        writer.WriteAttributeString<int>("AlreadyEncounteredEmpires", this.AlreadyEncounteredEmpires);

        base.WriteXml(writer);
    }

    private void FindUnitDesign()
    {
        // Designs are tried in the order the defense department returns them. The first whose
        // prerequisites pass with the Minor tag is kept; if none passes, unitDesign is left
        // unchanged.
        IEnumerable<UnitDesign> designs = ((IUnitDesignDatabase)this.defense).GetAvailableUnitDesignsAsEnumerable();
        foreach (UnitDesign design in designs)
        {
            bool prerequisites = DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this, design, new[] { "Minor" });
            if (prerequisites)
            {
                unitDesign = design;
                break;
            }
        }
    }

    private void GenerateUnits(int unitNumber, IGarrison garrison, bool atLeastOne)
    {
        if (unitDesign == null)
        {
            return;
        }

        // One entry per unit, all with the same design name; a unitNumber of 3 gives three copies,
        // handed to the defense department in a single call.
        StaticString[] garrisonUnits = new StaticString[unitNumber];

        for ( int i = 0; i < unitNumber; i++ )
        {
            garrisonUnits[i] = unitDesign.Name;
        }

        this.defense.CreateUnitInGarrison(garrisonUnits, garrison);
    }

    private struct EnemyTarget
    {
        public EnemyTarget(Army army, int targetedTurn)
        {
            this.Target = army;
            this.TargetedTurn = targetedTurn;
        }

        public Army Target;

        public int TargetedTurn;
    }
}
