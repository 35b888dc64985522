namespace Cyrotor.Unity.View
{
	using System;

	/// <summary>
	/// The cursor service changed its cursor: the one before and the one now (either may be null).
	/// </summary>
	public class CursorChangeEventArgs : EventArgs
	{
		public CursorChangeEventArgs(Cursor lastCursor, Cursor currentCursor)
		{
			this.LastCursor = lastCursor;
			this.CurrentCursor = currentCursor;
		}

		public Cursor LastCursor { get; private set; }

		public Cursor CurrentCursor { get; private set; }
	}
}
