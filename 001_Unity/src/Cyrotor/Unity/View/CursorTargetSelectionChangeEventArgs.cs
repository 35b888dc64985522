namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The selected cursor targets changed: the ones selected now.
	/// </summary>
	public class CursorTargetSelectionChangeEventArgs : EventArgs
	{
		public CursorTargetSelectionChangeEventArgs(List<CursorTarget> selectedCursorTargets)
		{
			this.SelectedCursorTargets = selectedCursorTargets;
		}

		public List<CursorTarget> SelectedCursorTargets { get; private set; }
	}
}
