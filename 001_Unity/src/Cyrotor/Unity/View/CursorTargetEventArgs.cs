namespace Cyrotor.Unity.View
{
	using System;

	/// <summary>
	/// A cursor target's highlight or selection changed.
	/// </summary>
	public class CursorTargetEventArgs : EventArgs
	{
		public CursorTargetEventArgs(CursorTarget cursorTarget)
		{
			this.CursorTarget = cursorTarget;
		}

		public CursorTarget CursorTarget { get; private set; }
	}
}
