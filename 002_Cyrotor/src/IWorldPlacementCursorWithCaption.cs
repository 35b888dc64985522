/*
 * A placement cursor that exposes its caption text, read-only.
 */
using Cyrotor.Unity.Interop;

public interface IWorldPlacementCursorWithCaption
{
	string CaptionText { get; }
}
