namespace Cyrotor.Unity.Gui
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The GUI: its panels, created once each and found by type or name, shown and hidden; and
	/// how named things are shown (GUI elements, icons, symbols).
	/// </summary>
	public interface IGuiService : IService
	{
		/// <summary>
		/// Raised as the GUI scene loads and unloads.
		/// </summary>
		event EventHandler<GuiSceneStateChangedEventArgs> GuiSceneStateChange;

		IGuiPanelHelper GuiPanelHelper { get; }

		GuiSceneStateChangedEventArgs.GuiSceneState LastGuiSceneState { get; }

		T GetGuiPanel<T>() where T : GuiPanel;

		/// <summary>
		/// The panels of the type (as the kind of panel the caller holds); false if there is none.
		/// </summary>
		bool TryGetGuiPanelByType<T>(Type type, out T[] guiPanels) where T : GuiPanel;

		/// <summary>
		/// The panel of that name (as the kind of panel the caller holds); false if there is none.
		/// </summary>
		bool TryGetGuiPanelByName<T>(string name, out T guiPanel) where T : GuiPanel;

		void Show(Type type, params object[] parameters);

		void Hide(Type type);

		/// <summary>
		/// The symbol (in the labels' escape format) of the named thing, or its name if it has none.
		/// </summary>
		string FormatSymbol(StaticString name);

		/// <summary>
		/// Puts the symbol of the named thing into text (replacing it, or appended to it if
		/// replace is false); returns false if it has none.
		/// </summary>
		bool TryFormatSymbol(StaticString name, ref string text, bool replace);
	}
}
