/*
 * Base class for raider region states. On Begin and after loading, it binds the production
 * definition named after the state and the highest current era across all empires, and drops that
 * definition on End.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleStateMachine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

public abstract class RaiderState : State
{
    #region Attributes
    public RaidersRegionData RegionData
    {
        get;
        set;
    }

    public RaiderProductionDefinition CurrentDefinition
    {
        get;
        set;
    }
    #endregion

    #region Constructor
    public RaiderState(RaidersRegionData regionData)
    {
        this.RegionData = regionData;
    }
    #endregion

    #region Methods
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Begin()
    {
        base.Begin();

        this.ChangeCurrentStateDefinition();
    }

    public override void End()
    {
        base.End();
        CurrentDefinition = null;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // Recomputed after loading, so a restored state has a definition without Begin running
        // again.
        this.ChangeCurrentStateDefinition();
    }

    /// <summary>
    /// Takes the largest CurrentEra value over all empires, truncated to int and starting from 0,
    /// and looks up "{Name}_Era{N}"; for example, a state named Patrol at era 2 looks up
    /// Patrol_Era2. A missing entry logs a warning and falls back to RaiderProductionDefault.
    /// </summary>
    private void ChangeCurrentStateDefinition()
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        int currentEra = 0;
        for (int id = 0; id < game.Empires.Length; id++)
        {
            float eraValue = game.Empires[id].GetPropertyValue(SimulationProperties.CurrentEra);
            if (currentEra < eraValue)
            {
                currentEra = (int)eraValue;
            }
        }
        string eraSuffix = "Era" + currentEra;
        string definitionName = string.Format("{0}_{1}", Name, eraSuffix);
        IDatabase<RaiderProductionDefinition> productionDatabase = Databases.GetDatabase<RaiderProductionDefinition>(false);
        RaiderProductionDefinition productionDefinition;
        if (productionDatabase.TryGetValue(definitionName, out productionDefinition) == false)
        {
            Diagnostics.LogWarning("Invalid definition name. {0}", new object[]{definitionName});
            productionDefinition = productionDatabase.GetValue("RaiderProductionDefault");
        }
        this.CurrentDefinition = productionDefinition;
    }

    #endregion
}
