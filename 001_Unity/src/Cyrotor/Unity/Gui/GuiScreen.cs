namespace Cyrotor.Unity.Gui
{
	/// <summary>
	/// A panel that fills the screen: one screen is shown at a time, so showing one hides the one
	/// shown before it.
	/// </summary>
	public class GuiScreen : GuiPanel
	{
		/// <summary>
		/// The screen shown last and not hidden since, or null.
		/// </summary>
		public static GuiScreen CurrentScreen { get; private set; }

		public override void Show(params object[] parameters)
		{
			GuiScreen previous = GuiScreen.CurrentScreen;
			if (previous != null && previous != this && previous.IsVisible)
			{
				previous.Hide(false);
			}

			GuiScreen.CurrentScreen = this;
			base.Show(parameters);
		}

		public override void Hide(bool instant = false)
		{
			base.Hide(instant);
			if (GuiScreen.CurrentScreen == this)
			{
				GuiScreen.CurrentScreen = null;
			}
		}
	}
}
