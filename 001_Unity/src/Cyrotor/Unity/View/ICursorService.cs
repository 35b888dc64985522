namespace Cyrotor.Unity.View
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The cursor: what the mouse does in the world, one cursor at a time, each of its own type
	/// and shown with parameters; one can be kept aside (Backup) and gone back to.
	/// </summary>
	public interface ICursorService : IService
	{
		event EventHandler<CursorChangeEventArgs> CursorChanged;

		Cursor CurrentCursor { get; }

		/// <summary>
		/// Changes to the cursor of the type (none with no type), shown with the parameters.
		/// </summary>
		void ChangeCursor(Type cursorType = null, params object[] parameters);

		/// <summary>
		/// Goes back to the cursor kept by Backup (with its parameters), or else to the cursor of the
		/// type, shown with the parameters given.
		/// </summary>
		void ChangeCursorBack(Type defaultCursorType, params object[] parameters);

		/// <summary>
		/// Keeps the current cursor and its parameters to go back to.
		/// </summary>
		void Backup();

		/// <summary>
		/// The cancel request goes to the current cursor; true if it took it.
		/// </summary>
		bool HandleCancelRequest();
	}
}
