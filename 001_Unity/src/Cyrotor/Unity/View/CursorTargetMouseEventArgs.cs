namespace Cyrotor.Unity.View
{
	using System;

	/// <summary>
	/// A mouse button acted on a cursor: the button, and the cursor targets under the mouse.
	/// </summary>
	public class CursorTargetMouseEventArgs : EventArgs
	{
		public CursorTargetMouseEventArgs(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			this.MouseButton = mouseButton;
			this.CursorTargets = cursorTargets;
		}

		public MouseButton MouseButton { get; private set; }

		public CursorTarget[] CursorTargets { get; private set; }
	}
}
