namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The cursor targets under the mouse (hovered), the ones of them the cursor highlights, and
	/// the ones selected.
	/// </summary>
	public interface ICursorTargetService : IService
	{
		event EventHandler<CursorTargetHighlightChangeEventArgs> CursorTargetHighlightChanged;

		List<CursorTarget> HoveredCursorTargets { get; }

		List<CursorTarget> HighlightedCursorTargets { get; }

		List<CursorTarget> SelectedCursorTargets { get; }

		/// <summary>
		/// Highlights the target alone (null highlights none).
		/// </summary>
		void Highlight(CursorTarget cursorTarget);

		/// <summary>
		/// Selects the target alone (null selects none).
		/// </summary>
		void Select(CursorTarget cursorTarget);
	}
}
