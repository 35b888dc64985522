/*
 * Raider data for one water region: it owns a RaiderStateMachine built over itself, exposes the
 * current state and its production definition, and records the last turns at which fortresses,
 * armies and buccaneers spawned. The counters and the state machine are saved and loaded together,
 * and callers drive the machine through UpdateRegionState and ReleaseRegionStateMachine.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.AI.SimpleStateMachine;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;


public class RaidersRegionData : BaseNavyRegionData
{
    #region Constructors
    public RaidersRegionData(Region region)
        : base(region)
    {
        // The machine is created and initialized here, so one exists even when a save has no
        // RegionState element.
        raiderStateMachine = new RaiderStateMachine(this);
        raiderStateMachine.Initialize();
    }
    #endregion

    #region Properties

    public RaiderState CurrentRegionState
    {
        get { return raiderStateMachine.CurrentState as RaiderState; }
    }

    public RaiderProductionDefinition RaiderProductionDefinition
    {
        get { return raiderStateMachine.GetCurrentDefinition(); }
    }

    public int FortressLastSpawnTurn
    {
        get; set;
    }
    public int ArmyLastSpawnTurn
    {
        get; set;
    }
    public int BuccaneersLastSpawnTurn
    {
        get; set;
    }

    private RaiderStateMachine raiderStateMachine;

    #endregion

    #region Methods
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        this.FortressLastSpawnTurn = reader.ReadElementString<int>("FortressLastSpawnTurn");
        this.ArmyLastSpawnTurn = reader.ReadElementString<int>("ArmyLastSpawnTurn");
        this.BuccaneersLastSpawnTurn = reader.ReadElementString<int>("BuccaneersLastSpawnTurn");
        // Elements are read in the same order WriteXml writes them. RegionState is optional on
        // load, and without it the machine from the constructor stays in use.
        if (reader.IsStartElement("RegionState"))
            reader.ReadElementSerializable<RaiderStateMachine>("RegionState", ref raiderStateMachine);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteElementString<int>("FortressLastSpawnTurn", this.FortressLastSpawnTurn);
        writer.WriteElementString<int>("ArmyLastSpawnTurn", this.ArmyLastSpawnTurn);
        writer.WriteElementString<int>("BuccaneersLastSpawnTurn", this.BuccaneersLastSpawnTurn);
        writer.WriteElementSerializable<RaiderStateMachine>("RegionState", ref raiderStateMachine);
    }

    public void UpdateRegionState()
    {
        raiderStateMachine.Update();
    }
    public void ReleaseRegionStateMachine()
    {
        raiderStateMachine.Release();
    }

    public override void DisplayDebug()
    {
        base.DisplayDebug();
        GUILayout.Label("Fortress last spawn turn: " + this.FortressLastSpawnTurn);
        GUILayout.Label("Army last spawn turn: " + this.ArmyLastSpawnTurn);
        GUILayout.Label("Buccaneers last spawn turn: " + this.BuccaneersLastSpawnTurn);

        // Lists each task of the RaidersCommander with the garrison name of its army, or "no army"
        // when it has no army or the army has no garrison.
        RaidersCommander rc = this.RegionCommander as RaidersCommander;
        for (int i = 0; i < rc.NavyTasks.Count; i++)
        {
            string armyName = "no army";
            if (rc.NavyTasks[i].AssignedArmy != null && rc.NavyTasks[i].AssignedArmy.Garrison != null)
                armyName = rc.NavyTasks[i].AssignedArmy.Garrison.LocalizedName;
            GUILayout.Label(string.Format("Task : {0} - {1}", rc.NavyTasks[i].GetDebugTitle(), armyName));
        }
    }

    #endregion
}
