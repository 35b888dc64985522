namespace Cyrotor.Unity.Gui
{
	using System;

	/// <summary>
	/// The GUI scene (the panels the GUI service holds) was loaded or unloaded, or is on its way.
	/// </summary>
	public class GuiSceneStateChangedEventArgs : EventArgs
	{
		public GuiSceneStateChangedEventArgs(GuiSceneState state)
		{
			this.State = state;
		}

		public enum GuiSceneState
		{
			Unloaded,
			Loading,
			Loaded,
			Unloading,
		}

		public GuiSceneState State { get; private set; }
	}
}
