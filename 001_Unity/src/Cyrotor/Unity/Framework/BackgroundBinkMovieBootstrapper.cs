namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// The first scene's component that shows a movie behind the start screens while the managers
	/// ignite. No movie player is part of the engine here, so nothing is drawn.
	/// </summary>
	public class BackgroundBinkMovieBootstrapper : Behaviour
	{
		public BackgroundBinkMovieBootstrapper()
		{
		}
	}
}
