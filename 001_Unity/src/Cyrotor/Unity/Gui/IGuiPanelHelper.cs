namespace Cyrotor.Unity.Gui
{
	using UnityEngine;

	/// <summary>
	/// Finds how named things are shown: their GUI element, and the texture of its icon of a size.
	/// </summary>
	public interface IGuiPanelHelper
	{
		bool TryGetGuiElement(StaticString name, out GuiElement guiElement);

		/// <summary>
		/// The GUI element of the named thing as the faction shows it: the faction's own element for
		/// it when there is one, else the thing's element.
		/// </summary>
		bool TryGetGuiElement(StaticString name, out GuiElement guiElement, StaticString factionName);

		bool TryGetTextureFromIcon(GuiElement guiElement, StaticString size, out Texture2D texture);
	}
}
