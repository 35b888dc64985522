/*
 * AI player that runs every minor empire. Empires must be registered before initialization.
 * OnInitialize applies personalities to all of them, then creates, initializes and adds one
 * AIEntity_MinorEmpire per empire in registration order, waiting for each initialization to
 * finish. Release clears the registrations after the base release.
 */
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

#region AIPlayer_MinorEmpire

public class AIPlayer_MinorEmpire : AIPlayer
{
    #region Fields

    /// <summary>
    /// Duplicates are not filtered, so an empire registered twice gets two entities.
    /// </summary>
    private readonly List<MinorEmpire> minorEmpires = new List<MinorEmpire>();

    #endregion Fields

    #region Constructors and Finalizer

    public AIPlayer_MinorEmpire()
    {
    }

    #endregion Constructors and Finalizer

    #region Methods

    /// <summary>
    /// Must be called before OnInitialize; empires registered later get no entity.
    /// </summary>
    public void RegisterMinorEmpire(MinorEmpire minorEmpire)
    {
        this.minorEmpires.Add(minorEmpire);
    }

    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();

        IGameService gameService = Services.GetService<IGameService>();
        // ConvertAll only upcasts the list to List<Empire> for ApplyPersonalities.
        ApplyPersonalities(gameService.Game as Game, this.minorEmpires.ConvertAll<Empire>((match) => { return match; }));

        // Initialisation des layers de l'IA Barbare.
        for (int i = 0; i < this.minorEmpires.Count; i++)
        {
            AIEntity_MinorEmpire aiEntity = new AIEntity_MinorEmpire(this.minorEmpires[i]);
            // Set before Initialize, so the entity is already linked to this player while it
            // initializes.
            aiEntity.AIPlayer = this;

            // Initialisation de l'AIEntity.
            yield return aiEntity.Initialize();

            // Ajout aux nœuds de l'AIPlayer du MinorEmpire.
            this.AIEntities.Add(aiEntity);
        }
    }

    protected override void OnRelease()
    {
        base.OnRelease();

        this.minorEmpires.Clear();
    }

    #endregion Methods
}

#endregion AIPlayer_MinorEmpire
