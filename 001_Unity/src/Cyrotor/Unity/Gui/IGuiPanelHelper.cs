namespace Cyrotor.Unity.Gui
{
	using UnityEngine;

	/// <summary>
	/// Finds how named things are shown: their GUI element, and the texture of its icon of a size.
	/// </summary>
	public interface IGuiPanelHelper
	{
		bool TryGetGuiElement(StaticString name, out GuiElement guiElement);

		bool TryGetTextureFromIcon(GuiElement guiElement, StaticString size, out Texture2D texture);
	}
}
