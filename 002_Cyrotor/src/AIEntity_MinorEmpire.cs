/*
 * AI entity for one minor empire. It adds four layers after the base layers and exposes two of
 * their results: the roaming layer's deployment step and the defcon layer's threat level. It also
 * exposes the current game turn. The game is cached in Initialize and cleared in Release, so Turn
 * is only usable between those two calls.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections;
using System.Collections.Generic;

#region AIEntity_MinorEmpire

public class AIEntity_MinorEmpire : AIEntity
{
    #region Fields

    private Game game;

    #endregion Fields

    #region Constructors and Finalizer

    public AIEntity_MinorEmpire(Empire empire)
        : base(empire)
    {
    }

    #endregion Constructors and Finalizer

    #region Properties

    /// <summary>
    /// Null when the wrapped empire is not a MinorEmpire.
    /// </summary>
    public MinorEmpire MinorEmpire
    {
        get
        {
            return this.Empire as MinorEmpire;
        }
    }

    public int Turn
    {
        get
        {
            return this.game.Turn;
        }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Relies on RegisterLayers having added an AILayer_Roaming.
    /// </summary>
    public AIMinorEmpireDeploymentStep GetDeploymentStep()
    {
        AILayer_Roaming warRoamingLayer = this.GetLayer<AILayer_Roaming>();
        return warRoamingLayer.CurrentDeploymentStep;
    }

    /// <summary>
    /// Relies on RegisterLayers having added an AILayer_Defcon.
    /// </summary>
    public AIMinorEmpireDefConDefinition GetThreatLevel()
    {
        AILayer_Defcon defconLayer = this.GetLayer<AILayer_Defcon>();
        return defconLayer.CurrentThreatLevel;
    }

    public override IEnumerator Initialize()
    {
        yield return base.Initialize();

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);

        this.game = gameService.Game as Game;
    }

    public override void Release()
    {
        // Cleared before base.Release, which is the reverse of the order used in Initialize.
        this.game = null;
        base.Release();
    }

    protected override void RegisterLayers()
    {
        base.RegisterLayers();

        // The layers are added after the base layers, in this order.
        this.AddLayer(new AILayer_Defcon());
        this.AddLayer(new AILayer_Roaming());
        this.AddLayer(new AILayer_UnitProduction());
        this.AddLayer(new AILayer_Encounter());
    }

    #endregion Methods
}

#endregion AIEntity_MinorEmpire
