namespace Cyrotor.Unity.Gui
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Shows one tooltip at a time: the tooltip panel of a class, for a content (a name or text)
	/// and a context (the thing described), beside an anchor element or the mouse.
	/// </summary>
	public interface IGuiTooltipService : IService
	{
		/// <summary>
		/// The tooltip shown (or waiting for its delay), or null.
		/// </summary>
		GuiPanel CurrentTooltip { get; }

		void ShowTooltip(StaticString tooltipClass, string content, object context, float delay = 0f, bool forceRefresh = false);

		void ShowTooltip(StaticString tooltipClass, string content, object context, AgeTransform anchor, AgeTooltipAnchorMode anchorMode, float delay = 0f, bool forceRefresh = false);

		void HideTooltip();
	}
}
