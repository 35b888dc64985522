/*
 * A captioned cursor with a ChangeCaption call and a CaptionChanged event.
 */
using System;

public interface IWorldPlacementCursorWithDynamicCaption : IWorldPlacementCursorWithCaption
{
	event EventHandler CaptionChanged;

	void ChangeCaption(string newCaption);
}
