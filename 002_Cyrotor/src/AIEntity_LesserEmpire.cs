/*
 * AI entity for a lesser empire that adds encounter, quest and naval quest layers on top of the
 * base layers. Its Initialize only asserts that the game world exists after the base
 * initialization.
 */
using System.Collections;

using Cyrotor;
using Cyrotor.AI;
using Cyrotor.AI.Fragments;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AIEntity_LesserEmpire : AIEntity
{
    #region Constructors
    public AIEntity_LesserEmpire(LesserEmpire lesserEmpire)
        : base(lesserEmpire)
    {
    }
    #endregion

    #region Methods
    public override IEnumerator Initialize()
    {
        yield return base.Initialize();

        // Services
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        Game game = gameService.Game as Game;
        World world = game.World;
        Diagnostics.Assert(world != null);
    }

    protected override void RegisterLayers()
    {
        base.RegisterLayers();
        this.AddLayer(new AILayer_Encounter());
        // Both quest layers handle the same army-objective event: AILayer_QuestManager skips
        // armies made only of seafaring units, and AILayer_NavyQuestManager wraps only those.
        this.AddLayer(new AILayer_QuestManager());
        this.AddLayer(new AILayer_NavyQuestManager());
    }
    #endregion
}
