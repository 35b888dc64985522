using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// An army an empire took over from a minor faction, steered through catspaw tasks: the target of
/// its task is its main target, and its behaviour keeps the secondary target it chose on the way
/// and where it roams.
/// </summary>
public class CatspawArmy : ArmyWithTask
{
	public CatspawArmy()
	{
		this.RoamingNextPosition = WorldPosition.Invalid;
	}

	/// <summary>
	/// The army it attacks on the way, and the path to it.
	/// </summary>
	public IGarrisonWithPosition SecondaryTarget { get; set; }

	public WorldPath PathToSecondaryTarget { get; set; }

	/// <summary>
	/// Where the army waits (invalid when it has to choose), and the path there.
	/// </summary>
	public WorldPosition RoamingNextPosition { get; set; }

	public WorldPath PathToRoamingPosition { get; set; }

	/// <summary>
	/// Takes the task, and its target (found in the game's entities) as main target.
	/// </summary>
	public override void Assign(ArmyTask task, HeuristicValue fitness)
	{
		base.Assign(task, fitness);
		IGarrisonWithPosition target = null;
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			IGameEntityRepositoryService repository = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			if (repository != null)
			{
				repository.TryGetValue<IGarrisonWithPosition>(task.TargetGuid, out target);
			}
		}
		this.MainAttackableTarget = target;
		this.PathToMainTarget = null;
	}

	public override void Unassign()
	{
		base.Unassign();
		this.SecondaryTarget = null;
		this.PathToSecondaryTarget = null;
		this.RoamingNextPosition = WorldPosition.Invalid;
		this.PathToRoamingPosition = null;
	}

	/// <summary>
	/// The army keeps its task while it is valid and leaves it once it is not; true when it left
	/// it.
	/// </summary>
	public override bool ValidateMainTask()
	{
		if (this.CurrentMainTask == null || this.CurrentMainTask.CheckValidity())
		{
			return false;
		}
		this.Unassign();
		return true;
	}

	protected override ArmyBehavior GetDefaultBehavior()
	{
		return new CatspawBehavior_Roaming();
	}
}
