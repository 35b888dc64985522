namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The highlighted cursor targets changed: the ones highlighted now.
	/// </summary>
	public class CursorTargetHighlightChangeEventArgs : EventArgs
	{
		public CursorTargetHighlightChangeEventArgs(List<CursorTarget> highlightedCursorTargets)
		{
			this.HighlightedCursorTargets = highlightedCursorTargets;
		}

		public List<CursorTarget> HighlightedCursorTargets { get; private set; }
	}
}
