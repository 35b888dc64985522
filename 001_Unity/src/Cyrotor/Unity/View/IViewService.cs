namespace Cyrotor.Unity.View
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The views of the game: the one shown and focused, and each found by its type.
	/// </summary>
	public interface IViewService : IService
	{
		View CurrentView { get; }

		/// <summary>
		/// The view of that type (or of a type derived from it), or null.
		/// </summary>
		View FindByType(Type type);

		/// <summary>
		/// Shows the view of that type from the next frame on (the one shown before is left).
		/// </summary>
		void PostViewChange(Type type, params object[] parameters);

		/// <summary>
		/// Selects the game entity and moves the camera onto it, as the game does for its kind.
		/// </summary>
		void SelectAndCenter(global::IGameEntity gameEntity);
	}
}
