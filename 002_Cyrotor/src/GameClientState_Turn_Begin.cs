using System.Collections;
using Cyrotor;
using Coroutine = Cyrotor.Coroutine;

/// <summary>
/// A turn begins on the client: every empire runs its "GameClientState_Turn_Begin" passes, then
/// the player plays (after the introduction video on the first turn).
/// </summary>
public class GameClientState_Turn_Begin : GameClientState
{
	private Coroutine coroutine;

	public GameClientState_Turn_Begin(GameClient gameClient)
		: base(gameClient)
	{
		base.CanProcessOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("GameClientState_Turn_Begin.");
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void End(bool abort)
	{
		this.coroutine = null;
		base.End(abort);
	}

	public override void Run()
	{
		base.Run();
		if (this.coroutine == null)
		{
			return;
		}

		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.coroutine = null;
			if (this.GameClient.Game.Turn == 0)
			{
				this.GameClient.PostStateChange(typeof(GameClientState_IntroductionVideo));
			}
			else
			{
				this.GameClient.PostStateChange(typeof(GameClientState_Turn_Main));
			}
		}
	}

	private IEnumerator RunAsync()
	{
		for (int index = 0; index < this.GameClient.Game.Empires.Length; index++)
		{
			yield return this.GameClient.Game.Empires[index].DoPasses("GameClientState_Turn_Begin");
		}
	}
}
