namespace Cyrotor.Unity.Gui
{
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// Reads GUI elements from the database of GUI elements, and their icons' textures through the
	/// AgeManager's dynamic textures.
	/// </summary>
	public class GuiPanelHelper : IGuiPanelHelper
	{
		public bool TryGetGuiElement(StaticString name, out GuiElement guiElement)
		{
			guiElement = null;
			if (StaticString.IsNullOrEmpty(name))
			{
				return false;
			}

			IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
			return database != null && database.TryGetValue(name, out guiElement);
		}

		/// <summary>
		/// The faction's own element of a thing is named after the thing followed by the faction.
		/// </summary>
		public bool TryGetGuiElement(StaticString name, out GuiElement guiElement, StaticString factionName)
		{
			if (!StaticString.IsNullOrEmpty(name) && !StaticString.IsNullOrEmpty(factionName) && this.TryGetGuiElement(new StaticString(name.ToString() + factionName.ToString()), out guiElement))
			{
				return true;
			}

			return this.TryGetGuiElement(name, out guiElement);
		}

		public bool TryGetTextureFromIcon(GuiElement guiElement, StaticString size, out Texture2D texture)
		{
			texture = null;
			if (guiElement == null || guiElement.Icons == null || AgeManager.Instance == null)
			{
				return false;
			}

			string path = guiElement.Icons[size];
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}

			texture = AgeManager.Instance.FindDynamicTexture(path, false);
			return texture != null;
		}
	}
}
