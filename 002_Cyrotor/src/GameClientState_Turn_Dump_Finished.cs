/// <summary>
/// Client state entered after the turn dump; it enables order processing and adds nothing else to
/// the base state.
/// </summary>
public class GameClientState_Turn_Dump_Finished : GameClientState
{
	public GameClientState_Turn_Dump_Finished(GameClient gameClient)
		: base(gameClient)
	{
		base.CanProcessOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
	}
}
