namespace Cyrotor.Unity.Gui
{
	/// <summary>
	/// A panel of the GUI, as the GUI service sees it.
	/// </summary>
	public interface IGuiPanel
	{
		string Name { get; }

		bool IsVisible { get; }

		void Show(params object[] parameters);

		void Hide(bool instant = false);
	}
}
