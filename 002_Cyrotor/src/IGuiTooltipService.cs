/*
 * Extends the framework service and the Gui library's tooltip service with two cursor queries: the
 * anchor transform and the anchor mode.
 */
using Cyrotor.Unity.Framework;

public interface IGuiTooltipService : IService, Cyrotor.Unity.Gui.IGuiTooltipService
{
	AgeTransform GetCursorTooltipAnchor();

	AgeTooltipAnchorMode GetCursorTooltipAnchorMode();
}
