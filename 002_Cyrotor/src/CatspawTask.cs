using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// A job for an army an empire took over from a minor faction (its catspaw) for a few turns: each
/// task brings the behaviour the army runs for it, says which minor armies may take it, and where
/// its target stands.
/// </summary>
public abstract class CatspawTask : ArmyTask
{
	protected IWorldPositionningService worldPositionningService;

	protected CatspawTask(CatspawBehavior behavior)
	{
		this.Behavior = behavior;
		this.Behavior.Initialize();
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		}
	}

	/// <summary>
	/// The army may take the task for the turns it has left (armyLifeTime): it has units, is out of
	/// any encounter, and has a turn left at least.
	/// </summary>
	public virtual bool IsMinorArmyValid(Army minorArmy, float armyLifeTime)
	{
		if (minorArmy == null || minorArmy.StandardUnits.Count == 0 || minorArmy.IsInEncounter)
		{
			return false;
		}
		return armyLifeTime > 0f;
	}

	public abstract WorldPosition GetTargetPosition();
}
