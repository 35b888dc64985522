/*
 * The steps of a game's life reported by GameChange events.
 */
namespace Cyrotor.Unity.Game
{
	public enum GameChangeAction
	{
		Create,
		Created,
		Set,
		Load,
		GameEnding,
		GameLeave,
		Releasing,
		Release,
		Released,
		Destroy,
		Exception,
	}
}
